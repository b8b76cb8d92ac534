// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IVersionEvents2
    {
        void OnArchiveUpdated(object archiveTransactionTime);
        void OnBeginReconcile(string targetVersionName);
        void OnDeleteVersion(string VersionName);
        void OnPost(string targetVersionName);
    }
}
