// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspace2
    {
        bool get_NameExists(esriDatasetType Type, string Name);
        IndexedProperty<esriDatasetType, string, bool> NameExists { get; }
    }
}
