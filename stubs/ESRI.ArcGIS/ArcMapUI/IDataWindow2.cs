// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IDataWindow2
    {
        void Show(bool show);
        void Destroy();
        bool IsVisible { get; }
    }
}
