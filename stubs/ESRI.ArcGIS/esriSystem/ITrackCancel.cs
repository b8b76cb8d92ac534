// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface ITrackCancel
    {
        bool Continue();
        void Cancel();
        void Reset();
        IProgressor Progressor { get; set; }
    }
}
