using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class GeoDatasetExtensionMethods
    {
        /// <summary>
        /// The feature class as a geographic dataset (extent and spatial reference); every feature
        /// class is one.
        /// </summary>
        public static IGeoDataset AsGeoDataset(this IFeatureClass featureClass)
        {
            return (IGeoDataset)featureClass;
        }
    }
}
