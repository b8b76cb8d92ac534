// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.Location
{
    public interface IRouteLayerExtension
    {
        IRouteLocatorName get_RouteLocatorName(IFeatureLayer featureLayer);
    }
}
