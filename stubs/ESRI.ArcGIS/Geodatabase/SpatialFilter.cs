// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// A query filter that also asks for a spatial relation to a geometry. Created both as
    /// new SpatialFilter() and new SpatialFilterClass(), so SpatialFilterClass derives from it.
    /// </summary>
    public class SpatialFilter : QueryFilter, ISpatialFilter
    {
        public IGeometry Geometry { get; set; }
        public string GeometryField { get; set; }
        public esriSpatialRelEnum SpatialRel { get; set; } = esriSpatialRelEnum.esriSpatialRelIntersects;
        public esriSearchOrder SearchOrder { get; set; } = esriSearchOrder.esriSearchOrderSpatial;

        public override IClone Clone()
        {
            SpatialFilter copy = (SpatialFilter)System.Activator.CreateInstance(GetType());
            CopyTo(copy);
            copy.Geometry = Geometry is IClone g ? (IGeometry)g.Clone() : Geometry;
            copy.GeometryField = GeometryField;
            copy.SpatialRel = SpatialRel;
            copy.SearchOrder = SearchOrder;
            return copy;
        }
    }
}
