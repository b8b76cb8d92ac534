// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.DataSourcesRaster
{
    public interface IRasterBandCollection
    {
        int Count { get; }
        int get_BandIndex(string bandName);
        IndexedProperty<string, int> BandIndex { get; }
    }
}
