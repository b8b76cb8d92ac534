// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// What paths and polygons share with polylines: their vertices sit in an inner polyline, which
    /// does the curve, segment and point work.
    /// </summary>
    public abstract class PolycurveView : GeometryBase
    {
        internal PolylineClass Line;

        protected PolycurveView(List<IPoint> vertices, ISpatialReference spatialReference)
        {
            Line = PolylineClass.Over(vertices, spatialReference);
            SpatialReference = spatialReference;
        }

        /// <summary>Called after every change of the vertices.</summary>
        protected virtual void Changed()
        {
        }

        internal IEnumerable<IPoint> Vertices
        {
            get
            {
                foreach (List<IPoint> part in Line.PartLists)
                    foreach (IPoint point in part)
                        yield return point;
            }
        }

        public override bool IsEmpty
        {
            get { return Line.IsEmpty; }
        }

        public override void SetEmpty()
        {
            foreach (List<IPoint> part in Line.PartLists)
                part.Clear();
            Changed();
        }

        public double Length { get { return Line.Length; } }
        public IPoint FromPoint { get { return Line.FromPoint; } set { Line.FromPoint = value; } }
        public IPoint ToPoint { get { return Line.ToPoint; } set { Line.ToPoint = value; } }
        public bool IsClosed { get { return Line.IsClosed; } }
        public void ReverseOrientation() { Line.ReverseOrientation(); Changed(); }
        public void QueryPoint(esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint) { Line.QueryPoint(extension, distanceAlongCurve, asRatio, outPoint); }
        public void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide) { Line.QueryPointAndDistance(extension, inPoint, asRatio, outPoint, ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide); }
        public void QueryFromPoint(IPoint from) { Line.QueryFromPoint(from); }
        public void QueryToPoint(IPoint to) { Line.QueryToPoint(to); }
        public void SplitAtPoint(IPoint splitPoint, bool projectOnto, bool createPart, out bool splitHappened, out int newPartIndex, out int newSegmentIndex) { Line.SplitAtPoint(splitPoint, projectOnto, createPart, out splitHappened, out newPartIndex, out newSegmentIndex); Changed(); }

        public int SegmentCount { get { return Line.SegmentCount; } }
        public ISegment get_Segment(int index) { return Line.get_Segment(index); }
        public IndexedProperty<int, ISegment> Segment { get { return new IndexedProperty<int, ISegment>(get_Segment); } }
        public void ReplaceSegmentCollection(int index, int goingAway, ISegmentCollection newSegments) { Line.ReplaceSegmentCollection(index, goingAway, newSegments); Changed(); }
        /// <summary>
        /// Does nothing in this stub, while in ArcObjects it tells the geometry that its segments
        /// were edited directly.
        /// </summary>
        public void SegmentsChanged() { }
        public void AddSegment(ISegment inSegment) { Line.AddSegment(inSegment); Changed(); }
        public void AddSegment(ISegment inSegment, ref object before, ref object after) { Line.AddSegment(inSegment, ref before, ref after); Changed(); }
        /// <summary>
        /// Always reports false in this stub, unlike ArcObjects, which reports true when any
        /// segment is a curve.
        /// </summary>
        public void HasNonLinearSegments(ref bool nonLinearSegments) { nonLinearSegments = false; }
        public void AddSegmentCollection(ISegmentCollection segments) { Line.AddSegmentCollection(segments); Changed(); }
        public void InsertSegmentCollection(int index, ISegmentCollection newSegments) { Line.InsertSegmentCollection(index, newSegments); Changed(); }
        public void RemoveSegments(int index, int count, bool closeGap) { Line.RemoveSegments(index, count, closeGap); Changed(); }
        public void SetRectangle(IEnvelope inEnvelope) { Line.SetRectangle(inEnvelope); Changed(); }
        public IEnumSegment EnumSegments { get { return Line.EnumSegments; } }

        public int PointCount { get { return Line.PointCount; } }
        public IPoint get_Point(int index) { return Line.get_Point(index); }
        public IndexedProperty<int, IPoint> Point { get { return new IndexedProperty<int, IPoint>(get_Point, UpdatePoint); } }
        public void UpdatePoint(int index, IPoint inPoint) { Line.UpdatePoint(index, inPoint); }
        public void AddPoint(IPoint inPoint, ref object before, ref object after) { Line.AddPoint(inPoint, ref before, ref after); Changed(); }
        public void QueryPoint(int index, IPoint outPoint) { Line.QueryPoint(index, outPoint); }
        public void RemovePoints(int index, int count) { Line.RemovePoints(index, count); Changed(); }
        public void ReplacePoints(int index, int comingIn, int goingAway, ref IPoint newPoints) { Line.ReplacePoints(index, comingIn, goingAway, ref newPoints); Changed(); }
        public IEnumVertex EnumVertices { get { return Line.EnumVertices; } }
        public void QueryWKSPoints(int index, int count, out WKSPoint pointStructures) { Line.QueryWKSPoints(index, count, out pointStructures); }
        public void QueryWKSPointZs(int index, int count, out WKSPointZ pointStructures) { Line.QueryWKSPointZs(index, count, out pointStructures); }
        internal void SetWKSPoints(WKSPoint[] points) { Line.SetWKSPoints(points); Changed(); }

        public bool MAware { get { return Line.MAware; } set { Line.MAware = value; } }
        public bool MSimple { get { return Line.MSimple; } }
        public void DropMs() { Line.DropMs(); }
        public bool ZAware { get { return Line.ZAware; } set { Line.ZAware = value; } }
        public bool ZSimple { get { return Line.ZSimple; } }
        public void DropZs() { Line.DropZs(); }
        public double Length3D { get { return Line.Length3D; } }

        public override IEnvelope Envelope
        {
            get
            {
                IEnvelope envelope = Line.Envelope;
                envelope.SpatialReference = SpatialReference;
                return envelope;
            }
        }

        public override void Project(ISpatialReference newReferenceSystem)
        {
            base.Project(newReferenceSystem);
            Line.SpatialReference = newReferenceSystem;
        }

        /// <summary>A deep copy of the vertices (not shared with anything).</summary>
        public override IClone Clone()
        {
            PolycurveView copy = (PolycurveView)MemberwiseClone();
            copy.Line = (PolylineClass)Line.Clone();
            return copy;
        }
    }
}
