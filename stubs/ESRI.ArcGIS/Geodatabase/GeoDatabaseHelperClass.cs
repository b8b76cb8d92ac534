// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>Geodatabase helpers: fetching features by their object ids.</summary>
    public class GeoDatabaseHelperClass : IGeoDatabaseBridge
    {
        public IFeatureCursor GetFeatures(IFeatureClass featureClass, ref int[] fids, bool recycling)
        {
            return featureClass.GetFeatures(fids, recycling);
        }
    }
}
