// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface ICommandBars
    {
        ICommandItem Find(object identifier, bool noRecurse = false, bool noCreate = false);
        ICommandBar Create(string name, esriCmdBarType barType);
    }
}
