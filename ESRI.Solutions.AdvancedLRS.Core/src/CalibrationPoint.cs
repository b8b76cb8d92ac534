/*
 * A calibration point ties a route, in a network, to an LRM measure at a location. It can hold
 * optional FromDate and ToDate values. Equality and ordering both compare the measure with a
 * tolerance of 1e-8. Equality also checks the route, the network and the dates exactly, and then
 * the geometry. GetHashCode relies on the fields that Equals compares exactly. CompareTo gives a
 * total order: network, then measure, dates, route and shape, and a missing value sorts before a
 * present one.
 */
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class CalibrationPoint : BaseGdbObject, IComparable<CalibrationPoint>
    {
        public CalibrationPoint() { }

        /// <summary>
        /// The base constructor runs before this body, so for a null source ObjectId is set to -1
        /// before ArgumentNullException is thrown.
        /// </summary>
        public CalibrationPoint(CalibrationPoint original)
            : base(original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }
            NetworkId = original.NetworkId;
            RouteId = original.RouteId;
            LRMMeasure = original.LRMMeasure;
            FromDate = original.FromDate;
            ToDate = original.ToDate;
            // Shape goes through the Clone helper, while the other fields are assigned directly.
            Shape = original.Shape.Clone();
        }

        public IGeometry Shape { get; set; }
        public int? NetworkId { get; set; }
        public string RouteId { get; set; }
        public double? LRMMeasure { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }

        public bool IsValid()
        {
            // A usable point needs a network, a non-empty route ID, a measure and a non-empty
            // shape; FromDate and ToDate are optional.
            return  NetworkId != null && !string.IsNullOrEmpty(RouteId) && LRMMeasure != null && Shape != null && !Shape.IsEmpty;
        }

        #region Comparison

        /// <summary>
        /// The static object.Equals handles null on either side and then calls the Equals(object)
        /// override, so two null references count as equal.
        /// </summary>
        public static bool operator ==(CalibrationPoint left, CalibrationPoint right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(CalibrationPoint left, CalibrationPoint right)
        {
            return !Equals(left, right);
        }

        public bool Equals(CalibrationPoint other)
        {
            if (ReferenceEquals(other, null)){return false;}
            if (ReferenceEquals(this, other)) { return true; }

            // Measures must both be present or both be missing; when both are present they count
            // as equal within 1e-8. For example, 10.0 and 10.000000001 match.
            if (LRMMeasure.HasValue != other.LRMMeasure.HasValue){return false;}
            if (LRMMeasure.HasValue)
            {
                if (other.LRMMeasure.HasValue)
                {
                    if (Math.Abs(LRMMeasure.Value - other.LRMMeasure.Value) > 0.00000001)
                        return false;
                }
            }

            // Route IDs are compared exactly, using the ordinal string comparison of
            // string.Equals.
            if (!string.Equals(RouteId, other.RouteId))
                return false;
            
            if (NetworkId != other.NetworkId)
                return false;
            // Each date must be present on both sides or on neither, and a date that is present on
            // both sides must match exactly.
            if (FromDate.HasValue != other.FromDate.HasValue ||
                ToDate.HasValue != other.ToDate.HasValue)
            {
                return false;
            }
            if (FromDate.HasValue)
            {
                if (other.FromDate.HasValue)
                {
                    if (FromDate.Value != other.FromDate.Value)
                        return false;
                }
            }
            if (ToDate.HasValue)
            {
                if (other.ToDate.HasValue)
                {
                    if (ToDate.Value != other.ToDate.Value)
                        return false;
                }
            }

            // Two null shapes finish the check as equal. If only this shape is null, the cast
            // below gives null and the result is false.
            if (Shape == null && other.Shape == null)
                return true;

            // For M-aware points, the M values must match unless both are NaN. If only one side is
            // NaN the comparison is unequal, so the method returns false.
            IMAware leftM = Shape as IMAware;
            IMAware rightM = other.Shape as IMAware;
            if (leftM != null && rightM != null && leftM.MAware && rightM.MAware)
            {
                IPoint leftMPoint = Shape as IPoint;
                IPoint rightMPoint = other.Shape as IPoint;
                if (leftMPoint != null && rightMPoint != null)
                {
                    double leftMValue = leftMPoint.M;
                    double rightMValue = rightMPoint.M;
                    if (!Double.IsNaN(leftMValue) || !Double.IsNaN(rightMValue))
                    {
                        if (leftMValue != rightMValue)
                        {
                            return false;
                        }
                    }
                }
            }

            // The final test is spatial equality through IRelationalOperator.Equals, which the
            // shape must support.
            IRelationalOperator ro = Shape as IRelationalOperator;
            if (ro != null && ro.Equals(other.Shape))
                return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The type must be exactly CalibrationPoint, so an instance of a subclass never equals
            // a CalibrationPoint through this path.
            if (obj.GetType() != typeof(CalibrationPoint))
                return false;

            return Equals((CalibrationPoint)obj);
        }

        /// <summary>
        /// Uses only the route id and network, which Equals matches exactly, so points that Equals
        /// calls equal always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (RouteId != null ? RouteId.GetHashCode() : 0) ^ NetworkId.GetValueOrDefault();
        }

        #endregion

        #region Implementation of Comparable

        /// <summary>
        /// The method reads other without a null check, so callers must pass a non-null point. Null
        /// values and empty values sort first at every key, and the first key that differs decides
        /// the result.
        /// </summary>
        public int CompareTo(CalibrationPoint other)
        {
            int result = 0;
            if (NetworkId.HasValue)
            {
                if (other.NetworkId.HasValue)
                {
                    result = NetworkId.Value.CompareTo(other.NetworkId.Value);
                    if (result != 0)
                        return result;
                }
                else
                    return 1;
            }
            else if (other.NetworkId.HasValue)
                return -1;

            // Measures that are within 1e-8 of each other count as tied, and the comparison moves
            // on to the dates. Otherwise only the sign of the difference matters: for example, 5.2
            // against 5.0 returns 1.
            if (LRMMeasure.HasValue)
            {
                if (other.LRMMeasure.HasValue)
                {
                    double decimalResult = LRMMeasure.Value - other.LRMMeasure.Value;
                    if (Math.Abs(decimalResult) > 0.00000001)
                    {
                        if (decimalResult < 0)
                            return -1;
                        return 1;
                    }
                }
                else
                    return 1;
            }
            else if (other.LRMMeasure.HasValue)
                return -1;
            
            if (FromDate.HasValue)
            {
                if (other.FromDate.HasValue)
                {
                    result = FromDate.Value.CompareTo(other.FromDate.Value);
                    if (result != 0)
                        return result;
                }
                else
                    return 1;
            }
            else if (other.FromDate.HasValue)
                return -1;

            if (ToDate.HasValue)
            {
                if (other.ToDate.HasValue)
                {
                    result = ToDate.Value.CompareTo(other.ToDate.Value);
                    if (result != 0)
                        return result;
                }
                else
                    return 1;
            }
            else if (other.ToDate.HasValue)
                return -1;

            // In this comparison a null route ID and an empty route ID are treated alike.
            // Non-empty IDs are compared with string.CompareTo, which is culture-sensitive.
            if (!String.IsNullOrEmpty(RouteId))
            {
                if (!String.IsNullOrEmpty(other.RouteId))
                {
                    result = RouteId.CompareTo(other.RouteId);
                    if (result != 0)
                        return result;
                }
                else
                    return 1;
            }
            else if (!String.IsNullOrEmpty(other.RouteId))
                return -1;

            // At the shape key, a null shape sorts before a non-null one, and an empty shape sorts
            // before a non-empty one.
            if (Shape != null)
            {
                if (other.Shape != null)
                {
                    if (!Shape.IsEmpty)
                    {
                        if (!other.Shape.IsEmpty)
                        {
                            IRelationalOperator ro = Shape as IRelationalOperator;
                            if (ro != null)
                            {
                                // Shapes that are spatially equal tie, and the result stays 0.
                                if (ro.Equals(other.Shape))
                                {
                                    result = 0;
                                }
                                else
                                {
                                    // Two points that are not spatially equal are ordered by X,
                                    // then by Y. For example, (3,1) against (3,4) gives -1.
                                    IPoint point = Shape as IPoint;
                                    IPoint otherPoint = other.Shape as IPoint;
                                    if (point != null && otherPoint != null)
                                    {
                                        result = point.X.CompareTo(otherPoint.X);
                                        if (result == 0)
                                        {
                                            result = point.Y.CompareTo(otherPoint.Y);
                                        }
                                    }
                                    else
                                        return -1;
                                }
                            }
                            else
                                return -1;
                        }
                        else
                            return 1;
                    }
                    else if (!other.Shape.IsEmpty)
                        return -1;
                }
                else
                    return 1;
            }
            else if (other.Shape != null)
                return -1;

            // The result reaches here as 0 when every key tied, or as the X/Y result of the point
            // comparison.
            return result;
        }

        #endregion
    }
}
