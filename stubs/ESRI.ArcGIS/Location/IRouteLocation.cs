// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
namespace ESRI.ArcGIS.Location
{
    public interface IRouteLocation
    {
        object RouteID { get; set; }
        esriUnits MeasureUnit { get; set; }
        double LateralOffset { get; set; }
    }
}
