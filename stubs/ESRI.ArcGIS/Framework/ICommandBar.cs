// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface ICommandBar : ICommandItem
    {
        ICommandItem Add(object identifier, ref object index);
        ICommandItem Find(object identifier, bool noRecurse = false);
        ICommandItem Popup(int x = 0, int y = 0);
    }
}
