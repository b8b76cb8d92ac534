// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriSelectionType
    {
        esriSelectionTypeIDSet = 1,
        esriSelectionTypeSnapshot = 2,
        esriSelectionTypeHybrid = 3
    }
}
