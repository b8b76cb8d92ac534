// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Catalog
{

    public interface IGxDatabase
    {
        IWorkspace Workspace { get; set; }
    }
}
