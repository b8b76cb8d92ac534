// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriGPMessageType
    {
        esriGPMessageTypeEmpty = 0,
        esriGPMessageTypeProcessDefinition = 1,
        esriGPMessageTypeProcessStart = 2,
        esriGPMessageTypeProcessStop = 3,
        esriGPMessageTypeInformative = 50,
        esriGPMessageTypeWarning = 51,
        esriGPMessageTypeError = 52,
        esriGPMessageTypeAbort = 53,
        esriGPMessageTypeGDBError = 54
    }
}
