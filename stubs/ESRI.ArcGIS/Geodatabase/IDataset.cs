// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDataset
    {
        string BrowseName { get; set; }
        bool CanCopy();
        bool CanDelete();
        bool CanRename();
        string Category { get; }
        IDataset Copy(string copyName, IWorkspace copyWorkspace);
        void Delete();
        ESRI.ArcGIS.esriSystem.IName FullName { get; }
        string Name { get; }
        ESRI.ArcGIS.esriSystem.IPropertySet PropertySet { get; }
        void Rename(string Name);
        IEnumDataset Subsets { get; }
        esriDatasetType Type { get; }
        IWorkspace Workspace { get; }
    }
}
