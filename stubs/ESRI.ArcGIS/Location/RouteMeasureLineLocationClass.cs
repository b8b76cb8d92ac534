// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
namespace ESRI.ArcGIS.Location
{
    /// <summary>
    /// A line location on a route: route id, from and to measures, lateral offset and measure unit.
    /// </summary>
    public class RouteMeasureLineLocationClass : IRouteMeasureLineLocation, IRouteLocation2
    {
        public object RouteID { get; set; }
        public esriUnits MeasureUnit { get; set; }
        public double LateralOffset { get; set; }
        public bool MDirectionOffsetting { get; set; }
        public double FromMeasure { get; set; }
        public double ToMeasure { get; set; }
    }
}
