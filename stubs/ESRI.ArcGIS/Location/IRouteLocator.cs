// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Location
{

    public interface IRouteLocator
    {
        IFeatureClass RouteFeatureClass { get; }
        string RouteIDFieldName { get; }
        string RouteWhereClause { get; set; }
    }
}
