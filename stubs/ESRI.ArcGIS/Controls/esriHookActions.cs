// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public enum esriHookActions
    {
        esriHookActionsFlash = 0,
        esriHookActionsPan = 1,
        esriHookActionsZoom = 2,
        esriHookActionsGraphic = 3,
        esriHookActionsLabel = 4,
        esriHookActionsCallout = 5
    }
}
