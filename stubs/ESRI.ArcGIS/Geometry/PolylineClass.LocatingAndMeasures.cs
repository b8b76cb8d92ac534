// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// Locating, measures (M), heights (Z), parts and segments of the stand-in's polylines: distances
    /// run along the parts one after another (the gaps between parts do not count), and M and Z are
    /// interpolated linearly along each straight segment.
    /// </summary>
    public partial class PolylineClass : Polyline, IPolyline6, IPolycurve3, IPointCollection4, IGeometryCollection, IMAware, IZAware,
        IMSegmentation4, IZ2, IHitTest, ICurve3, ICurve3D
    {
        private bool _mAware, _zAware;

        /// <summary>A polyline whose only part is the given vertex list (shared, not copied).</summary>
        internal static PolylineClass Over(List<IPoint> part, ISpatialReference spatialReference)
        {
            PolylineClass line = new PolylineClass { SpatialReference = spatialReference };
            line.Parts.Add(part);
            return line;
        }

        internal List<List<IPoint>> PartLists
        {
            get { return Parts; }
        }

        /// <summary>Puts all vertices back into the one shared list (parts joined end to start).</summary>
        internal void JoinInto(List<IPoint> shared)
        {
            if (Parts.Count == 1 && ReferenceEquals(Parts[0], shared))
                return;
            List<IPoint> all = new List<IPoint>();
            foreach (List<IPoint> part in Parts)
                foreach (IPoint point in part)
                    if (all.Count == 0 || !ReferenceEquals(point, all[all.Count - 1]) && (point.X != all[all.Count - 1].X || point.Y != all[all.Count - 1].Y || part.IndexOf(point) > 0))
                        all.Add(point);
            shared.Clear();
            shared.AddRange(all);
            Parts.Clear();
            Parts.Add(shared);
        }

        private void CopyAwareness(PolylineClass other)
        {
            _mAware = other._mAware;
            _zAware = other._zAware;
        }

        /// <summary>A segment of a part: its vertices and where it starts along the curve.</summary>
        private struct Seg
        {
            public int Part, Index;
            public IPoint A, B;
            public double Start, Length;
        }

        private List<Seg> SegList(bool use3D = false)
        {
            List<Seg> list = new List<Seg>();
            double start = 0;
            for (int p = 0; p < Parts.Count; p++)
            {
                List<IPoint> part = Parts[p];
                for (int i = 1; i < part.Count; i++)
                {
                    double length = use3D ? CurveMath.Distance3D(part[i - 1], part[i]) : CurveMath.Distance(part[i - 1], part[i]);
                    list.Add(new Seg { Part = p, Index = i - 1, A = part[i - 1], B = part[i], Start = start, Length = length });
                    start += length;
                }
            }
            return list;
        }

        private double Tolerance
        {
            get { return CurveMath.Tolerance(SpatialReference); }
        }

        private PolylineClass NewOfSameKind()
        {
            PolylineClass result = (PolylineClass)Activator.CreateInstance(GetType());
            result.SpatialReference = SpatialReference;
            result.CopyAwareness(this);
            return result;
        }

        /// <summary>The segment and ratio at a distance along the curve (clamped unless extended).</summary>
        private bool Locate(List<Seg> segs, double distance, esriSegmentExtension extension, out Seg seg, out double t)
        {
            seg = default(Seg);
            t = 0;
            if (segs.Count == 0)
                return false;
            double total = segs[segs.Count - 1].Start + segs[segs.Count - 1].Length;
            if (distance <= 0)
            {
                seg = segs[0];
                t = distance < 0 && (extension & esriSegmentExtension.esriExtendTangentAtFrom) != 0 && seg.Length > 0 ? distance / seg.Length : 0;
                return true;
            }
            if (distance >= total)
            {
                seg = segs[segs.Count - 1];
                t = distance > total && (extension & esriSegmentExtension.esriExtendTangentAtTo) != 0 && seg.Length > 0 ? 1 + (distance - total) / seg.Length : 1;
                return true;
            }
            foreach (Seg s in segs)
            {
                if (distance <= s.Start + s.Length && s.Length > 0)
                {
                    seg = s;
                    t = (distance - s.Start) / s.Length;
                    return true;
                }
            }
            seg = segs[segs.Count - 1];
            t = 1;
            return true;
        }

        /// <summary>The point at ratio t of a segment; ratios outside 0..1 extend the segment's line.</summary>
        private static IPoint PointOn(Seg seg, double t)
        {
            if (t >= 0 && t <= 1)
                return CurveMath.At(seg.A, seg.B, t);
            return new PointClass
            {
                X = seg.A.X + (seg.B.X - seg.A.X) * t,
                Y = seg.A.Y + (seg.B.Y - seg.A.Y) * t,
                Z = seg.A.Z + (seg.B.Z - seg.A.Z) * t,
                M = seg.A.M + (seg.B.M - seg.A.M) * t
            };
        }

        private void QueryPointAt(bool use3D, esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint)
        {
            List<Seg> segs = SegList(use3D);
            double total = segs.Sum(s => s.Length);
            Seg seg;
            double t;
            if (!Locate(segs, asRatio ? distanceAlongCurve * total : distanceAlongCurve, extension, out seg, out t))
            {
                outPoint.SetEmpty();
                return;
            }
            CurveMath.CopyCoords(PointOn(seg, t), outPoint);
            outPoint.SpatialReference = SpatialReference;
        }

        public void QueryPoint(esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint)
        {
            QueryPointAt(false, extension, distanceAlongCurve, asRatio, outPoint);
        }

        public void QueryFromPoint(IPoint from)
        {
            CurveMath.CopyCoords(FromPoint, from);
        }

        public void QueryToPoint(IPoint to)
        {
            CurveMath.CopyCoords(ToPoint, to);
        }

        /// <summary>The pieces of the parts between two distances along the curve (in order, from the smaller).</summary>
        public void GetSubcurve(double fromDistance, double toDistance, bool asRatio, out ICurve outSubcurve)
        {
            double total = Length;
            if (asRatio)
            {
                fromDistance *= total;
                toDistance *= total;
            }
            double from = Math.Max(0, Math.Min(fromDistance, toDistance)), to = Math.Min(total, Math.Max(fromDistance, toDistance));
            PolylineClass result = NewOfSameKind();
            double start = 0;
            bool taken = false;
            foreach (List<IPoint> part in Parts)
            {
                double partLength = 0;
                for (int i = 1; i < part.Count; i++)
                    partLength += CurveMath.Distance(part[i - 1], part[i]);
                double end = start + partLength;
                double low = Math.Max(from, start), high = Math.Min(to, end);
                // A subcurve of no length is taken once, from the first part that reaches it.
                if (part.Count > 1 && (high > low || (high == low && from == to && !taken)))
                {
                    result.Parts.Add(Piece(part, low - start, high - start));
                    taken = true;
                }
                start = end;
            }
            outSubcurve = result;
        }

        /// <summary>The vertices of a part between two distances along it, with the end places interpolated.</summary>
        private static List<IPoint> Piece(List<IPoint> part, double from, double to)
        {
            List<IPoint> piece = new List<IPoint> { PointAlong(part, from) };
            double along = 0;
            for (int i = 1; i < part.Count; i++)
            {
                along += CurveMath.Distance(part[i - 1], part[i]);
                if (along > from && along < to)
                    piece.Add(CurveMath.Copy(part[i]));
            }
            piece.Add(PointAlong(part, to));
            return piece;
        }

        private static IPoint PointAlong(List<IPoint> part, double distance)
        {
            double along = 0;
            for (int i = 1; i < part.Count; i++)
            {
                double length = CurveMath.Distance(part[i - 1], part[i]);
                if (distance <= along + length && length > 0)
                    return CurveMath.At(part[i - 1], part[i], (distance - along) / length);
                along += length;
            }
            return CurveMath.Copy(part[part.Count - 1]);
        }

        /// <summary>
        /// Puts a vertex where the point is (projected onto the curve, or the point itself) and,
        /// with createPart, starts a new part there. A point on an inner vertex only splits the part.
        /// </summary>
        public void SplitAtPoint(IPoint splitPoint, bool projectOnto, bool createPart, out bool splitHappened, out int newPartIndex, out int newSegmentIndex)
        {
            splitHappened = false;
            newPartIndex = 0;
            newSegmentIndex = 0;
            List<Seg> segs = SegList();
            if (segs.Count == 0 || splitPoint == null || splitPoint.IsEmpty)
                return;
            Seg best = segs[0];
            double bestT = 0, bestDistance = double.PositiveInfinity, distance;
            foreach (Seg seg in segs)
            {
                double t = CurveMath.Nearest(seg.A, seg.B, splitPoint, out distance);
                if (distance < bestDistance)
                {
                    best = seg;
                    bestT = t;
                    bestDistance = distance;
                }
            }
            List<IPoint> part = Parts[best.Part];
            IPoint onCurve = CurveMath.At(best.A, best.B, bestT);
            double tolerance = Tolerance;
            int vertex;
            if (CurveMath.Distance(onCurve, best.A) <= tolerance)
                vertex = best.Index;
            else if (CurveMath.Distance(onCurve, best.B) <= tolerance)
                vertex = best.Index + 1;
            else
            {
                IPoint inserted = projectOnto ? onCurve : CurveMath.Copy(splitPoint);
                if (double.IsNaN(inserted.Z)) inserted.Z = onCurve.Z;
                if (double.IsNaN(inserted.M)) inserted.M = onCurve.M;
                inserted.SpatialReference = SpatialReference;
                vertex = best.Index + 1;
                part.Insert(vertex, inserted);
                splitHappened = true;
            }
            newPartIndex = best.Part;
            newSegmentIndex = vertex;
            if (createPart && vertex > 0 && vertex < part.Count - 1)
            {
                List<IPoint> tail = part.GetRange(vertex, part.Count - vertex).Select(CurveMath.Copy).ToList();
                part.RemoveRange(vertex + 1, part.Count - vertex - 1);
                Parts.Insert(best.Part + 1, tail);
                splitHappened = true;
                newPartIndex = best.Part + 1;
                newSegmentIndex = 0;
            }
        }

        /// <summary>Drops repeated vertices and empty parts and joins parts where one ends at the next one's start.</summary>
        public void SimplifyNetwork()
        {
            foreach (List<IPoint> part in Parts)
                for (int i = part.Count - 1; i > 0; i--)
                    if (part[i].X == part[i - 1].X && part[i].Y == part[i - 1].Y)
                        part.RemoveAt(i);
            Parts.RemoveAll(p => p.Count < 2);
            for (int p = Parts.Count - 1; p > 0; p--)
            {
                List<IPoint> previous = Parts[p - 1], current = Parts[p];
                IPoint end = previous[previous.Count - 1];
                if (end.X == current[0].X && end.Y == current[0].Y)
                {
                    previous.AddRange(current.Skip(1));
                    Parts.RemoveAt(p);
                }
            }
        }

        public void SimplifyEx(bool planarSimplify)
        {
            // planarSimplify is ignored, so both values only drop repeated vertices and empty
            // parts and join touching parts. ArcObjects with planarSimplify true also splits parts
            // where they cross one another.
            SimplifyNetwork();
        }

        /// <summary>Adds vertices so that no segment is longer than maxSegmentLength (all segments are straight already).</summary>
        public void Densify(double maxSegmentLength, double maxDeviation)
        {
            if (maxSegmentLength <= 0)
                return;
            foreach (List<IPoint> part in Parts)
            {
                for (int i = part.Count - 1; i > 0; i--)
                {
                    int pieces = (int)Math.Ceiling(CurveMath.Distance(part[i - 1], part[i]) / maxSegmentLength);
                    IPoint a = part[i - 1], b = part[i];
                    for (int k = pieces - 1; k >= 1; k--)
                        part.Insert(i, CurveMath.At(a, b, (double)k / pieces));
                }
            }
        }

        // ---- Points ----

        private bool FindVertex(int index, out List<IPoint> part, out int local)
        {
            foreach (List<IPoint> p in Parts)
            {
                if (index < p.Count)
                {
                    part = p;
                    local = index;
                    return true;
                }
                index -= p.Count;
            }
            part = null;
            local = -1;
            return false;
        }

        public void QueryPoint(int index, IPoint outPoint)
        {
            CurveMath.CopyCoords(get_Point(index), outPoint);
        }

        /// <summary>Removes count vertices from the index (counted over all parts); emptied parts go too.</summary>
        public void RemovePoints(int index, int count)
        {
            for (int k = 0; k < count; k++)
            {
                List<IPoint> part;
                int local;
                if (!FindVertex(index, out part, out local))
                    throw new ArgumentOutOfRangeException("index");
                part.RemoveAt(local);
                if (part.Count == 0)
                    Parts.Remove(part);
            }
        }

        /// <summary>Replaces goingAway vertices at the index with comingIn copies of the given point (the stand-in takes one point).</summary>
        public void ReplacePoints(int index, int comingIn, int goingAway, ref IPoint newPoints)
        {
            // ArcObjects reads comingIn points from the array that newPoints starts. This stub
            // takes at most one point and throws for more.
            if (comingIn > 1)
                throw new NotSupportedException("The stand-in replaces with one point at a time.");
            List<IPoint> part;
            int local;
            if (!FindVertex(index, out part, out local))
                throw new ArgumentOutOfRangeException("index");
            part.RemoveRange(local, Math.Min(goingAway, part.Count - local));
            if (comingIn == 1)
                part.Insert(local, CurveMath.Copy(newPoints));
        }

        public IEnumVertex EnumVertices
        {
            get { return new EnumVertexClass(Parts); }
        }

        public unsafe void QueryWKSPoints(int index, int count, out WKSPoint pointStructures)
        {
            pointStructures = default(WKSPoint);
            fixed (WKSPoint* first = &pointStructures)
            {
                for (int i = 0; i < count; i++)
                {
                    IPoint point = get_Point(index + i);
                    first[i].X = point.X;
                    first[i].Y = point.Y;
                }
            }
        }

        public unsafe void QueryWKSPointZs(int index, int count, out WKSPointZ pointStructures)
        {
            pointStructures = default(WKSPointZ);
            fixed (WKSPointZ* first = &pointStructures)
            {
                for (int i = 0; i < count; i++)
                {
                    IPoint point = get_Point(index + i);
                    first[i].X = point.X;
                    first[i].Y = point.Y;
                    first[i].Z = point.Z;
                }
            }
        }

        /// <summary>Replaces the vertices with the given x/y pairs (one part).</summary>
        internal void SetWKSPoints(WKSPoint[] points)
        {
            Parts.Clear();
            List<IPoint> part = new List<IPoint>();
            foreach (WKSPoint point in points)
                part.Add(new PointClass { X = point.X, Y = point.Y, SpatialReference = SpatialReference });
            Parts.Add(part);
        }

        // ---- Segments ----

        /// <summary>
        /// Rebuilds the parts from segments tagged with the part they come from: a segment starts a
        /// new part when its tag changes or it does not start where the previous one ended (unless
        /// the gap is to be closed).
        /// </summary>
        private void Rebuild(List<KeyValuePair<int, ISegment>> segments, bool closeGap = false)
        {
            List<List<IPoint>> parts = new List<List<IPoint>>();
            List<IPoint> current = null;
            int tag = int.MinValue;
            foreach (KeyValuePair<int, ISegment> entry in segments)
            {
                IPoint from = entry.Value.FromPoint, to = entry.Value.ToPoint;
                IPoint last = current == null ? null : current[current.Count - 1];
                bool connected = last != null && last.X == from.X && last.Y == from.Y;
                if (current == null || entry.Key != tag || !(connected || closeGap))
                {
                    current = new List<IPoint> { from };
                    parts.Add(current);
                }
                current.Add(to);
                tag = entry.Key;
            }
            Parts.Clear();
            Parts.AddRange(parts);
        }

        private List<KeyValuePair<int, ISegment>> TaggedSegments()
        {
            List<KeyValuePair<int, ISegment>> list = new List<KeyValuePair<int, ISegment>>();
            for (int p = 0; p < Parts.Count; p++)
                for (int i = 1; i < Parts[p].Count; i++)
                {
                    LineClass line = new LineClass { SpatialReference = SpatialReference };
                    line.PutCoords(Parts[p][i - 1], Parts[p][i]);
                    list.Add(new KeyValuePair<int, ISegment>(p, line));
                }
            return list;
        }

        /// <summary>Removes count segments from the index (over all parts); a hole inside a part splits it unless closeGap.</summary>
        public void RemoveSegments(int index, int count, bool closeGap)
        {
            List<KeyValuePair<int, ISegment>> segments = TaggedSegments();
            segments.RemoveRange(index, count);
            Rebuild(segments, closeGap);
        }

        public void AddSegmentCollection(ISegmentCollection segments)
        {
            object missing = Type.Missing;
            for (int i = 0; i < segments.SegmentCount; i++)
                AddSegment(segments.get_Segment(i), ref missing, ref missing);
        }

        /// <summary>Inserts the segments at the index (over all parts); ones that do not connect make parts of their own.</summary>
        public void InsertSegmentCollection(int index, ISegmentCollection newSegments)
        {
            List<KeyValuePair<int, ISegment>> segments = TaggedSegments();
            int tag = segments.Count == 0 ? 0 : segments[Math.Min(index, segments.Count - 1)].Key;
            List<KeyValuePair<int, ISegment>> inserted = new List<KeyValuePair<int, ISegment>>();
            for (int i = 0; i < newSegments.SegmentCount; i++)
                inserted.Add(new KeyValuePair<int, ISegment>(tag, newSegments.get_Segment(i)));
            segments.InsertRange(index, inserted);
            Rebuild(segments);
        }

        /// <summary>Makes the geometry the closed outline of the envelope (clockwise from the lower left).</summary>
        public void SetRectangle(IEnvelope inEnvelope)
        {
            Parts.Clear();
            double[,] corners = { { inEnvelope.XMin, inEnvelope.YMin }, { inEnvelope.XMin, inEnvelope.YMax }, { inEnvelope.XMax, inEnvelope.YMax }, { inEnvelope.XMax, inEnvelope.YMin }, { inEnvelope.XMin, inEnvelope.YMin } };
            List<IPoint> ring = new List<IPoint>();
            for (int i = 0; i < 5; i++)
                ring.Add(new PointClass { X = corners[i, 0], Y = corners[i, 1], SpatialReference = SpatialReference });
            Parts.Add(ring);
            if (SpatialReference == null)
                SpatialReference = inEnvelope.SpatialReference;
        }

        /// <summary>The segments part by part; they share the vertices of this geometry.</summary>
        public IEnumSegment EnumSegments
        {
            get
            {
                List<List<ISegment>> parts = new List<List<ISegment>>();
                foreach (List<IPoint> part in Parts)
                {
                    List<ISegment> segments = new List<ISegment>();
                    for (int i = 1; i < part.Count; i++)
                        segments.Add(new LineClass(part[i - 1], part[i]) { SpatialReference = SpatialReference });
                    parts.Add(segments);
                }
                return new EnumSegmentClass(parts);
            }
        }

        // ---- Parts ----

        public int GeometryCount
        {
            get { return Parts.Count; }
        }

        /// <summary>The part as a path that shares this polyline's vertices.</summary>
        public IGeometry get_Geometry(int index)
        {
            return new PathClass(Parts[index], SpatialReference);
        }

        public IndexedProperty<int, IGeometry> Geometry
        {
            get { return new IndexedProperty<int, IGeometry>(get_Geometry); }
        }

        /// <summary>The vertex lists of a geometry added as parts (copies).</summary>
        private static IEnumerable<List<IPoint>> PartsOf(IGeometry geometry)
        {
            PolylineClass polycurve = geometry as PolylineClass;
            if (polycurve != null)
                return polycurve.Parts.Select(p => p.Select(CurveMath.Copy).ToList()).ToList();
            PathClass path = geometry as PathClass;
            if (path != null)
                return new[] { path.Vertices.Select(CurveMath.Copy).ToList() };
            ISegment segment = geometry as ISegment;
            if (segment != null)
                return new[] { new List<IPoint> { segment.FromPoint, segment.ToPoint } };
            IPointCollection points = geometry as IPointCollection;
            if (points != null)
                return new[] { Enumerable.Range(0, points.PointCount).Select(i => CurveMath.Copy(points.get_Point(i))).ToList() };
            throw new ArgumentException("The geometry cannot be a part of a polyline.");
        }

        private void InsertParts(IGeometry geometry, int index)
        {
            List<List<IPoint>> parts = PartsOf(geometry).ToList();
            if (index < 0 || index > Parts.Count)
                index = Parts.Count;
            Parts.InsertRange(index, parts);
            if (SpatialReference == null)
                SpatialReference = geometry.SpatialReference;
        }

        private static int PartIndex(object value, int fallback)
        {
            return value is int ? (int)value : fallback;
        }

        public void AddGeometry(IGeometry inGeometry, ref object before, ref object after)
        {
            AddGeometry(inGeometry, before, after);
        }

        /// <summary>Adds the geometry's parts at the end, or before/after the part with the given index.</summary>
        public void AddGeometry(IGeometry inGeometry, object before = null, object after = null)
        {
            int index = before is int ? (int)before : after is int ? (int)after + 1 : Parts.Count;
            InsertParts(inGeometry, index);
        }

        public void AddGeometryCollection(IGeometryCollection newGeometries)
        {
            for (int i = 0; i < newGeometries.GeometryCount; i++)
                AddGeometry(newGeometries.get_Geometry(i));
        }

        public void InsertGeometries(int index, int count, IGeometry newGeometries)
        {
            // count is ignored: the one geometry passed is added as parts. ArcObjects reads count
            // geometries from the array that newGeometries starts.
            InsertParts(newGeometries, index);
        }

        public void RemoveGeometries(int index, int count)
        {
            Parts.RemoveRange(index, count);
        }

        /// <summary>Parts are read from the vertices each time, so there is nothing to refresh.</summary>
        public void GeometriesChanged()
        {
        }

        // ---- M and Z awareness ----

        private IEnumerable<IPoint> AllVertices
        {
            get { return Parts.SelectMany(p => p); }
        }

        public bool MAware
        {
            get { return _mAware; }
            set { _mAware = value; }
        }

        /// <summary>M-aware with a measure on every vertex.</summary>
        public bool MSimple
        {
            get { return _mAware && !IsEmpty && AllVertices.All(p => !double.IsNaN(p.M)); }
        }

        public void DropMs()
        {
            foreach (IPoint point in AllVertices)
                point.M = double.NaN;
        }

        public bool ZAware
        {
            get { return _zAware; }
            set { _zAware = value; }
        }

        public bool ZSimple
        {
            get { return _zAware && !IsEmpty && AllVertices.All(p => !double.IsNaN(p.Z)); }
        }

        public void DropZs()
        {
            foreach (IPoint point in AllVertices)
                point.Z = double.NaN;
        }

        public void SetConstantZ(double zLevel)
        {
            foreach (IPoint point in AllVertices)
                point.Z = zLevel;
        }

        /// <summary>Gives the vertices without a z the z level.</summary>
        public void SetNonSimpleZs(double zLevel)
        {
            foreach (IPoint point in AllVertices.Where(p => double.IsNaN(p.Z)))
                point.Z = zLevel;
        }

        public double ZMin
        {
            get { return MinOrNaN(AllVertices.Select(p => p.Z)); }
        }

        public double ZMax
        {
            get { return MaxOrNaN(AllVertices.Select(p => p.Z)); }
        }

        private static double MinOrNaN(IEnumerable<double> values)
        {
            List<double> numbers = values.Where(v => !double.IsNaN(v)).ToList();
            return numbers.Count == 0 ? double.NaN : numbers.Min();
        }

        private static double MaxOrNaN(IEnumerable<double> values)
        {
            List<double> numbers = values.Where(v => !double.IsNaN(v)).ToList();
            return numbers.Count == 0 ? double.NaN : numbers.Max();
        }

        // ---- Measures ----

        public double MMin
        {
            get { return MinOrNaN(AllVertices.Select(p => p.M)); }
        }

        public double MMax
        {
            get { return MaxOrNaN(AllVertices.Select(p => p.M)); }
        }

        /// <summary>The measure at a distance along the curve, as a double[] (two values where parts meet with different measures).</summary>
        public object GetMsAtDistance(double distance, bool asRatio)
        {
            List<Seg> segs = SegList();
            double total = segs.Sum(s => s.Length);
            if (asRatio)
                distance *= total;
            List<double> ms = new List<double>();
            Seg seg;
            double t;
            if (Locate(segs, distance, esriSegmentExtension.esriNoExtension, out seg, out t))
            {
                ms.Add(CurveMath.Lerp(seg.A.M, seg.B.M, t));
                if (t >= 1)
                {
                    int next = segs.IndexOf(seg) + 1;
                    while (next < segs.Count && segs[next].Length == 0 && segs[next].Part == seg.Part)
                        next++;
                    if (next < segs.Count && segs[next].Part != seg.Part && !segs[next].A.M.Equals(ms[0]))
                        ms.Add(segs[next].A.M);
                }
            }
            return ms.ToArray();
        }

        /// <summary>The places where the measure is m, moved sideways by lateralOffset (positive to the right).</summary>
        public IGeometryCollection GetPointsAtM(double m, double lateralOffset)
        {
            MultipointClass result = new MultipointClass { SpatialReference = SpatialReference };
            object missing = Type.Missing;
            foreach (Seg seg in SegList())
            {
                double ma = seg.A.M, mb = seg.B.M;
                if (double.IsNaN(ma) || double.IsNaN(mb) || m < Math.Min(ma, mb) || m > Math.Max(ma, mb))
                    continue;
                double t = ma == mb ? 0 : (m - ma) / (mb - ma);
                // A vertex shared by two segments of a part is reported once, by the segment it starts.
                if (t == 1 && seg.Index + 2 < Parts[seg.Part].Count)
                    continue;
                IPoint point = CurveMath.At(seg.A, seg.B, t);
                point.M = m;
                if (lateralOffset != 0 && seg.Length > 0)
                {
                    double ux = (seg.B.X - seg.A.X) / seg.Length, uy = (seg.B.Y - seg.A.Y) / seg.Length;
                    point.X += uy * lateralOffset;
                    point.Y -= ux * lateralOffset;
                }
                point.SpatialReference = SpatialReference;
                ((IPointCollection)result).AddPoint(point, ref missing, ref missing);
            }
            return result;
        }

        /// <summary>The pieces of the curve whose measures lie between the two measures (their order does not matter).</summary>
        public IGeometryCollection GetSubcurveBetweenMs(double fromM, double toM)
        {
            double low = Math.Min(fromM, toM), high = Math.Max(fromM, toM);
            PolylineClass result = NewOfSameKind();
            foreach (List<IPoint> part in Parts)
            {
                List<IPoint> piece = null;
                for (int i = 1; i < part.Count; i++)
                {
                    IPoint a = part[i - 1], b = part[i];
                    double ta, tb;
                    if (double.IsNaN(a.M) || double.IsNaN(b.M) || !MRange(a.M, b.M, low, high, out ta, out tb))
                    {
                        piece = null;
                        continue;
                    }
                    IPoint start = CurveMath.At(a, b, ta), end = CurveMath.At(a, b, tb);
                    if (piece == null || ta > 0)
                    {
                        piece = new List<IPoint> { start };
                        result.Parts.Add(piece);
                    }
                    piece.Add(end);
                    if (tb < 1)
                        piece = null;
                }
            }
            foreach (List<IPoint> piece in result.Parts)
                if (piece.Count == 1)
                    piece.Add(CurveMath.Copy(piece[0]));
            return result;
        }

        /// <summary>The ratios of a segment (measures ma to mb) whose measures lie within low..high.</summary>
        private static bool MRange(double ma, double mb, double low, double high, out double ta, out double tb)
        {
            ta = 0;
            tb = 1;
            if (Math.Max(ma, mb) < low || Math.Min(ma, mb) > high)
                return false;
            if (ma == mb)
                return true;
            double t1 = (low - ma) / (mb - ma), t2 = (high - ma) / (mb - ma);
            ta = Math.Max(0, Math.Min(t1, t2));
            tb = Math.Min(1, Math.Max(t1, t2));
            return ta <= tb;
        }

        /// <summary>
        /// As GetSubcurveBetweenMs; the details tell where each measure is: 1 on the curve, 2 before
        /// its lowest and 3 past its highest measure, 16 an empty curve, 32 a curve without measures.
        /// </summary>
        public IGeometryCollection GetSubcurveBetweenMsEx(double fromM, double toM, ref int fromMDetails, ref int toMDetails)
        {
            if (IsEmpty)
            {
                fromMDetails = toMDetails = 16;
                return NewOfSameKind();
            }
            double min = MMin, max = MMax;
            if (double.IsNaN(min))
            {
                fromMDetails = toMDetails = 32;
                return NewOfSameKind();
            }
            fromMDetails = MDetail(fromM, min, max);
            toMDetails = MDetail(toM, min, max);
            return GetSubcurveBetweenMs(fromM, toM);
        }

        private static int MDetail(double m, double min, double max)
        {
            return double.IsNaN(m) || m < min ? 2 : m > max ? 3 : 1;
        }

        /// <summary>Gives the first vertex fromM, the last toM and the others measures in proportion to their distance along.</summary>
        public void SetAndInterpolateMsBetween(double fromM, double toM)
        {
            double total = Length, along = 0;
            IPoint previous = null;
            foreach (IPoint point in AllVertices)
            {
                if (previous != null)
                    along += CurveMath.Distance(previous, point);
                point.M = total == 0 ? fromM : fromM + (toM - fromM) * along / total;
                previous = point;
            }
        }

        /// <summary>Increasing or decreasing when the measures never go the other way (and do change), else not monotonic.</summary>
        public esriMMonotonicEnum MMonotonic
        {
            get
            {
                bool up = false, down = false;
                foreach (List<IPoint> part in Parts)
                    for (int i = 1; i < part.Count; i++)
                    {
                        double a = part[i - 1].M, b = part[i].M;
                        if (double.IsNaN(a) || double.IsNaN(b))
                            return esriMMonotonicEnum.esriMMonotonicNotMonotonic;
                        up |= b > a;
                        down |= b < a;
                    }
                return up && !down ? esriMMonotonicEnum.esriMMonotonicIncreasing
                    : down && !up ? esriMMonotonicEnum.esriMMonotonicDecreasing
                    : esriMMonotonicEnum.esriMMonotonicNotMonotonic;
            }
        }

        /// <summary>Reverses the curve when its first measure is above its last one.</summary>
        public void OrientByMs()
        {
            double first, last;
            QueryFirstLastM(out first, out last);
            if (first > last)
                ReverseOrientation();
        }

        public void QueryFirstLastM(out double firstM, out double lastM)
        {
            firstM = IsEmpty ? double.NaN : Parts[0][0].M;
            List<IPoint> part = Parts.LastOrDefault();
            lastM = part == null || part.Count == 0 ? double.NaN : part[part.Count - 1].M;
        }

        /// <summary>
        /// Gives the vertices measures from the given points: each point within cutoffDistance of the
        /// curve calibrates the place nearest it; vertices between two such places get measures in
        /// proportion to distance (Interpolate), those before the first and after the last are
        /// extrapolated from the nearest two (ExtrapolateBefore/After). With ignoreGaps false the
        /// straight gaps between parts count as distance.
        /// </summary>
        public void CalibrateByDistance(IEnumVertex points, int updateHow, bool ignoreGaps, double cutoffDistance)
        {
            // Where each vertex lies along the curve.
            List<IPoint> vertices = new List<IPoint>();
            List<double> positions = new List<double>();
            double along = 0;
            IPoint previous = null;
            foreach (List<IPoint> part in Parts)
            {
                for (int i = 0; i < part.Count; i++)
                {
                    if (previous != null && (i > 0 || !ignoreGaps))
                        along += CurveMath.Distance(previous, part[i]);
                    vertices.Add(part[i]);
                    positions.Add(along);
                    previous = part[i];
                }
            }
            if (vertices.Count == 0)
                return;

            // The calibration places: distance along the curve and measure.
            List<KeyValuePair<double, double>> anchors = new List<KeyValuePair<double, double>>();
            IPoint input;
            int partIndex, vertexIndex;
            points.Reset();
            for (points.Next(out input, out partIndex, out vertexIndex); input != null; points.Next(out input, out partIndex, out vertexIndex))
            {
                double bestDistance = double.PositiveInfinity, bestAlong = 0, distance;
                for (int v = 1; v < vertices.Count; v++)
                {
                    if (positions[v] == positions[v - 1] && (vertices[v].X != vertices[v - 1].X || vertices[v].Y != vertices[v - 1].Y))
                        continue;
                    if (!ReferenceEquals(PartOfVertex(vertices[v]), PartOfVertex(vertices[v - 1])))
                        continue;
                    double t = CurveMath.Nearest(vertices[v - 1], vertices[v], input, out distance);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestAlong = positions[v - 1] + t * (positions[v] - positions[v - 1]);
                    }
                }
                if (bestDistance <= cutoffDistance && !double.IsNaN(input.M))
                    anchors.Add(new KeyValuePair<double, double>(bestAlong, input.M));
            }
            if (anchors.Count == 0)
                return;
            anchors.Sort((a, b) => a.Key.CompareTo(b.Key));

            bool interpolate = (updateHow & (int)esriGeometryUpdateMEnum.esriGeometryInterpolate) != 0;
            bool before = (updateHow & (int)esriGeometryUpdateMEnum.esriGeometryExtrapolateBefore) != 0;
            bool after = (updateHow & (int)esriGeometryUpdateMEnum.esriGeometryExtrapolateAfter) != 0;
            KeyValuePair<double, double> first = anchors[0], last = anchors[anchors.Count - 1];
            for (int v = 0; v < vertices.Count; v++)
            {
                double position = positions[v];
                if (position < first.Key)
                {
                    if (before)
                        vertices[v].M = anchors.Count > 1 ? Extrapolate(anchors[0], anchors[1], position) : first.Value;
                }
                else if (position > last.Key)
                {
                    if (after)
                        vertices[v].M = anchors.Count > 1 ? Extrapolate(anchors[anchors.Count - 2], last, position) : last.Value;
                }
                else if (interpolate)
                {
                    int k = 1;
                    while (k < anchors.Count - 1 && anchors[k].Key < position)
                        k++;
                    KeyValuePair<double, double> a = anchors[Math.Max(0, k - 1)], b = anchors[Math.Min(k, anchors.Count - 1)];
                    vertices[v].M = b.Key == a.Key ? a.Value : a.Value + (b.Value - a.Value) * (position - a.Key) / (b.Key - a.Key);
                }
            }
        }

        private List<IPoint> PartOfVertex(IPoint vertex)
        {
            return Parts.FirstOrDefault(p => p.Contains(vertex));
        }

        private static double Extrapolate(KeyValuePair<double, double> a, KeyValuePair<double, double> b, double position)
        {
            return b.Key == a.Key ? a.Value : a.Value + (b.Value - a.Value) * (position - a.Key) / (b.Key - a.Key);
        }

        /// <summary>Puts the measure m at a distance along the curve: on the vertex there, or on a new vertex (starting a new part with createPart).</summary>
        public void InsertMAtDistance(double m, double distance, bool asRatio, bool createPart, out bool splitHappened, out int partIndex, out int segmentIndex)
        {
            splitHappened = false;
            partIndex = segmentIndex = 0;
            IPoint place = new PointClass();
            QueryPoint(esriSegmentExtension.esriNoExtension, distance, asRatio, place);
            if (place.IsEmpty)
                return;
            SplitAtPoint(place, true, createPart, out splitHappened, out partIndex, out segmentIndex);
            Parts[partIndex][segmentIndex].M = m;
        }

        // ---- Overlay with other geometries ----

        /// <summary>
        /// The ratio ranges of segment a-b that lie on the other geometry: along its segments
        /// (within tolerance) for curves, inside it for areas.
        /// </summary>
        private static List<double[]> Covered(IPoint a, IPoint b, IGeometry other, double tolerance)
        {
            List<double[]> ranges = new List<double[]>();
            double length = CurveMath.Distance(a, b);
            if (length == 0)
                return ranges;
            List<List<IPoint>> runs = Relations.Runs(other);
            if (Relations.IsArea(other))
            {
                List<double> cuts = new List<double> { 0, 1 };
                foreach (List<IPoint> run in runs)
                    for (int i = 1; i < run.Count; i++)
                    {
                        double t = CurveMath.Intersection(a, b, run[i - 1], run[i], 0);
                        if (!double.IsNaN(t))
                            cuts.Add(t);
                    }
                cuts.Sort();
                for (int i = 1; i < cuts.Count; i++)
                    if (cuts[i] > cuts[i - 1] && Relations.Inside(other, CurveMath.At(a, b, (cuts[i - 1] + cuts[i]) / 2)))
                        ranges.Add(new[] { cuts[i - 1], cuts[i] });
                return Merge(ranges);
            }
            double ux = (b.X - a.X) / length, uy = (b.Y - a.Y) / length;
            foreach (List<IPoint> run in runs)
                for (int i = 1; i < run.Count; i++)
                {
                    IPoint c = run[i - 1], d = run[i];
                    // Both ends of the other segment must lie on the line through a-b.
                    double offC = Math.Abs((c.X - a.X) * uy - (c.Y - a.Y) * ux), offD = Math.Abs((d.X - a.X) * uy - (d.Y - a.Y) * ux);
                    if (offC > tolerance || offD > tolerance)
                        continue;
                    double tc = ((c.X - a.X) * ux + (c.Y - a.Y) * uy) / length, td = ((d.X - a.X) * ux + (d.Y - a.Y) * uy) / length;
                    double low = Math.Max(0, Math.Min(tc, td)), high = Math.Min(1, Math.Max(tc, td));
                    if (high - low > tolerance / length)
                        ranges.Add(new[] { low, high });
                }
            return Merge(ranges);
        }

        private static List<double[]> Merge(List<double[]> ranges)
        {
            ranges.Sort((x, y) => x[0].CompareTo(y[0]));
            List<double[]> merged = new List<double[]>();
            foreach (double[] range in ranges)
            {
                if (merged.Count > 0 && range[0] <= merged[merged.Count - 1][1] + 1e-12)
                    merged[merged.Count - 1][1] = Math.Max(merged[merged.Count - 1][1], range[1]);
                else
                    merged.Add(new[] { range[0], range[1] });
            }
            return merged;
        }

        /// <summary>The stretches of this polyline on (inside) or off (outside) the other geometry, as a new polyline.</summary>
        private PolylineClass Stretches(IGeometry other, bool inside)
        {
            PolylineClass result = NewOfSameKind();
            double tolerance = Relations.Tolerance(this, other);
            foreach (List<IPoint> part in Parts)
            {
                List<IPoint> piece = null;
                for (int i = 1; i < part.Count; i++)
                {
                    IPoint a = part[i - 1], b = part[i];
                    List<double[]> covered = Covered(a, b, other, tolerance);
                    List<double[]> ranges = inside ? covered : Complement(covered);
                    bool continues = false;
                    foreach (double[] range in ranges)
                    {
                        if (piece == null || range[0] > 0)
                        {
                            piece = new List<IPoint> { CurveMath.At(a, b, range[0]) };
                            result.Parts.Add(piece);
                        }
                        piece.Add(CurveMath.At(a, b, range[1]));
                        continues = range[1] >= 1;
                    }
                    if (!continues)
                        piece = null;
                }
            }
            result.Parts.RemoveAll(p => p.Count < 2 || CurveMath.Distance(p[0], p[p.Count - 1]) == 0 && p.Count == 2);
            return result;
        }

        private static List<double[]> Complement(List<double[]> ranges)
        {
            List<double[]> result = new List<double[]>();
            double start = 0;
            foreach (double[] range in ranges)
            {
                if (range[0] > start)
                    result.Add(new[] { start, range[0] });
                start = Math.Max(start, range[1]);
            }
            if (start < 1)
                result.Add(new[] { start, 1.0 });
            return result;
        }

        /// <summary>
        /// Points where the geometries meet (0 dimension, a multipoint), or the stretches of this
        /// polyline along or inside the other (1 dimension).
        /// </summary>
        public IGeometry Intersect(IGeometry other, esriGeometryDimension resultDimension)
        {
            if (resultDimension == esriGeometryDimension.esriGeometry0Dimension)
            {
                MultipointClass points = new MultipointClass { SpatialReference = SpatialReference };
                if (!IsEmpty && other != null && !other.IsEmpty)
                    foreach (IPoint point in Relations.MeetingPoints(this, other))
                    {
                        if (Relations.Runs(other).Count == 0 && Relations.Points(other).Count > 0)
                        {
                            // A point met keeps its own values where it lies on the line.
                            IPoint located = ReturnNearestPoint(point, esriSegmentExtension.esriNoExtension);
                            point.Z = located.Z;
                            point.M = located.M;
                        }
                        point.SpatialReference = SpatialReference;
                        points.Points.Add(point);
                    }
                return points;
            }
            if (resultDimension == esriGeometryDimension.esriGeometry1Dimension)
                return other == null || other.IsEmpty ? NewOfSameKind() : Stretches(other, true);
            throw new NotSupportedException("The stand-in intersects polylines into points or lines only.");
        }

        /// <summary>This polyline with the other's stretches that are not on it added, then simplified.</summary>
        public IGeometry Union(IGeometry other)
        {
            PolylineClass result = (PolylineClass)Clone();
            if (other != null && !other.IsEmpty && Relations.Runs(other).Count > 0 && !Relations.IsArea(other))
            {
                PolylineClass otherLine = new PolylineClass { SpatialReference = SpatialReference };
                otherLine.Parts.AddRange(Relations.Runs(other).Select(r => r.Select(CurveMath.Copy).ToList()));
                result.Parts.AddRange(otherLine.Stretches(this, false).Parts);
            }
            result.SimplifyNetwork();
            return result;
        }

        /// <summary>The stretches of this polyline that are not on (or inside) the other geometry.</summary>
        public IGeometry Difference(IGeometry other)
        {
            if (other == null || other.IsEmpty || Relations.Runs(other).Count == 0)
                return Clone() as IGeometry;
            return Stretches(other, false);
        }

        // ---- Hits and nearest places ----

        public bool HitTest(IPoint queryPoint, double searchRadius, esriGeometryHitPartType geometryPart, IPoint hitPoint, ref double hitDistance, ref int hitPartIndex, ref int hitSegmentIndex, ref bool bRightSide)
        {
            double radius = Math.Max(searchRadius, Tolerance);
            double best = double.PositiveInfinity;
            // Only the vertex part type is told apart here. Every other part type, such as the
            // endpoint or midpoint types of ArcObjects, is tested against the whole length of
            // every segment.
            if (geometryPart == esriGeometryHitPartType.esriGeometryPartVertex)
            {
                for (int p = 0; p < Parts.Count; p++)
                    for (int i = 0; i < Parts[p].Count; i++)
                    {
                        double distance = CurveMath.Distance(Parts[p][i], queryPoint);
                        if (distance <= radius && distance < best)
                        {
                            best = distance;
                            hitPartIndex = p;
                            hitSegmentIndex = i;
                            if (hitPoint != null)
                                CurveMath.CopyCoords(Parts[p][i], hitPoint);
                            bRightSide = i + 1 < Parts[p].Count ? CurveMath.RightOf(Parts[p][i], Parts[p][i + 1], queryPoint)
                                : i > 0 && CurveMath.RightOf(Parts[p][i - 1], Parts[p][i], queryPoint);
                        }
                    }
            }
            else
            {
                foreach (Seg seg in SegList())
                {
                    double distance;
                    double t = CurveMath.Nearest(seg.A, seg.B, queryPoint, out distance);
                    if (distance <= radius && distance < best)
                    {
                        best = distance;
                        hitPartIndex = seg.Part;
                        hitSegmentIndex = seg.Index;
                        bRightSide = CurveMath.RightOf(seg.A, seg.B, queryPoint);
                        if (hitPoint != null)
                            CurveMath.CopyCoords(CurveMath.At(seg.A, seg.B, t), hitPoint);
                    }
                }
            }
            if (double.IsPositiveInfinity(best))
                return false;
            hitDistance = best;
            return true;
        }

        /// <summary>Every place of the curve within searchRadius of the point (one per segment, shared vertices once).</summary>
        public void QueryPointsAndDistances(esriSegmentExtension extension, double searchRadius, IPoint inPoint, bool asRatio, ref double distanceAlongCurve, out IEnumPointAndDistance pointsAndDistances)
        {
            // The extension argument is ignored, so no place beyond either end of the curve is
            // found. ArcObjects can extend the curve by it.
            List<Seg> segs = SegList();
            double total = segs.Sum(s => s.Length);
            EnumPointAndDistanceClass result = new EnumPointAndDistanceClass();
            IPoint lastHit = null;
            foreach (Seg seg in segs)
            {
                double distance;
                double t = CurveMath.Nearest(seg.A, seg.B, inPoint, out distance);
                if (distance > searchRadius)
                    continue;
                IPoint hit = CurveMath.At(seg.A, seg.B, t);
                hit.SpatialReference = SpatialReference;
                if (lastHit != null && t == 0 && hit.X == lastHit.X && hit.Y == lastHit.Y)
                    continue;
                double along = seg.Start + t * seg.Length;
                result.Add(hit, seg.Part, seg.Index, asRatio && total > 0 ? along / total : along, distance);
                lastHit = hit;
            }
            if (result.Count > 0)
                distanceAlongCurve = result.FirstAlong;
            pointsAndDistances = result;
        }

        public double Length3D
        {
            get { return SegList(true).Sum(s => s.Length); }
        }

        public void QueryPoint3D(esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint)
        {
            QueryPointAt(true, extension, distanceAlongCurve, asRatio, outPoint);
        }

        /// <summary>The nearest place (in plan) and the 3D distance along the curve to it; the distance from the curve is 3D where both have z.</summary>
        public void QueryPointAndDistance3D(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve)
        {
            // The extension argument is ignored here as well, so the nearest place is always on
            // the curve itself. ArcObjects can extend the curve by it.
            List<Seg> segs = SegList(true);
            if (segs.Count == 0)
                return;
            Seg best = segs[0];
            double bestT = 0, bestDistance = double.PositiveInfinity, distance;
            foreach (Seg seg in segs)
            {
                double t = CurveMath.Nearest(seg.A, seg.B, inPoint, out distance);
                if (distance < bestDistance)
                {
                    best = seg;
                    bestT = t;
                    bestDistance = distance;
                }
            }
            IPoint place = CurveMath.At(best.A, best.B, bestT);
            double total = segs.Sum(s => s.Length);
            double along = best.Start + bestT * best.Length;
            distanceAlongCurve = asRatio ? (total == 0 ? 0 : along / total) : along;
            distanceFromCurve = double.IsNaN(inPoint.Z) || double.IsNaN(place.Z) ? bestDistance : CurveMath.Distance3D(place, inPoint);
            if (outPoint != null)
            {
                CurveMath.CopyCoords(place, outPoint);
                outPoint.SpatialReference = SpatialReference;
            }
        }

        public override IPoint ReturnNearestPoint(IPoint inPoint, esriSegmentExtension extension)
        {
            IPoint nearest = new PointClass();
            double along = 0, from = 0;
            bool right = false;
            QueryPointAndDistance(extension, inPoint, false, nearest, ref along, ref from, ref right);
            nearest.SpatialReference = SpatialReference;
            return nearest;
        }

        public override double ReturnDistance3D(IGeometry other)
        {
            // Only a point gets a 3D distance here. Any other geometry falls back to the plan
            // distance of ReturnDistance, while ArcObjects measures it in 3D.
            IPoint point = other as IPoint;
            if (point == null)
                return ReturnDistance(other);
            double along = 0, from = 0;
            QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, point, false, null, ref along, ref from);
            return from;
        }
    }
}
