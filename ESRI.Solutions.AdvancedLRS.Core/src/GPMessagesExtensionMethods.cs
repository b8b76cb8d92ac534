using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public static class GPMessagesExtensionMethods
    {
        /// <summary>
        /// Adds the message to the geoprocessing messages as an informative message, a warning or
        /// an error. Without messages (code run outside a geoprocessing tool) nothing is added.
        /// </summary>
        public static void LogGPMessage(this IGPMessages messages, string message, MessageType messageType)
        {
            if (messages == null)
                return;
            switch (messageType)
            {
                case MessageType.Error:
                    messages.AddError(0, message);
                    break;
                case MessageType.Warning:
                    messages.AddWarning(message);
                    break;
                default:
                    messages.AddMessage(message);
                    break;
            }
        }
    }
}
