// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Location
{
    public interface IRouteEventSourceName
    {
        IRouteLocatorName RouteLocatorName { get; set; }
        ESRI.ArcGIS.esriSystem.IName EventTableName { get; set; }
        IRouteEventProperties EventProperties { get; set; }
    }
}
