// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ISegmentCollection
    {
        int SegmentCount { get; }
        ISegment get_Segment(int index);
        IndexedProperty<int, ISegment> Segment { get; }
        void ReplaceSegmentCollection(int index, int goingAway, ISegmentCollection newSegments);
        void SegmentsChanged();
        void AddSegment(ISegment inSegment);
        void HasNonLinearSegments(ref bool nonLinearSegments);
        void AddSegment(ISegment inSegment, ref object before, ref object after);
        void AddSegmentCollection(ISegmentCollection segments);
        void InsertSegmentCollection(int index, ISegmentCollection newSegments);
        void RemoveSegments(int index, int count, bool closeGap);
        void SetRectangle(IEnvelope inEnvelope);
        IEnumSegment EnumSegments { get; }
    }
}
