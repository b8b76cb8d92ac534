// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IProximityOperator
    {
        double ReturnDistance(IGeometry other);
        IPoint ReturnNearestPoint(IPoint inPoint, esriSegmentExtension extension);
    }
}
