// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public delegate void IVersionEvents2_OnPostEventHandler(string targetVersionName);
    public delegate void IVersionEvents2_OnDeleteVersionEventHandler(string VersionName);
    public delegate void IVersionEvents2_OnBeginReconcileEventHandler(string targetVersionName);

    public interface IVersionEvents2_Event
    {
        event IVersionEvents2_OnPostEventHandler OnPost;
        event IVersionEvents2_OnDeleteVersionEventHandler OnDeleteVersion;
        event IVersionEvents2_OnBeginReconcileEventHandler OnBeginReconcile;
    }
}
