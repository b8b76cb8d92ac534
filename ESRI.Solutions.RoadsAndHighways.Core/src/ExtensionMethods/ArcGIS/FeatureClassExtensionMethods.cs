using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS
{
  /// <summary>
  /// Reads geometry definition and M/Z domain bounds from a feature class's shape field and spatial
  /// reference.
  /// </summary>
  public static class FeatureClassExtensionMethods
  {
    #region Domain Extension Methods

    /// <summary>
    /// Gets the minimum Z value for the specified feature class.
    /// </summary>
    /// <param name="featureClass">The feature class.</param>
    /// <returns>The minimum Z value.</returns>
    public static double GetMinZ(this IFeatureClass featureClass)
    {
      // Stays 0 when the feature class is not an IGeoDataset, so callers cannot tell a real Z
      // minimum of 0 from a missing spatial reference.
      double minZ = 0;
      var featureClassGeoDataSet = featureClass as IGeoDataset;
      if (featureClassGeoDataSet != null)
      {
        // Required only as an out argument; the maximum is discarded.
        double maxZ;
        featureClassGeoDataSet.SpatialReference.GetZDomain(out minZ, out maxZ);
      }
      return minZ;
    }

    /// <summary>
    /// Gets the domain info for a specified feature class based on Z values.
    /// </summary>
    /// <param name="featureClass">The feature class.</param>
    /// <param name="geometryDef">The geometry in the feature class.</param>
    /// <param name="minZ">The minimum Z value.</param>
    /// <param name="maxZ">The maximum Z value.</param>
    public static void GetZDomainInfo(this IFeatureClass featureClass, out IGeometryDef geometryDef, out double minZ, out double maxZ)
    {
      // Assumes the shape field exists; FindField returns -1 otherwise and get_Field fails on that
      // index.
      var field = featureClass.Fields.get_Field(featureClass.Fields.FindField(featureClass.ShapeFieldName));
      geometryDef = field.GeometryDef;
      // Both bounds stay 0 when the class is not an IGeoDataset.
      minZ = 0;
      maxZ = 0;
      var featureClassGeoDataSet = featureClass as IGeoDataset;
      if (featureClassGeoDataSet != null)
      {
        featureClassGeoDataSet.SpatialReference.GetZDomain(out minZ, out maxZ);
      }
    }

    /// <summary>
    /// Gets the domain info for a specified feature class based on M and Z values.
    /// </summary>
    /// <param name="featureClass">The feature class.</param>
    /// <param name="geometryDef">The geometry in the feature class.</param>
    /// <param name="minM">The minimum measure.</param>
    /// <param name="maxM">The maximum measure.</param>
    /// <param name="minZ">The minimum Z value.</param>
    /// <param name="maxZ">The maximum Z value.</param>
    public static void GetDomainInfo(this IFeatureClass featureClass, out IGeometryDef geometryDef, out double minM, out double maxM, out double minZ, out double maxZ)
    {
      var field = featureClass.Fields.get_Field(featureClass.Fields.FindField(featureClass.ShapeFieldName));
      geometryDef = field.GeometryDef;

      // M and Z bounds all come from the spatial reference domain, not from the data stored in the
      // class.
      GetMAndZDomainMinMax(featureClass, out minM, out maxM, out minZ, out maxZ);
    }

    /// <summary>
    /// Every out value defaults to 0, so a class without a geodataset reports the range 0 to 0 for
    /// both M and Z.
    /// </summary>
    private static void GetMAndZDomainMinMax(this IFeatureClass featureClass, out double mMin, out double mMax, out double zMin, out double zMax)
    {
      zMin = 0;
      mMin = 0;
      zMax = 0;
      mMax = 0;
      var featureClassGeoDataSet = featureClass as IGeoDataset;
      if (featureClassGeoDataSet != null)
      {
        featureClassGeoDataSet.SpatialReference.GetMDomain(out mMin, out mMax);
        featureClassGeoDataSet.SpatialReference.GetZDomain(out zMin, out zMax);
      }
    }



    #endregion

  }
}
