// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessor
{
    public enum esriGPProgressChangedType
    {
        esriProgressShow = 0,
        esriProgressHide = 1,
        esriProgressMessage = 2,
        esriProgressPercent = 3
    }
}
