// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Location
{
    public interface IRouteLocator2 : IRouteLocator
    {
        IEnumRouteIdentifyResult Identify(ESRI.ArcGIS.Geometry.IEnvelope searchEnvelope, string whereClause);
    }
}
