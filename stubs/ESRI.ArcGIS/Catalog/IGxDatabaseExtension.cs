// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Catalog
{
    public interface IGxDatabaseExtension
    {
        IGxCatalog Catalog { set; }
        int Compare(IGxObject gxObject1, IGxObject gxObject2, bool ascending);
        IEnumGxObject GetChildren(IWorkspace workspace);
        bool HasChildren(IWorkspace workspace);
        string Name { get; }
    }
}
