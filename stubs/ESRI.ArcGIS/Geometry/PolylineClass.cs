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
    public class PolylineClass : GeometryBase, IPolyline, ISegmentCollection, IPointCollection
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
                        LineClass line = new LineClass { SpatialReference = SpatialReference };
                        line.PutCoords(part[i - 1], part[i]);
                        yield return line;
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
            foreach (List<IPoint> part in Parts)
                copy.Parts.Add(part.Select(p => (IPoint)((IClone)p).Clone()).ToList());
            return copy;
        }
    }
}
