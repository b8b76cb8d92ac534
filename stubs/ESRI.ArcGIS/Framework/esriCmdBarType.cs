// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public enum esriCmdBarType
    {
        esriCmdBarTypeToolbar = 0,
        esriCmdBarTypeMenu = 1,
        esriCmdBarTypeShortcutMenu = 2
    }
}
