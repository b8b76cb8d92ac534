// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    [System.Flags]
    public enum esriGeometryUpdateMEnum
    {
        esriGeometryInterpolate = 1,
        esriGeometryExtrapolateBefore = 2,
        esriGeometryExtrapolateAfter = 4
    }
}
