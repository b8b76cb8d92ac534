// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Geoprocessor
{

    public class MessagesCreatedEventArgs : EventArgs
    {
        public MessagesCreatedEventArgs(IGPMessages messages)
        {
            GPMessages = messages;
        }

        public IGPMessages GPMessages { get; private set; }
    }
}
