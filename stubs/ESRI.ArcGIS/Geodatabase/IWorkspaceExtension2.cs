// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspaceExtension2
    {
        string Name { get; }
        UID GUID { get; }
        IEnumBSTR get_PrivateDatasetNames(esriDatasetType dtype);
        IEnumBSTR DataDictionaryTableNames { get; }
    }
}
