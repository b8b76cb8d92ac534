// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Editor
{
    public enum esriEditState
    {
        esriStateNotEditing = 0,
        esriStateEditing = 1,
        esriStateEditingUnfocused = 2
    }
}
