using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS
{
  public static class PolylineExtMethods
  {
    /// <summary>
    /// True only for a Z-aware, Z-simple line whose Z range is not 0 to 0, i.e. it carries real
    /// heights.
    /// </summary>
    private static bool ZAwareAndSimpleAndNotJustZero(this IPolyline polyline)
    {
      // The hard cast throws for a non-IZAware line, so the null check never fires; Get2Or3DLength
      // catches that throw.
      IZAware zAwareCurve = (IZAware)polyline;
      if (zAwareCurve != null && zAwareCurve.ZAware && zAwareCurve.ZSimple)
      {
        IZCollection myZObject = polyline as IZCollection;
        if (myZObject != null)
        {
          if ((myZObject.ZMax != 0 || myZObject.ZMin != 0))
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the length of a polyline taking into account 3D length with m if ZAware and ZSimple
    /// </summary>
    /// <param name="pl"></param>
    /// <returns></returns>
    public static double Get2Or3DLength(this IPolyline pl)
    {
      // The 2D length is the result whenever the 3D path does not apply or throws.
      double length = pl.Length;

      try
      {
        // This could be a longer Length than the 2D version
        if (ZAwareAndSimpleAndNotJustZero(pl))
        {
          var curve3 = pl as ICurve3D;
          if (curve3 != null)
          {
            length = curve3.Length3D;
          }
        }
      }
      catch
      {
        // ignored
      }

      return length;
    }

    /// <summary>
    /// Reports why a line has no usable 3D length through shapeLengthType: Unk, TwoD, ThreeDWithNaN
    /// or ThreeDAllZeros.
    /// </summary>
    public static bool IsZAwareAndSimpleAndNonZero(this IPolyline pl, out ShapeLengthType shapeLengthType)
    {
      if (!IsPolylineZAwareAndSimple(pl, out shapeLengthType))
        return false;

      if (!pl.ZAwareAndSimpleAndNotJustZero())
      {
        shapeLengthType = ShapeLengthType.ThreeDAllZeros;
        return false;
      }

      shapeLengthType = ShapeLengthType.ThreeD;
      return true;
    }

    public static bool AllZsEqualToZero(this IPolyline pl)
    {
      IGeometryCollection geomCollection = pl as IGeometryCollection;
      // Any Z within 1e-7 of zero counts as zero; a line with no parts returns true.
      for (int i = 0; i < geomCollection.GeometryCount; i++)
      {
        IPointCollection ptCollection = geomCollection.get_Geometry(i) as IPointCollection;
        for (int j = 0; j < ptCollection.PointCount; j++)
        {
          if (System.Math.Abs(ptCollection.get_Point(j).Z - 0) > 0.0000001)
            return false;
        }
      }

      return true;
    }

    private static bool IsPolylineZAwareAndSimple(this IPolyline pl, out ShapeLengthType shapeLengthType)
    {
      // Unk stays set for a null line or one without IZAware.
      shapeLengthType = ShapeLengthType.Unk;
      if (pl != null)
      {
        var zAwareCurve = pl as IZAware;
        if (zAwareCurve != null)
        {
          if (zAwareCurve.ZAware)
          {
            if (!zAwareCurve.ZSimple)
            {
              shapeLengthType = ShapeLengthType.ThreeDWithNaN;
              return false;
            }
          }
          else
          {
            shapeLengthType = ShapeLengthType.TwoD;
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// With asRatio true the result is a 0 to 1 fraction, otherwise a length; points beyond the
    /// ends project to the nearest end since there is no extension.
    /// </summary>
    public static double DistanceOfPntAlong(this IPolyline polyline, IPoint point, bool asRatio = false)
    {
      var curve3 = (ICurve3)polyline;
      double distanceAlong = 0;
      double distFromPt = 0;
      bool bRightSide = false;
      IPoint pNewPoint = new PointClass();
      curve3.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, point, asRatio, pNewPoint, ref distanceAlong, ref distFromPt, ref bRightSide);
      return distanceAlong;
    }

  }

}
