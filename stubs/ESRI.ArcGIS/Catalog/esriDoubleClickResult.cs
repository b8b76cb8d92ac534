// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Catalog
{
    public enum esriDoubleClickResult
    {
        esriDCRDefault = 0,
        esriDCRChooses = 1,
        esriDCRShowsChildren = 2
    }
}
