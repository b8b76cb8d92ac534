// Stand-in for the host application's API (not the real library): only what the parts call.
using System;

namespace ESRI.ArcGIS.esriSystem
{
    public interface IPersist
    {
        void GetClassID(out Guid pClassID);
    }
}
