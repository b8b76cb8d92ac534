// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface IDockableWindow
    {
        string Caption { get; set; }
        string Name { get; }
        object UserData { get; }
        void Show(bool show);
        bool IsVisible();
        void Dock(esriDockFlags dockFlags);
    }
}
