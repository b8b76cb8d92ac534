// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.DataSourcesFile
{
    /// <summary>
    /// The file-based data sources of the host (none of them called so far).
    /// </summary>
    public interface ShapefileWorkspaceFactory
    {
    }
}
