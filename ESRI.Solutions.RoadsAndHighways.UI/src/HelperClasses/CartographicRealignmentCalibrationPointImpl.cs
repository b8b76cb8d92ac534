/*
 * Brings a route's stored calibration points into line with a centerline that a cartographic
 * realignment has reshaped. UpdateCalibrationPoints loads the route's points and runs its stages
 * in a fixed order: it moves points at path ends, adds points where the edit opened gaps, then
 * resolves the points left on the reshaped part by moving them proportionally or deleting them,
 * asking the user once. When the network asks for it, it also rescales measures for the length
 * change and queues CalibrateRouteInfo records. Every stage writes through the same repository and
 * keeps the shared working list allCalibrationPointsOnRoute in step, so each later stage sees
 * earlier additions and deletions. Every touched point is also gathered in _modifiedCPs, which the
 * caller gets back as newAndModifiedCPs. ConsolidateNewlyCreatedCPs runs separately afterwards and
 * merges coincident points whose time spans repeat or meet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    /// <summary>
    /// One instance can serve many routes in turn. The update method chosen in the dialog stays on
    /// the instance, so later routes are not prompted again until a caller sets
    /// CalibrationPointUpdateMethod back to Unknown.
    /// </summary>
    internal class CartographicRealignmentCalibrationPointImpl
    {
        #region Member Variables

        private readonly Lrs _lrs;
        /// <summary>
        /// Planar distance, in calibration point feature class units, within which two locations
        /// count as the same. duplicatesExist, the IsCoincident calls and the Touches calls all use
        /// it.
        /// </summary>
        private readonly double _searchTolerance;
        /// <summary>
        /// UpdateCalibrationPoints overwrites this default with the network measure tolerance on
        /// every call. ConsolidateNewlyCreatedCPs and the comparer it builds use whatever value was
        /// set last.
        /// </summary>
        private double _measureTolerance = 0.00000001;
        /// <summary>
        /// M awareness is applied to every geometry before it is written, so stored shapes match
        /// the feature class definition.
        /// </summary>
        private readonly bool _isCalibrationPointFCMAware;
        /// <summary>
        /// Z awareness is applied to every stored geometry. It also decides whether real Z values
        /// or 0 are passed to the route calibrator.
        /// </summary>
        private readonly bool _isCalibrationPointFCZAware;
        /// <summary>
        /// Every point written to the feature class is projected into this reference. Its
        /// coordinate unit also sets _cpFeatureClassUnits.
        /// </summary>
        private readonly ISpatialReference _cpSpatialReference;
        /// <summary>
        /// Collects every point that is added, moved, time sliced or deleted. It is replaced at the
        /// start of each UpdateCalibrationPoints call and handed out as newAndModifiedCPs, so
        /// helpers that add to it later still fill the caller's list.
        /// </summary>
        private List<CalibrationPoint> _modifiedCPs;
        private Logger _logger = LogManager.GetCurrentClassLogger();
        private IApplication _application;
        /// <summary>
        /// Linear unit of the feature class, worked out per call. It is used to convert the
        /// centerline length change into network measure units.
        /// </summary>
        private esriUnits _cpFeatureClassUnits;
        /// <summary>
        /// When true, points on the reshaped portion that survive the duplicate cleanup are neither
        /// moved nor deleted, and no dialog is shown.
        /// </summary>
        private bool _dontUpdateCPsInCartoRealign;

        #endregion

        #region Constructor
        public CartographicRealignmentCalibrationPointImpl(IApplication application, Lrs lrs, double searchTolerance, bool isCalibrationPointFCMAware, bool isCalibrationPointFCZAware, ISpatialReference cpSpatialReference, bool dontUpdateCPsInCartoRealign)
        {
            _lrs = lrs;
            _searchTolerance = searchTolerance;
            _isCalibrationPointFCMAware = isCalibrationPointFCMAware;
            _isCalibrationPointFCZAware = isCalibrationPointFCZAware;
            _cpSpatialReference = cpSpatialReference;
            _application = application;
            _modifiedCPs = new List<CalibrationPoint>();
            _dontUpdateCPsInCartoRealign = dontUpdateCPsInCartoRealign;

            // Starting at Unknown makes the first route that has affected points open the choice
            // dialog.
            this.CalibrationPointUpdateMethod = CartoRealignmentCalibrationPointUpdateMethod.Unknown;
            this.UseSameCalibrationPointUpdateMethodForAll = false;
        }

        #endregion

        #region Internal Methods

        #region CP Updation
        /// <summary>
        /// The stage order matters: end moves and gap points must be in the working list before
        /// affected points are found, and the length rescale runs last on the survivors.
        /// allCalibrationPointsOnRoute is changed in place by every stage. newlyAddedCPs holds only
        /// newly inserted rows. newAndModifiedCPs is the same object as _modifiedCPs.
        /// </summary>
        public void UpdateCalibrationPoints(Network network, string routeId, Centerline modifiedCenterline, IPolyline originalCenterlineShape, IPolyline modifiedRouteShape, IPolyline originalRouteShape, DateTime? tvd, DateTime? routeFromDate, DateTime? routeToDate, List<KeyValuePair<CalibrateRouteInfo, DateTime?>> calibrateRouteInfos, List<TemporalRange> allTimeRanges, double networkMeasureTolerance, out List<CalibrationPoint> allCalibrationPointsOnRoute, out List<CalibrationPoint> newlyAddedCPs, out List<CalibrationPoint> newAndModifiedCPs)
        {
            newlyAddedCPs = new List<CalibrationPoint>();
            _modifiedCPs = new List<CalibrationPoint>();
            // This is an alias, not a copy: everything later added to _modifiedCPs appears in the
            // caller's list.
            newAndModifiedCPs = _modifiedCPs;

            // Every later measure comparison in this call uses the network's tolerance.
            _measureTolerance = networkMeasureTolerance;

            // Decimal degrees is the default for a null or non-projected reference. A projected
            // system maps the size of its coordinate unit in metres to an esriUnits value.
            _cpFeatureClassUnits = esriUnits.esriDecimalDegrees;
            if (_cpSpatialReference != null)
            {
                var pcs = _cpSpatialReference as IProjectedCoordinateSystem;
                if (pcs != null)
                {
                    _cpFeatureClassUnits = GenericUtils.GetEsriUnitsFromMetersPerUnit(pcs.CoordinateUnit.MetersPerUnit);
                }
            }

            // This is true only when both route dates are present and equal. That value goes to
            // the repository query, and it turns off the length recalibration at the end.
            var isRetireAtNonAccumulatedMeasure = (routeFromDate.HasValue && routeToDate.HasValue) && routeFromDate.Value == routeToDate.Value;

            var calibrationPointRepository = new CalibrationPointRepository(_lrs, false) { TemporalViewDate = tvd };
            // Loads the route's points as seen at the temporal view date tvd.
            allCalibrationPointsOnRoute = calibrationPointRepository.GetMultipleByRouteId(network.NetworkId, routeId, null, true, null, 100, isRetireAtNonAccumulatedMeasure);
            
            // Filtering CPs with empty geometry
            allCalibrationPointsOnRoute.RemoveAll(obj => obj.Shape.IsNullOrEmpty());

            // Computed once for the whole centerline. Every stage uses it to map an original end
            // to the matching end of the modified shape, which is reversed when the geometry is
            // flipped.
            var centerlineGeometryFlipped = isPolylineFlipped(originalCenterlineShape, modifiedCenterline.Shape as IPolyline);

            // handle CPs at route end points
            handleCPsAtRouteEndPoints(modifiedCenterline, originalCenterlineShape, modifiedRouteShape, originalRouteShape, allCalibrationPointsOnRoute, newlyAddedCPs, calibrationPointRepository, centerlineGeometryFlipped);

            // create new CPs in the gap created by the union/split operation
            handleCPsAtNewlyCreatedGap(network, routeId, modifiedCenterline, originalCenterlineShape, modifiedRouteShape, originalRouteShape, routeFromDate, routeToDate, allCalibrationPointsOnRoute, newlyAddedCPs, calibrationPointRepository, centerlineGeometryFlipped);

            // others
            var cpsOnModifiedPortionOfCenterline = getCPsOnModifiedPortionOfCenterline(originalRouteShape, modifiedRouteShape, originalCenterlineShape, allCalibrationPointsOnRoute);
            // The cleanup, prompt and move or delete steps run only when some point lies on the
            // part of the original centerline that the modified route no longer covers.
            if (!cpsOnModifiedPortionOfCenterline.IsEmpty())
            {
                // The cleanup may already move or delete points that sit at the centerline ends
                // next to a same-measure twin. It returns only the points still left to resolve.
                cpsOnModifiedPortionOfCenterline = cleanRemainingCalibrationPoints(modifiedCenterline.Shape as IPolyline, originalCenterlineShape, allCalibrationPointsOnRoute, calibrationPointRepository, centerlineGeometryFlipped, cpsOnModifiedPortionOfCenterline, routeFromDate, allTimeRanges);
                // If the cleanup leaves nothing, or the caller disabled updates, nothing is
                // prompted and the remaining points keep their shapes.
                if (!cpsOnModifiedPortionOfCenterline.IsEmpty() && _dontUpdateCPsInCartoRealign == false)
                {
                    // The prompt appears only while the method is Unknown. The answer is stored on
                    // the instance and reused for later routes.
                    if (this.CalibrationPointUpdateMethod == CartoRealignmentCalibrationPointUpdateMethod.Unknown)
                    {
                        var form = new CartoRealignmentCPForm(string.Format(Resources.CartoRealign_UpdateCalibrationPointsFormText, routeId, network.Name));
                        // Uses the ArcMap main window handle as the owner, so the dialog is modal
                        // to the application.
                        form.ShowDialog(new Win32WindowWrapper(new IntPtr(_application.hWnd)));
                        // The proportional snap option maps to moving points. Any other answer
                        // maps to RetireCalibrationPoint, which the branch below carries out by
                        // deleting the points.
                        this.CalibrationPointUpdateMethod = form.ProportionalSnapCalibrationPoints ? CartoRealignmentCalibrationPointUpdateMethod.UpdateCalibrationPointLocation : CartoRealignmentCalibrationPointUpdateMethod.RetireCalibrationPoint;
                        this.UseSameCalibrationPointUpdateMethodForAll = form.DontPromptAgain;
                    }

                    if (this.CalibrationPointUpdateMethod == CartoRealignmentCalibrationPointUpdateMethod.UpdateCalibrationPointLocation)
                    {
                        proportionallySnapRemainingAffectedCPs(modifiedCenterline.Shape as IPolyline, originalCenterlineShape, cpsOnModifiedPortionOfCenterline, allCalibrationPointsOnRoute, calibrationPointRepository, centerlineGeometryFlipped);
                    }
                    else
                    {
                        deleteRemainingAffectedCPs(cpsOnModifiedPortionOfCenterline, allCalibrationPointsOnRoute, calibrationPointRepository);
                    }
                }
            }

            // handle CPs when route geometry changes (calibrate route & plot CPs accordingly)
            if (network.UpdateRouteLengthInCartoRealignment && isRetireAtNonAccumulatedMeasure == false)
            {
                // Only points with a real, non-NaN measure and a non-empty shape become
                // calibration input. Z is 0 when the feature class is not Z-aware, and M comes
                // from the measure attribute, not from the shape.
                var calibrationLightPoints = new List<CalibrationPointLight>();
                foreach (var calibrationPoint in allCalibrationPointsOnRoute)
                {
                    if (calibrationPoint.LRMMeasure.HasValue)
                    {
                        if (!double.IsNaN(calibrationPoint.LRMMeasure.Value) && !calibrationPoint.Shape.IsNullOrEmpty())
                        {
                            var p = calibrationPoint.Shape as IPoint;
                            var cpl = new CalibrationPointLight
                            {
                                X = p.X,
                                Y = p.Y,
                                Z = _isCalibrationPointFCZAware ? p.Z : 0,
                                M = calibrationPoint.LRMMeasure.Value,
                            };
                            calibrationLightPoints.Add(cpl);
                        }

                    }
                }

                // The calibrator re-measures the modified route geometry through the surviving
                // points. The result stands in for the modified route in the length update that
                // follows.
                var calibrator = new RouteCalibrator(_lrs, -1);
                var recalibratedPolyline = calibrator.CalibrateRouteCustom(modifiedRouteShape, calibrationLightPoints) as IPolyline;
                // This runs after the snapping or deletion above, so the midstream and downstream
                // points it rescales are the ones still on the route.
                updateCalibrationPointsBasedOnChangeInGeometryLength(routeId, routeFromDate, routeToDate, network, modifiedCenterline.Shape as IPolyline, originalCenterlineShape, recalibratedPolyline, originalRouteShape, allCalibrationPointsOnRoute, newlyAddedCPs, calibrationPointRepository, calibrateRouteInfos);
            }
        }

        #region Handle remaining affected CPs

        /// <summary>
        /// For each affected point at an original centerline end, this looks at the corresponding
        /// end of the modified centerline. Other points there with the same measure form twins. The
        /// earlier-starting point is kept and moved onto the latest twin's shape, and the later
        /// copy is deleted. Each point handled this way leaves the returned list, so snapping and
        /// deletion skip it.
        /// </summary>
        private List<CalibrationPoint> cleanRemainingCalibrationPoints(IPolyline modifiedCenterlineShape, IPolyline originalCenterlineShape, List<CalibrationPoint> allCalibrationPointsOnRoute, CalibrationPointRepository calibrationPointRepository, bool isCenterlineGeometryFlipped, List<CalibrationPoint> calibrationPointsToProcess, DateTime? routeStartDate, List<TemporalRange> allTimeRanges)
        {
            // Removals are made on clones, not on the list being enumerated, so the foreach stays
            // valid.
            var clones = calibrationPointsToProcess.Copy();
            var cpsToBeDeleted = new List<CalibrationPoint>();

            foreach (var cp in calibrationPointsToProcess)
            {
                // End coincidence is tested with the point's own X and Y against the original
                // centerline ends, using the search tolerance.
                var isAtFromPoint = GenericUtils.IsCoincident(originalCenterlineShape.FromPoint.X, originalCenterlineShape.FromPoint.Y, (cp.Shape as IPoint).X, (cp.Shape as IPoint).Y, _searchTolerance);
                var isAtToPoint = GenericUtils.IsCoincident(originalCenterlineShape.ToPoint.X, originalCenterlineShape.ToPoint.Y, (cp.Shape as IPoint).X, (cp.Shape as IPoint).Y, _searchTolerance);

                if (isAtFromPoint || isAtToPoint)
                {
                    // A point at the original FromPoint maps to the modified FromPoint, or to the
                    // modified ToPoint when the centerline is flipped. A point at the original
                    // ToPoint maps the other way round.
                    var geomtryPointToCheck = isAtFromPoint ? isCenterlineGeometryFlipped ? modifiedCenterlineShape.ToPoint : modifiedCenterlineShape.FromPoint : isCenterlineGeometryFlipped ? modifiedCenterlineShape.FromPoint : modifiedCenterlineShape.ToPoint;
                    List<CalibrationPoint> matchingCPs;
                    if (duplicatesExist(geomtryPointToCheck, allCalibrationPointsOnRoute, out matchingCPs))
                    {
                        // A twin needs a measure on both sides within _measureTolerance. A point
                        // without a measure never has twins, so it stays in the returned list.
                        var matchingWithMeasures = matchingCPs.Where(mcp => cp.LRMMeasure.HasValue ? mcp.LRMMeasure.HasValue ? Math.Abs(cp.LRMMeasure.Value - mcp.LRMMeasure.Value) <= _measureTolerance : false : false).ToList();
                        // The point itself may sit at the target end already, so it is removed by
                        // ObjectId to avoid pairing it with itself.
                        matchingWithMeasures.RemoveAll(obj => obj.ObjectId == cp.ObjectId);

                        if (matchingWithMeasures.Count > 0)
                        {
                            // After sorting by FromDate, the last entry is the twin that starts
                            // latest.
                            matchingWithMeasures = matchingWithMeasures.OrderBy(mcp => mcp.FromDate).ToList();
                            var lastCP = matchingWithMeasures.Last();

                            // Deletion is allowed when both points already share a location. It is
                            // also allowed when the latest twin does not reach back into a time
                            // range before the route start date.
                            var doDeleteCP = GenericUtils.IsCoincident(cp.Shape as IPoint, lastCP.Shape as IPoint, _searchTolerance);
                            doDeleteCP = doDeleteCP || !doesCPSpanTimeRangeBeforeCurrentTime(lastCP, routeStartDate, allTimeRanges);

                            // The point starts earlier than its latest twin, so the earlier point
                            // takes the twin's location and the twin becomes the deletion
                            // candidate.
                            if (GenericUtils.CompareFromDates(cp.FromDate, lastCP.FromDate) < 0)
                            {
                                // The shape is cloned so that the two records never share one
                                // geometry object.
                                cp.Shape = lastCP.Shape.Clone();
                                calibrationPointRepository.Update(cp);
                                _modifiedCPs.Add(cp);

                                if (doDeleteCP)
                                {
                                    cpsToBeDeleted.Add(lastCP);
                                }
                            }
                            else
                            {
                                if (doDeleteCP)
                                {
                                    // The point starts at or after its twin, so it is the one that
                                    // may be deleted and the twin keeps its shape.
                                    cpsToBeDeleted.Add(cp);
                                }
                            }

                            // Whether or not anything was deleted, a point with a twin is settled
                            // and must not be snapped or deleted again later.
                            removeCPFromTheList(clones, cp);
                        }
                    }
                }
            }

            if (cpsToBeDeleted.Count > 0)
            {
                // Deletion waits until after the loop, so every point stays in the working list
                // while duplicatesExist checks later candidates.
                deleteRemainingAffectedCPs(cpsToBeDeleted, allCalibrationPointsOnRoute, calibrationPointRepository);
            }
            return clones;
        }


        /// <summary>
        /// This is true only when the point starts before routeFromDate, some range in
        /// allTimeRanges starts before routeFromDate, and some range overlaps the point's span. The
        /// last two tests may be met by different ranges. An empty allTimeRanges gives false, which
        /// lets the caller delete the twin.
        /// </summary>
        private bool doesCPSpanTimeRangeBeforeCurrentTime(CalibrationPoint cp, DateTime? routeFromDate, List<TemporalRange> allTimeRanges)
        {
            var startsEarlierAtCPLevel = GenericUtils.CompareFromDates(cp.FromDate, routeFromDate) < 0;
            return  startsEarlierAtCPLevel && (allTimeRanges.Any(tr => GenericUtils.CompareFromDates(tr.FromDate, routeFromDate) < 0) && allTimeRanges.Any(tr => GenericUtils.TimeSpansOverlap(tr.FromDate, tr.ToDate, cp.FromDate, cp.ToDate)));
        }

        /// <summary>
        /// Reloads each input point by ObjectId and sorts them so that points at the same location
        /// and measure sit next to each other, in FromDate then ToDate order. Adjacent equal pairs
        /// are then merged: a repeated span is deleted, and a span that starts where the kept one
        /// ends is folded into it. modifiedCPs reports deleted and extended points, and an extended
        /// point may appear more than once.
        /// </summary>
        public void ConsolidateNewlyCreatedCPs(List<CalibrationPoint> inputCPs, out List<CalibrationPoint> modifiedCPs)
        {
            modifiedCPs = new List<CalibrationPoint>();
            if (!inputCPs.IsEmpty())
            {
                // This repository has no temporal view date, so reloads are not limited to one
                // point in time.
                var cpRepository = new CalibrationPointRepository(_lrs, false);
                var cps = new List<CalibrationPoint>();
                foreach (var inputCP in inputCPs)
                {
                    try
                    {
                        // A point that fails to load or is no longer found is left out of the
                        // merge.
                        var latestCP = cpRepository.GetSingleByObjectId(inputCP.ObjectId);
                        if (latestCP != null)
                        {
                            cps.Add(latestCP);
                        }
                    }
                    catch
                    {

                    }
                }
                // Measures within the last network tolerance compare as equal, so the date order
                // decides between such points.
                var comparer = new CustomCalibrationPointComparer(_measureTolerance);
                cps.Sort(comparer);
                // When no point reloaded there is nothing to merge.
                if (cps.Count == 0)
                {
                    return;
                }
                var first = cps[0];
                for (int i = 1; i < cps.Count; i++)
                {
                    var second = cps[i];
                    // Location uses the search tolerance, but the measures must be exactly equal
                    // as nullable values, so two null measures also match.
                    if (GenericUtils.IsCoincident(second.Shape as IPoint, first.Shape as IPoint, _searchTolerance) && second.LRMMeasure == first.LRMMeasure)
                    {
                        // Same location, measure and span make the second record a pure duplicate.
                        if (second.FromDate == first.FromDate && second.ToDate == first.ToDate)
                        {
                            cpRepository.Delete(second);
                            modifiedCPs.Add(second);
                            continue;
                        }
                        else if (second.FromDate == first.ToDate)
                        {
                            // first stays the anchor after a merge, because continue skips the
                            // reassignment. A chain of spans 1 to 2, 2 to 3 and 3 to 4 therefore
                            // collapses into one record from 1 to 4.
                            first.ToDate = second.ToDate;
                            cpRepository.Update(first);
                            cpRepository.Delete(second);
                            modifiedCPs.Add(second);
                            modifiedCPs.Add(first);
                            continue;
                        }
                    }
                    // No merge happened, so the current point becomes the anchor for the next
                    // comparison.
                    first = second;
                }
            }
        }
        /// <summary>
        /// Sort order: null shapes first, then empty shapes, then points by X and then Y, then
        /// measure with tolerance, then FromDate, then ToDate. A null value sorts before any value
        /// at each level.
        /// </summary>
        private class CustomCalibrationPointComparer : IComparer<CalibrationPoint>
        {
            private double measureTolerance = 0.00000001;

            public CustomCalibrationPointComparer(double mTolerance)
            {
                this.measureTolerance = mTolerance;
            }
            /// <summary>
            /// Each level returns only when it decides the order. A tie falls through to the next
            /// level, and a tie at every level returns 0.
            /// </summary>
            public int Compare(CalibrationPoint cp1, CalibrationPoint cp2)
            {
                var comparison = 0;
                if (cp1.Shape != null)
                {
                    if (cp2.Shape != null)
                    {
                        if (!cp1.Shape.IsEmpty)
                        {
                            if (!cp2.Shape.IsEmpty)
                            {
                                var cp1RelationalOperator = cp1.Shape as IRelationalOperator;
                                if (cp1RelationalOperator != null)
                                {
                                    // Spatially equal shapes go straight to the measure
                                    // comparison.
                                    if (cp1RelationalOperator.Equals(cp2.Shape))
                                    {
                                        comparison = 0;
                                    }
                                    else
                                    {
                                        var cp1Point = cp1.Shape as IPoint;
                                        var cp2Point = cp2.Shape as IPoint;
                                        if (cp1Point != null && cp2Point != null)
                                        {
                                            // Unequal shapes are ordered by X and then Y. If the
                                            // coordinates still tie, the code falls through to
                                            // measures.
                                            comparison = cp1Point.X.CompareTo(cp2Point.X);
                                            if (comparison == 0)
                                            {
                                                comparison = cp1Point.Y.CompareTo(cp2Point.Y);
                                            }
                                            if (comparison != 0)
                                            {
                                                return comparison;
                                            }
                                        }
                                        else
                                        {
                                            // A shape that is not a point sorts before the other
                                            // one.
                                            return -1;
                                        }
                                    }
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                            else
                            {
                                // A non-empty shape sorts after an empty one. Two empty shapes
                                // fall through to the measure test.
                                return 1;
                            }
                        }
                        else if (!cp2.Shape.IsEmpty)
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (cp2.Shape != null)
                {
                    return -1;
                }

                // Measures closer than the tolerance count as equal. For example, with a tolerance
                // of 1e-8, 5.0 and 5.000000001 tie and the dates decide.
                if (cp1.LRMMeasure != null)
                {
                    if (cp2.LRMMeasure != null)
                    {
                        var tempComp = cp1.LRMMeasure.Value - cp2.LRMMeasure.Value;
                        if (Math.Abs(tempComp) > this.measureTolerance)
                        {
                            if (tempComp < 0.0)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (cp2.LRMMeasure != null)
                {
                    return -1;
                }

                // A missing FromDate sorts first. A tie goes on to ToDate.
                if (cp1.FromDate != null)
                {
                    if (cp2.FromDate != null)
                    {
                        comparison = cp1.FromDate.Value.CompareTo(cp2.FromDate.Value);
                        if (comparison != 0)
                        {
                            return comparison;
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (cp2.FromDate != null)
                {
                    return -1;
                }

                // This is the last level: ToDate is compared outright, and a null ToDate sorts
                // first.
                if (cp1.ToDate != null)
                {
                    if (cp2.ToDate != null)
                    {
                        return cp1.ToDate.Value.CompareTo(cp2.ToDate.Value);
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (cp2.ToDate != null)
                {
                    return -1;
                }
                return comparison;
            }
        }
        #endregion

        #region Handle CPs at the route end points
        /// <summary>
        /// For every original route path and every original centerline path that still exists in
        /// the modified centerline, this finds where the path ends meet and moves the points there
        /// to the matching end of the modified path. After that, if the modified centerline has
        /// fewer paths than the original, it deletes extra points stacked at one location with
        /// differing measures.
        /// </summary>
        private void handleCPsAtRouteEndPoints(Centerline modifiedCenterline, IPolyline originalCenterlineShape, IPolyline modifiedRouteShape, IPolyline originalRouteShape, List<CalibrationPoint> allCalibrationPointsOnRoute, List<CalibrationPoint> newlyAddedCPs, CalibrationPointRepository calibrationPointRepository, bool isCenterlineGeometryFlipped)
        {
            var originalRouteShapeGeomCollection = originalRouteShape as IGeometryCollection;
            var originalCenterlineShapeGeomCollection = originalCenterlineShape as IGeometryCollection;
            var modifiedCenterlineGeomCollection = modifiedCenterline.Shape as IGeometryCollection;
            for (int j = 0; j < originalRouteShapeGeomCollection.GeometryCount; j++)
            {
                var routePath = originalRouteShapeGeomCollection.get_Geometry(j) as IPath;

                for (int k = 0; k < originalCenterlineShapeGeomCollection.GeometryCount; k++)
                {
                    var centerlinePath = originalCenterlineShapeGeomCollection.get_Geometry(k) as IPath;
                    // Loop handling is turned on when the original centerline path or the original
                    // route is closed. A closed path has its ends on top of each other, so plain
                    // end matching is ambiguous.
                    var doInsertIntermediateSelfClosingLoopPoints = false;
                    if (modifiedCenterlineGeomCollection.GeometryCount > k)
                    {
                        var modifiedCenterlinePath = modifiedCenterlineGeomCollection.get_Geometry(k) as IPath;
                        doInsertIntermediateSelfClosingLoopPoints = centerlinePath.IsClosed || originalRouteShape.IsClosed;
                        // This relates route path direction to centerline path direction, so the
                        // right route end measure can be picked at a loop node.
                        var polylineFlipped = isPolylineFlipped(routePath, centerlinePath);
                        List<CoincidentLocation> coincidentPoints = null;
                        DanglingNodeLocation danglingNodeLoc;
                        if (isCoincident(routePath, centerlinePath, out coincidentPoints, out danglingNodeLoc))
                        {
                            if (doInsertIntermediateSelfClosingLoopPoints)
                            {
                                // no intermediate CP stitching is needed
                                coincidentPoints.Clear();

                                // For loops, the end list is rebuilt from the original centerline
                                // ends that actually moved. An end is kept only when it no longer
                                // coincides with the modified end it maps to, which depends on the
                                // flip.
                                var expectedFromPointOnModifiedCenterlinePath = isCenterlineGeometryFlipped ? modifiedCenterlinePath.ToPoint : modifiedCenterlinePath.FromPoint;
                                if (!GenericUtils.IsCoincident(centerlinePath.FromPoint, expectedFromPointOnModifiedCenterlinePath, _searchTolerance))
                                {
                                    coincidentPoints.Add(new CoincidentLocation { IsAtCenterlineBegin = true, Point = centerlinePath.FromPoint });
                                }
                                var expectedToPointOnModifiedCenterlinePath = isCenterlineGeometryFlipped ? modifiedCenterlinePath.FromPoint : modifiedCenterlinePath.ToPoint;
                                if (!GenericUtils.IsCoincident(centerlinePath.ToPoint, expectedToPointOnModifiedCenterlinePath, _searchTolerance))
                                {
                                    coincidentPoints.Add(new CoincidentLocation { IsAtCenterlineBegin = false, Point = centerlinePath.ToPoint });
                                }
                            }

                            

                            foreach (var coincidentLocation in coincidentPoints)
                            {
                                List<CalibrationPoint> matchingCPs=null;
                                // Finds the points sitting at the original end location.
                                if (duplicatesExist(coincidentLocation.Point, allCalibrationPointsOnRoute, out matchingCPs))
                                {
                                    // A loop node can hold several points. Only the one nearest
                                    // the route path's measure at this end is moved. For example,
                                    // with points at measures 0 and 12 on a route path running
                                    // from M 0 to M 12, an unflipped begin end picks measure 0.
                                    if (doInsertIntermediateSelfClosingLoopPoints && matchingCPs.Count > 1)
                                    {
                                        double measure;
                                        if ((coincidentLocation.IsAtCenterlineBegin && !polylineFlipped)
                                            || (!coincidentLocation.IsAtCenterlineBegin && polylineFlipped))
                                        {
                                            measure = routePath.FromPoint.M;
                                        }
                                        else
                                        {
                                            measure = routePath.ToPoint.M;
                                        }
                                        var closestCP = matchingCPs.OrderBy(cp => Math.Abs(cp.LRMMeasure.Value - measure)).First();
                                        matchingCPs = new List<CalibrationPoint> { closestCP };
                                    }

                                    // Flipping this flag makes it name the end of the modified
                                    // path. It changes the CoincidentLocation object itself.
                                    if (isCenterlineGeometryFlipped)
                                    {
                                        coincidentLocation.IsAtCenterlineBegin = !coincidentLocation.IsAtCenterlineBegin;
                                    }
                                    foreach (var calibrationPoint in matchingCPs)
                                    {
                                        // The destination is the chosen end of the modified path.
                                        // It is given the feature class M and Z awareness and
                                        // projected before it is stored.
                                        var geometry = coincidentLocation.IsAtCenterlineBegin ? modifiedCenterlinePath.FromPoint : modifiedCenterlinePath.ToPoint;
                                        var compareGeometryMshadow = geometry as IMAware;
                                        compareGeometryMshadow.MAware = _isCalibrationPointFCMAware;
                                        var compareGeometryZshadow = geometry as IZAware;
                                        compareGeometryZshadow.ZAware = _isCalibrationPointFCZAware;

                                        geometry.Project(_cpSpatialReference); // making sure that geometries that are added into the fc are projected accordingly

                                        List<CalibrationPoint> matchingCPsOnModifiedCp;
                                        // Looks for points already sitting at the destination.
                                        var isCalibrationPointCoincident = duplicatesExist(geometry, allCalibrationPointsOnRoute, out matchingCPsOnModifiedCp);

                                        // A point is moved when no point sits at the destination
                                        // yet. On a closed modified path or route it is also moved
                                        // when the points there carry a different measure, since a
                                        // loop node can hold two measures.
                                        if (((modifiedCenterlinePath.IsClosed || modifiedRouteShape.IsClosed) && !matchingCPsOnModifiedCp.Any(cp => cp.LRMMeasure == calibrationPoint.LRMMeasure)) || !isCalibrationPointCoincident)
                                        {
                                            calibrationPoint.Shape = geometry;
                                            calibrationPointRepository.Update(calibrationPoint);
                                            _modifiedCPs.Add(calibrationPoint);
                                        }
                                    }
                                }
                            }

                            // Without the loop branch, a modified path that became closed while
                            // its direction runs opposite to the route path gets two new
                            // intermediate points on the loop.
                            if (!doInsertIntermediateSelfClosingLoopPoints && modifiedCenterlinePath.IsClosed && polylineFlipped)
                            {
                                AddIntermediatePointsForSelfclosingLoop(allCalibrationPointsOnRoute, newlyAddedCPs, calibrationPointRepository, modifiedCenterlinePath);
                            }
                        }
                    }
                }
            }

            #region Start 2 new city polyline is coincident with centerline (old) polyline
            // Paths were merged, so points that sat at separate path ends may now stack at one
            // junction.
            if (originalCenterlineShapeGeomCollection.GeometryCount > modifiedCenterlineGeomCollection.GeometryCount)
            {
                // Only non-empty points lying on the modified centerline are considered.
                var calibrationPointsAtModifiedEnds = allCalibrationPointsOnRoute.Where(cp => cp.Shape != null && !cp.Shape.IsEmpty && (cp.Shape as IPoint).TouchesPolyline(modifiedCenterline.Shape as IPolyline, _searchTolerance)).ToList();
                var matchingPairs = new List<List<CalibrationPoint>>();
                calibrationPointsAtModifiedEnds.ForEach(cp =>
                {
                    // Each group holds a point plus the others touching it with a different
                    // measure. A group is added only if the point is not already in an earlier
                    // group, so the mirror group built from its partner is skipped.
                    var matchingPair = calibrationPointsAtModifiedEnds.FindAll(ocp => (ocp != cp) && (cp.Shape as IPoint).TouchesPoint(ocp.Shape as IPoint) && ((ocp.LRMMeasure == cp.LRMMeasure) == false)).ToList();
                    if (matchingPair.Count() > 0)
                    {
                        matchingPair.Add(cp);
                        if (!matchingPairs.Any(mp => mp.Contains(cp)))
                        {
                            matchingPairs.Add(matchingPair);
                        }
                    }
                });

                var cpsToBeDeleted = new List<CalibrationPoint>();
                var lrsMeasureIdentifier = new MeasureIdentifier(_lrs, 9, false);
                foreach (var matchingPair in matchingPairs)
                {
                    var doDeleteFromBeginning = true;

                    IPolyline originalCenterlinePolyline = null;
                    // Finds the modified path that contains the group's first point, as a
                    // single-path polyline, so its end measures can be read.
                    for (var i = 0; i < modifiedCenterlineGeomCollection.GeometryCount; i++)
                    {
                        var centerlinePath = modifiedCenterlineGeomCollection.get_Geometry(i) as IPath;
                        var singlePathPolyline = new PolylineClass();
                        (singlePathPolyline as IGeometryCollection).AddGeometry(centerlinePath, Type.Missing, Type.Missing);
                        if ((matchingPair[0].Shape as IPoint).TouchesPolyline(singlePathPolyline, _searchTolerance))
                        {
                            originalCenterlinePolyline = singlePathPolyline;
                            break;
                        }
                    }

                    // The path's measures decide which end is low. doDeleteFromBeginning is true
                    // when the group sits at the path's low-measure end.
                    var pairFromMeasure = lrsMeasureIdentifier.GetMAtPoint(originalCenterlinePolyline, originalCenterlinePolyline.FromPoint);
                    var pairToMeasure = lrsMeasureIdentifier.GetMAtPoint(originalCenterlinePolyline, originalCenterlinePolyline.ToPoint);
                    if (pairFromMeasure > pairToMeasure)
                    {
                        doDeleteFromBeginning = originalCenterlinePolyline.ToPoint.TouchesPoint(matchingPair[0].Shape as IPoint);
                    }
                    else
                    {
                        doDeleteFromBeginning = originalCenterlinePolyline.FromPoint.TouchesPoint(matchingPair[0].Shape as IPoint);
                    }

                    List<CalibrationPoint> cpsToDelete;
                    if (doDeleteFromBeginning)
                    {
                        // At the low end the lowest measure is kept and the rest are deleted.
                        // Otherwise the highest is kept. For example, a group with measures 3 and
                        // 10 at the low end loses 10.
                        cpsToDelete = matchingPair.OrderBy(obj => obj.LRMMeasure).Skip(1).ToList();
                    }
                    else
                    {
                        cpsToDelete = matchingPair.OrderByDescending(obj => obj.LRMMeasure).Skip(1).ToList();
                    }


                    // Points already queued from another group are dropped from this group, so
                    // none is queued twice.
                    for (int i = cpsToDelete.Count - 1; i >= 0; i--)
                    {
                        if (cpsToBeDeleted.Contains(cpsToDelete[i]))
                        {
                            cpsToDelete.RemoveAt(i); 
                        }
                    }

                    if (cpsToDelete.Count == 0)
                    {
                        continue;
                    }

                    // When the first candidate touches a closed path of the modified centerline,
                    // the whole group is left alone, since a loop can legitimately hold two
                    // measures at one location.
                    var isCoincidentAtClosingOfSelfClosingLoop = false;
                    for (int i = 0; i < modifiedCenterlineGeomCollection.GeometryCount; i++)
                    {
                        var centerlinePath = modifiedCenterlineGeomCollection.get_Geometry(i) as IPath;
                        if (centerlinePath.IsClosed)
                        {
                            var singlePathPolyline = new PolylineClass();
                            (singlePathPolyline as IGeometryCollection).AddGeometry(centerlinePath, Type.Missing, Type.Missing);
                            if (centerlinePath.IsClosed && (cpsToDelete[0].Shape as IPoint).TouchesPolyline(singlePathPolyline, _searchTolerance))
                            {
                                isCoincidentAtClosingOfSelfClosingLoop = true;
                                break;
                            }
                        }
                    }

                    if (!isCoincidentAtClosingOfSelfClosingLoop)
                    {
                        cpsToBeDeleted.AddRange(cpsToDelete);
                    }
                }

                // All deletions run together after every group has been examined.
                deleteRemainingAffectedCPs(cpsToBeDeleted, allCalibrationPointsOnRoute, calibrationPointRepository);
            }
            #endregion
        }
        #endregion

        #region Handle CPs at the newly created gaps
        /// <summary>
        /// This runs only when the modified route gained paths or some modified route end meets a
        /// modified centerline end. At such a meeting end with no point yet, a new point gets its
        /// measure from the points at the matching original path end, or else from the original
        /// route's M there. The original path ends on the other side of the gap also get points.
        /// </summary>
        private void handleCPsAtNewlyCreatedGap(Network network, string routeId, Centerline modifiedCenterline, IPolyline originalCenterlineShape, IPolyline modifiedRouteShape, IPolyline originalRouteShape, DateTime? routeFromDate, DateTime? routeToDate, List<CalibrationPoint> allCalibrationPointsOnRoute, List<CalibrationPoint> newlyAddedCPs, CalibrationPointRepository calibrationPointRepository, bool isCenterlineGeometryFlipped)
        {
            var lrsMeasureIdentifier = new MeasureIdentifier(_lrs, 9, false);
            var originalRouteShapeGeomCollection = originalRouteShape as IGeometryCollection;
            var originalCenterlineShapeGeomCollection = originalCenterlineShape as IGeometryCollection;
            var modifiedRouteShapeGeomCollection = modifiedRouteShape as IGeometryCollection;
            var modifiedCenterlineGeomCollection = modifiedCenterline.Shape as IGeometryCollection;
            if ((originalRouteShapeGeomCollection.GeometryCount < modifiedRouteShapeGeomCollection.GeometryCount) || centerlineHasDanglingNode(modifiedCenterline.Shape as IPolyline, modifiedRouteShape))
            {
                for (int i = 0; i < modifiedCenterlineGeomCollection.GeometryCount; i++)
                {
                    var centerlinePath = modifiedCenterlineGeomCollection.get_Geometry(i) as IPath;
                    List<CalibrationPoint> matchingCPs;
                    var foundDanglingNodeAtBegin = false;
                    var foundDanglingNodeAtEnd = false;
                    var danglingNodeLocation = DanglingNodeLocation.None;
                    List<CoincidentLocation> coincidentLocations;
                    // The returned location says which ends of this centerline path meet the first
                    // route path that touches it, whether Begin, End, Both or None.
                    isCoincident(modifiedRouteShape, centerlinePath, out coincidentLocations, out danglingNodeLocation);

                    // Compare first node, add new CP if its not already there
                    if (!duplicatesExist(centerlinePath.FromPoint, allCalibrationPointsOnRoute, out matchingCPs))
                    {
                        if (danglingNodeLocation == DanglingNodeLocation.Begin || danglingNodeLocation == DanglingNodeLocation.Both)
                        {
                            // This is the original path end that corresponds to the modified
                            // begin. When the geometry is flipped it is the original ToPoint.
                            var point = isCenterlineGeometryFlipped ? (originalCenterlineShapeGeomCollection.get_Geometry(i) as IPath).ToPoint : (originalCenterlineShapeGeomCollection.get_Geometry(i) as IPath).FromPoint;
                            var cp = createCP(centerlinePath.FromPoint, routeId, network.NetworkId, routeFromDate, routeToDate);

                            // The flags record, in original path terms, which original end
                            // received a new point. The blocks at the bottom use them to add the
                            // matching points on the far side of the gap.
                            if (isCenterlineGeometryFlipped)
                            {
                                foundDanglingNodeAtEnd = true;
                            }
                            else
                            {
                                foundDanglingNodeAtBegin = true;
                            }

                            // Check if this new Calibration Point is at a Coincident Location.
                            if (duplicatesExist(point, allCalibrationPointsOnRoute, out matchingCPs))
                            {
                                // Since Measures are at different level in FC and Geometry, so filtering out CPs with Empty Measurements.
                                matchingCPs.RemoveAll(matchingCP => !matchingCP.LRMMeasure.HasValue || double.IsNaN(matchingCP.LRMMeasure.Value));
                                // This takes the first valid measure, or NaN when every point at
                                // that location lacks one.
                                cp.LRMMeasure = matchingCPs.Count > 0 ? matchingCPs[0].LRMMeasure.Value : double.NaN;
                                if (matchingCPs.Count > 1)
                                {
                                    // Sorting matching CPs in Ascending order of the CP Measures
                                    var sortedMatchingCPs = matchingCPs.OrderBy(obj => obj.LRMMeasure);

                                    // Because of the flags set just above, this condition holds
                                    // here, so the smallest measure is used. For example, points
                                    // with measures 4.2 and 7.5 give the new begin point 4.2.
                                    if ((isCenterlineGeometryFlipped && foundDanglingNodeAtEnd) || (!isCenterlineGeometryFlipped && foundDanglingNodeAtBegin))
                                    {
                                        // In this case we will use the smallest of all CP Measure
                                        cp.LRMMeasure = sortedMatchingCPs.First().LRMMeasure;
                                    }
                                    else
                                    {
                                        // In this case we will use the Biggest of all CP Measure
                                        cp.LRMMeasure = sortedMatchingCPs.Last().LRMMeasure;
                                    }
                                }
                            }
                            else
                            {
                                // In this case, We are at Gap which has been introduced by the Carto Realign Edit and its not at Parent or Child Measure, so the original Route is used to Derive Measure for that CP
                                cp.LRMMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, point).Round(network.MeasuresDisplayPrecision);
                            }
                            // The point is recorded in the repository, in the working list (so the
                            // next duplicatesExist call sees it), in newlyAddedCPs and in
                            // _modifiedCPs.
                            calibrationPointRepository.Add(cp);
                            allCalibrationPointsOnRoute.Add(cp);
                            newlyAddedCPs.Add(cp);
                            _modifiedCPs.Add(cp);
                        }
                    }

                    // Compare last node, add new CP if its not already there
                    if (!duplicatesExist(centerlinePath.ToPoint, allCalibrationPointsOnRoute, out matchingCPs))
                    {
                        if (danglingNodeLocation == DanglingNodeLocation.End || danglingNodeLocation == DanglingNodeLocation.Both)
                        {
                            // This mirrors the begin case for the path's ToPoint.
                            var cp = createCP(centerlinePath.ToPoint, routeId, network.NetworkId, routeFromDate, routeToDate);

                            if (isCenterlineGeometryFlipped)
                            {
                                foundDanglingNodeAtBegin = true;
                            }
                            else
                            {
                                foundDanglingNodeAtEnd = true;
                            }

                            // This is the original path end that corresponds to the modified end,
                            // which is the FromPoint when flipped.
                            var point = isCenterlineGeometryFlipped ? (originalCenterlineShapeGeomCollection.get_Geometry(i) as IPath).FromPoint : (originalCenterlineShapeGeomCollection.get_Geometry(i) as IPath).ToPoint;
                            // Check if this new Calibration Point is at a Coincident Location.
                            if (duplicatesExist(point, allCalibrationPointsOnRoute, out matchingCPs))
                            {
                                // Since Measures are at different level in FC and Geometry, so filtering out CPs with Empty Measurements.
                                matchingCPs.RemoveAll(matchingCP => !matchingCP.LRMMeasure.HasValue || double.IsNaN(matchingCP.LRMMeasure.Value));
                                // This takes the first valid measure, or NaN when none is usable.
                                cp.LRMMeasure = matchingCPs.Count > 0 ? matchingCPs[0].LRMMeasure.Value : double.NaN;
                                if (matchingCPs.Count > 1)
                                {
                                    // The flag set above makes this condition hold, so the end
                                    // point takes the largest measure among the points at that
                                    // location.
                                    if ((isCenterlineGeometryFlipped && foundDanglingNodeAtBegin) || (!isCenterlineGeometryFlipped && foundDanglingNodeAtEnd))
                                    {
                                        // In this case we will use the Biggest of all CP Measure
                                        cp.LRMMeasure = matchingCPs.OrderBy(obj => obj.LRMMeasure).Last().LRMMeasure;
                                    }
                                    else
                                    {
                                        // In this case we will use the smallest of all CP Measure
                                        cp.LRMMeasure = matchingCPs.OrderBy(obj => obj.LRMMeasure).First().LRMMeasure;
                                    }
                                }
                            }
                            else
                            {
                                // In this case, We are at Gap which has been introduced by the Carto Realign Edit and its not at Parent or Child Measure, so the original Route is used to Derive Measure for that CP
                                cp.LRMMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, point).Round(network.MeasuresDisplayPrecision);
                            }
                            // The point is recorded in the same four places as the begin point.
                            calibrationPointRepository.Add(cp);
                            allCalibrationPointsOnRoute.Add(cp);
                            newlyAddedCPs.Add(cp);
                            _modifiedCPs.Add(cp);
                        }
                    }

                    // Compare mid begin node of domain, add new CP if its not already there
                    var path = originalCenterlineShapeGeomCollection.get_Geometry(i) as IPath;
                    // When the begin side got a point and the original path's FromPoint has none,
                    // one is added there and measured on the original route, rounded to the
                    // display precision.
                    if (foundDanglingNodeAtBegin && !duplicatesExist(path.FromPoint, allCalibrationPointsOnRoute, out matchingCPs))
                    {
                        var cp = createCP(path.FromPoint, routeId, network.NetworkId, routeFromDate, routeToDate);
                        cp.LRMMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, path.FromPoint).Round(network.MeasuresDisplayPrecision);
                        calibrationPointRepository.Add(cp);
                        allCalibrationPointsOnRoute.Add(cp);
                        newlyAddedCPs.Add(cp);
                        _modifiedCPs.Add(cp);
                    }

                    // Compare mid end node of domain, add new CP if its not already there
                    if (foundDanglingNodeAtEnd && !duplicatesExist(path.ToPoint, allCalibrationPointsOnRoute, out matchingCPs))
                    {
                        // This is the same handling for the original path's ToPoint when the end
                        // flag is set.
                        var cp = createCP(path.ToPoint, routeId, network.NetworkId, routeFromDate, routeToDate);
                        cp.LRMMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, path.ToPoint).Round(network.MeasuresDisplayPrecision);
                        calibrationPointRepository.Add(cp);
                        allCalibrationPointsOnRoute.Add(cp);
                        newlyAddedCPs.Add(cp);
                        _modifiedCPs.Add(cp);
                    }
                }
            }
        }

        #endregion

        #region Calibration Point Updation methods
        /// <summary>
        /// Maps each point by its relative position: a point 30 percent along the original
        /// centerline goes 30 percent along the modified one, or 70 percent when the geometry is
        /// flipped. If a point with the same measure already sits at the new spot, the moved point
        /// is deleted as a duplicate. Otherwise its shape is replaced. A failure on one point is
        /// logged and the loop goes on.
        /// </summary>
        private void proportionallySnapRemainingAffectedCPs(IPolyline modifiedCenterlineShape, IPolyline originalCenterlineShape, List<CalibrationPoint> modifiedcalibrationPoints, List<CalibrationPoint> allCalibrationPointsOnRoute, CalibrationPointRepository calibrationPointRepository, bool isCenterlineGeometryFlipped)
        {
            IPoint point;
            foreach (var cp in modifiedcalibrationPoints)
            {
                try
                {
                    var p = cp.Shape as IPoint;
                    IPoint newPoint = new PointClass();
                    double distAlongCurve;
                    // With asRatio set to true the distance is a fraction from 0 to 1. That lets
                    // it be applied to a modified centerline of a different length.
                    originalCenterlineShape.QueryPointAndDistance(p, true, out point, out distAlongCurve);

                    if (isCenterlineGeometryFlipped)
                    {
                        distAlongCurve = 1 - distAlongCurve;
                    }

                    // esriNoExtension keeps the result on the curve itself.
                    modifiedCenterlineShape.QueryPoint(esriSegmentExtension.esriNoExtension, distAlongCurve, true, newPoint);

                    List<CalibrationPoint> matchingCPs;
                    duplicatesExist(newPoint, allCalibrationPointsOnRoute, out matchingCPs);
                    // Two missing or NaN measures count as equal. Otherwise the measures must be
                    // exactly equal.
                    if (matchingCPs.Any(mcp =>
                    {
                        if (!cp.LRMMeasure.HasValue || double.IsNaN(cp.LRMMeasure.Value))
                        {
                            return (!mcp.LRMMeasure.HasValue || double.IsNaN(mcp.LRMMeasure.Value));
                        }
                        return cp.LRMMeasure.Value == mcp.LRMMeasure.Value;
                    }))
                    {
                        try
                        {
                            calibrationPointRepository.Delete(cp);
                            // The point leaves the working list as well, so later stages do not
                            // see a deleted row.
                            removeCPFromTheList(allCalibrationPointsOnRoute, cp);
                        }
                        catch (Exception ex)
                        {
                            _logger.ErrorException("Error deleting CP", ex);
                        }
                    }
                    else
                    {
                        if (newPoint != null)
                        {
                            // The feature class M and Z awareness is set before projecting. Z is
                            // reset to 0 rather than taken from the centerline.
                            var newPointMshadow = newPoint as IMAware;
                            newPointMshadow.MAware = _isCalibrationPointFCMAware;
                            var newPointZshadow = newPoint as IZAware;
                            newPointZshadow.ZAware = _isCalibrationPointFCZAware;
                            if (_isCalibrationPointFCZAware)
                            {
                                newPoint.Z = 0;
                            }

                            newPoint.Project(_cpSpatialReference); // making sure that geometries that are added into the fc are projected accordingly
                        }

                        cp.Shape = newPoint;
                        calibrationPointRepository.Update(cp);
                    }

                    // Both moved and deleted points are reported to the caller.
                    _modifiedCPs.Add(cp);
                    
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("", ex);
                }
            }
        }   
        #endregion

        #region Route Recalibration methods

        /// <summary>
        /// Update CP based on change in geometry length after carto realign
        /// </summary>
        private void updateCalibrationPointsBasedOnChangeInGeometryLength(string routeId, DateTime? routeFromDate, DateTime? routeToDate, Network network, IPolyline modifiedCenterlineShape, IPolyline originalCenterlineShape, IPolyline modifiedRouteShape, IPolyline originalRouteShape, List<CalibrationPoint> allCalibrationPointsOnRoute, List<CalibrationPoint> newlyAddedCPs, CalibrationPointRepository calibrationPointRepository, List<KeyValuePair<CalibrateRouteInfo, DateTime?>> calibrateRouteInfos)
        {
            // Computes the centerline length change and finds the realigned measure range. It then
            // makes sure a point at the range start carries the old start measure, rescales points
            // inside the range in proportion, and shifts points at or past its end by the full
            // change. Each changed point is time sliced, everything is saved in one batch, and the
            // calibration pieces are queued.
            if ((originalCenterlineShape.IsEmpty) || (modifiedCenterlineShape.IsEmpty))
            {
                return;
            }

            double geometryLengthDifference;
            // The 3D length is used when the modified centerline is Z-aware, so a climbing
            // realignment counts its extra length.
            if ((modifiedCenterlineShape as IZAware).ZAware)
            {
                geometryLengthDifference = (modifiedCenterlineShape as ICurve3D).Length3D - (originalCenterlineShape as ICurve3D).Length3D;
            }
            else
            {
                geometryLengthDifference = modifiedCenterlineShape.Length - originalCenterlineShape.Length;
            }

            // The check happens before unit conversion, in feature class units, so an unchanged
            // length leaves everything as it is.
            if (Math.Abs(geometryLengthDifference) <= _measureTolerance)
            {
                return;
            }

            // Measures are held in network units, so the difference must be converted before it is
            // added to any measure.
            geometryLengthDifference = geometryLengthDifference.ConvertUnits(_cpFeatureClassUnits, (esriUnits)network.UnitsOfMeasure);
            // The test runs on a clone, so clearing IsKnownSimple leaves the caller's shape as it
            // was. A closed route also counts as self-intersecting.
            var selfIntersectionTestCenterline = modifiedCenterlineShape.Clone() as ITopologicalOperator2;
            selfIntersectionTestCenterline.IsKnownSimple = false;
            var isSelfIntersecting = !selfIntersectionTestCenterline.IsSimple || modifiedRouteShape.IsClosed;

            ModifiedSegment realignSegment;
            IPoint realignStartVertex;
            ModifiedSegment selfClosingLoopSegment;
            if (!isSelfIntersecting)
            {
                var modifiedCenterlineShapeGeomCollection = modifiedCenterlineShape as IGeometryCollection;
                // A closed path in either centerline also counts as self-intersecting. That turns
                // on the looser rules for the start vertex below.
                for (var i = 0; i < modifiedCenterlineShapeGeomCollection.GeometryCount; i++)
                {
                    if ((modifiedCenterlineShapeGeomCollection.get_Geometry(i) as IPath).IsClosed)
                    {
                        isSelfIntersecting = true;
                        break;
                    }
                }

                var originalCenterlineShapeGeomCollection = originalCenterlineShape as IGeometryCollection;
                for (var i = 0; i < originalCenterlineShapeGeomCollection.GeometryCount; i++)
                {
                    if ((originalCenterlineShapeGeomCollection.get_Geometry(i) as IPath).IsClosed)
                    {
                        isSelfIntersecting = true;
                        break;
                    }
                }
            }

            // The geometry length difference may be replaced by reference, for example with minus
            // the removed measure length when a piece was deleted. On failure nothing is changed.
            if (!getCartoRealignmentAffectedSegments(modifiedCenterlineShape, originalCenterlineShape, modifiedRouteShape, originalRouteShape, _measureTolerance, ref geometryLengthDifference, network.MeasuresDisplayPrecision, out realignStartVertex, out realignSegment, out selfClosingLoopSegment))
            {
                return;
            }

            // Rounding to display precision keeps the stored values consistent with measures shown
            // elsewhere.
            realignSegment.NewFromMeasure = realignSegment.NewFromMeasure.Round(network.MeasuresDisplayPrecision);
            realignSegment.NewToMeasure = realignSegment.NewToMeasure.Round(network.MeasuresDisplayPrecision);
            realignSegment.OldFromMeasure = realignSegment.OldFromMeasure.Round(network.MeasuresDisplayPrecision);
            realignSegment.OldToMeasure = realignSegment.OldToMeasure.Round(network.MeasuresDisplayPrecision);

            var timeSlicedCPs = new List<CalibrationPoint>();

            // create new calibration point
            List<CalibrationPoint> matchingCPs;
            // With no point at the start vertex, a new one is created there carrying the unchanged
            // old start measure.
            if (!duplicatesExist(realignStartVertex, allCalibrationPointsOnRoute, out matchingCPs))
            {
                var calibrationPoint = createCP(realignStartVertex, routeId, network.NetworkId, routeFromDate, routeToDate);
                calibrationPoint.LRMMeasure = realignSegment.OldFromMeasure;
                calibrationPointRepository.Add(calibrationPoint);
                allCalibrationPointsOnRoute.Add(calibrationPoint);
                newlyAddedCPs.Add(calibrationPoint);
                _modifiedCPs.Add(calibrationPoint);
            }
            else
            {
                // In ascending measure order. On a self-intersecting shape only the lowest point
                // is handled, and only when at least two share the location. A lone point there is
                // left alone.
                matchingCPs = matchingCPs.OrderBy(mcp => mcp.LRMMeasure).ToList();
                var i = 0;
                foreach (var calibrationPoint in matchingCPs)
                {
                    if (isSelfIntersecting)
                    {
                        if (matchingCPs.Count == 1)
                        {
                            break;
                        }
                        else if(i > 0)
                        {
                            break;
                        }
                    }

                    // A point with no measure, or with one above the start measure, is set to the
                    // start measure. The time slice is created from the point before its measure
                    // changes.
                    if (calibrationPoint.LRMMeasure == null || (calibrationPoint.LRMMeasure.Value > realignSegment.OldFromMeasure + _measureTolerance))
                    {
                        TimeSliceCalibrationPoint(calibrationPoint, routeToDate, allCalibrationPointsOnRoute, newlyAddedCPs, calibrationPointRepository);
                        calibrationPoint.LRMMeasure = realignSegment.OldFromMeasure;
                        timeSlicedCPs.Add(calibrationPoint);
                        // A point with a positive ObjectId is added only once. Unsaved points
                        // (ObjectId 0 or less) skip this check.
                        if (_modifiedCPs.FindIndex(cp => cp.ObjectId > 0 && cp.ObjectId == calibrationPoint.ObjectId) < 0)
                        {
                            _modifiedCPs.Add(calibrationPoint);
                        }
                    }
                    i++;
                }
            }

            // recalibrate route for affected segment
            var recalibrationInfos = new List<CalibrateRouteInfo>();
            // Midstream points have a measure strictly between the old start and old end, a
            // non-empty shape and lie on the modified route. Unless the shape is
            // self-intersecting, a point at the start vertex is excluded.
            var midstreamCPs = allCalibrationPointsOnRoute.Where(cp => 
                {
                    if (cp.LRMMeasure != null)
                    {
                        if (!double.IsNaN(cp.LRMMeasure.Value))
                        {
                            if (cp.LRMMeasure.Value > realignSegment.OldFromMeasure)
                            {
                                if (cp.LRMMeasure.Value < realignSegment.OldToMeasure && cp.Shape != null && !cp.Shape.IsEmpty)
                                {
                                    if (isSelfIntersecting || !GenericUtils.IsCoincident(realignStartVertex, cp.Shape as IPoint, _searchTolerance))
                                    {
                                        return (cp.Shape as IPoint).TouchesPolyline(modifiedRouteShape, _searchTolerance);
                                    }
                                }

                            }
                        }
                    }
                    return false;
                }).ToList();
            midstreamCPs = midstreamCPs.OrderBy(cp => cp.LRMMeasure).ToList();

            // Each rescaled point closes one calibration piece and opens the next. The chain
            // starts at the old and new start measures.
            var currentSegment = new ModifiedSegment(realignSegment.OldFromMeasure, double.NaN, realignSegment.NewFromMeasure, double.NaN);
            for (int i = 0; i < midstreamCPs.Count; i++)
            {
                var calibrationPoint = midstreamCPs[i];
                double calculatedNewMeasure;
                // A zero-length range is skipped, since the scale factor would divide by zero.
                if (realignSegment.OldFromMeasure != realignSegment.OldToMeasure)
                {
                    // The new measure is the old start plus the offset scaled by new length over
                    // old length. For example, with a range of 10 to 20, a change of +5 and a
                    // point at 14: 10 + 4 * 15 / 10 = 16.
                    calculatedNewMeasure = (realignSegment.OldFromMeasure + (((calibrationPoint.LRMMeasure.Value - realignSegment.OldFromMeasure)) * (realignSegment.OldToMeasure - realignSegment.OldFromMeasure + geometryLengthDifference) / (realignSegment.OldToMeasure - realignSegment.OldFromMeasure)));
                    calculatedNewMeasure = calculatedNewMeasure.Round(network.MeasuresDisplayPrecision);

                    // Only points whose measure really changes are sliced, updated and given a
                    // piece.
                    if (Math.Abs(calibrationPoint.LRMMeasure.Value - calculatedNewMeasure) > _measureTolerance)
                    {
                        TimeSliceCalibrationPoint(calibrationPoint, routeToDate, allCalibrationPointsOnRoute, newlyAddedCPs, calibrationPointRepository);
                        var recalibrationInfo = new CalibrateRouteInfo 
                        { 
                            LrsId = _lrs.LrsId, 
                            NetworkId = network.NetworkId, 
                            RouteId = routeId, 
                            NewRouteId = routeId, 
                            OperationTime = routeFromDate.HasValue ? routeFromDate.Value : DateTime.Today, 
                            CalibratedPortion = new ModifiedSegment(currentSegment), 
                            IsExtendRoute = false,
                            IsPerformDownstreamCalibration = false
                        };

                        // The piece ends at this point's old measure, mapped to its new one.
                        recalibrationInfo.CalibratedPortion.OldToMeasure = calibrationPoint.LRMMeasure.Value;
                        recalibrationInfo.CalibratedPortion.NewToMeasure = calculatedNewMeasure;

                        // Update midstream CP
                        calibrationPoint.LRMMeasure = calculatedNewMeasure;
                        if (_modifiedCPs.FindIndex(cp => cp.ObjectId > 0 && cp.ObjectId == calibrationPoint.ObjectId) < 0)
                        {
                            _modifiedCPs.Add(calibrationPoint);
                        }
                        recalibrationInfos.Add(recalibrationInfo);
                        // The next piece starts from this point's old and new measures.
                        currentSegment = new ModifiedSegment(recalibrationInfo.CalibratedPortion.OldToMeasure, double.NaN, recalibrationInfo.CalibratedPortion.NewToMeasure, double.NaN);
                    }
                }
            }

            // realign to end segment
            if ((midstreamCPs.Count == 0) || (midstreamCPs[midstreamCPs.Count - 1].LRMMeasure.Value < realignSegment.NewToMeasure - _measureTolerance))
            {
                // A closing piece up to the range end is added when there is no midstream point,
                // or when the highest midstream point (already rescaled) lies below the new end
                // measure.
                var recalibrationInfo = new CalibrateRouteInfo 
                { 
                    LrsId = _lrs.LrsId, 
                    NetworkId = network.NetworkId, 
                    RouteId = routeId, 
                    NewRouteId = routeId, 
                    OperationTime = routeFromDate.HasValue ? routeFromDate.Value : DateTime.Today, 
                    CalibratedPortion = new ModifiedSegment(currentSegment), 
                    IsExtendRoute = false,
                    IsPerformDownstreamCalibration = false
                };
                
                recalibrationInfo.CalibratedPortion.OldToMeasure = realignSegment.OldToMeasure;
                recalibrationInfo.CalibratedPortion.NewToMeasure = realignSegment.NewToMeasure;
                recalibrationInfos.Add(recalibrationInfo);
            }

            // carto realign after last midstreamCP
            var downstreamRecalibrationInfos = new List<CalibrateRouteInfo>();
            // Downstream points have a measure at or past the old range end, lie on the modified
            // route, and are not already midstream points.
            var midstreamCPsAfterLastMidstreamCP = allCalibrationPointsOnRoute.Where(cp => 
                {
                    if (cp.LRMMeasure != null)
                    {
                        if (!double.IsNaN(cp.LRMMeasure.Value))
                        {
                            if (cp.LRMMeasure.Value >= realignSegment.OldToMeasure && cp.Shape != null && !cp.Shape.IsEmpty)
                            {
                                if (isSelfIntersecting || !GenericUtils.IsCoincident(realignStartVertex, cp.Shape as IPoint, _searchTolerance))
                                {
                                    if ((cp.Shape as IPoint).TouchesPolyline(modifiedRouteShape, _searchTolerance))
                                    {
                                        return (!midstreamCPs.Contains(cp));
                                    }
                                }
                            }
                        }
                    }
                    return false;
                }).ToList();

            midstreamCPsAfterLastMidstreamCP = midstreamCPsAfterLastMidstreamCP.OrderBy(cp => cp.LRMMeasure).ToList();

            // The downstream chain starts at the realign end, with old and new measures from the
            // downstream portion.
            var currentGeomSegment = new ModifiedSegment(selfClosingLoopSegment.OldFromMeasure, double.NaN, selfClosingLoopSegment.NewFromMeasure, double.NaN);
            for (int i = 0; i < midstreamCPsAfterLastMidstreamCP.Count; i++)
            {
                var calibrationPoint = midstreamCPsAfterLastMidstreamCP[i];
                // Every downstream point is sliced and shifted. They are not checked for a real
                // change first.
                TimeSliceCalibrationPoint(calibrationPoint, routeToDate, allCalibrationPointsOnRoute, newlyAddedCPs, calibrationPointRepository);

                // Downstream calibration is requested only on the last point's piece, and only
                // when that point's old measure equals the route's old maximum within tolerance.
                var recalibrationInfo = new CalibrateRouteInfo 
                { 
                    LrsId = _lrs.LrsId, 
                    NetworkId = network.NetworkId, 
                    RouteId = routeId, 
                    NewRouteId = routeId, 
                    OperationTime = routeFromDate.HasValue ? routeFromDate.Value : DateTime.Today, 
                    CalibratedPortion = new ModifiedSegment(currentGeomSegment), 
                    IsExtendRoute = false,
                    IsPerformDownstreamCalibration = (i == (midstreamCPsAfterLastMidstreamCP.Count - 1) && Math.Abs((midstreamCPsAfterLastMidstreamCP[midstreamCPsAfterLastMidstreamCP.Count - 1].LRMMeasure.Value) - selfClosingLoopSegment.OldToMeasure) <= _measureTolerance)
                };
                
                recalibrationInfo.CalibratedPortion.OldToMeasure = calibrationPoint.LRMMeasure.Value;

                // Update the particular CP
                calibrationPoint.LRMMeasure = calibrationPoint.LRMMeasure.Value + geometryLengthDifference;
                calibrationPoint.LRMMeasure = calibrationPoint.LRMMeasure.Value.Round(network.MeasuresDisplayPrecision);

                recalibrationInfo.CalibratedPortion.NewToMeasure = calibrationPoint.LRMMeasure.Value;

                if (_modifiedCPs.FindIndex(cp => cp.ObjectId > 0 && cp.ObjectId == calibrationPoint.ObjectId) < 0)
                {
                    _modifiedCPs.Add(calibrationPoint);
                }

                downstreamRecalibrationInfos.Add(recalibrationInfo);
                currentGeomSegment = new ModifiedSegment(recalibrationInfo.CalibratedPortion.OldToMeasure, double.NaN, recalibrationInfo.CalibratedPortion.NewToMeasure, double.NaN);
            }

            // When no downstream point reaches the new maximum, a final piece runs to it and
            // requests downstream calibration.
            if ((midstreamCPsAfterLastMidstreamCP.Count == 0) || (midstreamCPsAfterLastMidstreamCP[midstreamCPsAfterLastMidstreamCP.Count - 1].LRMMeasure.Value < selfClosingLoopSegment.NewToMeasure - _measureTolerance))
            {
                var recalibrationInfo = new CalibrateRouteInfo 
                { 
                    LrsId = _lrs.LrsId, 
                    NetworkId = network.NetworkId, 
                    RouteId = routeId, 
                    NewRouteId = routeId, 
                    OperationTime = routeFromDate.HasValue ? routeFromDate.Value : DateTime.Today, 
                    CalibratedPortion = new ModifiedSegment(currentGeomSegment), 
                    IsExtendRoute = false,
                    IsPerformDownstreamCalibration = true
                };
                
                recalibrationInfo.CalibratedPortion.OldToMeasure = selfClosingLoopSegment.OldToMeasure;
                recalibrationInfo.CalibratedPortion.NewToMeasure = selfClosingLoopSegment.NewToMeasure;
                downstreamRecalibrationInfos.Add(recalibrationInfo);
            }

            // save calibration point updates in database
            if (!midstreamCPs.IsEmpty())
            {
                // Start, midstream and downstream points are saved in one batch update. Newly
                // created slices were already added to the repository.
                timeSlicedCPs.AddRange(midstreamCPs);
            }

            if (!midstreamCPsAfterLastMidstreamCP.IsEmpty())
            {
                timeSlicedCPs.AddRange(midstreamCPsAfterLastMidstreamCP);
            }

            if (!timeSlicedCPs.IsEmpty())
            {
                calibrationPointRepository.Update(timeSlicedCPs);
            }

            // save recalibration actions to be performed in database
            foreach (var recalibrationInfo in recalibrationInfos)
            {
                // Upstream pieces are queued before downstream ones. Each one passes the no-change
                // and duplicate filters.
                addCalibrateRouteInfo(calibrateRouteInfos, recalibrationInfo, routeToDate);
            }

            foreach (var recalibrationInfo in downstreamRecalibrationInfos)
            {
                addCalibrateRouteInfo(calibrateRouteInfos, recalibrationInfo, routeToDate);
            }
        }

        /// <summary>
        /// This acts only when the point's ToDate compares later than routeToDate. The point is cut
        /// off at routeToDate and a copy starting at routeToDate is added as a new row, so both
        /// periods keep a record. The caller's later measure change applies to the original object.
        /// </summary>
        private void TimeSliceCalibrationPoint(CalibrationPoint calibrationPoint, DateTime? routeToDate, List<CalibrationPoint> allCalibrationPointsOnRoute, List<CalibrationPoint> newlyAddedCPs, CalibrationPointRepository calibrationPointRepository)
        {
            if (GenericUtils.CompareToDates(calibrationPoint.ToDate, routeToDate) > 0)
            {
                var newCalibrationPoint = new CalibrationPoint(calibrationPoint) { FromDate = routeToDate };
                calibrationPoint.ToDate = routeToDate;
                // The original is listed once by ObjectId. The new copy is always added.
                if (_modifiedCPs.FindIndex(cp => cp.ObjectId > 0 && cp.ObjectId == calibrationPoint.ObjectId) < 0)
                {
                    _modifiedCPs.Add(calibrationPoint);
                }
                calibrationPointRepository.Add(newCalibrationPoint);
                newlyAddedCPs.Add(newCalibrationPoint);
                _modifiedCPs.Add(newCalibrationPoint);
            }
        }

        /// <summary>
        /// A piece whose start and end measures both stay within tolerance is dropped. So is one
        /// that matches an existing entry on route identity, operation time, all four measures and
        /// retire date.
        /// </summary>
        private void addCalibrateRouteInfo(List<KeyValuePair<CalibrateRouteInfo, DateTime?>> calibrateRouteInfos, CalibrateRouteInfo cri, DateTime? retireDate)
        {
            if ((Math.Abs(cri.CalibratedPortion.OldFromMeasure - cri.CalibratedPortion.NewFromMeasure) < _measureTolerance) && (Math.Abs(cri.CalibratedPortion.OldToMeasure - cri.CalibratedPortion.NewToMeasure) < _measureTolerance))
            {
                return;
            }

            if (!calibrateRouteInfos.Exists(item =>
                (item.Key.LrsId == cri.LrsId) && 
                (item.Key.NetworkId == cri.NetworkId) && 
                (item.Key.RouteId == cri.RouteId) && 
                (item.Key.NewRouteId == cri.NewRouteId) && 
                (item.Key.OperationTime == cri.OperationTime)&& 
                (Math.Abs(item.Key.CalibratedPortion.OldFromMeasure - cri.CalibratedPortion.OldFromMeasure) < _measureTolerance) && 
                (Math.Abs(item.Key.CalibratedPortion.NewFromMeasure - cri.CalibratedPortion.NewFromMeasure) < _measureTolerance) && 
                (Math.Abs(item.Key.CalibratedPortion.OldToMeasure - cri.CalibratedPortion.OldToMeasure) < _measureTolerance) && 
                (Math.Abs(item.Key.CalibratedPortion.NewToMeasure - cri.CalibratedPortion.NewToMeasure) < _measureTolerance) && 
                item.Value == retireDate))
            {
                calibrateRouteInfos.Add(new KeyValuePair<CalibrateRouteInfo, DateTime?>(cri, retireDate));
            }
        }

        /// <summary>
        /// Returns the realign start vertex, the realigned range (old start to old end, new end
        /// shifted by the length change) and the downstream range (realign end to the route
        /// maximum). For example, a range of 10 to 20 with a change of +5 and an old maximum of 50
        /// gives 10 to 25 and 25 to 55. Any exception is logged and false is returned.
        /// </summary>
        private bool getCartoRealignmentAffectedSegments(IPolyline modifiedCenterlineShape, IPolyline originalCenterlineShape, IPolyline modifiedRouteShape, IPolyline originalRouteShape, double measureTolerance, ref double geometryLengthDifference, int measureDisplayPrecision, out IPoint realignStartVertex, out ModifiedSegment realignPortion, out ModifiedSegment downstreamPortion)
        {
            realignStartVertex = null;
            realignPortion = new ModifiedSegment();

            IPoint realignEndVertex = null;
            var realignStartMeasure = double.NaN;
            var realignEndMeasure = double.NaN;

            // If MMax is NaN, the old maximum falls back to the route's ToPoint M, or to its
            // FromPoint M when that is larger.
            var oldRouteMaxMeasure = (originalRouteShape as IMSegmentation).MMax;
            if (double.IsNaN(oldRouteMaxMeasure))
            {
                double fromMeasure = originalRouteShape.FromPoint.M, toMeasure = originalRouteShape.ToPoint.M;
                if (!double.IsNaN(fromMeasure) && !double.IsNaN(toMeasure) && (toMeasure < fromMeasure))
                {
                    toMeasure = fromMeasure;
                }
                oldRouteMaxMeasure = toMeasure;
            }

            // Only the downstream ends are known at this point. Its start is filled in once the
            // realign end measure is settled.
            downstreamPortion = new ModifiedSegment
            {
                OldToMeasure = oldRouteMaxMeasure,
                NewToMeasure = oldRouteMaxMeasure + geometryLengthDifference
            };

            try
            {
                // The stretch shared by the old and new centerline is the part the edit left
                // alone.
                var intersectionOfOldAndNewCenterline = (originalCenterlineShape as ITopologicalOperator2).Intersect(modifiedCenterlineShape, esriGeometryDimension.esriGeometry1Dimension);
                var lrsMeasureIdentifier = new MeasureIdentifier(_lrs, 9, false);

                // Vertices are swapped along with measures, except in the delete case, which
                // already orders its vertices.
                var doSwapVertices = true;

                var doIncreaseMeasure = false;
                if (!intersectionOfOldAndNewCenterline.IsEmpty)
                {
                    // The new stretch is the modified centerline minus the shared part, clipped to
                    // the modified route.
                    var newSegment = (modifiedCenterlineShape as ITopologicalOperator2).Difference(intersectionOfOldAndNewCenterline);
                    newSegment = (modifiedRouteShape as ITopologicalOperator2).Intersect(newSegment, esriGeometryDimension.esriGeometry1Dimension);

                    // The old stretch is clipped to the original route and oriented by M, so its
                    // measures ascend along it.
                    var oldSegment = (originalCenterlineShape as ITopologicalOperator2).Difference(intersectionOfOldAndNewCenterline);
                    oldSegment = (originalRouteShape as ITopologicalOperator2).Intersect(oldSegment, esriGeometryDimension.esriGeometry1Dimension);
                    if (!oldSegment.IsEmpty)
                    {
                        (oldSegment as IMSegmentation3).OrientByMs();
                    }

                    if (!newSegment.IsEmpty)
                    {
                        (newSegment as IMSegmentation3).OrientByMs();

                        var hasSelfClosingEdits = false;
                        // Both routes are closed and the original start is off the modified route,
                        // so the loop's start moved. The route ends and their original measures
                        // are used directly.
                        if (originalRouteShape.IsClosed && modifiedRouteShape.IsClosed && !originalRouteShape.FromPoint.TouchesPolyline(modifiedRouteShape, _searchTolerance))
                        {
                            realignStartVertex = modifiedRouteShape.FromPoint;
                            realignStartMeasure = originalRouteShape.FromPoint.M;
                            realignEndVertex = modifiedRouteShape.ToPoint;
                            realignEndMeasure = originalRouteShape.ToPoint.M;
                            hasSelfClosingEdits = true;
                        }
                        
                        if(!hasSelfClosingEdits)
                        {
                            realignStartVertex = (newSegment as IPolyline).FromPoint;
                            realignEndVertex = (newSegment as IPolyline).ToPoint;

                            var doSwap = false;
                            // A swap is flagged when the end vertex sits at an end of the original
                            // centerline but the start vertex does not.
                            if (realignEndVertex.TouchesPolylineAtEndPoint(originalCenterlineShape, _searchTolerance)
                                && (!realignStartVertex.TouchesPolylineAtEndPoint(originalCenterlineShape, _searchTolerance)))
                            {
                                doSwap = true;
                            }

                            // A start vertex on the original centerline is measured on the
                            // original route. Otherwise its nearest point on the modified route is
                            // snapped to the closest end of the old stretch and that end's M is
                            // used.
                            if (realignStartVertex.TouchesPolyline(originalCenterlineShape, _searchTolerance))
                            {
                                realignStartMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, realignStartVertex);
                            }
                            else
                            {
                                IPoint tempNearestNonCoincidentPnt;
                                double tempDistanceFromMeasure;
                                modifiedRouteShape.QueryPointAndDistance(realignStartVertex, true, out tempNearestNonCoincidentPnt, out tempDistanceFromMeasure);
                                var tempVertex = getClosestEndPoint(oldSegment as IPolyline, tempNearestNonCoincidentPnt);
                                realignStartMeasure = tempVertex.M;
                                if (double.IsNaN(realignStartMeasure))
                                {
                                    realignStartMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, tempVertex);
                                }
                            }

                            if (realignEndVertex.TouchesPolyline(originalCenterlineShape, _searchTolerance))
                            {
                                // When swapped, the end measure is the larger of the measures at
                                // the original centerline's two ends.
                                if (doSwap)
                                {
                                    var tempFromMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, originalCenterlineShape.FromPoint);
                                    var tempToMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, originalCenterlineShape.ToPoint);
                                    realignEndMeasure = tempFromMeasure < tempToMeasure ? tempToMeasure : tempFromMeasure;
                                }
                                else
                                {
                                    realignEndMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, realignEndVertex);
                                }
                            }
                            else
                            {
                                
                                IPoint tempNearestNonCoincidentPnt;
                                double tempDistanceFromMeasure;
                                modifiedRouteShape.QueryPointAndDistance(realignEndVertex, true, out tempNearestNonCoincidentPnt, out tempDistanceFromMeasure);
                                var tempVertex = getClosestEndPoint(oldSegment as IPolyline, tempNearestNonCoincidentPnt);
                                realignEndMeasure = tempVertex.M;
                                // It is also recomputed when it equals the start measure, so the
                                // range does not collapse to zero.
                                if (double.IsNaN(realignEndMeasure) || realignEndMeasure == realignStartMeasure)
                                {
                                    realignEndMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, tempVertex);
                                }
                            }
                        }                    
                    }
                    else //Dealing with Delete Scenario
                    {
                        // The new stretch is empty, so the edit only removed geometry. The removed
                        // part is clipped to the original route and oriented by M.
                        var deletedSegment = (originalCenterlineShape as ITopologicalOperator2).Difference(modifiedCenterlineShape) as IPolyline;
                        if (!deletedSegment.IsEmpty)
                        {
                            deletedSegment = (originalRouteShape as ITopologicalOperator2).Intersect(deletedSegment, esriGeometryDimension.esriGeometry1Dimension) as IPolyline;
                            if (!deletedSegment.IsEmpty)
                            {
                                (deletedSegment as IMSegmentation3).OrientByMs();

                                doSwapVertices = false;

                                var relOp = modifiedCenterlineShape as IRelationalOperator;
                                // A disjoint end of the removed piece is a dangling end that no
                                // longer touches the modified centerline.
                                var fromVertexIsDisjoint = relOp.Disjoint(deletedSegment.FromPoint);
                                var toVertexIsDisjoint = relOp.Disjoint(deletedSegment.ToPoint);
                                if (fromVertexIsDisjoint)
                                {
                                    // When the low-M end dangles, the vertices are swapped but the
                                    // measures stay ascending, so the start vertex is the attached
                                    // end.
                                    realignStartVertex = deletedSegment.ToPoint;
                                    realignEndVertex = deletedSegment.FromPoint;
                                    realignStartMeasure = realignEndVertex.M;
                                    realignEndMeasure = realignStartVertex.M;
                                    if (double.IsNaN(realignStartMeasure))
                                    {
                                        realignStartMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, realignEndVertex);
                                    }
                                    if (double.IsNaN(realignEndMeasure))
                                    {
                                        realignEndMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, realignStartVertex);
                                    }
                                }
                                else
                                {
                                    realignStartVertex = deletedSegment.FromPoint;
                                    realignEndVertex = deletedSegment.ToPoint;
                                    realignStartMeasure = realignStartVertex.M;
                                    realignEndMeasure = realignEndVertex.M;
                                    if (double.IsNaN(realignStartMeasure))
                                    {
                                        realignStartMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, realignStartVertex);
                                    }
                                    if (double.IsNaN(realignEndMeasure))
                                    {
                                        realignEndMeasure = lrsMeasureIdentifier.GetMAtPoint(originalRouteShape, realignEndVertex);
                                    }

                                    // When only the high-M end dangles, the length change becomes
                                    // minus the removed measure length. For example, a removed
                                    // range of 30 to 38 gives -8. The flag lets this be recomputed
                                    // after the closure adjustments.
                                    if ((!(double.IsNaN(realignStartMeasure) || double.IsNaN(realignEndMeasure))) && toVertexIsDisjoint)
                                    {
                                        geometryLengthDifference = -Math.Abs(realignStartMeasure - realignEndMeasure);
                                        doIncreaseMeasure = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Exactly one of the two routes is closed, so the edit opened or closed a loop.
                if (originalRouteShape.IsClosed ^ modifiedRouteShape.IsClosed)
                {
                    // With a closed centerline, a route end that moved snaps its realign vertex to
                    // the modified route end and its measure to the original route end.
                    if (originalCenterlineShape.IsClosed || modifiedCenterlineShape.IsClosed)
                    {
                        if (!GenericUtils.IsCoincident(originalRouteShape.FromPoint, modifiedRouteShape.FromPoint, _searchTolerance))
                        {
                            realignStartMeasure = originalRouteShape.FromPoint.M;
                            realignStartVertex = modifiedRouteShape.FromPoint;
                        }
                        if (!GenericUtils.IsCoincident(originalRouteShape.ToPoint, modifiedRouteShape.ToPoint, _searchTolerance))
                        {
                            realignEndMeasure = originalRouteShape.ToPoint.M;
                            realignEndVertex = modifiedRouteShape.ToPoint;
                        }
                    }
                    else if (Math.Abs(realignStartMeasure - originalRouteShape.FromPoint.M) <= measureTolerance || Math.Abs(realignStartMeasure - originalRouteShape.ToPoint.M) <= measureTolerance)
                    {
                        if (Math.Abs(originalRouteShape.FromPoint.M - realignEndMeasure) < Math.Abs(originalRouteShape.ToPoint.M - realignEndMeasure))
                        {
                            realignStartMeasure = originalRouteShape.FromPoint.M;
                        }
                        else
                        {
                            realignStartMeasure = originalRouteShape.ToPoint.M;
                        }
                    }
                    else if (Math.Abs(realignEndMeasure - originalRouteShape.FromPoint.M) <= measureTolerance || Math.Abs(realignEndMeasure - originalRouteShape.ToPoint.M) <= measureTolerance)
                    {
                        if (Math.Abs(originalRouteShape.FromPoint.M - realignStartMeasure) < Math.Abs(originalRouteShape.ToPoint.M - realignStartMeasure))
                        {
                            realignEndMeasure = originalRouteShape.FromPoint.M;
                        }
                        else
                        {
                            realignEndMeasure = originalRouteShape.ToPoint.M;
                        }
                    }
                    
                    // In the delete case the length change is recomputed from the adjusted
                    // measures.
                    if (doIncreaseMeasure)
                    {
                        geometryLengthDifference = -Math.Abs(realignStartMeasure - realignEndMeasure);                        
                    }
                }

                // If either measure is still unknown, the whole modified centerline is measured on
                // the modified route instead.
                if (double.IsNaN(realignStartMeasure) || double.IsNaN(realignEndMeasure))
                {
                    realignStartVertex = modifiedCenterlineShape.FromPoint;
                    realignEndVertex = modifiedCenterlineShape.ToPoint;
                    realignStartMeasure = lrsMeasureIdentifier.GetMAtPoint(modifiedRouteShape, realignStartVertex);
                    realignEndMeasure = lrsMeasureIdentifier.GetMAtPoint(modifiedRouteShape, realignEndVertex);
                }

                // Comparison after rounding puts the measures in ascending order. The vertices
                // follow unless the delete case already fixed them.
                if ((realignEndMeasure.Round(measureDisplayPrecision) < realignStartMeasure.Round(measureDisplayPrecision)))
                {
                    if (doSwapVertices)
                    {
                        var temp = realignStartVertex;
                        realignStartVertex = realignEndVertex;
                        realignEndVertex = temp;
                    }
                    var tempMeasure = realignStartMeasure;
                    realignStartMeasure = realignEndMeasure;
                    realignEndMeasure = tempMeasure;
                }

                // The new start equals the old start because measures before the realignment do
                // not change. Only the end moves by the length change.
                realignPortion.OldFromMeasure = realignStartMeasure;
                realignPortion.OldToMeasure = realignEndMeasure;
                realignPortion.NewFromMeasure = realignStartMeasure;
                realignPortion.NewToMeasure = realignEndMeasure + geometryLengthDifference;

                downstreamPortion.OldFromMeasure = realignEndMeasure;
                downstreamPortion.NewFromMeasure = realignEndMeasure + geometryLengthDifference;
                return true;
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Error in carto-realign", ex);
                return false;
            }
        }

        #endregion

        #region CIH

        /// <summary>
        /// A failed delete is only logged. The point is still reported and removed from the working
        /// list, so later stages treat it as gone.
        /// </summary>
        private void deleteRemainingAffectedCPs(List<CalibrationPoint> modifiedCalibrationPoints, List<CalibrationPoint> allCalibrationPointsOnRoute, CalibrationPointRepository calibrationPointRepository)
        {
            foreach (var cp in modifiedCalibrationPoints)
            {
                try
                {
                    calibrationPointRepository.Delete(cp);
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("Error deleting CP", ex);
                }

                if (_modifiedCPs.FindIndex(mcp => mcp.ObjectId > 0 && mcp.ObjectId == cp.ObjectId) < 0)
                {
                    _modifiedCPs.Add(cp);
                }

                removeCPFromTheList(allCalibrationPointsOnRoute, cp);
            }
        }

        /// <summary>
        /// A saved point is matched by ObjectId, since the list may hold a different instance of
        /// the same row. Otherwise List.Remove is used, which relies on the type's own equality.
        /// </summary>
        private void removeCPFromTheList(List<CalibrationPoint> cpsList, CalibrationPoint cp)
        {
            if (cpsList.IsEmpty() || cp == null)
            {
                return;
            }

            if (cp.ObjectId > 0)
            {
               var index = cpsList.FindIndex(obj => obj.ObjectId == cp.ObjectId);
               if (index >= 0)
               {
                   cpsList.RemoveAt(index);
                   return;
               }
            }

            cpsList.Remove(cp);
        }
        #endregion 

        #endregion

        #region Carto Realignment affected CPs detection

        /// <summary>
        /// Points lying on the original centerline are candidates. Those still lying on the
        /// modified route are dropped, which leaves the points on the reshaped part. The survivors
        /// are matched back to the records by exact X and Y equality.
        /// </summary>
        private List<CalibrationPoint> getCPsOnModifiedPortionOfCenterline(IPolyline originalRouteShape, IPolyline modifiedRouteShape, IPolyline originalCenterlineShape, List<CalibrationPoint> allCalibrationPointsOnRoute)
        {
            var result = new List<CalibrationPoint>();
            // M comes from the shape only when the feature class is M-aware, otherwise it is 0.
            var calibrationPointLights = allCalibrationPointsOnRoute.Select(cp => new CalibrationPointLight { X = (cp.Shape as IPoint).X, Y = (cp.Shape as IPoint).Y, M = _isCalibrationPointFCMAware ? (cp.Shape as IPoint).M : 0, Z = _isCalibrationPointFCZAware ? (cp.Shape as IPoint).Z : 0 }).ToList();
            var distanceFromStart = 0.0;
            var affectedCPs = RouteGeometry.CustomQueryPointAndDistance(originalCenterlineShape, calibrationPointLights, this._searchTolerance, ref distanceFromStart);
            if (!affectedCPs.IsEmpty())
            {
                var affectedCalPointLights = affectedCPs.Select(obj => new CalibrationPointLight { X = obj.X, Y = obj.Y, M = obj.Measure, Z = obj.Z }).ToList();
                var unModifiedCPs = RouteGeometry.CustomQueryPointAndDistance(modifiedRouteShape, affectedCalPointLights, this._searchTolerance, ref distanceFromStart);
                if (!unModifiedCPs.IsEmpty())
                {
                    // When the route became closed, points at the original route ends that are not
                    // also at the modified route ends are taken out of the unmodified set, so they
                    // count as affected. The loop runs backwards because it removes items.
                    if (modifiedRouteShape.IsClosed && !originalRouteShape.IsClosed)    // Dealing with Self Closing Case.
                    {
                        for (int i = unModifiedCPs.Count - 1; i >= 0; i--)
                        {
                            var ucp = unModifiedCPs[i];
                            if (GenericUtils.IsCoincident(ucp.X, ucp.Y, originalRouteShape.FromPoint.X, originalRouteShape.FromPoint.Y, this._searchTolerance) ||
                                GenericUtils.IsCoincident(ucp.X, ucp.Y, originalRouteShape.ToPoint.X, originalRouteShape.ToPoint.Y, this._searchTolerance))
                            {
                                if (!GenericUtils.IsCoincident(ucp.X, ucp.Y, modifiedRouteShape.FromPoint.X, modifiedRouteShape.FromPoint.Y, this._searchTolerance) &&
                                    !GenericUtils.IsCoincident(ucp.X, ucp.Y, modifiedRouteShape.ToPoint.X, modifiedRouteShape.ToPoint.Y, this._searchTolerance))
                                {
                                    unModifiedCPs.Remove(ucp);      // In Case it falls on Nodes , which get created to Insert intermediate CP when Dangling Node becomes fully self closing.
                                }
                            }
                        }
                    }

                    // Exact coordinate equality is used here, not the search tolerance.
                    affectedCPs.RemoveAll(cp => unModifiedCPs.Any(ucp => ucp.X == cp.X && ucp.Y == cp.Y));
                }

                result = allCalibrationPointsOnRoute.Where(cp => affectedCPs.Any(icp => icp.X ==(cp.Shape as IPoint).X && icp.Y == (cp.Shape as IPoint).Y)).ToList();
            }

            return result;
        }

        #endregion

        #region Helper methods
        /// <summary>
        /// Which ends of a centerline path meet a route path end: Begin for its FromPoint, End for
        /// its ToPoint, Both, or None.
        /// </summary>
        private enum DanglingNodeLocation
        {
            Begin,
            End,
            Both,
            None
        }

        /// <summary>
        /// Reverses a copy of the closed path and asks LollipopUtils for two points on it and their
        /// distances. Their measures are interpolated between the route's lowest and highest
        /// measures, and both points are added only when neither location already has one.
        /// </summary>
        private void AddIntermediatePointsForSelfclosingLoop(List<CalibrationPoint> allCalibrationPointsOnRoute, List<CalibrationPoint> newlyAddedCPs, CalibrationPointRepository calibrationPointRepository, IPath modifiedCenterlinePath)
        {
            if (allCalibrationPointsOnRoute.IsEmpty())
            {
                return;
            }
            else
            {
                IPath flippedPath = (modifiedCenterlinePath as IGeometry).Clone() as IPath;
                var flippedPolyline = new PolylineClass();

                (flippedPolyline as ISegmentCollection).AddSegmentCollection(flippedPath as ISegmentCollection);
                (flippedPolyline as IGeometry).SpatialReference = modifiedCenterlinePath.SpatialReference;
                flippedPolyline.ReverseOrientation();

                var modifiedCenterlinePolylineSupports3d = flippedPolyline.Supports3D();
                IPoint firstPoint, secondPoint;
                double lengthFromFirstToSecondPoint, firtsPointDistFromStart, secondPointDistFromStart;
                LollipopUtils.GetIntermediatePointsForSelfclosingLoop(flippedPolyline, modifiedCenterlinePolylineSupports3d, out firstPoint, out secondPoint, out firtsPointDistFromStart, out secondPointDistFromStart, out lengthFromFirstToSecondPoint);

                // Despite the names, lastCPOnRoute is the point with the lowest measure and
                // firstCPOnRoute the one with the highest.
                var lastCPOnRoute = allCalibrationPointsOnRoute.OrderBy(cp => cp.LRMMeasure.Value).First();
                var firstCPOnRoute = allCalibrationPointsOnRoute.OrderBy(cp => cp.LRMMeasure.Value).Last();

                // Check first Calibration Spatial location
                var firstCalPntGeom = firstPoint;
                var toRouteId = lastCPOnRoute.RouteId;
                // Route id, network and dates come from the existing points, not from the route's
                // dates.
                var cpToAtRouteEnd = createCP(firstCalPntGeom, toRouteId, lastCPOnRoute.NetworkId.Value, lastCPOnRoute.FromDate, lastCPOnRoute.ToDate);
                // The measure is interpolated by relative distance. For example, with a lowest
                // measure of 0, a highest of 10, a distance of 3 and a length of 12: 0 + (3/12) *
                // 10 = 2.5.
                cpToAtRouteEnd.LRMMeasure = lastCPOnRoute.LRMMeasure + ((firtsPointDistFromStart / lengthFromFirstToSecondPoint) * (firstCPOnRoute.LRMMeasure - lastCPOnRoute.LRMMeasure));

                // Check Second Calibration Spatial location
                var secondCalPntGemo = secondPoint;
                var fromRouteId = firstCPOnRoute.RouteId;
                var cpFromAtRouteEnd = createCP(secondCalPntGemo, fromRouteId, firstCPOnRoute.NetworkId.Value, firstCPOnRoute.FromDate, firstCPOnRoute.ToDate);

                cpFromAtRouteEnd.LRMMeasure = lastCPOnRoute.LRMMeasure + ((secondPointDistFromStart / lengthFromFirstToSecondPoint) * (firstCPOnRoute.LRMMeasure - lastCPOnRoute.LRMMeasure));

                // Add the CPs intermediate CPs to the Map
                List<CalibrationPoint> matchingCPs;
                // Both points are added only if both locations are free, so they are always added
                // as a pair.
                if (!duplicatesExist(firstPoint, allCalibrationPointsOnRoute, out matchingCPs) && !duplicatesExist(secondPoint, allCalibrationPointsOnRoute, out matchingCPs))  // Not Match at this location, continue 
                {
                    calibrationPointRepository.Add(cpToAtRouteEnd);
                    allCalibrationPointsOnRoute.Add(cpToAtRouteEnd);
                    newlyAddedCPs.Add(cpToAtRouteEnd);
                    _modifiedCPs.Add(cpToAtRouteEnd);
                    
                    calibrationPointRepository.Add(cpFromAtRouteEnd);
                    allCalibrationPointsOnRoute.Add(cpFromAtRouteEnd);
                    newlyAddedCPs.Add(cpFromAtRouteEnd);
                    _modifiedCPs.Add(cpFromAtRouteEnd);
                }
            }
        }

        /// <summary>
        /// Changes the given point object itself, setting its M and Z awareness and projecting it,
        /// so the caller's geometry is changed too. The measure is left unset, and every caller
        /// assigns it.
        /// </summary>
        private CalibrationPoint createCP(IPoint geometry, string routeId, int networkId, DateTime? routeFromDate, DateTime? routeToDate)
        {
            var point = geometry;
            var geometryMshadow = point as IMAware;
            geometryMshadow.MAware = _isCalibrationPointFCMAware;
            var geometryZshadow = point as IZAware;
            geometryZshadow.ZAware = _isCalibrationPointFCZAware;
            point.Project(_cpSpatialReference); // making sure that geometries that are added into the fc are projected accordingly

            return new CalibrationPoint { Shape = point, RouteId = routeId, NetworkId = networkId, FromDate = routeFromDate, ToDate = routeToDate };
        }

        /// <summary>
        /// Checks whether geometry is flipped as a part of carto-realignment
        /// </summary>
        private bool isPolylineFlipped(ICurve originalShape, ICurve modifiedShape)
        {
            // A closed shape whose start moved counts as not flipped. Otherwise the shapes' ends
            // are compared, or sample points are used for closed shapes.
            double distFromStart1, distFromStart2, distFromEnd1;
            if (originalShape.IsClosed || modifiedShape.IsClosed)
            {
                if (originalShape.IsClosed && modifiedShape.IsClosed && !GenericUtils.IsCoincident(originalShape.FromPoint, modifiedShape.FromPoint, _searchTolerance))
                {
                    return false;
                }

                // Points at 25 and 75 percent of the modified shape are projected onto the
                // original. If the first lands farther along, the shape is flipped. For example,
                // ratios of 0.8 and 0.3 return true.
                IPoint firstPoint = new PointClass();
                modifiedShape.QueryPoint(esriSegmentExtension.esriNoExtension, 0.25, true, firstPoint);

                IPoint secondPoint = new PointClass();
                modifiedShape.QueryPoint(esriSegmentExtension.esriNoExtension, 0.75, true, secondPoint);

                var dis1 = 0.0;
                var distAlongCurv2 = 0.0;
                var distFromCurve = 0.0;
                var bRightSide = false;
                IPoint tempPoint = new PointClass();
                originalShape.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, firstPoint, true, tempPoint, ref dis1, ref distFromCurve, ref bRightSide);
                originalShape.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, secondPoint, true, tempPoint, ref distAlongCurv2, ref distFromCurve, ref bRightSide);

                return dis1 > distAlongCurv2;
            }
            else
            {
                if (originalShape.IsNullOrEmpty() || modifiedShape.IsNullOrEmpty())
                {
                    return false;
                }

                // Matching starts or ends mean not flipped. Crossed ends mean flipped.
                if (GenericUtils.IsCoincident(originalShape.FromPoint, modifiedShape.FromPoint, _searchTolerance) || GenericUtils.IsCoincident(originalShape.ToPoint, modifiedShape.ToPoint, _searchTolerance))
                {
                    return false;
                }
                else if (GenericUtils.IsCoincident(originalShape.FromPoint, modifiedShape.ToPoint, _searchTolerance) || GenericUtils.IsCoincident(originalShape.ToPoint, modifiedShape.FromPoint, _searchTolerance))
                {
                    return true;
                }

                distFromStart1 = this.getDistanceBetweenPoints(originalShape.FromPoint, modifiedShape.FromPoint);
                var distFromEnd1a = this.getDistanceBetweenPoints(originalShape.FromPoint, modifiedShape.ToPoint);

                distFromEnd1 = this.getDistanceBetweenPoints(originalShape.ToPoint, modifiedShape.ToPoint);
                distFromStart2 = this.getDistanceBetweenPoints(originalShape.ToPoint, modifiedShape.FromPoint);

                // For example, an original from (0,0) to (10,0) and a modified from (9,1) to
                // (1,1): each original end is nearer the opposite modified end (about 1.41 against
                // 9.06), so the result is true.
                if ((distFromEnd1a < distFromStart1) && (distFromStart2 < distFromEnd1))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }       
        }

        /// <summary>
        /// Returns true at the first route path end that meets any centerline path end, and false
        /// when none does.
        /// </summary>
        private bool centerlineHasDanglingNode(IPolyline centerlinePolyline, IPolyline routePolyline)
        {
            var routePolylineGeomCollection = routePolyline as IGeometryCollection;
            var centerlinePolylineGeomCollection = centerlinePolyline as IGeometryCollection;
            List<CoincidentLocation> coincLocation;
            var danglingNodeLocation = DanglingNodeLocation.None;
            for (int i = 0; i < routePolylineGeomCollection.GeometryCount; i++)
            {
                var routePath = routePolylineGeomCollection.get_Geometry(i) as IPath;
                for (int k = 0; k < centerlinePolylineGeomCollection.GeometryCount; k++)
                {
                    var centerlinePath = centerlinePolylineGeomCollection.get_Geometry(k) as IPath;
                    if (isCoincident(routePath, centerlinePath, out coincLocation, out danglingNodeLocation))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Among the path endpoints, picks the one whose M is closest to the point's M, or the
        /// nearest by planar distance when an M is NaN. On a tie the earlier endpoint wins. With no
        /// paths, the point itself is returned.
        /// </summary>
        private IPoint getClosestEndPoint(IPolyline polyline, IPoint point)
        {
            IPoint closestPoint = point;
            var currentClosestCenterlineToEndDistance = double.MaxValue;
            var centerlineGeomCollection = polyline as IGeometryCollection;
            for (int j = 0; j < centerlineGeomCollection.GeometryCount; j++)
            {
                var centerlinePath = centerlineGeomCollection.get_Geometry(j) as IPath;
                var distanceAtOtherEnd = centerlinePath.FromPoint.M - point.M;
                if (double.IsNaN(distanceAtOtherEnd))
                {
                    distanceAtOtherEnd = (point as IProximityOperator).ReturnDistance(centerlinePath.FromPoint);
                }
                distanceAtOtherEnd = Math.Abs(distanceAtOtherEnd);
                if (distanceAtOtherEnd < currentClosestCenterlineToEndDistance)
                {
                    currentClosestCenterlineToEndDistance = distanceAtOtherEnd;
                    closestPoint = centerlinePath.FromPoint;
                }

                distanceAtOtherEnd = centerlinePath.ToPoint.M - point.M;
                if (double.IsNaN(distanceAtOtherEnd))
                {
                    distanceAtOtherEnd = (point as IProximityOperator).ReturnDistance(centerlinePath.ToPoint);
                }
                distanceAtOtherEnd = Math.Abs(distanceAtOtherEnd);
                if (distanceAtOtherEnd < currentClosestCenterlineToEndDistance)
                {
                    currentClosestCenterlineToEndDistance = distanceAtOtherEnd;
                    closestPoint = centerlinePath.ToPoint;
                }
            }
            return closestPoint;
        }

        /// <summary>
        /// A match is the planar X and Y distance within the search tolerance, boundary included.
        /// The squared distance is compared to avoid a square root: with a tolerance of 0.5, dx 0.3
        /// and dy 0.4 give 0.25, which matches. A null list or point returns false with an empty,
        /// non-null list.
        /// </summary>
        private bool duplicatesExist(IPoint point, List<CalibrationPoint> routeCalibrationPoints, out List<CalibrationPoint> matchingCalibrationPoints)
        {
            matchingCalibrationPoints = new List<CalibrationPoint>();
            if (routeCalibrationPoints == null)
            {
                return false;
            }

            if (point == null)
            {
                return false;
            }

            var searchDistSquared = Math.Pow(this._searchTolerance, 2);

            foreach (var cp in routeCalibrationPoints)
            {
                double deltaX = point.X - (cp.Shape as IPoint).X;
                double deltaY = point.Y - (cp.Shape as IPoint).Y;
                
                if ((Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2)) <= searchDistSquared)
                {
                    matchingCalibrationPoints.Add(cp);
                }
            }

            return matchingCalibrationPoints.Count > 0;
        }

        /// <summary>
        /// A route end that meets a centerline path end, and whether that end is the centerline's
        /// FromPoint.
        /// </summary>
        private class CoincidentLocation
        {
            public IPoint Point;
            public bool IsAtCenterlineBegin;
        }

        /// <summary>
        /// Stops at the first route path that touches the centerline path, so the outputs describe
        /// that path. If none touches, they hold the last path's empty result and None.
        /// </summary>
        private bool isCoincident(IPolyline routePolyline, IPath centerlinePath, out List<CoincidentLocation> coincidentPoints, out DanglingNodeLocation danglingNodeLocation)
        {
            var routeMultiPath = routePolyline as IGeometryCollection;
            coincidentPoints = new List<CoincidentLocation>();
            danglingNodeLocation = DanglingNodeLocation.None;
            for (int i = 0; i < routeMultiPath.GeometryCount; i++)
            {
                IPath routePath = routeMultiPath.get_Geometry(i) as IPath;
                if (isCoincident(routePath, centerlinePath, out coincidentPoints, out danglingNodeLocation))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks all four end pairings. For example, if the route From meets the centerline From
        /// and the route To meets the centerline To, the result is Both. If both route ends meet
        /// only the centerline From, the result stays Begin.
        /// </summary>
        private bool isCoincident(IPath routePath, IPath centerlinePath, out List<CoincidentLocation> coincidentPoints, out DanglingNodeLocation danglingNodeLocation)
        {
            coincidentPoints = new List<CoincidentLocation>();
            danglingNodeLocation = DanglingNodeLocation.None;
            if (GenericUtils.IsCoincident(routePath.FromPoint, centerlinePath.FromPoint, this._searchTolerance))
            {
                coincidentPoints.Add(new CoincidentLocation { Point = routePath.FromPoint, IsAtCenterlineBegin = true });
                danglingNodeLocation = DanglingNodeLocation.Begin;
            }

            if (GenericUtils.IsCoincident(routePath.FromPoint, centerlinePath.ToPoint, this._searchTolerance))
            {
                coincidentPoints.Add(new CoincidentLocation { Point = routePath.FromPoint, IsAtCenterlineBegin = false });
                danglingNodeLocation = danglingNodeLocation == DanglingNodeLocation.Begin ? DanglingNodeLocation.Both : DanglingNodeLocation.End;
            }

            if (GenericUtils.IsCoincident(routePath.ToPoint, centerlinePath.FromPoint, this._searchTolerance))
            {
                coincidentPoints.Add(new CoincidentLocation { Point = routePath.ToPoint, IsAtCenterlineBegin = true });
                danglingNodeLocation = danglingNodeLocation == DanglingNodeLocation.End ? DanglingNodeLocation.Both : DanglingNodeLocation.Begin;
            }

            if (GenericUtils.IsCoincident(routePath.ToPoint, centerlinePath.ToPoint, this._searchTolerance))
            {
                coincidentPoints.Add(new CoincidentLocation { Point = routePath.ToPoint, IsAtCenterlineBegin = false });
                danglingNodeLocation = danglingNodeLocation == DanglingNodeLocation.Begin ? DanglingNodeLocation.Both : DanglingNodeLocation.End;
            }

            return coincidentPoints.Count > 0;
        }

        /// <summary>
        /// Planar distance that ignores Z and M.
        /// </summary>
        private double getDistanceBetweenPoints(IPoint point1, IPoint point2)
        {
            var deltaX = point1.X - point2.X;
            var deltaY = point1.Y - point2.Y;

            return Math.Sqrt(Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2));
        }
        #endregion
        #endregion
        #region Public Properties

        /// <summary>
        /// The public setter lets a caller set this back to Unknown, which brings the prompt back
        /// for the next affected route.
        /// </summary>
        public CartoRealignmentCalibrationPointUpdateMethod CalibrationPointUpdateMethod { get; set; }
        /// <summary>
        /// Set from the dialog's do-not-prompt-again choice and exposed for the caller. This class
        /// decides whether to prompt only from CalibrationPointUpdateMethod.
        /// </summary>
        public bool UseSameCalibrationPointUpdateMethodForAll { get; private set; }
        #endregion
    }
}
