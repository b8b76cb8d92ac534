// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>Plane geometry of straight segments shared by the stand-in's curves.</summary>
    internal static class CurveMath
    {
        /// <summary>The distance under which two places count as one: the x/y tolerance of the spatial reference, else a small default.</summary>
        internal static double Tolerance(ISpatialReference spatialReference)
        {
            ISpatialReferenceTolerance tolerance = spatialReference as ISpatialReferenceTolerance;
            double value = tolerance == null ? double.NaN : tolerance.XYTolerance;
            return double.IsNaN(value) || value <= 0 ? 1e-8 : value;
        }

        internal static double Distance(IPoint a, IPoint b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>The 3D distance; a missing z counts as no height difference.</summary>
        internal static double Distance3D(IPoint a, IPoint b)
        {
            double dz = double.IsNaN(a.Z) || double.IsNaN(b.Z) ? 0 : b.Z - a.Z;
            double d = Distance(a, b);
            return Math.Sqrt(d * d + dz * dz);
        }

        internal static double Lerp(double a, double b, double t)
        {
            return t <= 0 ? a : t >= 1 ? b : a + (b - a) * t;
        }

        /// <summary>A new point at ratio t from a to b, with z and m interpolated.</summary>
        internal static IPoint At(IPoint a, IPoint b, double t)
        {
            return new PointClass
            {
                X = Lerp(a.X, b.X, t),
                Y = Lerp(a.Y, b.Y, t),
                Z = Lerp(a.Z, b.Z, t),
                M = Lerp(a.M, b.M, t),
                SpatialReference = a.SpatialReference
            };
        }

        /// <summary>Ratio along a-b of the place nearest p (within 0..1) and its distance from p.</summary>
        internal static double Nearest(IPoint a, IPoint b, IPoint p, out double distance)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            double t = len2 == 0 ? 0 : ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
            t = Math.Max(0, Math.Min(1, t));
            double px = a.X + t * dx - p.X, py = a.Y + t * dy - p.Y;
            distance = Math.Sqrt(px * px + py * py);
            return t;
        }

        /// <summary>True when p lies right of the direction a-b.</summary>
        internal static bool RightOf(IPoint a, IPoint b, IPoint p)
        {
            return (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X) < 0;
        }

        /// <summary>Copies x, y, z, m and id of the source into the target point.</summary>
        internal static void CopyCoords(IPoint source, IPoint target)
        {
            target.X = source.X;
            target.Y = source.Y;
            target.Z = source.Z;
            target.M = source.M;
            target.ID = source.ID;
            if (target.SpatialReference == null)
                target.SpatialReference = source.SpatialReference;
        }

        internal static IPoint Copy(IPoint point)
        {
            return (IPoint)((IClone)point).Clone();
        }

        /// <summary>
        /// The ratio along a-b where it crosses or touches c-d (within tolerance), or NaN; for
        /// collinear overlapping segments, the first shared place along a-b.
        /// </summary>
        internal static double Intersection(IPoint a, IPoint b, IPoint c, IPoint d, double tolerance)
        {
            double rx = b.X - a.X, ry = b.Y - a.Y, sx = d.X - c.X, sy = d.Y - c.Y;
            double denom = rx * sy - ry * sx;
            if (Math.Abs(denom) > 1e-12 * (Math.Abs(rx * sy) + Math.Abs(ry * sx) + 1e-300))
            {
                double t = ((c.X - a.X) * sy - (c.Y - a.Y) * sx) / denom;
                double u = ((c.X - a.X) * ry - (c.Y - a.Y) * rx) / denom;
                if (t >= 0 && t <= 1 && u >= 0 && u <= 1)
                    return t;
            }
            // Parallel or only touching within tolerance: the nearest end points decide.
            double best = double.NaN, bestT = double.NaN, dist;
            foreach (IPoint p in new[] { c, d })
            {
                double t = Nearest(a, b, p, out dist);
                if (dist <= tolerance && (double.IsNaN(best) || t < bestT)) { best = dist; bestT = t; }
            }
            foreach (IPoint p in new[] { a, b })
            {
                Nearest(c, d, p, out dist);
                if (dist <= tolerance)
                {
                    double t = p == a ? 0 : 1;
                    if (double.IsNaN(bestT) || t < bestT) bestT = t;
                }
            }
            return bestT;
        }

        /// <summary>The shortest distance between segments a-b and c-d.</summary>
        internal static double SegmentDistance(IPoint a, IPoint b, IPoint c, IPoint d)
        {
            if (!double.IsNaN(Intersection(a, b, c, d, 0)))
                return 0;
            double best = double.PositiveInfinity, dist;
            Nearest(a, b, c, out dist); best = Math.Min(best, dist);
            Nearest(a, b, d, out dist); best = Math.Min(best, dist);
            Nearest(c, d, a, out dist); best = Math.Min(best, dist);
            Nearest(c, d, b, out dist); best = Math.Min(best, dist);
            return best;
        }

        /// <summary>Even-odd test of a point against closed rings.</summary>
        internal static bool InsideRings(IEnumerable<List<IPoint>> rings, double x, double y)
        {
            bool inside = false;
            foreach (List<IPoint> ring in rings)
            {
                for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                {
                    IPoint pi = ring[i], pj = ring[j];
                    if ((pi.Y > y) != (pj.Y > y) && x < (pj.X - pi.X) * (y - pi.Y) / (pj.Y - pi.Y) + pi.X)
                        inside = !inside;
                }
            }
            return inside;
        }
    }
}
