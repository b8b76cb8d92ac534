// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
namespace ESRI.ArcGIS.Location
{
    /// <summary>
    /// A point location on a route: route id, measure, lateral offset and measure unit.
    /// </summary>
    public class RouteMeasurePointLocationClass : IRouteMeasurePointLocation, IRouteLocation2
    {
        public object RouteID { get; set; }
        public esriUnits MeasureUnit { get; set; }
        public double LateralOffset { get; set; }
        public bool MDirectionOffsetting { get; set; }
        public double Measure { get; set; }
    }
}
