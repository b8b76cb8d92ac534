// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Location
{
    /// <summary>
    /// Names an event layer placed on routes: the route locator, the event table and how the
    /// events are read. Building the located features (dynamic segmentation) is the host's own
    /// engine, which the stand-in does not have, so opening the name fails.
    /// </summary>
    public class RouteEventSourceNameClass : IRouteEventSourceName, IName
    {
        public IRouteLocatorName RouteLocatorName { get; set; }
        public IName EventTableName { get; set; }
        public IRouteEventProperties EventProperties { get; set; }
        public string NameString { get; set; }

        public object Open()
        {
            throw new System.Runtime.InteropServices.COMException("Route event sources cannot be opened: the stand-in has no dynamic segmentation engine.", unchecked((int)0x80004001));
        }
    }
}
