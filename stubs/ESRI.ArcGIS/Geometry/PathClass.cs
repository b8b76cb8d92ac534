// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// A connected run of straight segments. A path read from a polyline shares that polyline's
    /// vertices, so changing the path changes the polyline.
    /// </summary>
    public class PathClass : PolycurveView, IPath, ISegmentCollection, IPointCollection4, IMAware, IZAware, ICurve3D
    {
        private readonly List<IPoint> _vertices;

        public PathClass()
            : this(new List<IPoint>(), null)
        {
        }

        internal PathClass(List<IPoint> vertices, ISpatialReference spatialReference)
            : base(vertices, spatialReference)
        {
            _vertices = vertices;
        }

        public override esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryPath; }
        }

        /// <summary>Keeps the vertices in the one list the path started with.</summary>
        protected override void Changed()
        {
            Line.JoinInto(_vertices);
        }

        public void GetSubcurve(double fromDistance, double toDistance, bool asRatio, out ICurve outSubcurve)
        {
            ICurve piece;
            Line.GetSubcurve(fromDistance, toDistance, asRatio, out piece);
            List<IPoint> vertices = new List<IPoint>();
            PathClass path = new PathClass(vertices, SpatialReference);
            ((PolylineClass)piece).JoinInto(vertices);
            outSubcurve = path;
        }

        public void QueryPoint3D(esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint)
        {
            Line.QueryPoint3D(extension, distanceAlongCurve, asRatio, outPoint);
        }

        public void QueryPointAndDistance3D(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve)
        {
            Line.QueryPointAndDistance3D(extension, inPoint, asRatio, outPoint, ref distanceAlongCurve, ref distanceFromCurve);
        }
    }
}
