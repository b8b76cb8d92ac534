/*
 * Applies an extend-route edit to the route of the selected redline. DoApply loads that route,
 * fixes the direction of lollipop and self-closing loop shapes, and may set the redline's retire
 * date from the route's temporal ranges. It continues only if the selected centerlines give
 * roadway ids. It then adds those centerlines to the centerline sequence, updates calibration
 * points, rebuilds the route shape, applies priority rules to any overlaps and writes the edit
 * log. Between stages a progress dialog is advanced, and a cancel there returns Cancelled; the
 * finally block always hides the dialog. The old shape is captured before the rebuild so the edit
 * log can compare old and new measures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;

namespace ESRI.Solutions.RoadsAndHighways.Core.ApplyStrategies
{
    /// <summary>
    /// Strategy for the extend-route activity. Its only state is a static logger and a read-only
    /// name, so separate calls share nothing.
    /// </summary>
    public class ExtendRoutesApply : ITransCoreApply
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used both as the progress dialog title and as the caption of the info message shown when
        /// the route cannot be found.
        /// </summary>
        private readonly string _Name = CorePublicConsts.ActivityNameExtendRoute;

        public string Name { get { return _Name; } }

        /// <summary>
        /// Returns Failed when the route is missing or no centerline roadway ids exist. Returns
        /// Cancelled when any progress update reports a cancel, and Success otherwise. Exceptions
        /// still propagate, but the dialog is hidden first.
        /// </summary>
        public EnumTransCoreApplyReturnValues DoApply(IHighwaysToolsShared ext, ActivityDataObject dataObject)
        {
            // Created before the try block so the finally block can hide it on every exit path.
            ProgDialogObjects progDlg = ext.CreateProg(_Name, 6, true);
            try
            {
                if (!ArcGISHelper.UpdateProgressDialog(progDlg))
                    return EnumTransCoreApplyReturnValues.Cancelled;

                Redline rl = ext.RedlineSelected;

                if (!ArcGISHelper.UpdateProgressDialog(progDlg))
                    return EnumTransCoreApplyReturnValues.Cancelled;

                var repository = new NetworkRouteRepository(ext.Lrs, ext.NetworkId);
                repository.TemporalViewDate = ext.TemporalDate;
                // The route is read as of the extension's temporal view date. A null result stops
                // the apply before anything is edited.
                NetworkRoute networkRoute = repository.GetSingleByRouteId(rl.RouteId);
                if (networkRoute == null)
                {
                    MsgHelper.ShowInfoMesssage(string.Format(Resources.CannotRetrieveRouteValue, rl.RouteId), _Name);
                    return EnumTransCoreApplyReturnValues.Failed;
                }

                // Direction fixes run before the lollipop calibration points are added, because
                // that step reads networkRoute.Shape.
                LollipopUtils.FixSelfclosingLoopDirection(repository, networkRoute);
                LollipopUtils.FixLollipopDirection(repository, networkRoute);
                AddCalibrationPointsForLollipop(ext, networkRoute);

                //  Get Temporal Ranges and determine if the last segment added to the route needs the end temporal portion retired
                Dictionary<string, List<TemporalRange>> allTemporalRanges = new RouteManager(ext.Lrs, ext.Network, null).GetTemporalRanges(new List<string> { rl.RouteId });
                if (allTemporalRanges != null && allTemporalRanges.ContainsKey(rl.RouteId))
                {
                    List<TemporalRange> routeTemporalRanges = allTemporalRanges[rl.RouteId];
                    // Casting EffectiveDate throws if the redline has no effective date. The query
                    // keeps ranges overlapping the span from the effective date up to
                    // DateTime.MaxValue.
                    List<TemporalRange> overlapTemporalRanges = routeTemporalRanges.GetOverlaps((DateTime)rl.EffectiveDate, DateTime.MaxValue);

                    // Check if rl.Retire Date should be set
                    if (overlapTemporalRanges != null && overlapTemporalRanges.Count > 0)
                    {
                        // The first qualifying range in list order wins. Ranges ending at
                        // DateTime.MaxValue are skipped, so a route with no later retirement
                        // leaves RetireDate unchanged. This must run before
                        // ModifyCenterlineSequences, which writes RetireDate into the sequence
                        // rows.
                        foreach (TemporalRange tr in overlapTemporalRanges)
                        {
                            //  If the overlapping range that has the highest ToDate is not the max date, there must be some range with an incremental retire date on the route.
                            //  The retire date for the rl should be set to the TemporalRange.UntilDateExclusive.
                            if (tr != null && tr.ToDate < DateTime.MaxValue && tr.ToDate > rl.EffectiveDate)
                            {
                                rl.RetireDate = tr.ToDate;
                                break;
                            }
                        }
                    }
                }

                //-----------------------------------------------------------
                //Update CenterlineSequence - Add these centerlines to sequence
                List<Guid?> guidList = new List<Guid?>();
                // RoadwayId is nullable and null ids are added as well, so a list holding only
                // nulls still counts as non-empty below.
                List<Centerline> lcl = ext.SelectedCenterlines;
                if (lcl != null)
                {
                    foreach (Centerline c in lcl)
                    { guidList.Add(c.RoadwayId); }
                }
                //-----------------------------------------------------------

                if (guidList.Count > 0)
                {
                    if (!ArcGISHelper.UpdateProgressDialog(progDlg))
                        return EnumTransCoreApplyReturnValues.Cancelled;

                    // The sequence rows get the redline's effective date and the retire date
                    // worked out above.
                    ModifyCenterlineSequences(ext, rl, guidList);

                    if (!ArcGISHelper.UpdateProgressDialog(progDlg))
                        return EnumTransCoreApplyReturnValues.Cancelled;

                    // Receives the route shape from before the update; HandleSelfClosingLoop tests
                    // that shape to see whether the route closes on itself.
                    ModifiedSegment calibratedPortion = ModifyCalibrationPoints(ext, rl, dataObject, networkRoute.Shape as IPolyline);

                    if (!ArcGISHelper.UpdateProgressDialog(progDlg))
                        return EnumTransCoreApplyReturnValues.Cancelled;

                    //-----------------------------------------------------------
                    //Update network feature class and a feature representing the centerline
                    IPolyline newRoutePolyline = null;
                    // Captured before UpdateNetworkFeatureClass replaces the route shape;
                    // GetExtendRouteInfo reads the old start and end measures from it.
                    IPolyline previousPolyline = networkRoute.Shape as IPolyline;
                    UpdateNetworkFeatureClass(ext, rl, out newRoutePolyline);

                    if (!ArcGISHelper.UpdateProgressDialog(progDlg))
                        return EnumTransCoreApplyReturnValues.Cancelled;

                    //-----------------------------------------------------------
                    List<OverlappingRoutes> overlappingRoutes = null;
                    // Built from ext.RedlineSelected, the same redline held in rl. Its measure
                    // range and the selected centerlines scope the overlap search.
                    PrioritizeRoutesModel prm = new PrioritizeRoutesModel
                    {
                        RouteId = ext.RedlineSelected.RouteId,
                        Network = ext.Network,
                        FromMeasure = ext.RedlineSelected.FromMeasure,
                        ToMeasure = ext.RedlineSelected.ToMeasure,
                        LRS = ext.Lrs,
                        TemporalViewDate = ext.TemporalDate,
                        SelectedCenterlines = ext.SelectedCenterlines
                    };
                    PrioritizeRoutesController prc = new PrioritizeRoutesController(prm);
                    // GetOverlaps fills prm.Overlaps. Priority rules run only when overlaps exist;
                    // otherwise overlappingRoutes stays null in the edit log.
                    prc.GetOverlaps();
                    if (prm.Overlaps != null && prm.Overlaps.Count > 0)
                    {
                        prc.ApplyPriorityRulesForEachSection();
                        overlappingRoutes = prm.Overlaps;
                    }
                    //-----------------------------------------------------------
                    AddEditOperationAndEditLog(ext, rl, dataObject, calibratedPortion, newRoutePolyline, previousPolyline, overlappingRoutes);

                    if (!ArcGISHelper.UpdateProgressDialog(progDlg))
                        return EnumTransCoreApplyReturnValues.Cancelled;
                }
                else
                {
                    // The lollipop direction fixes and lollipop calibration points made above are
                    // not undone on this path.
                    _logger.Debug("No Centerline RoadWayId");
                    return EnumTransCoreApplyReturnValues.Failed;
                }
            }
            finally
            {
                if (progDlg != null)
                    progDlg.ProgDialog.HideDialog();
            }
            return EnumTransCoreApplyReturnValues.Success;
        }

        private void ModifyCenterlineSequences(IHighwaysToolsShared ext, Redline rl, List<Guid?> guidList)
        {
            //  Make sure that the start/end dates in the cl are not overridden by addToSequence, otherwise it does not match the table
            CenterlineSequenceEditor cls_editor = new CenterlineSequenceEditor(ext);
            // The retire date passed here may have been set from the temporal ranges in DoApply.
            cls_editor.AddSgListToTable(rl.RouteId, guidList, rl.EffectiveDate, rl.RetireDate);
        }

        /// <summary>
        /// First recalibrates existing points from the extension side, the downstream flag and the
        /// gap length. It then adds points for the selected source geometries over the redline's
        /// measure range, and finally handles the self-closing loop case. The portion from
        /// UpdateAllExisting is returned, and GetExtendRouteInfo returns null if it is null.
        /// </summary>
        private ModifiedSegment ModifyCalibrationPoints(IHighwaysToolsShared ext, Redline rl, ActivityDataObject dataObject, IPolyline routePolyline)
        {
            CalibrationPointEditor calPointEditor = new CalibrationPointEditor(ext);
            ModifiedSegment calibratedPortion = calPointEditor.UpdateAllExisting(dataObject.ExtendingAt, rl.UpdateDownstream, dataObject.GapLength);
            List<SourceGeometry> sgList = ext.ConvertSelectedCenterlines();
            calPointEditor.AddCalPointsFromSgListForExtend(rl.RouteId, rl.FromMeasure, rl.ToMeasure, sgList, dataObject);
            HandleSelfClosingLoop(ext, rl, calPointEditor, routePolyline);

            return calibratedPortion;
        }

        /// <summary>
        /// Applies only when the route shape closes on itself. It computes the measure range the
        /// added piece should take and adds loop calibration points, unless that range already
        /// matches the redline range.
        /// </summary>
        private void HandleSelfClosingLoop(IHighwaysToolsShared extension, Redline redline, CalibrationPointEditor cpEditor, IPolyline routePolyline)
        {
            if (!LollipopUtils.IsSelfclosingLoop(routePolyline))
                return;

            //GetSgTotalLengthInNetworkUnits queries network so for new routes we calculate length ourselves and then pass back to be used like 'out'
            double totalLength;
            double totalSgLength;
            ShapeLengthType shapeLength;
            // If the lengths cannot be computed, no loop points are added.
            if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(extension, out totalLength, out totalSgLength, out shapeLength))
            {
                return;
            }

            ExtendingAt tmpExtendingAt;
            double gapLength;
            // When the direct check returns Unknown, the side from tmpExtendingAt and its gap
            // length are used. When the check finds a side, the gap is treated as zero.
            ExtendingAt extendingAt = GeometryHelper.DoesSourceGeoTouch(extension, redline.RouteId, redline.EffectiveDate, out tmpExtendingAt, out gapLength);

            double routeFromMeasure;
            double routeLastMeasure;
            Network network = extension.Network;
            IFeatureClass fc = extension.PersistedNetworkFeatureClass;

            CoreRouteUtils.GetRouteStartEndMeasures(fc, extension.Lrs, network,
                redline.RouteId, redline.EffectiveDate, out routeFromMeasure, out routeLastMeasure);

            if (extendingAt == ExtendingAt.Unknown)
            {
                if (tmpExtendingAt == ExtendingAt.AtBeginning)
                {
                    extendingAt = ExtendingAt.AtBeginning;
                }
                else if (tmpExtendingAt == ExtendingAt.AtEnd)
                {
                    extendingAt = ExtendingAt.AtEnd;
                }
            }
            else
                gapLength = 0;

            double fromPoint = double.NaN;
            double toPoint = double.NaN;
            double mTolerance = fc.GetMTolerance();
            double xyTolerance = fc.GetXYTolerance();

            // Worked case with route start 10, totalLength 5, totalSgLength 5 and gap 2.
            // Concatenated gives 5 to 10, Overlapped gives 10 to 15, and any other type gives 3 to
            // 8.
            if (extendingAt == ExtendingAt.AtBeginning)
            {
                if (network.GapCalibration == GapCalibrationType.Concatenated)
                    toPoint = routeFromMeasure;
                else if (network.GapCalibration == GapCalibrationType.Overlapped)
                    toPoint = routeFromMeasure + totalSgLength;
                else
                    toPoint = routeFromMeasure - gapLength;

                fromPoint = toPoint - totalLength;
            }

            // Worked case with route end 20, gap 2 and totalLength 5. The range starts at 22, then
            // Concatenated ends at 25 and any other type ends at 27.
            if (extendingAt == ExtendingAt.AtEnd)
            {
                fromPoint = routeLastMeasure + gapLength;
                if (network.GapCalibration == GapCalibrationType.Concatenated)
                    toPoint = fromPoint + totalLength - gapLength;
                else
                    toPoint = fromPoint + totalLength;
            }

            //  Protect against just sliding the SG
            if (fromPoint.IsNaNOrInfinity() || toPoint.IsNaNOrInfinity() ||
                (Math.Abs(fromPoint - redline.FromMeasure) < mTolerance && Math.Abs(toPoint - redline.ToMeasure) < mTolerance))
                return;

            // Unions the selected centerline shapes in the route's spatial reference, giving the
            // geometry that the loop calibration points are placed against.
            List<IPolyline> polylines = extension.ConvertSelectedCenterlines().Select(sg => sg.GetShape() as IPolyline).ToList();
            IPolyline selectedSequenceRoutePolyline = RouteGeometry.UnionPolylinesFast(polylines, routePolyline.SpatialReference, false, false);

            cpEditor.AddCalPointsForExtendLoop(redline.RouteId, redline.FromMeasure, redline.ToMeasure,
                routePolyline, selectedSequenceRoutePolyline, extendingAt == ExtendingAt.AtBeginning, xyTolerance, mTolerance, redline.UpdateDownstream);
        }

        /// <summary>
        /// GetExtendRouteInfo can return null; that null is passed on to the writer unchanged,
        /// along with the onlyForEditLog flag it set.
        /// </summary>
        private void AddEditOperationAndEditLog(IHighwaysToolsShared ext, Redline rl, ActivityDataObject dataObject, ModifiedSegment calibratedPortion, IPolyline newRoutePolyline, IPolyline previousRoutePolyline, List<OverlappingRoutes> overlappedRoutes)
        {
            bool onlyForEditLog;
            ExtendRouteInfo extendRouteInfo = GetExtendRouteInfo(ext, dataObject, rl, calibratedPortion, newRoutePolyline, previousRoutePolyline, overlappedRoutes, out onlyForEditLog);

            RouteEditActivityInfoWriter.Extend(ext, extendRouteInfo, onlyForEditLog);
        }

        private void UpdateNetworkFeatureClass(IHighwaysToolsShared ext, Redline rl, out IPolyline newRoutePolyline)
        {
            NetworkPersistenceManager npm = new NetworkPersistenceManager(ext.Lrs, ext.Network);
            // With no temporal view date, the current local time is used as the date of the
            // update.
            DateTime datePerformedByWriter = ext.TemporalDate == null ? DateTime.Now : (DateTime)ext.TemporalDate;
            npm.UpdateRoute(rl.RouteId, datePerformedByWriter, out newRoutePolyline);
        }

        /// <summary>
        /// onlyForEditLog is true when extending at the beginning without a downstream update. It
        /// is set even when the method returns null because calibratedPortion is null or the side
        /// is Unknown.
        /// </summary>
        private ExtendRouteInfo GetExtendRouteInfo(IHighwaysToolsShared ext, ActivityDataObject dataObject, Redline redline, ModifiedSegment calibratedPortion, IPolyline newRoutePolyline, IPolyline previousRoutePolyline, List<OverlappingRoutes> overlappedRoutes, out bool onlyForEditLog)
        {
            //  Get the current route from measures
            double routeFromMeasure;
            double routeLastMeasure;
            Network network = ext.Network;
            // Read after the network update, so these are the route's new first and last measures.
            CoreRouteUtils.GetRouteStartEndMeasures(ext.PersistedNetworkFeatureClass, ext.Lrs, network, redline.RouteId, redline.EffectiveDate, out routeFromMeasure, out routeLastMeasure);

            var extendingAt = dataObject.ExtendingAt;
            var updateDownstream = redline.UpdateDownstream;
            onlyForEditLog = extendingAt == ExtendingAt.AtBeginning && !updateDownstream;

            // Old end measures are rounded to the display precision so that they compare cleanly
            // with the rounded new measures.
            double previousFromPoint = Math.Round(previousRoutePolyline.FromPoint.M, network.MeasuresDisplayPrecision);
            double previousToPoint = Math.Round(previousRoutePolyline.ToPoint.M, network.MeasuresDisplayPrecision);

            List<List<double>> gappedGroupsPoints = new List<List<double>>();
            // Each group is indexed as a two-point pair and an entry with fewer points throws.
            // Both points are snapped onto the new route to get their measures.
            foreach (var groupPoints in dataObject.ConnectedGroups)
            {
                IPoint fromPoint = newRoutePolyline.QueryClosestPoint(groupPoints[0]);
                IPoint toPoint = newRoutePolyline.QueryClosestPoint(groupPoints[1]);
                double fromM = Math.Round(fromPoint.M, network.MeasuresDisplayPrecision);
                double toM = Math.Round(toPoint.M, network.MeasuresDisplayPrecision);

                List<double> gappedGroupsPointsList = new List<double>();

                fromPoint.M = fromM;
                toPoint.M = toM;

                if (extendingAt == ExtendingAt.AtBeginning)
                {
                    // If the route end has moved up, the old start is shifted by the same amount.
                    // With old measures 0 to 10 and a new last measure 15, the shift is 5, so a
                    // group starting at 3 is recorded as a new gapped group.
                    double tmpFromM = 0;
                    if (routeLastMeasure > previousToPoint)
                        tmpFromM = routeLastMeasure - previousToPoint;

                    if (fromM < Math.Round(previousFromPoint + tmpFromM, network.MeasuresDisplayPrecision))
                    {
                        gappedGroupsPointsList.Add(fromM);
                        gappedGroupsPointsList.Add(toM);
                        gappedGroupsPoints.Add(gappedGroupsPointsList);
                    }
                }

                else if (toM > previousToPoint && dataObject.ConnectedGroups.Count > 1)
                {
                    gappedGroupsPointsList.Add(fromM);
                    gappedGroupsPointsList.Add(toM);
                    gappedGroupsPoints.Add(gappedGroupsPointsList);
                }
            }

            if (calibratedPortion == null || extendingAt == ExtendingAt.Unknown)
                return null;

            var extendingInfo = new ExtendRouteInfo
            {
                LrsId = ext.Lrs.LrsId,
                NetworkId = ext.Network.NetworkId,
                RouteId = redline.RouteId,
                NewRouteId = redline.RouteId,
                OperationTime = ext.RedlineSelected.EffectiveDate.Value.Round(),
                CalibratedPortion = calibratedPortion,
                IsExtendRoute = extendingAt == ExtendingAt.AtBeginning & updateDownstream,
                IsExtendAtBeginning = extendingAt == ExtendingAt.AtBeginning,
                IsPerformDownstreamCalibration = updateDownstream,
                FirstM = ext.FirstM,
                LastM = ext.LastM,
                RouteNewFirstMeasure = routeFromMeasure,
                RouteNewLastMeasure = routeLastMeasure,
                NewGappedGroupsMeasures = gappedGroupsPoints,
                GapCalibrationType = network.GapCalibration,
                GapCalibrationOffset = network.GapCalibrationOffset,
                DoNotApplyEventBehaviors = dataObject.DoNotApplyEventBehaviors,
                OverlappedRoutes = overlappedRoutes
            };

            return extendingInfo;
        }

        /// <summary>
        /// Does nothing for routes that are not lollipops. Otherwise it loads all calibration
        /// points of the route and adds loop points on the part chosen by outerFirst, using the
        /// route's from and to dates.
        /// </summary>
        private void AddCalibrationPointsForLollipop(IHighwaysToolsShared ext, NetworkRoute networkRoute)
        {
            //  When extending a route that is a lollipop, the shape method throws because the route shape needs to be rebuilt
            //  This solves the GetShape() issue and will add the connectivity CPs to the originating route feature; otherwise for each lollipop feature
            //  that gets extended, you will have to re-add the CP's and the locateagain.  In the case where there are 2 lollipops going through the same route,
            //  the other layers lollipop feature will not be selectable so the CPs cannot be relocated and then recalibrated.
            //  see also CalibrationPointEditor.EnsureNoConsecutiveMeasures for alternative way to handle this that was not as preferable

            IPolyline outerLoopPart, innerLoopPart;
            Boolean outerFirst;
            if (LollipopUtils.IsLollipop(networkRoute.Shape as IPolyline, out outerLoopPart, out innerLoopPart, out outerFirst))
            {
                IPolyline innerLoop = outerFirst ? innerLoopPart : outerLoopPart;

                //  Get CPs for route to ensure that new known CP is added while lollipop geometry is still valid
                CalibrationPointRepository calPointRepo = ext.GetCalibrationPointRepository();
                List<CalibrationPoint> calibrationPoints = calPointRepo.GetMultipleByRouteId(ext.NetworkId, networkRoute.RouteId);
                CalibrationPointEditor cp = new CalibrationPointEditor(ext);
                cp.AddCalibrationPointsForSelfclosingLoop(calibrationPoints, innerLoop, networkRoute.FromDate, networkRoute.ToDate);
            }
        }
    }
}
