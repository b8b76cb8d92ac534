// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.GeoDatabaseUI
{

    public interface ITableControl
    {
        int GetCurrentRow(bool useHandle);
        void RereadFIDs(ISelectionSet selectionSet);
        void RemoveAndReloadCache();
    }
}
