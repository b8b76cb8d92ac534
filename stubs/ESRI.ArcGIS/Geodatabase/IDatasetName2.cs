// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDatasetName2
    {
        string Name { get; set; }
        esriDatasetType Type { get; }
        string Category { get; set; }
        IWorkspaceName WorkspaceName { get; set; }
        IEnumDatasetName SubsetNames { get; }
    }
}
