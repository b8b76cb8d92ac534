// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriMetadataSyncAction
    {
        esriMSAAccessed = 0,
        esriMSAAlways = 1,
        esriMSACreated = 2,
        esriMSANotCreated = 3,
        esriMSAOverwrite = 4
    }
}
