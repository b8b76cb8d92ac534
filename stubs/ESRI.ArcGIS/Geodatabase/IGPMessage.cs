// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPMessage
    {
        esriGPMessageType Type { get; set; }
        int ErrorCode { get; set; }
        string Description { get; set; }
        bool IsError();
        bool IsWarning();
        bool IsInformational();
    }
}
