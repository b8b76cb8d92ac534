// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public enum esriScreenCache
    {
        esriAllScreenCaches = -2,
        esriNoScreenCache = -1,
        esriScreenRecording = -3
    }
}
