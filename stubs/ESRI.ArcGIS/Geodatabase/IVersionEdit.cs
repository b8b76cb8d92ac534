// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IVersionEdit
    {
        bool Reconcile(string versionName);
        bool CanPost();
        void Post(string versionName);
    }
}
