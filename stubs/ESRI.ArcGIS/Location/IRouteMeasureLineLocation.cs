// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Location
{
    public interface IRouteMeasureLineLocation : IRouteLocation
    {
        double FromMeasure { get; set; }
        double ToMeasure { get; set; }
    }
}
