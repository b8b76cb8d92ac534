// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    public enum esriCommandTypes
    {
        esriCmdTypeCommand = 0,
        esriCmdTypeTool = 1,
        esriCmdTypeMenu = 2,
        esriCmdTypeToolControl = 3,
        esriCmdTypeMultiItem = 4,
        esriCmdTypeToolbar = 5
    }
}
