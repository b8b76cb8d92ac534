// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGeometryDef
    {
        ESRI.ArcGIS.Geometry.esriGeometryType GeometryType { get; }
        bool HasM { get; }
        bool HasZ { get; }
        ESRI.ArcGIS.Geometry.ISpatialReference SpatialReference { get; }
        int GridCount { get; }
        int AvgNumPoints { get; }
    }
}
