// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    public interface IToolBarDef
    {
        string Caption { get; }
        string Name { get; }
        int ItemCount { get; }
        void GetItemInfo(int pos, IItemDef itemDef);
    }
}
