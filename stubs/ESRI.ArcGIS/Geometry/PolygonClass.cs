// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>An area bounded by closed rings of straight segments (even-odd inside test).</summary>
    public class PolygonClass : PolycurveView, IPolygon, ISegmentCollection, IPointCollection4, IGeometryCollection, IMAware, IZAware
    {
        public PolygonClass()
            : base(new List<IPoint>(), null)
        {
            Line.PartLists.Clear();
        }

        public override esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryPolygon; }
        }

        /// <summary>The rings, each closed back to its first vertex.</summary>
        internal IEnumerable<List<IPoint>> Rings
        {
            get
            {
                foreach (List<IPoint> ring in Line.PartLists.Where(r => r.Count > 2))
                {
                    IPoint first = ring[0], last = ring[ring.Count - 1];
                    if (first.X == last.X && first.Y == last.Y)
                        yield return ring;
                    else
                        yield return ring.Concat(new[] { first }).ToList();
                }
            }
        }

        internal bool Inside(double x, double y)
        {
            return CurveMath.InsideRings(Rings, x, y);
        }

        public void GetSubcurve(double fromDistance, double toDistance, bool asRatio, out ICurve outSubcurve)
        {
            Line.GetSubcurve(fromDistance, toDistance, asRatio, out outSubcurve);
        }

        public int GeometryCount { get { return Line.GeometryCount; } }
        /// <summary>
        /// Each part comes back as a PathClass over the shared vertex list and reports the path
        /// geometry type. ArcObjects polygons give their parts as rings.
        /// </summary>
        public IGeometry get_Geometry(int index) { return Line.get_Geometry(index); }
        public ESRI.ArcGIS.IndexedProperty<int, IGeometry> Geometry { get { return Line.Geometry; } }
        public void AddGeometry(IGeometry inGeometry, ref object before, ref object after) { Line.AddGeometry(inGeometry, ref before, ref after); }
        public void AddGeometry(IGeometry inGeometry, object before = null, object after = null) { Line.AddGeometry(inGeometry, before, after); }
        public void AddGeometryCollection(IGeometryCollection newGeometries) { Line.AddGeometryCollection(newGeometries); }
        public void InsertGeometries(int index, int count, IGeometry newGeometries) { Line.InsertGeometries(index, count, newGeometries); }
        public void RemoveGeometries(int index, int count) { Line.RemoveGeometries(index, count); }
        public void GeometriesChanged() { }
    }
}
