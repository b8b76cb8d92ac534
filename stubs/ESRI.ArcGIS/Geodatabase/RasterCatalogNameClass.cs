// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>The name of a raster catalog: a feature class whose rows hold rasters.</summary>
    public class RasterCatalogNameClass : FeatureClassNameClass
    {
    }
}
