// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ISegmentCollection
    {
        int SegmentCount { get; }
        ISegment get_Segment(int index);
        void AddSegment(ISegment inSegment, ref object before, ref object after);
    }
}
