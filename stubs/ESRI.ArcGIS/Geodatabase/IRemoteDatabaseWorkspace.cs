// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A workspace on a database server (the in-memory workspaces are not).</summary>
    public interface IRemoteDatabaseWorkspace
    {
    }
}
