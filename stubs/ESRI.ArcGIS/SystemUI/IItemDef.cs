// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    public interface IItemDef
    {
        string ID { get; set; }
        bool Group { get; set; }
        int SubType { get; set; }
    }
}
