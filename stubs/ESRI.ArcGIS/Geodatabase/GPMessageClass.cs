// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>One message: a type, an error code and a text. A new message is empty.</summary>
    public class GPMessageClass : IGPMessage
    {
        public esriGPMessageType Type { get; set; } = esriGPMessageType.esriGPMessageTypeEmpty;
        public int ErrorCode { get; set; }
        public string Description { get; set; }

        public bool IsError()
        {
            return Type == esriGPMessageType.esriGPMessageTypeError || Type == esriGPMessageType.esriGPMessageTypeAbort || Type == esriGPMessageType.esriGPMessageTypeGDBError;
        }

        public bool IsWarning()
        {
            return Type == esriGPMessageType.esriGPMessageTypeWarning;
        }

        public bool IsInformational()
        {
            return Type == esriGPMessageType.esriGPMessageTypeInformative;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
