// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ISpatialFilter : IQueryFilter
    {
        esriSearchOrder SearchOrder { get; set; }
        ESRI.ArcGIS.Geometry.IGeometry Geometry { get; set; }
        string GeometryField { get; set; }
        esriSpatialRelEnum SpatialRel { get; set; }
    }
}
