// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface IStatusBar
    {
        string get_Message(int pane);
        void set_Message(int pane, string message);
        ESRI.ArcGIS.IndexedProperty<int, string> Message { get; }
    }
}
