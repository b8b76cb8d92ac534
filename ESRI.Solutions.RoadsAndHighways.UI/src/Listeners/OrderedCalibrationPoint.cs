/*
 * Pairs a calibration point with its object id and its distance along the route, so that a list of
 * them can be sorted by position along the route. Sorting uses distance first and breaks ties by
 * LRM measure.
 */
using System;

namespace ESRI.Solutions.RoadsAndHighways.UI.Listeners
{
    /// <summary>
    /// For updating CalibrationPoints we'll order them by the distance along the route
    /// </summary>
    class OrderedCalibrationPoint : IComparable<OrderedCalibrationPoint>
    {
        /// <summary>
        /// A null other sorts first. On a distance tie, measures decide only when both points and
        /// both measures exist; for example, equal distances with measures 10 and 12 give -1.
        /// Otherwise the tie stays 0.
        /// </summary>
        public int CompareTo(OrderedCalibrationPoint other)
        {
            if (null == other)
                return 1;

            int returnValue = DistanceAlongRoute.CompareTo(other.DistanceAlongRoute);
            if (0 == returnValue)
                if (null != CalibrationPoint && CalibrationPoint.LRMMeasure != null && null != other.CalibrationPoint && other.CalibrationPoint.LRMMeasure != null)
                {
                    double cpLrmMeasure = (double)CalibrationPoint.LRMMeasure;
                    returnValue = cpLrmMeasure.CompareTo((double)other.CalibrationPoint.LRMMeasure);
                }
            return returnValue;
        }

        public int ObjectId;
        public AdvancedLRS.Core.CalibrationPoint CalibrationPoint;
        public double DistanceAlongRoute;
    }
}
