using ESRI.ArcGIS.esriSystem;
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

    /// <summary>
    /// Makes the measures of the line from point onward start at point's measure: the location
    /// on the line nearest to point takes point.M, and every vertex from there to the end of the
    /// line is shifted by the same amount, so the measure differences along that stretch are
    /// kept. firstMeasureEndPt is that location with its new measure. dirIndicator is 1 when the
    /// measures grow from there to the end of the line, -1 when they fall and 0 when they stay or
    /// are unknown. geomChanged tells whether any measure changed; a point (or location) without a
    /// measure changes nothing.
    /// </summary>
    public static void ApplyFirstMeasures(this IPolyline polyline, IPoint point, out IPoint firstMeasureEndPt,
      out int dirIndicator, out bool geomChanged)
    {
      firstMeasureEndPt = null;
      dirIndicator = 0;
      geomChanged = false;
      if (polyline == null || polyline.IsEmpty || point == null || point.IsEmpty)
        return;

      double distanceAlong = 0;
      double distFromPt = 0;
      bool bRightSide = false;
      IPoint nearestPoint = new PointClass();
      polyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, point, false, nearestPoint, ref distanceAlong, ref distFromPt, ref bRightSide);
      firstMeasureEndPt = nearestPoint;

      double shift = double.IsNaN(point.M) || double.IsNaN(nearestPoint.M) ? 0.0 : point.M - nearestPoint.M;
      if (shift != 0.0)
      {
        // Vertices are walked part by part; the distance along the line runs over the parts only,
        // not across the gaps between them.
        var parts = (IGeometryCollection)polyline;
        var vertices = (IPointCollection)polyline;
        int vertexIndex = 0;
        double along = 0.0;
        for (int i = 0; i < parts.GeometryCount; i++)
        {
          var partPoints = (IPointCollection)parts.get_Geometry(i);
          IPoint previous = null;
          for (int j = 0; j < partPoints.PointCount; j++, vertexIndex++)
          {
            IPoint vertex = vertices.get_Point(vertexIndex);
            if (previous != null)
              along += System.Math.Sqrt((vertex.X - previous.X) * (vertex.X - previous.X) + (vertex.Y - previous.Y) * (vertex.Y - previous.Y));
            previous = vertex;
            if (along >= distanceAlong && !double.IsNaN(vertex.M))
            {
              IPoint shifted = (IPoint)((IClone)vertex).Clone();
              shifted.M = vertex.M + shift;
              vertices.UpdatePoint(vertexIndex, shifted);
              geomChanged = true;
            }
          }
        }
        nearestPoint.M = point.M;
      }

      double lastM = polyline.ToPoint.M;
      if (!double.IsNaN(lastM) && !double.IsNaN(nearestPoint.M) && lastM != nearestPoint.M)
        dirIndicator = lastM > nearestPoint.M ? 1 : -1;
    }

  }

}
