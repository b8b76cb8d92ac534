/*
 * Extension methods that write values, spatial references, geometries and field definitions into
 * ArcObjects JSON objects. Null, NaN and infinite values become JSON nulls. ToJsonArray builds on
 * ToJson for a field, which in turn builds on ToJsonField.
 */
using System;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class JsonExtensionMethods
    {
        public static void AddDateEx(this IJSONObject jsonObj, string name, DateTime? dateTime)
        {
            if (!dateTime.HasValue)
            {
                jsonObj.AddNull(name);
                return;
            }

            jsonObj.AddDate(name, dateTime.Value);
        }

        /// <summary>
        /// With no precision, the double is added as is. Otherwise AddDoubleEx rounds the output to
        /// the given precision.
        /// </summary>
        public static void AddDoubleEx2(this IJSONObject jsonObj, string name, double? value, int? precision = null)
        {
            if (!value.HasValue || value.Value.IsNaNOrInfinity())
            {
                jsonObj.AddNull(name);
                return;
            }

            if (!precision.HasValue)
            {
                jsonObj.AddDouble(name, value.Value);
                return;
            }

            jsonObj.AddDoubleEx(name, value.Value, precision.Value);
        }

        /// <summary>
        /// Prefers a "wkid" entry when the factory code is positive, otherwise a "wkt" export.
        /// Returns null for a null or unknown system, or when neither form is available.
        /// </summary>
        public static IJSONObject ToJson(this ISpatialReference sr)
        {
            IJSONObject jsonObj = null;

            if (sr is object && !(sr is IUnknownCoordinateSystem))
            {
                if (sr.FactoryCode > 0)
                {
                    jsonObj = new JSONObjectClass();
                    jsonObj.AddLong("wkid", sr.FactoryCode);
                }
                else if (sr is IESRISpatialReferenceGEN)
                {
                    var esriSR = (IESRISpatialReferenceGEN)sr;
                    string wkt;
                    esriSR.ExportToESRISpatialReference(out wkt, out _);
                    if (!string.IsNullOrEmpty(wkt))
                    {
                        jsonObj = new JSONObjectClass();
                        jsonObj.AddString("wkt", wkt);
                    }
                }
            }

            return jsonObj;
        }

        /// <summary>
        /// A null geometry gives the text "null". The spatial reference is left out unless
        /// requested, since the option is inverted into SkipSpatialRef. The writer's buffer is
        /// decoded as UTF-8.
        /// </summary>
        public static string ToJsonString(this IGeometry geom, bool includeSpatialRef = false)
        {
            if (geom is null)
                return "null";

            IJSONWriter jsonWriter = new JSONWriterClass();
            jsonWriter.WriteToString();

            IPropertySet opts = new PropertySetClass();
            opts.SetProperty("SkipSpatialRef", !includeSpatialRef);

            var geomSerializer = new JSONSerializerGdbClass();
            ((IJSONSerializer)geomSerializer).InitSerializer(jsonWriter, opts);
            ((IExternalSerializerGdb)geomSerializer).WriteGeometry(null, geom);

            var jsonBytes = jsonWriter.GetStringBuffer();
            return Encoding.UTF8.GetString(jsonBytes);
        }

        public static IJSONArray ToJsonArray(this IFields fields)
        {
            if (fields is null)
                return null;

            IJSONArray jsonArray = new JSONArrayClass();
            for (int i = 0, n = fields.FieldCount; i < n; i++)
            {
                var field = fields.Field[i];
                jsonArray.AddJSONObject(field.ToJson());
            }

            return jsonArray;
        }

        public static IJSONObject ToJson(this IField field)
        {
            return field is null ? null : ToJsonField(field.Name, field.Type, field.AliasName, field.Length);
        }

        /// <summary>
        /// The type is written as the enum name, and the alias defaults to the name. Length is
        /// emitted only for string, date, GUID, GlobalID and XML types, and only when it is
        /// positive.
        /// </summary>
        public static IJSONObject ToJsonField(this string name, esriFieldType type, string alias = null, int length = 0)
        {
            IJSONObject jsonObj = new JSONObjectClass();
            jsonObj.AddString("name", name);
            jsonObj.AddString("type", type.ToString());
            jsonObj.AddString("alias", alias ?? name);

            if ((type == esriFieldType.esriFieldTypeString) ||
                (type == esriFieldType.esriFieldTypeDate) ||
                (type == esriFieldType.esriFieldTypeGlobalID) ||
                (type == esriFieldType.esriFieldTypeGUID) ||
                (type == esriFieldType.esriFieldTypeXML))
            {
                if (length > 0)
                    jsonObj.AddLong("length", length);
            }

            return jsonObj;
        }
    }
}
