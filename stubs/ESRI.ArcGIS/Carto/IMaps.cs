// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface IMaps
    {
        int Count { get; }
        [System.Runtime.CompilerServices.IndexerName("Items")]
        IMap this[int index] { get; }
        IMap get_Item(int index);
    }
}
