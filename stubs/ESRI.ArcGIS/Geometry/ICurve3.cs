// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ICurve3 : ICurve
    {
        void QueryPointsAndDistances(esriSegmentExtension extension, double searchRadius, IPoint inPoint, bool asRatio, ref double distanceAlongCurve, out IEnumPointAndDistance pointsAndDistances);
    }
}
