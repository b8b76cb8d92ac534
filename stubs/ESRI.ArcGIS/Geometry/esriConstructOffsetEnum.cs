// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public enum esriConstructOffsetEnum
    {
        esriConstructOffsetMitered = 1,
        esriConstructOffsetBevel = 2,
        esriConstructOffsetRounded = 4,
        esriConstructOffsetSimple = 8
    }
}
