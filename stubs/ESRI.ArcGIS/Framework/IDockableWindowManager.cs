// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface IDockableWindowManager
    {
        IDockableWindow GetDockableWindow(ESRI.ArcGIS.esriSystem.UID id);
    }
}
