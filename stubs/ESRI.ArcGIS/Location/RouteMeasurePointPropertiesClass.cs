// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Location
{
    /// <summary>How point events are read: the route id and measure fields and placement options.</summary>
    public class RouteMeasurePointPropertiesClass : IRouteMeasurePointProperties2, IRouteEventProperties2
    {
        public string EventRouteIDFieldName { get; set; }
        public esriUnits EventMeasureUnit { get; set; }
        public bool AddErrorField { get; set; }
        public string ErrorFieldName { get; set; } = "LOC_ERROR";
        public string LateralOffsetFieldName { get; set; }
        public bool MDirectionOffsetting { get; set; }
        public string MeasureFieldName { get; set; }
        public bool AsPointFeature { get; set; }
    }
}
