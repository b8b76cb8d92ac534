// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// Spatial relations of the stand-in's geometries, worked out from their points, straight
    /// segments and areas (polygons, envelopes), within the x/y tolerance.
    /// </summary>
    internal static class Relations
    {
        /// <summary>The vertex runs of a curve or area outline (rings closed); none for points.</summary>
        internal static List<List<IPoint>> Runs(IGeometry geometry)
        {
            if (geometry == null || geometry.IsEmpty)
                return new List<List<IPoint>>();
            PolygonClass polygon = geometry as PolygonClass;
            if (polygon != null)
                return polygon.Rings.ToList();
            PolylineClass polyline = geometry as PolylineClass;
            if (polyline != null)
                return polyline.PartLists.Where(p => p.Count > 0).ToList();
            PolycurveView view = geometry as PolycurveView;
            if (view != null)
                return view.Line.PartLists.Where(p => p.Count > 0).ToList();
            ISegment segment = geometry as ISegment;
            // Any segment becomes the straight line between its end points here, so an arc or
            // Bézier curve is related by its chord, unlike ArcObjects, which relates curved
            // segments along their true shape.
            if (segment != null)
                return new List<List<IPoint>> { new List<IPoint> { segment.FromPoint, segment.ToPoint } };
            IEnvelope envelope = geometry as IEnvelope;
            if (envelope != null)
            {
                PolylineClass ring = new PolylineClass();
                ring.SetRectangle(envelope);
                return ring.PartLists;
            }
            return new List<List<IPoint>>();
        }

        /// <summary>The points of a point or multipoint geometry.</summary>
        internal static List<IPoint> Points(IGeometry geometry)
        {
            if (geometry == null || geometry.IsEmpty)
                return new List<IPoint>();
            IPoint point = geometry as IPoint;
            if (point != null)
                return new List<IPoint> { point };
            MultipointClass multipoint = geometry as MultipointClass;
            if (multipoint != null)
                return multipoint.Points.ToList();
            return new List<IPoint>();
        }

        internal static bool IsArea(IGeometry geometry)
        {
            return geometry is PolygonClass || geometry is IEnvelope;
        }

        private static bool IsCurve(IGeometry geometry)
        {
            return !IsArea(geometry) && Runs(geometry).Count > 0;
        }

        internal static bool Inside(IGeometry area, IPoint point)
        {
            IEnvelope envelope = area as IEnvelope;
            if (envelope != null)
                return !envelope.IsEmpty && point.X >= envelope.XMin && point.X <= envelope.XMax && point.Y >= envelope.YMin && point.Y <= envelope.YMax;
            PolygonClass polygon = area as PolygonClass;
            return polygon != null && polygon.Inside(point.X, point.Y);
        }

        private static IEnumerable<IPoint[]> Segments(IGeometry geometry)
        {
            foreach (List<IPoint> run in Runs(geometry))
                for (int i = 1; i < run.Count; i++)
                    yield return new[] { run[i - 1], run[i] };
        }

        /// <summary>The points standing for a geometry: its points, else its vertices.</summary>
        private static List<IPoint> Vertices(IGeometry geometry)
        {
            List<IPoint> points = Points(geometry);
            return points.Count > 0 ? points : Runs(geometry).SelectMany(r => r).ToList();
        }

        private static double PointDistance(IPoint point, IGeometry geometry)
        {
            if (IsArea(geometry) && Inside(geometry, point))
                return 0;
            double best = double.PositiveInfinity, distance;
            foreach (IPoint other in Points(geometry))
                best = Math.Min(best, CurveMath.Distance(point, other));
            foreach (IPoint[] segment in Segments(geometry))
            {
                CurveMath.Nearest(segment[0], segment[1], point, out distance);
                best = Math.Min(best, distance);
            }
            return best;
        }

        /// <summary>The shortest plan distance between two geometries (0 where they meet or one lies in the other's area).</summary>
        internal static double Distance(IGeometry a, IGeometry b)
        {
            if (a == null || b == null || a.IsEmpty || b.IsEmpty)
                return 0;
            double best = double.PositiveInfinity;
            foreach (IPoint point in Points(a))
                best = Math.Min(best, PointDistance(point, b));
            foreach (IPoint point in Points(b))
                best = Math.Min(best, PointDistance(point, a));
            List<IPoint[]> segmentsB = Segments(b).ToList();
            foreach (IPoint[] s in Segments(a))
                foreach (IPoint[] t in segmentsB)
                    best = Math.Min(best, CurveMath.SegmentDistance(s[0], s[1], t[0], t[1]));
            if (IsArea(a))
                foreach (IPoint point in Vertices(b).Take(1))
                    if (Inside(a, point)) best = 0;
            if (IsArea(b))
                foreach (IPoint point in Vertices(a).Take(1))
                    if (Inside(b, point)) best = 0;
            return best;
        }

        internal static double Tolerance(IGeometry a, IGeometry b)
        {
            return Math.Max(CurveMath.Tolerance(a.SpatialReference), b == null ? 0 : CurveMath.Tolerance(b.SpatialReference));
        }

        internal static bool Disjoint(IGeometry a, IGeometry b)
        {
            return a == null || b == null || a.IsEmpty || b.IsEmpty || Distance(a, b) > Tolerance(a, b);
        }

        /// <summary>True when every place of b lies on or in a.</summary>
        internal static bool Contains(IGeometry a, IGeometry b)
        {
            if (a == null || b == null || a.IsEmpty || b.IsEmpty)
                return false;
            double tolerance = Tolerance(a, b);
            if (IsArea(a))
            {
                List<IPoint> vertices = Vertices(b);
                if (IsArea(b))
                    vertices.AddRange(Runs(b).SelectMany(r => r));
                // Area containment is judged only from b's vertices and segment midpoints, so in
                // this stub a segment of b that leaves a concave area between those samples still
                // counts as contained, unlike ArcObjects, which tests the whole segment.
                return vertices.All(p => Inside(a, p) || PointDistance(p, a) <= tolerance)
                    && Segments(b).All(s => Inside(a, CurveMath.At(s[0], s[1], 0.5)) || PointDistance(CurveMath.At(s[0], s[1], 0.5), a) <= tolerance);
            }
            if (IsArea(b))
                return false;
            if (!IsCurve(a))
            {
                // Points contain points only.
                return !IsCurve(b) && Points(b).All(p => Points(a).Any(q => CurveMath.Distance(p, q) <= tolerance));
            }
            foreach (IPoint point in Vertices(b))
                if (PointDistance(point, a) > tolerance)
                    return false;
            // Curve containment samples each segment of b only at its quarter points, so a stretch
            // of b that strays from a between samples still passes here, where ArcObjects would
            // return false.
            foreach (IPoint[] segment in Segments(b))
                for (int k = 1; k < 4; k++)
                    if (PointDistance(CurveMath.At(segment[0], segment[1], k / 4.0), a) > tolerance)
                        return false;
            return true;
        }

        internal static bool Equals(IGeometry a, IGeometry b)
        {
            if (a == null || b == null)
                return false;
            if (a.IsEmpty || b.IsEmpty)
                return a.IsEmpty && b.IsEmpty;
            return a.Dimension == b.Dimension && Contains(a, b) && Contains(b, a);
        }

        /// <summary>The end points of a curve's parts (its boundary).</summary>
        private static List<IPoint> Ends(IGeometry geometry)
        {
            List<IPoint> ends = new List<IPoint>();
            if (IsCurve(geometry))
                foreach (List<IPoint> run in Runs(geometry))
                {
                    IPoint first = run[0], last = run[run.Count - 1];
                    if (first.X != last.X || first.Y != last.Y)
                    {
                        ends.Add(first);
                        ends.Add(last);
                    }
                }
            return ends;
        }

        /// <summary>Where the geometries meet: crossing places of their segments, and shared points.</summary>
        internal static List<IPoint> MeetingPoints(IGeometry a, IGeometry b)
        {
            double tolerance = Tolerance(a, b);
            List<IPoint> result = new List<IPoint>();
            List<IPoint[]> segmentsB = Segments(b).ToList();
            foreach (IPoint[] s in Segments(a))
                foreach (IPoint[] t in segmentsB)
                {
                    double ratio = CurveMath.Intersection(s[0], s[1], t[0], t[1], tolerance);
                    if (!double.IsNaN(ratio))
                        AddDistinct(result, CurveMath.At(s[0], s[1], ratio), tolerance);
                    // Collinear overlaps also meet at the end points lying on the other segment.
                    foreach (IPoint end in new[] { t[0], t[1] })
                    {
                        double distance;
                        CurveMath.Nearest(s[0], s[1], end, out distance);
                        if (distance <= tolerance)
                            AddDistinct(result, CurveMath.Copy(end), tolerance);
                    }
                }
            foreach (IPoint point in Points(a))
                if (PointDistance(point, b) <= tolerance)
                    AddDistinct(result, CurveMath.Copy(point), tolerance);
            foreach (IPoint point in Points(b))
                if (PointDistance(point, a) <= tolerance)
                    AddDistinct(result, CurveMath.Copy(point), tolerance);
            return result;
        }

        private static void AddDistinct(List<IPoint> points, IPoint point, double tolerance)
        {
            if (!points.Any(p => CurveMath.Distance(p, point) <= tolerance))
                points.Add(point);
        }

        /// <summary>True when two curves share a stretch of positive length.</summary>
        private static bool ShareStretch(IGeometry a, IGeometry b)
        {
            double tolerance = Tolerance(a, b);
            List<IPoint[]> segmentsB = Segments(b).ToList();
            foreach (IPoint[] s in Segments(a))
                foreach (IPoint[] t in segmentsB)
                {
                    double d0, d1, e0, e1;
                    double t0 = CurveMath.Nearest(s[0], s[1], t[0], out d0), t1 = CurveMath.Nearest(s[0], s[1], t[1], out d1);
                    double u0 = CurveMath.Nearest(t[0], t[1], s[0], out e0), u1 = CurveMath.Nearest(t[0], t[1], s[1], out e1);
                    List<IPoint> shared = new List<IPoint>();
                    if (d0 <= tolerance) shared.Add(t[0]);
                    if (d1 <= tolerance) shared.Add(t[1]);
                    if (e0 <= tolerance) shared.Add(s[0]);
                    if (e1 <= tolerance) shared.Add(s[1]);
                    for (int i = 0; i < shared.Count; i++)
                        for (int j = i + 1; j < shared.Count; j++)
                            if (CurveMath.Distance(shared[i], shared[j]) > tolerance)
                                return true;
                }
            return false;
        }

        internal static bool Touches(IGeometry a, IGeometry b)
        {
            if (Disjoint(a, b))
                return false;
            double tolerance = Tolerance(a, b);
            List<IPoint> boundary = Ends(a).Concat(Ends(b)).ToList();
            if (IsArea(a) || IsArea(b))
            {
                IGeometry area = IsArea(a) ? a : b, other = IsArea(a) ? b : a;
                return Vertices(other).All(p => !Inside(area, p) || PointDistance(p, area) <= tolerance && Runs(area).Count > 0
                    && Segments(area).Any(s => { double d; CurveMath.Nearest(s[0], s[1], p, out d); return d <= tolerance; }));
            }
            if (!IsCurve(a) && !IsCurve(b))
                return false;
            if (IsCurve(a) && IsCurve(b) && ShareStretch(a, b))
                return false;
            return MeetingPoints(a, b).All(p => boundary.Any(e => CurveMath.Distance(e, p) <= tolerance));
        }

        internal static bool Crosses(IGeometry a, IGeometry b)
        {
            if (Disjoint(a, b))
                return false;
            double tolerance = Tolerance(a, b);
            if (IsCurve(a) && IsCurve(b))
            {
                if (ShareStretch(a, b))
                    return false;
                List<IPoint> boundary = Ends(a).Concat(Ends(b)).ToList();
                return MeetingPoints(a, b).Any(p => !boundary.Any(e => CurveMath.Distance(e, p) <= tolerance));
            }
            if (IsCurve(a) && IsArea(b) || IsArea(a) && IsCurve(b))
            {
                IGeometry area = IsArea(a) ? a : b, curve = IsArea(a) ? b : a;
                List<IPoint> vertices = Vertices(curve);
                // Only vertices decide here: a segment whose end points both lie outside the area
                // but which passes through it gives false, while ArcObjects reports such a line as
                // crossing the area.
                return vertices.Any(p => Inside(area, p)) && vertices.Any(p => !Inside(area, p));
            }
            return false;
        }

        internal static bool Overlaps(IGeometry a, IGeometry b)
        {
            if (Disjoint(a, b) || a.Dimension != b.Dimension || Contains(a, b) || Contains(b, a))
                return false;
            if (IsCurve(a))
                return ShareStretch(a, b);
            if (IsArea(a))
                return true;
            return MeetingPoints(a, b).Count > 0;
        }
    }
}
