// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public enum esriSegmentExtension
    {
        esriNoExtension = 0,
        esriExtendTangentAtFrom = 1,
        esriExtendTangentAtTo = 4,
        esriExtendTangents = 5
    }
}
