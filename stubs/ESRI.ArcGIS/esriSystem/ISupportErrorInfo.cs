// Stand-in for the host application's API (not the real library): only what the parts call.
using System;

namespace ESRI.ArcGIS.esriSystem
{
    public interface ISupportErrorInfo
    {
        void InterfaceSupportsErrorInfo(ref Guid riid);
    }
}
