// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IGeometryBridge
    {
        void ReplaceSegments(ISegmentCollection target, int index, int goingAway, ref ISegment[] newSegments);
    }
}
