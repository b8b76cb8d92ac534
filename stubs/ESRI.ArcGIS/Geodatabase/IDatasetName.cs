// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDatasetName
    {
        esriDatasetType Type { get; }
        string Category { get; set; }
        IEnumDatasetName SubsetNames { get; }
        string Name { get; set; }
        IWorkspaceName WorkspaceName { get; set; }
    }
}
