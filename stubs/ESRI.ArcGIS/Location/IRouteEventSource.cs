// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Location
{
    public interface IRouteEventSource
    {
        IRouteEventProperties EventProperties { get; }
        ESRI.ArcGIS.Geodatabase.ITable EventTable { get; }
        IRouteLocator RouteLocator { get; }
    }
}
