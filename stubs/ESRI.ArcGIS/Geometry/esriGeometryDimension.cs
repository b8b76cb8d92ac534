// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryDimension
    {
        esriGeometryNoDimension = -1,
        esriGeometry0Dimension = 1,
        esriGeometry1Dimension = 2,
        esriGeometry2Dimension = 4,
        esriGeometry25Dimension = 5,
        esriGeometry3Dimension = 6
    }
}
