using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using NLog;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using CPClasses = ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.DAL;

namespace ESRI.Solutions.RoadsAndHighways.UI.Utils
{
    /// <summary>
    /// Route related UI utils.
    /// </summary>
    public class RouteUtils
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Validate RouteID input exists
        /// </summary>
        /// <param name="ext">HighwayDataManagementExtension</param>
        /// <param name="routeId">route Id</param>
        /// <param name="msg">output error message</param>
        /// <returns>true if input is valid, false otherwise</returns>
        internal static bool ValidateInputRouteId(IHighwaysToolsShared ext, string routeId, out string msg)
        {
            if (string.IsNullOrEmpty(routeId))
            {
                msg = Resources.NoRouteIDSpecified;
                return false;
            }
            //Make sure a route with this RouteId exists
            if (!DoesRouteExist(ext, routeId))
            {
                msg = string.Format(Resources.RouteNotExistsWithValue, routeId);
                return false;
            }
            msg = "";
            return true;
        }

        /// <summary>
        /// Validate RouteID input for creating a route
        /// </summary>
        /// <param name="ext">HighwayDataManagementExtension</param>
        /// <param name="routeId">route Id</param>
        /// <param name="msg">output error message</param>
        /// <returns>true if input is valid, false otherwise</returns>
        internal static bool ValidateInputRouteIdCreateRoute(IHighwaysToolsShared ext, string routeId, out string msg)
        {
            if (string.IsNullOrEmpty(routeId))
            {
                msg = Resources.NoRouteIDSpecified;
                return false;
            }
            //Make sure we don't already have a route with this RouteId
            if (DoesRouteExist(ext, routeId))
            {
                msg = string.Format(Resources.RouteAlreadyExistsWithValue, routeId);
                return false;
            }
            if (IsRouteIdLengthTooLong(ext, routeId))
            {
                msg = Resources.RouteNameGreaterThanFieldLength;
                return false;
            }
            msg = "";
            return true;
        }

        /// <summary>
        /// Validate RouteID input for Reverse Route
        /// </summary>
        /// <param name="ext">HighwayDataManagementExtension</param>
        /// <param name="routeId">route Id</param>
        /// <param name="msg">output error message</param>
        /// <returns>true if input is valid, false otherwise</returns>
        internal static bool ValidateInputRouteIdReverseRoute(IHighwaysToolsShared ext, string routeId, out string msg)
        {
            if (string.IsNullOrEmpty(routeId))
            {
                msg = Resources.NoRouteIDSpecified;
                return false;
            }
            if (!DoesRouteExist(ext, routeId))
            {
                // The route may exist at other dates but not at the current one. In that case the
                // message names the start date problem instead of plain non-existence.
                if (DoesRouteExist2(ext, routeId))
                {
                    msg = string.Format(Resources.RouteNotExistsWithValueAtStartDate, routeId);
                }
                else
                {
                    msg = string.Format(Resources.RouteNotExistsWithValue, routeId);
                }                
                return false;
            }
            msg = "";
            return true;
        }

        /// <summary>
        /// Validate RouteID input for Reassign Route
        /// </summary>
        /// <param name="ext">HighwayDataManagementExtension</param>
        /// <param name="routeId">route Id</param>
        /// <param name="msg">output error message</param>
        /// <returns>true if input is valid, false otherwise</returns>
        internal static bool ValidateInputRouteIdReassignRoute(IHighwaysToolsShared ext, string routeId, out string msg)
        {
            if (string.IsNullOrEmpty(routeId))
            {
                msg = Resources.NoRouteIDSpecified;
                return false;
            }
            //Reassigning a route to a route name that exists is technically allowed, but it generally wouldn't be recommended.
            if ((!DoesRouteExist(ext, routeId)) && IsRouteIdLengthTooLong(ext, routeId))
            {
                msg = Resources.RouteNameGreaterThanFieldLength;
                return false;
            }
            msg = "";
            return true;
        }

