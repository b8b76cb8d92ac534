// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGeometryDefEdit : IGeometryDef
    {
        ESRI.ArcGIS.Geometry.esriGeometryType GeometryType_2 { set; }
        bool HasM_2 { set; }
        bool HasZ_2 { set; }
        ESRI.ArcGIS.Geometry.ISpatialReference SpatialReference_2 { set; }
        int GridCount_2 { set; }
        int AvgNumPoints_2 { set; }
        void set_GridSize(int index, double size);

        // The parts also set it through IGeometryDefEdit directly (geometryDefEdit.SpatialReference = ...).
        new ESRI.ArcGIS.Geometry.ISpatialReference SpatialReference { get; set; }
        new ESRI.ArcGIS.Geometry.esriGeometryType GeometryType { get; set; }
        new bool HasM { get; set; }
        new bool HasZ { get; set; }
        new int GridCount { get; set; }
        new int AvgNumPoints { get; set; }
    }
}
