// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDatasetContainer3
    {
        void AddDataset(IDataset datasetToAdd);
        IDataset get_Dataset(esriDatasetType Type, int Index);
        IEnumDataset get_Datasets(esriDatasetType Type);
        int get_DatasetCount(esriDatasetType Type);
        IDataset get_DatasetByName(esriDatasetType Type, string Name);
        IEnumDatasetName get_DatasetNames(esriDatasetType Type);
        IEnumDatasetType DatasetTypes { get; }
        IDataset CreateDataset(IDEDataset DataElement);
    }
}
