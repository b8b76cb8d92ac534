/*
 * Returns the first or last vertex of a centerline's polyline shape, or null when the centerline
 * is null or its shape is empty.
 */
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS
{
  public static class CenterlineExtMethods
  {
    public static IPoint ExtMethodGetFromPoint(this Centerline cl)
    {
      if (cl != null && !cl.Shape.IsEmpty)
        return (cl.Shape as IPolyline6).FromPoint;
      return null;
    }

    public static IPoint ExtMethodGetToPoint(this Centerline cl)

    {
      if (cl != null && !cl.Shape.IsEmpty)
        return (cl.Shape as IPolyline6).ToPoint;
      return null;
    }

  }
}
