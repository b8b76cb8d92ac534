// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    [System.Flags]
    public enum esriDockFlags
    {
        esriDockShow = 0,
        esriDockHide = 1,
        esriDockLeft = 2,
        esriDockRight = 4,
        esriDockTop = 8,
        esriDockBottom = 16,
        esriDockTabbed = 32,
        esriDockFloat = 64,
        esriDockUnPinned = 128
    }
}
