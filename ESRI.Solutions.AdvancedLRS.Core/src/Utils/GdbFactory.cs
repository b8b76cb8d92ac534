using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// Creates the host's singleton factories used across the assemblies.
    /// </summary>
    public static class GdbFactory
    {
        /// <summary>
        /// The spatial reference environment, which builds coordinate systems and transformations
        /// from well-known ids.
        /// </summary>
        public static ISpatialReferenceFactory3 CreateSpatialReferenceFactory()
        {
            return new SpatialReferenceEnvironmentClass();
        }

        /// <summary>
        /// The geographic or projected coordinate system with the given well-known id.
        /// </summary>
        public static ISpatialReference CreateSpatialReference(int wkid)
        {
            return CreateSpatialReferenceFactory().CreateSpatialReference(wkid);
        }
    }
}
