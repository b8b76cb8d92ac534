// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IProgressor
    {
        string Message { get; set; }
        void Show();
        void Step();
        void Hide();
    }
}
