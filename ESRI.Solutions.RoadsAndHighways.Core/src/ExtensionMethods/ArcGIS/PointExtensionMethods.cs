using System;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS
{
  /// <summary>
  /// Point comparison and distance helpers.
  /// </summary>
  public static class PointExtensionMethods
  {
    #region Test for Equality

    /// <summary>
    /// Determines whether the specified point is equal to the other point by testing their coordinates with the specified tolerance.
    /// </summary>
    /// <param name="thisPoint">This point.</param>
    /// <param name="otherPoint">The other point.</param>
    /// <param name="tolerance">The tolerance.</param>
    /// <returns></returns>
    public static bool IsEqualByCoordinates(this IPoint thisPoint, IPoint otherPoint, double tolerance)
    {
      // Two null points count as equal; one null point never equals a non-null point.
      if (thisPoint == null)
        return otherPoint == null;
      if (otherPoint == null)
        return false;

      // Comparing squared values avoids a square root, e.g. tolerance 0.5 gives tol2 0.25, so dx
      // 0.3 and dy 0.4 (0.25) still match.
      double tol2 = tolerance * tolerance;

      double dx = thisPoint.X - otherPoint.X;
      double dy = thisPoint.Y - otherPoint.Y;
      // Only X and Y are compared; Z and M are ignored.
      return dx * dx + dy * dy <= tol2;
    }

    /// <summary>
    /// Determines whether the specified point is equal to the other point by testing their location using IRelationalOperator.
    /// </summary>
    /// <param name="thisPoint">This point.</param>
    /// <param name="otherPoint">The other point.</param>
    /// <returns></returns>
    public static bool IsEqualByLocation(this IPoint thisPoint, IPoint otherPoint)
    {
      if (thisPoint == null)
        return otherPoint == null;
      if (otherPoint == null)
        return false;

      var relationalOperator = thisPoint as IRelationalOperator;
      return relationalOperator != null && relationalOperator.Equals(otherPoint);
    }

    /// <summary>
    /// Determines whether this point is empty (or null), or else equal to the other point by location.
    /// An empty point has no location worth keeping, so it counts as a match.
    /// </summary>
    /// <param name="thisPoint">This point.</param>
    /// <param name="otherPoint">The other point.</param>
    /// <returns></returns>
    public static bool IsEmptyOrEqualByLocation(this IPoint thisPoint, IPoint otherPoint)
    {
      if (thisPoint == null || thisPoint.IsEmpty)
        return true;

      return thisPoint.IsEqualByLocation(otherPoint);
    }

    #endregion

    #region Return Euclidean Distance to other point

    /// <summary>
    /// Gets the Euclidean distance to other point.
    /// </summary>
    /// <param name="point1">The point1.</param>
    /// <param name="point2">The point2.</param>
    /// <returns>Euclidean distance</returns>
    public static double GetEuclideanDistance(this IPoint point1, IPoint point2)
    {
      try
      {
        // Equal locations short-circuit to 0, also bypassing any Z difference.
        if (point1.IsEqualByLocation(point2))
          return 0;

        var dx = point1.X - point2.X;
        var dy = point1.Y - point2.Y;
        // 3D is used only when both points implement IZAware and have ZAware switched on.
        if (point1 is IZAware && ((IZAware)point1).ZAware && point2 is IZAware && ((IZAware)point2).ZAware)
        {
          double dz = point1.Z - point2.Z;
          return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
        return Math.Sqrt(dx * dx + dy * dy);
      }
      catch (Exception)
      {
        // Fallback when reading coordinates throws; uses the geometry operators instead of the
        // manual formula.
        if (point1 is IZAware && point2 is IZAware)
          return (point1 as IProximityOperator3D).ReturnDistance3D(point2);
        return (point1 as IProximityOperator).ReturnDistance(point2);
      }
    }
    #endregion
  }
}
