// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Location
{
    /// <summary>How line events are read: the route id, from and to measure fields and placement options.</summary>
    public class RouteMeasureLinePropertiesClass : IRouteMeasureLineProperties, IRouteEventProperties2
    {
        public string EventRouteIDFieldName { get; set; }
        public esriUnits EventMeasureUnit { get; set; }
        public bool AddErrorField { get; set; }
        public string ErrorFieldName { get; set; } = "LOC_ERROR";
        public string LateralOffsetFieldName { get; set; }
        public bool MDirectionOffsetting { get; set; }
        public string FromMeasureFieldName { get; set; }
        public string ToMeasureFieldName { get; set; }
    }
}
