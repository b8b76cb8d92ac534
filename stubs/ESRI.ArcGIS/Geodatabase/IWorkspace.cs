// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspace
    {
        ESRI.ArcGIS.esriSystem.IPropertySet ConnectionProperties { get; }
        esriWorkspaceType Type { get; }
        IWorkspaceFactory WorkspaceFactory { get; }
        IEnumDatasetName get_DatasetNames(esriDatasetType DatasetType);
        IEnumDataset get_Datasets(esriDatasetType DatasetType);
        void ExecuteSQL(string sqlStmt);
        bool Exists();
        bool IsDirectory();
        string PathName { get; }
        IndexedProperty<esriDatasetType, IEnumDatasetName> DatasetNames { get; }
        IndexedProperty<esriDatasetType, IEnumDataset> Datasets { get; }
    }
}
