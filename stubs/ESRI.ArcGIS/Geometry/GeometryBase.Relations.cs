// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>Relations and distances that every geometry of the stand-in answers (in plan, within the x/y tolerance).</summary>
    public abstract partial class GeometryBase : IRelationalOperator2, IProximityOperator, IProximityOperator3D
    {
        /// <summary>
        /// Takes the state of a copy of the source; a polyline given a path (or other curve) takes
        /// it as its only part.
        /// </summary>
        public void Assign(ESRI.ArcGIS.esriSystem.IClone src)
        {
            PolylineClass line = this as PolylineClass;
            IGeometry geometry = src as IGeometry;
            if (line != null && !(src is PolylineClass) && geometry != null)
            {
                line.SetEmpty();
                line.AddGeometry(geometry);
                line.SpatialReference = geometry.SpatialReference;
                return;
            }
            ESRI.ArcGIS.esriSystem.CloneAssign.Copy(src, this);
        }

        public bool Disjoint(IGeometry other) { return Relations.Disjoint(this, other); }
        public bool Touches(IGeometry other) { return Relations.Touches(this, other); }
        public bool Equals(IGeometry other) { return Relations.Equals(this, other); }
        public bool Contains(IGeometry other) { return Relations.Contains(this, other); }
        public bool Within(IGeometry other) { return Relations.Contains(other, this); }
        public bool Crosses(IGeometry other) { return Relations.Crosses(this, other); }
        public bool Overlaps(IGeometry other) { return Relations.Overlaps(this, other); }

        public double ReturnDistance(IGeometry other)
        {
            return Relations.Distance(this, other);
        }

        /// <summary>The place of this geometry nearest the point (a point answers itself).</summary>
        public virtual IPoint ReturnNearestPoint(IPoint inPoint, esriSegmentExtension extension)
        {
            IPoint self = this as IPoint;
            if (self == null)
                throw new System.NotSupportedException("The stand-in finds nearest places on points and curves only.");
            return CurveMath.Copy(self);
        }

        /// <summary>The 3D distance between points (a missing z counts as level); the plan distance otherwise.</summary>
        public virtual double ReturnDistance3D(IGeometry other)
        {
            IPoint self = this as IPoint, point = other as IPoint;
            return self != null && point != null ? CurveMath.Distance3D(self, point) : ReturnDistance(other);
        }
    }
}