        /// <summary>
        /// Check if the routeId string length is greater than the field length in Persisted network feature class
        /// </summary>
        /// <param name="extension">Highway Data Management Extension</param>
        /// <param name="routeId">route name/id</param>
        /// <returns>true if the input string is too long, false otherwise</returns>
        internal static bool IsRouteIdLengthTooLong(IHighwaysToolsShared extension, string routeId)
        {
            // Empty input returns false before the extension is checked, so a null extension is
            // not reported for an empty id.
            if (string.IsNullOrEmpty(routeId)) { return false; }
            if (extension == null) throw new ArgumentNullException("extension");

            int fieldIndex = extension.PersistedNetworkFeatureClass.Fields.FindField(extension.Network.PersistedFeatureClassRouteIdFieldName);
            IField field = extension.PersistedNetworkFeatureClass.Fields.Field[fieldIndex];

            // The limit is the declared length of the route id field in the persisted network
            // feature class.
            if (routeId.Length > field.Length)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if a route with the given routeId exists at the temporal view date
        /// </summary>
        /// <param name="extension">Highway Data Management Extension</param>
        /// <param name="routeId">route name/id</param>
        /// <param name="temporalViewDate">temporal view date</param>
        /// <returns>true if the route exists, false otherwise</returns>
        internal static bool DoesRouteExist(IHighwaysToolsShared extension, string routeId, DateTime? temporalViewDate = null)
        {
            if (extension == null) throw new ArgumentNullException("extension");
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");
            // Without a date, the extension's current temporal date decides existence.
            if (temporalViewDate == null) temporalViewDate = extension.TemporalDate;
            try
            {
                IPolyline routePolyline = IntersectionUtils.GetRoutePolyline(extension, routeId, temporalViewDate);
                if (routePolyline != null)
                {
                    // The polyline is released at once because only its existence is needed here.
                    Marshal.ReleaseComObject(routePolyline);
                    return true;
                }
            }
            catch (COMException) { }
            return false;
        }

        private static bool DoesRouteExist2(IHighwaysToolsShared extension, string routeId)
        {
            if (extension == null) throw new ArgumentNullException("extension");
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");
            try
            {
                RouteManager routeForLocate = new RouteManager(extension.Lrs, extension.Network, routeId);
                Dictionary<string, List<TemporalRange>> resultIds = routeForLocate.GetTemporalRanges(new List<string> { routeId });

                if (resultIds != null && resultIds.ContainsKey(routeId))
                {
                    List<TemporalRange> ranges = resultIds[routeId];
                    if (ranges != null && ranges.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch (COMException) { }
            return false;
        }

        internal static List<string> GetRouteIds(Lrs lrs, Network network, IFeatureClass networkFeatureClass, DateTime? tvd, string routeId)
        {
            var routeResultset = new NetworkRouteRepository(lrs, network.NetworkId, true, null)
            {
                TemporalViewDate = tvd
            };

            NetworkRoute modifiedRoute = routeResultset.GetSingleByRouteId(routeId);

            if (modifiedRoute == null)
            {
                // Returns null, not an empty list, when no route with this id exists at the date.
                return null;
            }
            //Use the names of network route fields to find our values on that network route feature.
            List<int> networkAttributeIndices = new List<int>();
            var routeFields = network.GetRouteFieldNames(null);
            foreach (NetworkFieldName networkField in routeFields)
            {
                //Find the field index in the persisted feature class (look by names).
                int fieldIndex = networkFeatureClass.FindField(networkField.Name);
                // Network route fields missing from the feature class are skipped, so the result
                // can have fewer entries than the network field list. Its order follows the
                // network field order.
                if (fieldIndex != -1)
                {
                    networkAttributeIndices.Add(fieldIndex);
                }
            }

            //Read each value from this route feature as a string (empty for null values).
            List<string> deleteRouteList = new List<string>();
            foreach (int networkAttributeIndex in networkAttributeIndices)
            {
                // Values are read by feature class field index. Null and DBNull become empty
                // strings so every found field yields one entry.
                object val = modifiedRoute.Values[networkAttributeIndex];
                if (!val.IsNullOrDBNull())
                {
                    deleteRouteList.Add(val.ToString());
                }
                else
                {
                    deleteRouteList.Add(string.Empty);
                }
            }
            return deleteRouteList;
        }

        /// <summary>
        /// Calculate the distance value to assign to calibration point 
        ///    assuming it is associated with the given route.
        /// </summary>
        /// <param name="calibrationPoint">candidate calibration point</param>
        /// <param name="routeShape">route geometry</param>
        /// <param name="searchTolerance">max search tolerance</param>
        /// <param name="use3D">true if 3d</param>
        /// <returns>distance at point if found, NaN if failed to locate</returns>
        internal static double GetDistanceAlongRoute(IPoint calibrationPoint, IPolyline routeShape, double searchTolerance, bool use3D = false)
        {
            IPoint pOnCurve = new PointClass();
            double distanceAlongRoute = double.NaN;
            double distanceFromRoute = 0;
            bool bRightSide = false;

            if (routeShape != null && !routeShape.IsEmpty)
            {
                routeShape.QueryPointAndDistance(esriSegmentExtension.esriNoExtension,
                                                 calibrationPoint, false, pOnCurve, ref distanceAlongRoute,
                                                 ref distanceFromRoute, ref bRightSide);

                // Points beyond searchTolerance from the route return NaN rather than a distance.
                // An empty or null shape also returns NaN.
                if (distanceFromRoute > searchTolerance)
                {
                    distanceAlongRoute = double.NaN;
                }
                else
                {
                    //Do a second pass from the point on the curve to get the 3D distance...
                    var curve3D = routeShape as ICurve3D;
                    if (use3D && curve3D != null)
                    {
                        // The snapped point is cloned because pOnCurve is also the output of the
                        // 3D query and would otherwise be overwritten while it is still being
                        // read.
                        calibrationPoint = pOnCurve.Clone();
                        curve3D.QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension,
                                                        calibrationPoint, false, pOnCurve,
                                                        ref distanceAlongRoute, ref distanceFromRoute);
                    }
                }
            }
            return distanceAlongRoute;
        }


        /// <summary>
        /// Get ordered list of calibration points for given route
        /// </summary>
        /// <param name="lrs">Lrs</param>
        /// <param name="network">Network</param>
        /// <param name="routeID">route ID</param>
        /// <param name="tvd">temporal view date</param>
        /// <param name="routeShape">route shape</param>
        /// <param name="routeHasSameFromToDates">route has same from/to dates</param>
        /// <returns>ordered list of calibration points containing distance</returns>
        internal static List<OrderedCalibrationPoint> GetOrderedCalibrationPoints(Lrs lrs, Network network, string routeID, DateTime? tvd, IPolyline routeShape, bool routeHasSameFromToDates)
        {
            var UnsortedCalibrationPoints = new List<OrderedCalibrationPoint>();

            var spref = routeShape.SpatialReference as ISpatialReferenceTolerance;
            // When the spatial reference has no valid tolerance, 0 is used, so only points lying
            // exactly on the route get a distance.
            var xyTol = 0.0;
            if (spref != null && spref.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
            {
                if (!spref.XYTolerance.IsNaNOrInfinity())
                    xyTol = spref.XYTolerance;
            }

            var calPointResultset = new CalibrationPointRepository(lrs, false)
            {
                TemporalViewDate = tvd
            };

            var calibrationPoints = calPointResultset.GetMultipleByRouteId(network.NetworkId, routeID, null, true, null, 100, routeHasSameFromToDates);
            foreach (var calibrationPoint in calibrationPoints)
            {
                var ocp = new OrderedCalibrationPoint
                {
                    ObjectId = calibrationPoint.ObjectId,
                    CalibrationPoint = calibrationPoint,
                    DistanceAlongRoute = GetDistanceAlongRoute(calibrationPoint.Shape as IPoint, routeShape, xyTol)
                };
                UnsortedCalibrationPoints.Add(ocp);
            }

            // The sort must come first, because the loop handling reads the leading entries as the
            // smallest distances.
            UnsortedCalibrationPoints.Sort();
            HandleSelfClosingLoopRoutes(lrs, routeShape, ref UnsortedCalibrationPoints);

            return UnsortedCalibrationPoints;
        }

        /// <summary>
        /// Handle Self-Closing Loop routes
        /// </summary>
        /// <param name="lrs">Lrs</param>
        /// <param name="routeShape">Route shape</param>
        /// <param name="orderedCalibrationPoints">Ordered list of calibration points to be modified for Self-Closing Loop routes</param>
        private static void HandleSelfClosingLoopRoutes(Lrs lrs, IPolyline routeShape, ref List<OrderedCalibrationPoint> orderedCalibrationPoints)
        {
            if (orderedCalibrationPoints == null) return;

            // Points farther from the route than the tolerance have NaN distance. They are removed
            // here, so the returned list can be shorter than the queried set.
            orderedCalibrationPoints = orderedCalibrationPoints.Where(ocp => !ocp.DistanceAlongRoute.IsNaNOrInfinity()).ToList();
            // The loop handling only applies when at least two points both project to distance 0,
            // which on a closed loop means one of them belongs at the far end. Points that did not
            // project were already dropped, so the check sees only located points.
            if (orderedCalibrationPoints.Count < 2 ||
                orderedCalibrationPoints[0].DistanceAlongRoute != 0 ||
                orderedCalibrationPoints[1].DistanceAlongRoute != 0 ||
                routeShape.IsNullOrEmpty() || !LollipopUtils.IsSelfclosingLoop(routeShape)) return;

            List<CalibrationPointLight> orderedLightCalibrationPoints = ConvertCpsToLightCps(orderedCalibrationPoints);
            if (orderedLightCalibrationPoints.Count < 2) return;

            var calibrator = new RouteCalibrator(lrs, -1);
            calibrator.ExcludeDupCalibrationPointsForSelfclosingLoop(orderedLightCalibrationPoints, routeShape.FromPoint);
            double connectPointDistanceAlongRoute;
            var filteredCalibrationPoints = calibrator.FilterAndSortCalibrationPointsByDistanceAlongCurve(
                routeShape, orderedLightCalibrationPoints,
                false, out connectPointDistanceAlongRoute, true, true);
            bool doneOtherwise = calibrator.GetCalibrationPointSequence(filteredCalibrationPoints);
            // When GetCalibrationPointSequence returns true, the first point keeps its zero
            // distance and only later zero-distance points are moved to the loop end.
            for (int ind = doneOtherwise ? 1 : 0; ind < orderedCalibrationPoints.Count; )
            {
                if (orderedCalibrationPoints[ind].DistanceAlongRoute != 0)
                {
                    //We've come across a calibration point with a non-zero distance along route.
                    //And none of the following ones have zero distance (since the route is 
                    //ordered).  IOW they're all measured from the route start.  Done.
                    break;
                }
                // On a self-closing loop the start and end coincide, so a zero-distance point may
                // really sit at the end. It takes the last filtered distance (the full loop
                // length) and is moved to the tail so the list stays ordered by distance. ind is
                // not advanced because RemoveAt shifts the next point into the same slot.
                orderedCalibrationPoints[ind].DistanceAlongRoute = filteredCalibrationPoints[filteredCalibrationPoints.Count - 1].Distance;
                orderedCalibrationPoints.Add(orderedCalibrationPoints[ind]);
                orderedCalibrationPoints.RemoveAt(ind);
                if (!doneOtherwise && ind < orderedCalibrationPoints.Count - 2 && orderedCalibrationPoints[ind + 1].DistanceAlongRoute != 0)
                {
                    //If all the calibration points/crossings are the same
                    //then the route is definitely measured with DistAlongCurve
                    //(nothing else will double up on locations).  The current
                    //crossing must be the primary crossing (delete it).  The
                    //next cp after this has a non-zero N (and the following
                    //ones should be non-zero).  Done.
                    break;
                }
            }
        }

        private static List<CalibrationPointLight> ConvertCpsToLightCps(List<OrderedCalibrationPoint> orderedCalibrationPoints)
        {
            // Returns null for an empty list. Points without a measure or a point shape are left
            // out.
            if (orderedCalibrationPoints.IsEmpty())
                return null;

            var calibrationPoints = new List<CalibrationPointLight>();
            foreach (OrderedCalibrationPoint ocp in orderedCalibrationPoints)
            {
                if (ocp.CalibrationPoint.LRMMeasure.HasValue && ocp.CalibrationPoint.Shape is IPoint)
                {
                    var pt = ocp.CalibrationPoint.Shape as IPoint;
                    calibrationPoints.Add(new CalibrationPointLight { X = pt.X, Y = pt.Y, M = ocp.CalibrationPoint.LRMMeasure.Value, Z = pt.Z });
                }
            }
            return calibrationPoints;
        }

        /// <summary>
        /// Convert list of OrderedCalibrationPoint objects to list of InMemoryCP objects
        /// </summary>
        /// <param name="orderedCalibrationPoints">List of OrderedCalibrationPoint objects</param>
        /// <returns>List of InMemoryCP objects, null if the input is empty</returns>
        internal static List<ESRI.Solutions.AdvancedLRS.Core.RouteCalibration.InMemoryCP> ConvertCpsToInMemoryCps(List<OrderedCalibrationPoint> orderedCalibrationPoints)
        {
            // Returns null for an empty list. Points without a measure or a point shape are
            // skipped, so the output can be shorter than the input.
            if (orderedCalibrationPoints.IsEmpty())
                return null;

            var calibrationPoints = new List<ESRI.Solutions.AdvancedLRS.Core.RouteCalibration.InMemoryCP>();
            foreach (OrderedCalibrationPoint ocp in orderedCalibrationPoints)
            {
                if (ocp.CalibrationPoint.LRMMeasure.HasValue && ocp.CalibrationPoint.Shape is IPoint)
                {
                    var pt = ocp.CalibrationPoint.Shape as IPoint;
                    calibrationPoints.Add(new ESRI.Solutions.AdvancedLRS.Core.RouteCalibration.InMemoryCP {
                        X = pt.X,
                        Y = pt.Y,
                        Z = pt.Z,
                        Measure = ocp.CalibrationPoint.LRMMeasure.Value,
                        Distance = ocp.DistanceAlongRoute
                    });
                }
            }
            return calibrationPoints;
        }

        /// <summary>
        /// Get longest ascending or descending substreq
        /// Longest Increasing Subsequence, Dynamic Programming Approach
        /// </summary>
        /// <param name="cpList">Ordered calibration points list (Measure, Lat/Lon)</param>
        /// <param name="ascending">True for ascending, false for descending</param>
        /// <returns>The longest length of either the ascending or descending subsequence</returns>
        internal static int GetLongestAscendingSubsequence(List<OrderedCalibrationPoint> cpList, bool ascending = true)
        {
            var dp = new int[cpList.Count()];
            var dpTrace = new int[cpList.Count()];
            // The result stays Int32.MinValue when no pair of points is ordered the requested way,
            // for example with a single point. dp[0] needs at least one element.
            int longestSaved = Int32.MinValue;

            dp[0] = 1;
            for (int j = 0; j < cpList.Count(); ++j)
            {
                dpTrace[j] = -1;
            }
            for (int i = 1; i < cpList.Count(); i++)
            {
                dp[i] = 1;
                for (int j = 0; j < i; j++)
                {
                    // Points with no LRM measure take part only through this comparison; dpTrace
                    // records predecessors but is not returned.
                    if ((cpList[j].CalibrationPoint.LRMMeasure != null) && (cpList[i].CalibrationPoint.LRMMeasure != null) && ascending ? (cpList[j].CalibrationPoint.LRMMeasure < cpList[i].CalibrationPoint.LRMMeasure) : cpList[j].CalibrationPoint.LRMMeasure > cpList[i].CalibrationPoint.LRMMeasure)
                    {
                        if (dp[j] + 1 > dp[i])
                        {
                            dp[i] = dp[j] + 1;
                            dpTrace[i] = j;
                            if (dp[i] > longestSaved)
                            {
                                longestSaved = dp[i];
                            }
                        }
                    }
                }
            }
            return longestSaved;
        }

        /// <summary>
        /// Determine if the order of calibration points is non-monotonic.
        /// </summary>
        /// <param name="ext">Highway data management extension</param>
        /// <param name="lrs">Lrs</param>
        /// <param name="network">network</param>
        /// <param name="routeId">route Id</param>
        /// <param name="tvd">temporal view date</param>
        /// <param name="newCp">new calibration point</param>
        /// <param name="newCpMeasure">measure of new calibration point</param>
        /// <param name="recalibrateDownstream">true if calibration points should be recalibrated downstream</param>
        /// <returns>true if the order of calibration points is non-monotonic</returns>
        internal static bool IsNonMonotonic(HighwayDataManagementExtension ext, Lrs lrs, Network network, string routeId, DateTime? tvd, IPoint newCp, double newCpMeasure, bool recalibrateDownstream = false)
        {
            try
            {
                var routeResultset = new NetworkRouteRepository(lrs, network.NetworkId, false, null)
                {
                    TemporalViewDate = tvd
                };
                NetworkRoute route = routeResultset.GetSingleByRouteId(routeId);
                IPolyline routeShape;
                if (route != null && route.Shape != null)
                {
                    routeShape = route.Shape as IPolyline;
                }
                else
                {
                    //We were unable to get the geometry from the current network route.  Just locate it again.
                    routeShape = RouteGeometry.Locate(lrs, network.NetworkId, routeId, tvd);
                }

                // A route with no geometry is reported as monotonic (false). Failures inside the
                // try also return false after logging.
                if (routeShape.IsNullOrEmpty()) return false;

                var spref = routeShape.SpatialReference as ISpatialReferenceTolerance;
                var xyTol = 0.0;
                if (spref != null && spref.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
                {
                    if (!spref.XYTolerance.IsNaNOrInfinity())
                        xyTol = spref.XYTolerance;
                }

                // A new point off the route by more than the XY tolerance gives NaN and is treated
                // as not out of order.
                double newCpDistanceAlongRoute = GetDistanceAlongRoute(newCp, routeShape, xyTol);
                if (newCpDistanceAlongRoute.IsNaNOrInfinity())
                    return false;

                double recalibrationMeasureOffset = 0;
                if (recalibrateDownstream)
                {
                    //Get the measure at the new point
                    var measureIdentifier = new MeasureIdentifier(null, 9, false);
                    double mValAtNewCp = measureIdentifier.GetMAtPoint(routeShape, newCp);
                    if (!mValAtNewCp.IsNaNOrInfinity())
                        recalibrationMeasureOffset = newCpMeasure - mValAtNewCp;
                }
                List<ChangedCalibrationPoint> noDownstreamCps = ext.CalibrationPointEditListener.RecalibrateDownstreamCps;
                bool routeHasSameFromToDates = route != null && route.FromDate.HasValue && route.ToDate.HasValue && route.FromDate.Value == route.ToDate.Value;
                List<OrderedCalibrationPoint> unsortedCalibrationPoints = GetOrderedCalibrationPoints(lrs, network, routeId, tvd, routeShape, routeHasSameFromToDates);

                int longestAscending = GetLongestAscendingSubsequence(unsortedCalibrationPoints);
                int longestDescending = GetLongestAscendingSubsequence(unsortedCalibrationPoints, false);
                // A tie in subsequence length counts as ascending. In descending routes the list
                // is reversed so the scan below walks the points in falling-distance order.
                bool ascendingRouteDirection = longestAscending >= longestDescending;
                if (!ascendingRouteDirection) { unsortedCalibrationPoints.Reverse(); }

                int unsortedCalibrationPointsLength = unsortedCalibrationPoints.Count;
                for (var i = 0;
                    i < unsortedCalibrationPointsLength - 1;
                    ++i)
                {
                    // A match is the neighbouring pair whose distances bracket the new point, or a
                    // point at exactly the new point's distance. Only the first match is judged;
                    // each branch below either returns true or breaks.
                    if ((ascendingRouteDirection && unsortedCalibrationPoints[i].DistanceAlongRoute < newCpDistanceAlongRoute && unsortedCalibrationPoints[i + 1].DistanceAlongRoute > newCpDistanceAlongRoute) ||
                        (!ascendingRouteDirection && unsortedCalibrationPoints[i].DistanceAlongRoute > newCpDistanceAlongRoute && unsortedCalibrationPoints[i + 1].DistanceAlongRoute < newCpDistanceAlongRoute) ||
                        unsortedCalibrationPoints[i].DistanceAlongRoute.CompareTo(newCpDistanceAlongRoute) == 0)
                    {
                        OrderedCalibrationPoint prevCp = i >= 0 ? unsortedCalibrationPoints[i] : null;
                        OrderedCalibrationPoint nextCp = i <= unsortedCalibrationPoints.Count - 1 ? unsortedCalibrationPoints[i + 1] : null;

                        // If the new point lands exactly on an existing point, its neighbours are
                        // the point before it and the point after it, leaving out the coincident
                        // one. When that point is the first, there is no earlier neighbour and the
                        // check ends as "not out of order".
                        if (unsortedCalibrationPoints[i].DistanceAlongRoute.CompareTo(newCpDistanceAlongRoute) == 0)
                        {
                            prevCp = i > 0 ? unsortedCalibrationPoints[i - 1] : null;
                        }

                        if (prevCp == null || nextCp == null)
                            break;

                        double prevCpMeasure = prevCp.CalibrationPoint.LRMMeasure.Value;
                        double nextCpMeasure = nextCp.CalibrationPoint.LRMMeasure.Value;
                        // Downstream measures are shifted by the recalibration offset, except for
                        // points listed in RecalibrateDownstreamCps, which keep their stored
                        // measure.
                        if (!noDownstreamCps.Exists(cp => cp.ObjectId == nextCp.ObjectId))
                        {
                            nextCpMeasure += recalibrationMeasureOffset;
                        }
                        
                        if (ascendingRouteDirection)
                        {
                            // The new measure must lie strictly between the two neighbour
                            // measures. Equality with either neighbour counts as out of order.
                            if ((newCpMeasure >= prevCpMeasure && newCpMeasure >= nextCpMeasure) ||
                                (newCpMeasure <= prevCpMeasure && newCpMeasure <= nextCpMeasure))
                            {
                                //The calibration point falls outside the range.
                                return true;
                            }
                            break; //This cp fits (ie not out-of-order)
                        }

                        if ((newCpMeasure <= prevCpMeasure && newCpMeasure <= nextCpMeasure) ||
                            (newCpMeasure >= prevCpMeasure && newCpMeasure >= nextCpMeasure))
                        {
                            //The calibration point falls outside the range.
                            return true;
                        }
                        break; //This cp fits (ie not out-of-order)
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Using the provided route and measurement section range, determine if the cps are in non-monotonic order.
        ///   Note that we are resuing a lot of this online logic for GP/Offline tools.  The caller MUST ensure they are running in an edit session.
        /// </summary>
        /// <param name="ext">Highway data management extension</param>
        /// <param name="routeId">route name/id</param>
        /// <param name="fromMeasure">route section from measure</param>
        /// <param name="toMeasure">route section to measure</param>    
        /// <param name="recalibrateDownstream">flag telling if calibration should be determined only upstream of the from calibration points, or both upstream and downstream</param>    
        /// <returns>true if downstream calibration points are out of order</returns>
        internal static bool IsNonMonotonic(HighwayDataManagementExtension ext, string routeId, double fromMeasure, double toMeasure, bool recalibrateDownstream)
        {
            try
            {
                Lrs lrs = ext.Lrs;
                Network network = ext.Network;
                var tvd = ext.TemporalDate;
                IFeatureClass persistedNetworkFeatureClass = ext.PersistedNetworkFeatureClass;
                var routeResultset = new NetworkRouteRepository(lrs, network.NetworkId, false, null) { TemporalViewDate = tvd };
                var routeShape = routeResultset.GetSingleByRouteId(routeId).Shape as IPolyline;

                if (routeShape.IsNullOrEmpty()) return false;

                //Get geometry for the from point
                var activity = new CPClasses.ActivityDataObject();
                activity.OrigFromPnt = CpQueryHelper.GetPointAtM(
                    lrs, persistedNetworkFeatureClass, network, routeId, fromMeasure, false, tvd);
                //Get geometry for the to point
                activity.OrigToPnt = CpQueryHelper.GetPointAtM(
                    lrs, persistedNetworkFeatureClass, network, routeId, toMeasure, true, tvd);

                // Only edits that use a middle portion of the route are checked; other edits
                // return false.
                if (!CoreRouteUtils.UsingRouteMiddlePortion(ext, activity, routeShape)) return false;

                //Before persisting the data, check to see if we're going to overlap downstream calibration points, if we check that setting.
                var redline = new CPClasses.Redline(null, lrs, network.FieldSeparator) { RouteId = routeId, EffectiveDate = tvd, FromMeasure = fromMeasure, ToMeasure = toMeasure };
                var allCpDistancesSorted = CpQueryHelper.SortCpDistancesForRoute(ext, redline.RouteId, redline.EffectiveDate, true);
                List<CPClasses.CpDistance> calPointsDownstream = CpQueryHelper.GetOrderedCalPointsUsingPoint(
                                ext, redline, activity.OrigToPnt, UpstreamOrDownstream.Downstream, allCpDistancesSorted, false);
                // With no calibration points downstream, nothing can be overlapped.
                if (calPointsDownstream.IsEmpty()) return false;
                if (!recalibrateDownstream)
                {
                    //Do only the first/highest.  Although if there were no cps downstream, and no
                    //cps within the range, there's no reason to return with the logic still in place.
                    return calPointsDownstream[0].MValue <= toMeasure;
                }
                //Before checking downstream, see how far the range should be expanded out to reach all the cps that might
                //be within the range due to the gap calibration setting.
                double gapCalibrationLength;
                if (ext.Network.GapCalibration == GapCalibrationType.AdjustExistingMeasures)
                {
                    // With AdjustExistingMeasures the gap is the straight-line distance between
                    // the section ends, converted to network units. Otherwise the configured gap
                    // offset is used.
                    gapCalibrationLength = activity.OrigFromPnt.GetEuclideanDistance(activity.OrigToPnt);
                    gapCalibrationLength = GeometryHelper.TranslateValueToNetworkUnits(
                            network, persistedNetworkFeatureClass, gapCalibrationLength);
                }
                else
                    gapCalibrationLength = network.GapCalibrationOffset;

                double totalRange;
                if (ext.Network.GapCalibration != GapCalibrationType.KeepExistingMeasures)
                {
                    // KeepExistingMeasures ignores the gap. The other settings subtract it from
                    // the section length.
                    totalRange = toMeasure - fromMeasure - gapCalibrationLength;
                }
                else
                {
                    totalRange = toMeasure - fromMeasure;
                }

                //The downstream range is measured starting with the fromMeasure.
                //We have to make sure this range goes out to the end of the cps.
                //This is the minimal amount we would need to expand the range in calling SP if all
                //the moves were (gap)offset by a certain amount, however, the cps might
                //not change, or might be swapped out of order (ie could be gap moved twice),
                //so there's no guarantee that we will hit the same cp out of order, unfortunately.
                double fromRange = fromMeasure + gapCalibrationLength;
                //Sort descending puts highest downstream cp first
                return calPointsDownstream[0].MValue - totalRange <= fromRange;
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
                return false;
            }
        }



    }
}
