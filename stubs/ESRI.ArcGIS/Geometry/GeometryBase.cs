// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>What every geometry of the stand-in shares: its spatial reference and copying.</summary>
    public abstract partial class GeometryBase : IGeometry, IClone
    {
        public abstract esriGeometryType GeometryType { get; }
        public abstract bool IsEmpty { get; }
        public ISpatialReference SpatialReference { get; set; }
        public abstract void SetEmpty();

        /// <summary>The vertices that bound the geometry (used for its envelope).</summary>
        protected virtual IEnumerable<IPoint> BoundingPoints
        {
            get
            {
                if (this is IPoint point)
                    yield return point;
                else if (this is IPointCollection points)
                    for (int i = 0; i < points.PointCount; i++)
                        yield return points.get_Point(i);
                else if (this is ICurve curve && !IsEmpty)
                {
                    yield return curve.FromPoint;
                    yield return curve.ToPoint;
                }
            }
        }

        /// <summary>A new envelope around the geometry's vertices, with their z and m ranges.</summary>
        public virtual IEnvelope Envelope
        {
            get
            {
                EnvelopeClass envelope = new EnvelopeClass { SpatialReference = SpatialReference };
                foreach (IPoint point in BoundingPoints)
                    envelope.Include(point);
                return envelope;
            }
        }

        public void QueryEnvelope(IEnvelope outEnvelope)
        {
            IEnvelope envelope = Envelope;
            outEnvelope.SetEmpty();
            outEnvelope.Union(envelope);
            outEnvelope.SpatialReference = SpatialReference;
        }

        public virtual esriGeometryDimension Dimension
        {
            get
            {
                switch (GeometryType)
                {
                    case esriGeometryType.esriGeometryNull:
                        return esriGeometryDimension.esriGeometryNoDimension;
                    case esriGeometryType.esriGeometryPoint:
                    case esriGeometryType.esriGeometryMultipoint:
                        return esriGeometryDimension.esriGeometry0Dimension;
                    case esriGeometryType.esriGeometryPolygon:
                    case esriGeometryType.esriGeometryEnvelope:
                    case esriGeometryType.esriGeometryRing:
                        return esriGeometryDimension.esriGeometry2Dimension;
                    case esriGeometryType.esriGeometryMultiPatch:
                        return esriGeometryDimension.esriGeometry3Dimension;
                    default:
                        return esriGeometryDimension.esriGeometry1Dimension;
                }
            }
        }

        /// <summary>
        /// The stand-in has no projection engine: the geometry takes the new spatial reference and
        /// keeps its coordinates, which is exact when both share the coordinate system.
        /// </summary>
        public virtual void Project(ISpatialReference newReferenceSystem)
        {
            SpatialReference = newReferenceSystem;
        }

        /// <summary>
        /// Finds the point of a chain of straight segments (given by their end points, in order)
        /// nearest to inPoint: its position along the chain (or ratio of the length), its distance
        /// from the chain and whether inPoint lies right of it. The nearest point gets the x, y and
        /// (interpolated) z and m there. Extensions beyond the ends are not used.
        /// </summary>
        protected static void QueryPointAndDistance(IList<IPoint[]> segments, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide)
        {
            double total = 0, best = double.PositiveInfinity, bestAlong = 0;
            bool bestRight = false;
            IPoint[] bestSegment = null;
            double bestT = 0;
            foreach (IPoint[] segment in segments)
            {
                IPoint a = segment[0], b = segment[1];
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double length = System.Math.Sqrt(dx * dx + dy * dy);
                double t = length == 0 ? 0 : ((inPoint.X - a.X) * dx + (inPoint.Y - a.Y) * dy) / (length * length);
                t = System.Math.Max(0, System.Math.Min(1, t));
                double px = a.X + t * dx, py = a.Y + t * dy;
                double distance = System.Math.Sqrt((inPoint.X - px) * (inPoint.X - px) + (inPoint.Y - py) * (inPoint.Y - py));
                if (distance < best)
                {
                    best = distance;
                    bestAlong = total + t * length;
                    bestRight = dx * (inPoint.Y - a.Y) - dy * (inPoint.X - a.X) < 0;
                    bestSegment = segment;
                    bestT = t;
                }
                total += length;
            }
            if (bestSegment == null)
                return;
            if (outPoint != null)
            {
                IPoint a = bestSegment[0], b = bestSegment[1];
                outPoint.PutCoords(a.X + bestT * (b.X - a.X), a.Y + bestT * (b.Y - a.Y));
                outPoint.Z = a.Z + bestT * (b.Z - a.Z);
                outPoint.M = a.M + bestT * (b.M - a.M);
            }
            distanceAlongCurve = asRatio ? (total == 0 ? 0 : bestAlong / total) : bestAlong;
            distanceFromCurve = best;
            bRightSide = bestRight;
        }

        /// <summary>Coordinates are kept at full precision in the stand-in.</summary>
        public void SnapToSpatialReference()
        {
        }

        /// <summary>A deep copy: the copy shares no points with this geometry.</summary>
        public abstract IClone Clone();
    }
}
