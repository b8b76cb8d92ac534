// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriSplitPolicyType
    {
        esriSPTGeometryRatio = 1,
        esriSPTDuplicate = 2,
        esriSPTDefaultValue = 3
    }
}
