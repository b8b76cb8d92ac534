// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// The fields of a route event table: its text is "routeIdField type fromMeasureField
    /// [toMeasureField]" separated by spaces, with type POINT or LINE (a point's measure field is
    /// the from-measure field).
    /// </summary>
    public class GPRouteMeasureEventPropertiesClass : GPValueBase, IGPRouteMeasureEventProperties
    {
        public string RouteIDFieldName { get; set; }
        public string Type { get; set; }
        public string FromMeasureFieldName { get; set; }
        public string ToMeasureFieldName { get; set; }

        public override IGPDataType DataType
        {
            get { return new GPRouteMeasureEventPropertiesTypeClass(); }
        }

        public override bool IsEmpty()
        {
            return string.IsNullOrEmpty(RouteIDFieldName);
        }

        public override string GetAsText()
        {
            if (IsEmpty()) return string.Empty;
            string text = RouteIDFieldName + " " + (Type ?? "LINE") + " " + FromMeasureFieldName;
            return string.IsNullOrEmpty(ToMeasureFieldName) ? text : text + " " + ToMeasureFieldName;
        }

        public override void Empty()
        {
            RouteIDFieldName = FromMeasureFieldName = ToMeasureFieldName = null;
        }

        protected override bool Parse(string text)
        {
            var parts = text.Split(new[] { ' ', ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3) return false;
            string type = parts[1].ToUpperInvariant();
            if (type != "POINT" && type != "LINE") return false;
            RouteIDFieldName = parts[0];
            Type = type;
            FromMeasureFieldName = parts[2];
            ToMeasureFieldName = parts.Length > 3 ? parts[3] : null;
            return true;
        }
    }
}
