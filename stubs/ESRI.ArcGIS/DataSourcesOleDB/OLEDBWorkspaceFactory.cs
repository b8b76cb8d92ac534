// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.DataSourcesOleDB
{
    /// <summary>The factory of workspaces reached through OLE DB providers.</summary>
    public interface OLEDBWorkspaceFactory : ESRI.ArcGIS.Geodatabase.IWorkspaceFactory
    {
    }
}
