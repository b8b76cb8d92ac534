// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ICurve3D
    {
        double Length3D { get; }
        void QueryPoint3D(esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint);
        void QueryPointAndDistance3D(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve);
    }
}
