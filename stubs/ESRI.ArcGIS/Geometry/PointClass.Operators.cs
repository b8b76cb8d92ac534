// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>M and Z awareness of a point, placing it along a curve, and its overlay operations.</summary>
    public partial class PointClass : IMAware, IZAware, IConstructPoint, ITopologicalOperator
    {
        public bool MAware { get; set; }

        public bool MSimple
        {
            get { return MAware && !double.IsNaN(M); }
        }

        public void DropMs()
        {
            M = double.NaN;
        }

        public bool ZAware { get; set; }

        public bool ZSimple
        {
            get { return ZAware && !double.IsNaN(Z); }
        }

        public void DropZs()
        {
            Z = double.NaN;
        }

        /// <summary>Moves the point to a distance along the curve, then sideways by offset (positive to the right).</summary>
        public void ConstructOffset(ICurve curve, esriSegmentExtension extension, double distance, bool asRatio, double offset)
        {
            IPoint place = new PointClass();
            curve.QueryPoint(extension, distance, asRatio, place);
            IPoint ahead = new PointClass();
            double length = curve.Length, along = asRatio ? distance * length : distance, step = Math.Max(length * 1e-6, 1e-9);
            curve.QueryPoint(esriSegmentExtension.esriNoExtension, Math.Min(length, along + step), false, ahead);
            IPoint behind = new PointClass();
            curve.QueryPoint(esriSegmentExtension.esriNoExtension, Math.Max(0, along - step), false, behind);
            double dx = ahead.X - behind.X, dy = ahead.Y - behind.Y, norm = Math.Sqrt(dx * dx + dy * dy);
            X = place.X + (norm == 0 ? 0 : dy / norm * offset);
            Y = place.Y - (norm == 0 ? 0 : dx / norm * offset);
            Z = place.Z;
            M = place.M;
            SpatialReference = curve.SpatialReference;
        }

        public bool IsKnownSimple
        {
            get { return true; }
        }

        public bool IsSimple
        {
            get { return true; }
        }

        public void Simplify()
        {
        }

        /// <summary>A polygon of 72 sides around the point.</summary>
        public IGeometry Buffer(double distance)
        {
            PolygonClass polygon = new PolygonClass { SpatialReference = SpatialReference };
            if (IsEmpty || distance <= 0)
                return polygon;
            object missing = Type.Missing;
            for (int i = 0; i <= 72; i++)
            {
                double angle = -2 * Math.PI * (i % 72) / 72;
                polygon.AddPoint(new PointClass { X = X + distance * Math.Cos(angle), Y = Y + distance * Math.Sin(angle), SpatialReference = SpatialReference }, ref missing, ref missing);
            }
            return polygon;
        }

        /// <summary>The point itself (as a multipoint for 0 dimension) where it lies on the other geometry, else empty.</summary>
        public IGeometry Intersect(IGeometry other, esriGeometryDimension resultDimension)
        {
            bool meets = !IsEmpty && !Relations.Disjoint(this, other);
            if (resultDimension == esriGeometryDimension.esriGeometry0Dimension)
            {
                MultipointClass points = new MultipointClass { SpatialReference = SpatialReference };
                if (meets)
                    points.Points.Add(CurveMath.Copy(this));
                return points;
            }
            return meets ? (PointClass)Clone() : new PointClass { SpatialReference = SpatialReference };
        }

        public IGeometry Union(IGeometry other)
        {
            MultipointClass points = new MultipointClass { SpatialReference = SpatialReference };
            foreach (IPoint point in new List<IPoint> { this }.Concat(Relations.Points(other)))
                if (!point.IsEmpty)
                    points.Points.Add(CurveMath.Copy(point));
            return points;
        }

        public IGeometry Difference(IGeometry other)
        {
            return Relations.Disjoint(this, other) ? (IGeometry)Clone() : new PointClass { SpatialReference = SpatialReference };
        }
    }
}
