/*
 * Compares two calibration points field by field. The network, route, measure, date and shape
 * checks treat two missing values as a match and one missing value as a mismatch. Each works out a
 * compare value and reports a match only when it is zero. ExtMethodSameNetIdRouteIdAndShp checks
 * network, route and shape. ExtMethodEquivalent checks network, measure within a tolerance, route,
 * dates and shape, and stops at the first mismatch.
 */
using System;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS
{
  public static class CpExtMethods
  {
    public static bool ExtMethodSameNetIdRouteIdAndShp(this CalibrationPoint thisCp, CalibrationPoint otherCp, bool chkIfOtherCpWithinThisCpDateRange = false)
    {
      if (!CheckNetworkId(thisCp, otherCp))
        return false;

      if (!CheckRouteId(thisCp, otherCp))
        return false;

      return CheckShape(thisCp, otherCp);
    }

    /// <summary>
    /// With chkIfOtherCpWithinThisCpDateRange false, both dates must match exactly. With it true,
    /// the date test goes through CheckDateRange, which also accepts other's range lying inside
    /// this point's range.
    /// </summary>
    public static bool ExtMethodEquivalent(this CalibrationPoint thisCp, CalibrationPoint otherCp, double mTolerance, bool chkIfOtherCpWithinThisCpDateRange = false)
    {
      if (!CheckNetworkId(thisCp, otherCp))
        return false;

      if (!CheckMeasure(thisCp, otherCp, mTolerance))
        return false;

      if (!CheckRouteId(thisCp, otherCp))
        return false;

      if (chkIfOtherCpWithinThisCpDateRange)
      {
        if (!CheckDateRange(thisCp, otherCp))
          return false;
      }
      else
      {
        if (!CheckFromDate(thisCp, otherCp))
          return false;

        if (!CheckToDate(thisCp, otherCp))
          return false;
      }

      return CheckShape(thisCp, otherCp);
    }

    private static bool CheckNetworkId(CalibrationPoint thisCp, CalibrationPoint other)
    {
      if (thisCp.NetworkId != null)
      {
        if (other.NetworkId != null)
        {
          // Compare the NetworkIds
          var compareValue = thisCp.NetworkId.Value.CompareTo(other.NetworkId.Value);
          if (compareValue != 0)
            return false;
        }
        else
          return false;
      }
      else if (other.NetworkId != null)
        return false;

      return true;
    }

    /// <summary>
    /// A null RouteId and an empty one both count as missing, so two missing ids compare equal.
    /// </summary>
    private static bool CheckRouteId(CalibrationPoint thisCp, CalibrationPoint other)
    {
      int compareValue = 0;
      // Can only have a valid Calibration Point if RouteId is set
      if (!String.IsNullOrEmpty(thisCp.RouteId))
      {
        if (!String.IsNullOrEmpty(other.RouteId))
        {
          compareValue = thisCp.RouteId.CompareTo(other.RouteId);
        }
        else
          compareValue = 1;
      }
      else if (!String.IsNullOrEmpty(other.RouteId))
      {
        compareValue = -1;
      }

      return compareValue == 0;
    }

    /// <summary>
    /// Measures match when they differ by no more than mTolerance, because the compare value is set
    /// only when the gap is larger. Example: 10.0 and 10.004 with tolerance 0.005 match, while 10.0
    /// and 10.01 do not.
    /// </summary>
    private static bool CheckMeasure(CalibrationPoint thisCp, CalibrationPoint other, double mTolerance)
    {
      int compareValue = 0;
      if (thisCp.LRMMeasure != null)
      {
        if (other.LRMMeasure != null)
        {
          if (Math.Abs(thisCp.LRMMeasure.Value - other.LRMMeasure.Value) > mTolerance)
          {
            compareValue = thisCp.LRMMeasure.Value.CompareTo(other.LRMMeasure.Value);
          }
        }
        else
          compareValue = 1;
      }
      else if (other.LRMMeasure != null)
      {
        compareValue = -1;
      }

      return compareValue == 0;
    }

    private static bool CheckToDate(CalibrationPoint thisCp, CalibrationPoint other)
    {
      int compareValue = 0;
      if (thisCp.ToDate != null)
      {
        if (other.ToDate != null)
        {
          compareValue = thisCp.ToDate.Value.CompareTo(other.ToDate.Value);
        }
        else
          compareValue = 1;
      }
      else if (other.ToDate != null)
      {
        compareValue = -1;
      }

      return compareValue == 0;
    }

    private static bool CheckFromDate(CalibrationPoint thisCp, CalibrationPoint other)
    {
      int compareValue = 0;
      if (thisCp.FromDate != null)
      {
        if (other.FromDate != null)
        {
          compareValue = thisCp.FromDate.Value.CompareTo(other.FromDate.Value);
        }
        else
          compareValue = 1;
      }
      else if (other.FromDate != null)
      {
        compareValue = -1;
      }

      return compareValue == 0;
    }

    /// <summary>
    /// Two empty shapes match, and an empty shape never matches a non-empty one. Point shapes are
    /// compared by location through IRelationalOperator. A point that does not expose that operator
    /// counts as different.
    /// </summary>
    private static bool CheckShape(CalibrationPoint thisCp, CalibrationPoint other)
    {
      int compareValue = 0;
      if (thisCp.Shape != null)
      {
        if (other.Shape != null)
        {
          if (!thisCp.Shape.IsEmpty)
          {
            if (!other.Shape.IsEmpty)
            {
              var thisPoint = thisCp.Shape as IPoint;
              var otherPoint = other.Shape as IPoint;
              if (thisPoint != null)
              {
                if (otherPoint != null)
                {
                  bool fEquals = false;
                  var relationalOperator = thisPoint as IRelationalOperator;
                  if (relationalOperator != null)
                    fEquals = relationalOperator.Equals(otherPoint);

                  if (fEquals)
                    compareValue = 0;
                  else
                    compareValue = 1;
                }
              }
              else if (otherPoint != null)
              {
                compareValue = -1;
              }
            }
            else
              compareValue = 1;
          }
          else if (!other.Shape.IsEmpty)
          {
            compareValue = -1;
          }
        }
        else
          compareValue = 1;
      }
      else if (other.Shape != null)
      {
        compareValue = -1;
      }

      return compareValue == 0;
    }

    /// <summary>
    /// Accepts four cases: both dates equal; equal from dates with this ToDate later; equal to
    /// dates with this FromDate earlier; or neither date equal, with this range strictly wider at
    /// both ends. Comparisons use ticks, and a null on either side fails a strict comparison.
    /// Example: this 100 to 500 and other 200 to 400 match, but this 100 to 300 and other 200 to
    /// 400 do not.
    /// </summary>
    private static bool CheckDateRange(CalibrationPoint thisCp, CalibrationPoint other)
    {
      if (CheckFromDate(thisCp, other) && CheckToDate(thisCp, other))
        return true;

      if (CheckFromDate(thisCp, other) )
      {
          if (thisCp.ToDate != null)
          {
            if (other.ToDate != null)
            {
              if (thisCp.ToDate.Value.Ticks > other.ToDate.Value.Ticks)
                return true;

            }
          }

          return false;
        }

        if (CheckToDate(thisCp, other))
        {
          if (thisCp.FromDate != null)
          {
            if (other.FromDate != null)
            {
              if (thisCp.FromDate.Value.Ticks < other.FromDate.Value.Ticks)
                return true;

            }
          }

          return false;
        }

        if (!CheckFromDate(thisCp, other) && !CheckToDate(thisCp, other))
        {
          bool fromDateIn = false;
          if (thisCp.FromDate != null)
          {
            if (other.FromDate != null)
            {
              if (thisCp.FromDate.Value.Ticks < other.FromDate.Value.Ticks)
                fromDateIn = true;
            }
          }
          bool toDateIn = false;
          if (thisCp.ToDate != null)
          {
            if (other.ToDate != null)
            {
              if (thisCp.ToDate.Value.Ticks > other.ToDate.Value.Ticks)
                toDateIn = true;
            }
          }

          if (fromDateIn && toDateIn)
            return true;
        }

      return false;
    }

  }

}
