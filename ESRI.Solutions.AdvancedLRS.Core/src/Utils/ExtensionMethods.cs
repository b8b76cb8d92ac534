using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using FieldExtensions = ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.FieldExtensionMethods;
using WorkspaceExtensions = ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.WorkspaceExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// General purpose extension methods: value conversion of geodatabase values, string and SQL
    /// helpers, collections, dates and the release of COM objects.
    /// </summary>
    public static class ExtensionMethods
    {
        private const string SqlDateFormat = "yyyy-MM-dd HH:mm:ss";

        #region Collections

        /// <summary>
        /// True for a null or an empty sequence.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            if (source == null)
                return true;
            var collection = source as ICollection<T>;
            return collection != null ? collection.Count == 0 : !source.Any();
        }

        public static bool IsEmpty(this Hashtable source)
        {
            return source == null || source.Count == 0;
        }

        public static bool IsNotEmpty<T>(this IEnumerable<T> source)
        {
            return !source.IsEmpty();
        }

        /// <summary>
        /// An empty sequence in place of null, so callers can enumerate without a null check.
        /// </summary>
        public static IEnumerable<T> Safe<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// A new list with copies of the items: an item type with a copy constructor is copied
        /// through it, other items (strings, values) are taken over as they are.
        /// </summary>
        public static List<T> Copy<T>(this List<T> source)
        {
            if (source == null)
                return null;
            var copyConstructor = typeof(T).GetConstructor(new[] { typeof(T) });
            if (copyConstructor == null)
                return new List<T>(source);
            return source.ConvertAll(item => item == null ? item : (T)copyConstructor.Invoke(new object[] { item }));
        }

        /// <summary>
        /// The value stored under the key; a new value is created and stored when the key is absent.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = new TValue();
                dictionary.Add(key, value);
            }
            return value;
        }

        /// <summary>
        /// The items joined with commas, as they are (no quoting).
        /// </summary>
        public static string AsCommaSeparatedString<T>(this IEnumerable<T> list)
        {
            return list == null ? string.Empty : string.Join(",", list);
        }

        public static void Swap<T>(ref T first, ref T second)
        {
            T temp = first;
            first = second;
            second = temp;
        }

        public static void Swap(ref this double first, ref double second)
        {
            Swap<double>(ref first, ref second);
        }

        public static void Swap(ref this double? first, ref double? second)
        {
            Swap<double?>(ref first, ref second);
        }

        public static void Swap(ref this DateTime first, ref DateTime second)
        {
            Swap<DateTime>(ref first, ref second);
        }

        public static void Swap(ref this DateTime? first, ref DateTime? second)
        {
            Swap<DateTime?>(ref first, ref second);
        }

        #endregion

        #region Value conversion

        public static bool IsNullOrDBNull(this object value)
        {
            return value == null || value is DBNull;
        }

        public static string ToNullableString(this object value)
        {
            return value.IsNullOrDBNull() ? null : value.ToString();
        }

        public static int ToInt(this object value)
        {
            return value.IsNullOrDBNull() ? 0 : Convert.ToInt32(value);
        }

        public static int? ToNullableInt(this object value)
        {
            if (value.IsNullOrDBNull())
                return null;
            var text = value as string;
            if (text != null)
            {
                int result;
                return int.TryParse(text, out result) ? result : (int?)null;
            }
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Null and DBNull give NaN.
        /// </summary>
        public static double ToDouble(this object value)
        {
            return value.IsNullOrDBNull() ? double.NaN : Convert.ToDouble(value);
        }

        public static double? ToNullableDouble(this object value)
        {
            if (value.IsNullOrDBNull())
                return null;
            var text = value as string;
            if (text != null)
            {
                double result;
                return double.TryParse(text, out result) ? result : (double?)null;
            }
            return Convert.ToDouble(value);
        }

        public static DateTime ToDateTime(this object value)
        {
            return value.IsNullOrDBNull() ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        public static DateTime? ToNullableDateTime(this object value)
        {
            if (value.IsNullOrDBNull())
                return null;
            var text = value as string;
            if (text != null)
            {
                DateTime result;
                return DateTime.TryParse(text, out result) ? result : (DateTime?)null;
            }
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// Null, DBNull and text that is not a GUID give Guid.Empty.
        /// </summary>
        public static Guid ToGuid(this object value)
        {
            return value.ToNullableGuid() ?? Guid.Empty;
        }

        public static Guid? ToNullableGuid(this object value)
        {
            if (value.IsNullOrDBNull())
                return null;
            if (value is Guid)
                return (Guid)value;
            Guid result;
            return Guid.TryParse(value.ToString(), out result) ? result : (Guid?)null;
        }

        /// <summary>
        /// The form the geodatabase stores GUIDs in: {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
        /// </summary>
        public static string ToBracketedUpperCaseString(this Guid guid)
        {
            return guid.ToString("B").ToUpperInvariant();
        }

        /// <summary>
        /// The value for a row field: a missing value is DBNull for a field that takes nulls and
        /// the type's default otherwise.
        /// </summary>
        public static object GetDBValue<T>(this T? value, bool acceptsDbNull) where T : struct
        {
            if (value.HasValue)
                return value.Value;
            return acceptsDbNull ? (object)DBNull.Value : default(T);
        }

        public static object GetDBDateValue(this DateTime? value, bool isNullable)
        {
            return value.GetDBValue(isNullable);
        }

        #endregion

        #region Numbers

        public static bool IsNaNOrInfinity(this double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value);
        }

        public static double Round(this double value, int digits)
        {
            return Math.Round(value, digits);
        }

        public static bool IsEqual(this double? value, double? other)
        {
            if (!value.HasValue || !other.HasValue)
                return value.HasValue == other.HasValue;
            return value.Value.Equals(other.Value);
        }

        public static string ToFixedPointString(this double value, int decimalDigits)
        {
            return value.ToString("F" + Math.Max(0, decimalDigits), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a length between linear units; unknown or angular units leave the value as it is.
        /// </summary>
        public static double ConvertUnits(this double value, esriUnits fromUnits, esriUnits toUnits)
        {
            if (fromUnits == toUnits)
                return value;
            double fromMeters, toMeters;
            if (!MetersPerUnit.TryGetValue(fromUnits, out fromMeters) || !MetersPerUnit.TryGetValue(toUnits, out toMeters))
                return value;
            return value * fromMeters / toMeters;
        }

        private static readonly Dictionary<esriUnits, double> MetersPerUnit = new Dictionary<esriUnits, double>
        {
            { esriUnits.esriInches, 0.0254 },
            { esriUnits.esriPoints, 0.0254 / 72.0 },
            { esriUnits.esriFeet, 0.3048 },
            { esriUnits.esriYards, 0.9144 },
            { esriUnits.esriMiles, 1609.344 },
            { esriUnits.esriNauticalMiles, 1852.0 },
            { esriUnits.esriMillimeters, 0.001 },
            { esriUnits.esriCentimeters, 0.01 },
            { esriUnits.esriDecimeters, 0.1 },
            { esriUnits.esriMeters, 1.0 },
            { esriUnits.esriKilometers, 1000.0 }
        };

        #endregion

        #region Strings and SQL

        public static bool IsEqual(this string value, string other, StringComparison comparison = StringComparison.Ordinal)
        {
            return string.Equals(value, other, comparison);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string EscapeSingleQuotes(this string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps the value in single quotes when quoting is asked for (text fields).
        /// </summary>
        public static string Enquote(this string value, bool quote = true)
        {
            return quote ? "'" + value + "'" : value;
        }

        /// <summary>
        /// The table name without its workspace path and its database and owner qualifiers
        /// (db.owner.table and C:\data\x.gdb\table give table). With removeOwner false only the path
        /// and the database are removed (owner.table).
        /// </summary>
        public static string GetLocalTableName(this string name, bool removeOwner = true)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            name = name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            var parts = name.Split('.');
            if (removeOwner || parts.Length < 3)
                return removeOwner ? parts[parts.Length - 1] : name;
            return parts[parts.Length - 2] + "." + parts[parts.Length - 1];
        }

        public static string StripOwnerInfo(this string name)
        {
            return name.GetLocalTableName(true);
        }

        /// <summary>
        /// Keeps letters, digits and underscores only.
        /// </summary>
        public static string StripSpecialCharacters(this string value)
        {
            if (value == null)
                return null;
            return new string(value.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        }

        public static string GetMD5HashAsHex(string value)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                return builder.ToString();
            }
        }

        #endregion

        #region Dates

        /// <summary>
        /// Drops the fraction of a second, the finest precision the geodatabase keeps.
        /// </summary>
        public static DateTime Round(this DateTime value)
        {
            return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
        }

        /// <summary>
        /// The earliest from date; a null from date is open towards the past, so it wins. Null
        /// for an empty sequence.
        /// </summary>
        public static DateTime? MinFromDate(this IEnumerable<DateTime?> fromDates)
        {
            var dates = fromDates.Safe().ToList();
            if (dates.Count == 0 || dates.Any(d => !d.HasValue))
                return null;
            return dates.Min();
        }

        /// <summary>
        /// The latest to date; a null to date is open towards the future, so it wins. Null for an
        /// empty sequence.
        /// </summary>
        public static DateTime? MaxToDate(this IEnumerable<DateTime?> toDates)
        {
            var dates = toDates.Safe().ToList();
            if (dates.Count == 0 || dates.Any(d => !d.HasValue))
                return null;
            return dates.Max();
        }

        /// <summary>
        /// The date as a literal of the where clause syntax of the database.
        /// </summary>
        public static string FormatDateTime(this DateTime value, DBMSType dbmsType)
        {
            string text = value.ToString(SqlDateFormat, CultureInfo.InvariantCulture);
            switch (dbmsType)
            {
                case DBMSType.SDE_Oracle:
                case DBMSType.OLEDB_Oracle:
                    return "TO_DATE('" + text + "','YYYY-MM-DD HH24:MI:SS')";
                case DBMSType.SDE_SQLServer:
                case DBMSType.OLEDB_SQLServerMobile:
                case DBMSType.OLEDB_SQLServer2000:
                case DBMSType.OLEDB_SQLServer2005:
                case DBMSType.OLEDB_SQLServer2008:
                case DBMSType.SDE_Informix:
                case DBMSType.OLEDB_Informix:
                    return "'" + text + "'";
                case DBMSType.SDE_PostgreSQL:
                case DBMSType.OLEDB_Postgre:
                case DBMSType.SDE_DB2:
                case DBMSType.OLEDB_DB2:
                    return "TIMESTAMP '" + text + "'";
                case DBMSType.PGDB:
                case DBMSType.OLEDB_Office:
                case DBMSType.OLEDB_Office2007:
                case DBMSType.OLEDB_Access:
                    return "#" + value.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#";
                default:
                    return "date '" + text + "'";
            }
        }

        /// <summary>
        /// A date kept in a text field is compared as quoted text, any other field takes the date
        /// literal of the database.
        /// </summary>
        public static string FormatDateTime(this DateTime value, IdFieldType fieldType, DBMSType dbmsType)
        {
            if (fieldType == IdFieldType.String)
                return "'" + value.ToString(SqlDateFormat, CultureInfo.InvariantCulture) + "'";
            return value.FormatDateTime(dbmsType);
        }

        public static string FormatDateTime(this DateTime value, IWorkspace workspace, IFields fields, int fieldIndex)
        {
            return value.FormatDateTime(FieldExtensions.FieldType(fields, fieldIndex), WorkspaceExtensions.GetDBMSType(workspace));
        }

        private static readonly Regex IsoDateLiteral = new Regex(@"'(\d{4}-\d{1,2}-\d{1,2}(?:[ T]\d{1,2}:\d{2}(?::\d{2})?)?)'");
        private static readonly Regex AccessDateLiteral = new Regex(@"#(\d{1,2}-\d{1,2}-\d{4}(?: \d{1,2}:\d{2}(?::\d{2})?)?)#");

        /// <summary>
        /// The temporal view date of a definition query or where clause: the first date literal
        /// it holds (as written by FormatDateTime). Null when there is none.
        /// </summary>
        public static DateTime? ParseTVD(this string whereClause)
        {
            if (string.IsNullOrEmpty(whereClause))
                return null;
            DateTime date;
            var match = IsoDateLiteral.Match(whereClause);
            if (match.Success && DateTime.TryParseExact(match.Groups[1].Value,
                new[] { SqlDateFormat, "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-M-d H:mm:ss", "yyyy-M-d" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            match = AccessDateLiteral.Match(whereClause);
            if (match.Success && DateTime.TryParseExact(match.Groups[1].Value,
                new[] { "MM-dd-yyyy HH:mm:ss", "MM-dd-yyyy HH:mm", "MM-dd-yyyy", "M-d-yyyy H:mm:ss", "M-d-yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }

        #endregion

        #region Geodatabase

        /// <summary>
        /// A copy made through IClone, typed as the original.
        /// </summary>
        public static T Clone<T>(this T source) where T : class
        {
            if (source == null)
                return null;
            return (T)((IClone)source).Clone();
        }

        /// <summary>
        /// The object id of the row, -1 for a row without one.
        /// </summary>
        public static int GetOID(this IRow row)
        {
            return row != null && row.HasOID ? row.OID : -1;
        }

        /// <summary>
        /// Converts a field value from one field type to another, so for example the text "12"
        /// matches an integer field. Null and DBNull, and values that do not convert, stay as they are.
        /// </summary>
        public static object ConvertValue(this object value, esriFieldType fromType, esriFieldType toType)
        {
            if (fromType == toType || value.IsNullOrDBNull())
                return value;
            try
            {
                switch (toType)
                {
                    case esriFieldType.esriFieldTypeSmallInteger:
                        return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeInteger:
                    case esriFieldType.esriFieldTypeOID:
                        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeSingle:
                        return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeDouble:
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeDate:
                        return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeGUID:
                    case esriFieldType.esriFieldTypeGlobalID:
                        Guid? guid = value.ToNullableGuid();
                        return guid.HasValue ? guid.Value.ToBracketedUpperCaseString() : value;
                    case esriFieldType.esriFieldTypeString:
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                    default:
                        return value;
                }
            }
            catch (FormatException)
            {
                return value;
            }
            catch (InvalidCastException)
            {
                return value;
            }
            catch (OverflowException)
            {
                return value;
            }
        }

        /// <summary>
        /// The next row of the cursor, null after the last.
        /// </summary>
        public static IRow Next(this ICursor cursor)
        {
            return cursor.NextRow();
        }

        /// <summary>
        /// The next object id, -1 after the last.
        /// </summary>
        public static int NextId(this IEnumIDs enumIds)
        {
            return enumIds.Next();
        }

        /// <summary>
        /// True when both property sets hold the same property names (ignoring case) with the same
        /// values (compared as text).
        /// </summary>
        public static bool Compare(IPropertySet first, IPropertySet second)
        {
            if (first == null || second == null)
                return first == second;
            if (first.Count != second.Count)
                return false;
            var firstProperties = GetProperties(first);
            var secondProperties = GetProperties(second);
            foreach (var property in firstProperties)
            {
                string otherValue;
                if (!secondProperties.TryGetValue(property.Key, out otherValue) || !string.Equals(property.Value, otherValue, StringComparison.Ordinal))
                    return false;
            }
            return true;
        }

        private static Dictionary<string, string> GetProperties(IPropertySet propertySet)
        {
            object names, values;
            propertySet.GetAllProperties(out names, out values);
            var nameArray = names as object[] ?? new object[0];
            var valueArray = values as object[] ?? new object[0];
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < nameArray.Length; i++)
                result[Convert.ToString(nameArray[i])] = i < valueArray.Length ? valueArray[i].ToNullableString() : null;
            return result;
        }

        /// <summary>
        /// Releases a COM object once; managed objects (no COM behind them) are left to the garbage collector.
        /// </summary>
        public static void ReleaseComObject(this object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
        }

        /// <summary>
        /// Releases all references to a COM object; managed objects are left to the garbage collector.
        /// </summary>
        public static void FinalReleaseComObject(this object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.FinalReleaseComObject(comObject);
        }

        #endregion
    }
}
