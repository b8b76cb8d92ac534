// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.GeoDatabaseUI
{
    public enum esriTableSelectionActions
    {
        esriTSA_ReplaceSelection = 0,
        esriTSA_AddToSelection = 1,
        esriTSA_RemoveFromSelection = 2,
        esriTSA_SelectFromSelection = 3
    }
}
