using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS
{
  public static class FeatureExtensionMethods
  {
    /// <summary>
    /// Gets the value associated with the named field from the specified feature
    /// </summary>
    /// <param name="feature">The feature</param>
    /// <param name="fieldName">The named field</param>
    /// <returns>The value as a string</returns>
    public static string GetFieldValue(this IFeature feature, string fieldName)
    {
      // A missing field yields an empty string rather than null.
      string fieldValue = string.Empty;
      int fieldIdx = feature.Fields.FindField(fieldName);
      if (fieldIdx != -1)
      {
        // A null stored value would make ToString throw here.
        fieldValue = feature.get_Value(fieldIdx).ToString();
      }

      return fieldValue;
    }

    /// <summary>
    /// Returns the point halfway along the line, shifted sideways by lateralOffset; returns null
    /// for a null or empty line.
    /// </summary>
    public static IPoint GetPolylineCenter(this IPolyline polyline, double lateralOffset = 0)
    {
      if (polyline == null || polyline.IsEmpty)
        return null;


      IConstructPoint middle = new PointClass();
      // 0.5 with asRatio true means half the total length, e.g. 50 on a line of length 100.
      middle.ConstructOffset(polyline,  esriSegmentExtension.esriNoExtension, 0.5, true, lateralOffset);
      return middle as IPoint;
    }


  }
}
