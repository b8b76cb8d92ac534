// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDatasetEditInfo
    {
        bool CanEdit { get; }
        bool CanRedo { get; }
        bool CanUndo { get; }
    }
}
