// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMapInsetWindow
    {
        void Refresh();
        ESRI.ArcGIS.Display.IScreenDisplay ScreenDisplay { get; }
    }
}
