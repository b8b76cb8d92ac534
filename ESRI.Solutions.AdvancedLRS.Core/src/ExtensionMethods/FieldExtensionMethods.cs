/*
 * Helpers that look up, classify and size geodatabase fields and add or remove them from schemas.
 * FieldIndex tries the stored name first and then the alias, and the string overloads of FieldType
 * and IsStringFieldType build on that lookup. GetField and Canonicalize match stored names only.
 * Every lookup returns -1, null or Undefined instead of throwing when its input is null or blank.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class FieldExtensionMethods
    {
        /// <summary>
        /// Returns -1 for null fields or a blank name. Otherwise it tries the stored name and then
        /// the alias, so a name that matches neither gives FindFieldByAliasName's not-found result.
        /// </summary>
        public static int FieldIndex(this IFields fields, string fieldName)
        {
            if (fields is null || string.IsNullOrWhiteSpace(fieldName))
                return -1;

            var i = fields.FindField(fieldName);
            return i >= 0 ? i : fields.FindFieldByAliasName(fieldName);
        }

        /// <summary>
        /// Because the lookup goes through FieldIndex, an alias is accepted here as well as a
        /// stored name.
        /// </summary>
        internal static IdFieldType FieldType(this IFields fields, string fieldName)
        {
            var idx = FieldIndex(fields, fieldName);
            return idx == -1 ? IdFieldType.Undefined : FieldType(fields, idx);
        }

        /// <summary>
        /// Groups the field type into four classes. Any type not listed below, such as string, XML,
        /// blob or geometry, falls to String. An index out of range gives Undefined.
        /// </summary>
        internal static IdFieldType FieldType(this IFields fields, int fieldIndex)
        {
            if (fieldIndex < 0 || fieldIndex >= fields.FieldCount)
                return IdFieldType.Undefined;

            switch (fields.Field[fieldIndex].Type)
            {
                case esriFieldType.esriFieldTypeGUID:
                case esriFieldType.esriFieldTypeGlobalID:
                    return IdFieldType.GUID;
                case esriFieldType.esriFieldTypeSingle:
                case esriFieldType.esriFieldTypeDouble:
                case esriFieldType.esriFieldTypeInteger:
                case esriFieldType.esriFieldTypeSmallInteger:
                case esriFieldType.esriFieldTypeOID:
                    return IdFieldType.Numeric;
                case esriFieldType.esriFieldTypeDate:
                    return IdFieldType.Date;
                default:
                    return IdFieldType.String;
            }
        }

        /// <summary>
        /// GUID and GlobalID fields count as string-like here. An unresolved name gives Undefined
        /// and so returns false.
        /// </summary>
        public static bool IsStringFieldType(this IFields fields, string fieldName)
        {
            if (fields is null || string.IsNullOrWhiteSpace(fieldName))
                return false;

            var type = FieldType(fields, fieldName);
            return type == IdFieldType.GUID || type == IdFieldType.String;
        }

        /// <summary>
        /// Replaces the caller's spelling with the field's stored Name when FindField resolves it.
        /// Aliases are not tried. An unmatched name comes back unchanged, and an empty name gives
        /// null.
        /// </summary>
        public static string Canonicalize(this IFields fields, string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return null;

            if (fields != null)
            {
                var idx = fields.FindField(fieldName);
                if (idx != -1)
                    fieldName = fields.Field[idx]. Name;
            }

            return fieldName;
        }

        /// <summary>
        /// Holds an exclusive schema lock while adding each field in order. The finally block drops
        /// it back to shared even when AddField throws partway, so fields added before the failure
        /// stay in the class.
        /// </summary>
        public static void AddFields(this IFeatureClass featureClass, IFields fields)
        {
            var lock1 = (ISchemaLock)featureClass;

            try
            {
                lock1.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);

                for (var i = 0; i < fields.FieldCount; i++)
                {
                    var field = fields.Field[i];

                    featureClass.AddField(field);
                }
            }
            finally
            {
                lock1.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
            }
        }

        /// <summary>
        /// The field is found by name or alias through FieldIndex. A blank or unknown name deletes
        /// nothing.
        /// </summary>
        internal static void DeleteField(this IFieldsEdit fieldsEdit, string fieldName)
        {
            if (!string.IsNullOrWhiteSpace(fieldName))
            {
                int index = FieldIndex(fieldsEdit, fieldName);
                if (index > -1)
                    fieldsEdit.DeleteField(fieldsEdit.Field[index]);
            }
        }

        /// <summary>
        /// Returns a character width per type. Floating types use precision plus one, so a Double
        /// with precision 10 gives 11, and a precision of 0 falls back to 7 or 16. Integer types
        /// use the precision itself, or 5 or 10 when it is 0. GUID and GlobalID fields are fixed at
        /// 38. All other types report the field's Length.
        /// </summary>
        public static int FieldLength(this IField field)
        {
            if (field is null)
                return 0;

            switch (field.Type)
            {
                case esriFieldType.esriFieldTypeSingle:
                    return field.Precision == 0 ? 7 : field.Precision + 1;
                case esriFieldType.esriFieldTypeDouble:
                    return field.Precision == 0 ? 16 : field.Precision + 1;
                case esriFieldType.esriFieldTypeGUID:
                case esriFieldType.esriFieldTypeGlobalID:
                    return 38;
                case esriFieldType.esriFieldTypeSmallInteger:
                    return field.Precision == 0 ? 5 : field.Precision;
                case esriFieldType.esriFieldTypeInteger:
                case esriFieldType.esriFieldTypeOID:
                    return field.Precision == 0 ? 10 : field.Precision;
                default:
                    return field.Length;
            }
        }

        /// <summary>
        /// Maps a field type to its display text from the project resources. Any type not listed
        /// returns null.
        /// </summary>
        public static string FieldTypeToString(this esriFieldType fieldType)
        {
            switch (fieldType)
            {
                case esriFieldType.esriFieldTypeSmallInteger:
                    return Resources.ShortInteger;
                case esriFieldType.esriFieldTypeInteger:
                    return Resources.Integer;
                case esriFieldType.esriFieldTypeSingle:
                    return Resources.SinglePrecisionNumber;
                case esriFieldType.esriFieldTypeDouble:
                    return Resources.DoublePrecisionNumber;
                case esriFieldType.esriFieldTypeString:
                    return Resources.String;
                case esriFieldType.esriFieldTypeDate:
                    return Resources.Date;
                case esriFieldType.esriFieldTypeOID:
                    return Resources.ObjectIdentifierInteger;
                case esriFieldType.esriFieldTypeGeometry:
                    return Resources.Geometry;
                case esriFieldType.esriFieldTypeBlob:
                    return Resources.BinaryLargeObject;
                case esriFieldType.esriFieldTypeRaster:
                    return Resources.Raster;
                case esriFieldType.esriFieldTypeGUID:
                    return Resources.GloballyUniqueIdentifier;
                case esriFieldType.esriFieldTypeGlobalID:
                    return Resources.EsriGlobalID;
                case esriFieldType.esriFieldTypeXML:
                    return Resources.XMLDocument;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unlike FieldIndex, this matches the stored name only, so an alias returns null.
        /// </summary>
        public static IField GetField(this IFields fields, string fieldName)
        {
            if (fields is null || string.IsNullOrEmpty(fieldName))
                return null;

            var index = fields.FindField(fieldName);
            if (index < 0)
                return null;

            return fields.get_Field(index);
        }

        /// <summary>
        /// Returns the first geometry field in field order, or null if there is none.
        /// </summary>
        public static IField FindGeometryField(this IFields fields)
        {
            if (fields is null)
                return null;

            for (int i = 0, n = fields.FieldCount; i < n; i++)
            {
                var field = fields.Field[i];
                if (field.Type == esriFieldType.esriFieldTypeGeometry)
                    return field;
            }

            return null;
        }

        /// <summary>
        /// A null text on a nullable field passes at once. On a non-nullable field, null fails both
        /// integer parses and reaches CheckValue for other types. Integer text must parse to the
        /// exact width, so "70000" fails for a small integer before CheckValue is called. Every
        /// other type, including double and date, hands the raw string to CheckValue.
        /// </summary>
        public static bool CheckFieldValue(this IField field, string textValue)
        {
            if (field is null)
                return false;

            if (textValue is null && field.IsNullable)
                return true;

            switch (field.Type)
            {
                case esriFieldType.esriFieldTypeSmallInteger:
                    if (short.TryParse(textValue, out var shortVal) && field.CheckValue(shortVal))
                        return true;

                    break;
                case esriFieldType.esriFieldTypeInteger:
                    if (int.TryParse(textValue, out var intVal) && field.CheckValue(intVal))
                        return true;

                    break;
                default:
                    if (field.CheckValue(textValue))
                        return true;

                    break;
            }

            return false;
        }
    }
}
