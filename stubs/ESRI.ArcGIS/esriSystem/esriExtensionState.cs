// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public enum esriExtensionState
    {
        esriESEnabled = 1,
        esriESDisabled = 2,
        esriESUnavailable = 4
    }
}
