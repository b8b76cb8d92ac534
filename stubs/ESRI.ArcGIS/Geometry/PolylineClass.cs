// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// A polyline kept as parts of vertices; its segments are the straight lines between
    /// consecutive vertices of a part.
    /// </summary>
    public partial class PolylineClass : GeometryBase, IPolyline, ISegmentCollection, IPointCollection, ITopologicalOperator2
    {
        protected readonly List<List<IPoint>> Parts = new List<List<IPoint>>();

        public override esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryPolyline; }
        }

        public override bool IsEmpty
        {
            get { return PointCount == 0; }
        }

        public override void SetEmpty()
        {
            Parts.Clear();
        }

        private IEnumerable<IPoint> Vertices
        {
            get { return Parts.SelectMany(p => p); }
        }

        public int PointCount
        {
            get { return Parts.Sum(p => p.Count); }
        }

        public IPoint get_Point(int index)
        {
            return Vertices.ElementAt(index);
        }

        public IndexedProperty<int, IPoint> Point
        {
            get { return new IndexedProperty<int, IPoint>(get_Point, UpdatePoint); }
        }

        /// <summary>Replaces the vertex at the index (counted over all parts) with a copy of the point.</summary>
        public void UpdatePoint(int index, IPoint inPoint)
        {
            foreach (List<IPoint> part in Parts)
            {
                if (index < part.Count)
                {
                    part[index] = (IPoint)((IClone)inPoint).Clone();
                    return;
                }
                index -= part.Count;
            }
            throw new System.ArgumentOutOfRangeException("index");
        }

        /// <summary>Adds a vertex at the end of the last part (a new part when there is none).</summary>
        public void AddPoint(IPoint inPoint, ref object before, ref object after)
        {
            if (Parts.Count == 0)
                Parts.Add(new List<IPoint>());
            Parts[Parts.Count - 1].Add((IPoint)((IClone)inPoint).Clone());
        }

        private IEnumerable<ISegment> Segments
        {
            get
            {
                foreach (List<IPoint> part in Parts)
                {
                    for (int i = 1; i < part.Count; i++)
                    {
                        // The segment shares the polyline's vertices, so edits through it reach the polyline.
                        yield return new LineClass(part[i - 1], part[i]) { SpatialReference = SpatialReference };
                    }
                }
            }
        }

        public int SegmentCount
        {
            get { return Parts.Sum(p => System.Math.Max(0, p.Count - 1)); }
        }

        public ISegment get_Segment(int index)
        {
            return Segments.ElementAt(index);
        }

        public IndexedProperty<int, ISegment> Segment
        {
            get { return new IndexedProperty<int, ISegment>(get_Segment); }
        }

        /// <summary>
        /// Replaces goingAway segments from the index (counted over all parts) with the given
        /// segments; the polyline's vertices are rebuilt from the resulting segment sequence.
        /// </summary>
        public void ReplaceSegmentCollection(int index, int goingAway, ISegmentCollection newSegments)
        {
            List<ISegment> segments = Segments.ToList();
            segments.RemoveRange(index, goingAway);
            List<ISegment> inserted = new List<ISegment>();
            for (int i = 0; i < newSegments.SegmentCount; i++)
                inserted.Add(newSegments.get_Segment(i));
            segments.InsertRange(index, inserted);
            Parts.Clear();
            object missing = System.Type.Missing;
            foreach (ISegment segment in segments)
                AddSegment(segment, ref missing, ref missing);
        }

        /// <summary>Segments are read from the vertices each time, so there is nothing to refresh.</summary>
        public void SegmentsChanged()
        {
        }

        /// <summary>
        /// A segment that starts where the last part ends continues that part; any other starts a
        /// new part.
        /// </summary>
        public void AddSegment(ISegment inSegment, ref object before, ref object after)
        {
            IPoint from = inSegment.FromPoint;
            List<IPoint> last = Parts.LastOrDefault();
            if (last == null || last.Count == 0 || last[last.Count - 1].X != from.X || last[last.Count - 1].Y != from.Y)
            {
                last = new List<IPoint> { from };
                Parts.Add(last);
            }
            last.Add(inSegment.ToPoint);
        }

        public double Length
        {
            get { return Segments.Sum(s => s.Length); }
        }

        public IPoint FromPoint
        {
            get { return IsEmpty ? new PointClass() : (IPoint)((IClone)Parts[0][0]).Clone(); }
            set { Parts[0][0] = (IPoint)((IClone)value).Clone(); }
        }

        public IPoint ToPoint
        {
            get
            {
                if (IsEmpty)
                    return new PointClass();
                List<IPoint> last = Parts[Parts.Count - 1];
                return (IPoint)((IClone)last[last.Count - 1]).Clone();
            }
            set
            {
                List<IPoint> last = Parts[Parts.Count - 1];
                last[last.Count - 1] = (IPoint)((IClone)value).Clone();
            }
        }

        public bool IsClosed
        {
            get
            {
                IPoint from = FromPoint, to = ToPoint;
                return !IsEmpty && from.X == to.X && from.Y == to.Y;
            }
        }

        public void ReverseOrientation()
        {
            Parts.Reverse();
            foreach (List<IPoint> part in Parts)
                part.Reverse();
        }

        public override IClone Clone()
        {
            PolylineClass copy = (PolylineClass)System.Activator.CreateInstance(GetType());
            copy.SpatialReference = SpatialReference;
            copy.CopyAwareness(this);
            foreach (List<IPoint> part in Parts)
                copy.Parts.Add(part.Select(p => (IPoint)((IClone)p).Clone()).ToList());
            return copy;
        }

        public void AddSegment(ISegment inSegment)
        {
            object missing = System.Type.Missing;
            AddSegment(inSegment, ref missing, ref missing);
        }

        /// <summary>The stand-in's polylines are made of straight segments only.</summary>
        public void HasNonLinearSegments(ref bool nonLinearSegments)
        {
            nonLinearSegments = false;
        }

        public void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide)
        {
            List<IPoint[]> segments = new List<IPoint[]>();
            foreach (List<IPoint> part in Parts)
                for (int i = 1; i < part.Count; i++)
                    segments.Add(new[] { part[i - 1], part[i] });
            QueryPointAndDistance(segments, inPoint, asRatio, outPoint, ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide);
        }

        private bool _isKnownSimple;

        /// <summary>Set by Simplify; cleared by the caller to force a new check.</summary>
        public bool IsKnownSimple
        {
            get { return _isKnownSimple; }
            set { _isKnownSimple = value; }
        }

        /// <summary>Simple when no part repeats a vertex in a row and every part has a segment.</summary>
        public bool IsSimple
        {
            get
            {
                foreach (List<IPoint> part in Parts)
                {
                    if (part.Count < 2)
                        return false;
                    for (int i = 1; i < part.Count; i++)
                        if (part[i].X == part[i - 1].X && part[i].Y == part[i - 1].Y)
                            return false;
                }
                return true;
            }
        }

        /// <summary>Drops repeated vertices in a row and parts left without a segment.</summary>
        public void Simplify()
        {
            foreach (List<IPoint> part in Parts)
                for (int i = part.Count - 1; i > 0; i--)
                    if (part[i].X == part[i - 1].X && part[i].Y == part[i - 1].Y)
                        part.RemoveAt(i);
            Parts.RemoveAll(p => p.Count < 2);
            _isKnownSimple = true;
        }

        /// <summary>The stand-in cannot build polygons around lines.</summary>
        public IGeometry Buffer(double distance)
        {
            throw new System.NotSupportedException("Buffering polylines is not available in the stand-in.");
        }

        /// <summary>Replaces this polyline with all the parts of the given polylines.</summary>
        public void ConstructUnion(IEnumGeometry geometries)
        {
            Parts.Clear();
            geometries.Reset();
            for (IGeometry geometry = geometries.Next(); geometry != null; geometry = geometries.Next())
            {
                PolylineClass polyline = geometry as PolylineClass;
                if (polyline == null)
                    continue;
                if (SpatialReference == null)
                    SpatialReference = polyline.SpatialReference;
                foreach (List<IPoint> part in polyline.Parts)
                    Parts.Add(part.Select(p => (IPoint)((IClone)p).Clone()).ToList());
            }
            _isKnownSimple = false;
        }
    }
}
