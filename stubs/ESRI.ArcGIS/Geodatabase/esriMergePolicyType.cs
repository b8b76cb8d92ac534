// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriMergePolicyType
    {
        esriMPTSumValues = 1,
        esriMPTAreaWeighted = 2,
        esriMPTDefaultValue = 3
    }
}
