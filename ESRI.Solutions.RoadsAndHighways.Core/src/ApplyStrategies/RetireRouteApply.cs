/*
 * Retires all or part of the route named by the selected redline, editing its centerline
 * sequences, its calibration points and the persisted network route. DoApply validates, loads the
 * current route at the temporal view date, fixes loop and lollipop direction, then takes one of
 * two paths: a whole-route retire, or a split-based partial retire that updates centerline
 * sequences before handing calibration work to HandleCalibrationPoints. Both paths record the edit
 * through RouteEditActivityInfoWriter.Retire before the network route is retired or updated.
 * GetExtObjects caches the redline and network in fields that both methods read, so it must run
 * before HandleCalibrationPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;
using ESRI.Solutions.LocationReferencing.Core;

namespace ESRI.Solutions.RoadsAndHighways.Core.ApplyStrategies
{
    public class RetireRouteApply : ITransCoreApply
    {
        /// <summary>
        /// Captured by GetExtObjects on each DoApply; HandleCalibrationPoints reads both and may
        /// overwrite _rl.ToMeasure in the loop case, restoring it before it returns.
        /// </summary>
        private Network _network;
        private Redline _rl;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used as the progress dialog title and message caption, and as the name
        /// ApplyStrategies.GetActivityNames reports.
        /// </summary>
        public string Name
        {
            get { return CorePublicConsts.ActivityNameRetireRoute; }
        }

        public EnumTransCoreApplyReturnValues DoApply(IHighwaysToolsShared ext, ActivityDataObject dataObject)
        {
            Logger.Debug("--> Do Apply on activity: " + Name);

            // The partial path calls UpdateProgressDialog six times (the first check plus five
            // more); the whole-route path calls it twice.
            const int steps = 6;
            var prog = ext.CreateProg(Name, steps, true);

            try
            {
                // Conditions not met to support extension
                if (!ArcGISHelper.UpdateProgressDialog(prog))
                {
                    // A false result from UpdateProgressDialog ends the activity as Cancelled; the
                    // finally block still hides the dialog.
                    return EnumTransCoreApplyReturnValues.Cancelled;
                }

                // get validation result
                EnumTransCoreApplyReturnValues activityValidationResult =
                    ValidationUtils.ExtensionValidationRetireRoute(ext);

                // handle invalid case
                if (activityValidationResult != EnumTransCoreApplyReturnValues.Success)
                {
                    MsgHelper.ShowInfoMesssage(
                        String.Format(Resources.ExtensionObjectsError, activityValidationResult),
                        Name);

                    // The user is shown the non-Success validation value, which is then returned
                    // unchanged so the caller sees why the activity stopped.
                    return activityValidationResult;
                }

                GetExtObjects(ext);

                var csEditor = new CenterlineSequenceEditor(ext);
                var cpEditor = new CalibrationPointEditor(ext);

                // Get current route info from table
                var nt = new NetworkRouteRepository(ext.Lrs, ext.NetworkId, false) {TemporalViewDate = ext.TemporalDate};
                var nr = nt.GetSingleByRouteId(_rl.RouteId, true);

                // Without a route row at the temporal date the activity fails with a message,
                // before the loop-direction fixes or any retire edit.
                if (nr == null)
                {
                    MsgHelper.ShowInfoMesssage(
                        String.Format(Resources.CannotRetrieveRouteValue, _rl.RouteId),
                        Name);
                    return EnumTransCoreApplyReturnValues.Failed;
                }

                // special case check for self closing loop - must happen before IsLollipop check
                LollipopUtils.FixSelfclosingLoopDirection(nt, nr);

                // Both direction fixes run before IsLollipop so it tests the corrected shape of
                // nr.
                LollipopUtils.FixLollipopDirection(nt, nr);

                var bIsLollipop = LollipopUtils.IsLollipop(nr.Shape as IPolyline);

                // isRetiringEffectiveEdit compares the effective date with this ToDate, so this
                // assignment must come first; when both dates are equal, that flag goes into the
                // calibration point query.
                _rl.RetireDate = nr.ToDate;

                // Get the modified route segments from computed overlaps and their associated line segments
                List<OverlappedPortion> modRts =
                    ModInfoSegHelper.GetModifiedRouteSegmentsForOverlaps(dataObject.Overlaps);

                // Check if the retire event is setting the retire date to the effective date.
                // This special case is true when retiring an event that was used in an edit
                // in the same record.  The route would not be visible to the user because its
                // effective date is the same as its retire date.
                var isRetiringEffectiveEdit = _rl.EffectiveDate != null && _rl.RetireDate != null &&
                                              _rl.EffectiveDate.Value == _rl.RetireDate.Value;

                // Get all calibration points with this route ID
                List<CalibrationPoint> eCps = ext.GetCalibrationPointRepository().GetMultipleByRouteId(_network.NetworkId,
                    ext.RedlineSelected.RouteId, null, true, null, 100, isRetiringEffectiveEdit);

                //original To measure
                double? origToMeasure = CpQueryHelper.GetLastMeasure(ext, _rl.RouteId, true);

                // Either this or dataObject.RetireWhole selects the whole-route path; the same
                // pair is re-evaluated as useWholeRoute to choose how the network is persisted.
                bool useWholeRouteForRetire = CoreRouteUtils.UsingWholeRoute(ext, dataObject, bIsLollipop);

                // Retire whole does everything that's needed by itself
                if (dataObject.RetireWhole || useWholeRouteForRetire)
                {
                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }

                    // Retire all centerlines
                    csEditor.RetireWhole(ext);

                    // Retire the cal points
                    List<CalibrationPoint> cpsToRemove;
                    // Calibration points are retired after the centerline sequences; the Retire
                    // record that follows gets null measure values and true for the
                    // unchanged-to-measure flag.
                    cpEditor.RetireWhole(ext, dataObject, out cpsToRemove);

                    // save the info for this record
                    RouteEditActivityInfoWriter.Retire(
                        ext,
                        null,
                        modRts,
                        true,
                        dataObject.DoNotApplyEventBehaviors, dataObject.IsUseWholeRoute);
                }
                else
                {
                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }

                    #region newprocess

                    // get the route (version) being retired
                    var polylineForRouteBeingRetired = nr.Shape as IPolyline;

                    // Chosen from the route's pre-split shape and the from/to points, then passed
                    // to both RetireCalibrationPointsOnUnusedCenterlines and
                    // AddCalibrationPointsAtSplitLocations.
                    var loopCpsToRetire = cpEditor.GetLoopCalibrationPointsToRetire(polylineForRouteBeingRetired, eCps,
                                                                                    dataObject.PntOfFromM,
                                                                                    dataObject.PntOfToM);

                    var downStreamList = CpQueryHelper.SortCpDistancesForRoute(ext, _rl.RouteId, _rl.EffectiveDate, true);
                    // Calibration points ordered downstream of the to-measure point, from the
                    // sorted distances above; this list becomes HandleCalibrationPoints'
                    // downStreamList.
                    var calMeasureConvertibleToSortByNameList =
                        CpQueryHelper.GetOrderedCalPointsUsingPoint(ext, _rl, dataObject.PntOfToM,
                                                                    UpstreamOrDownstream.Downstream, downStreamList, true);
                    var splitter = new FeatureSplitter(ext, dataObject);
                    // The split result drives both the centerline sequence update and the
                    // calibration point handling.
                    var splitInfo = splitter.Split2(polylineForRouteBeingRetired);

                    // exit retire process if split instructions are not valid
                    if (splitInfo.HasErrors)
                    {
                        // Invalid split instructions stop the partial retire before its centerline
                        // sequence and calibration point edits.
                        return EnumTransCoreApplyReturnValues.Failed;
                    }

                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }

                    // Update centerline's sequence associated with this route
                    csEditor.UpdateCenterlineSeqOnThisRoute(splitInfo, dataObject);

                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }

                    //Special logic for calibration points
                    OldNewCpMValues cpValues;
                    // Runs after the sequence update, so the route geometry
                    // HandleCalibrationPoints locates reflects the sequences just written.
                    HandleCalibrationPoints(ext, dataObject, cpEditor, splitInfo, eCps,
                                            loopCpsToRetire, calMeasureConvertibleToSortByNameList,
                                            polylineForRouteBeingRetired, origToMeasure, out cpValues);

                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }

                    // origToMeasure is read with .Value, so the route needs a last calibration
                    // measure here. Example: 12.000 against 12.0004 with a tolerance of 0.001
                    // counts as unchanged.
                    var toMeasureUnchanged = Math.Abs(origToMeasure.Value - _rl.ToMeasure) <
                                             ext.GetCalPntMTolerance();

                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }

                    RouteEditActivityInfoWriter.Retire(ext,
                                                       cpValues,
                                                       modRts,
                                                       toMeasureUnchanged,
                                                       dataObject.DoNotApplyEventBehaviors, dataObject.IsUseWholeRoute);

                    #endregion newprocess
                }


                // Update the network
                var persistenceManager = new NetworkPersistenceManager(ext.Lrs, ext.Network);
                // Network edits are dated with the temporal view date when one is set, otherwise
                // the current local time.
                var effFromDateForRetire = ext.TemporalDate != null ? ext.TemporalDate.GetValueOrDefault() : DateTime.Now;

                var useWholeRoute = dataObject.RetireWhole || useWholeRouteForRetire;

                // A whole retire ends the route at that date; a partial retire rebuilds it
                // instead, with null for both shape arguments.
                if (useWholeRoute)
                    persistenceManager.RetireRoute(_rl.RouteId, effFromDateForRetire);
                else
                {
                    IPolyline notUsed;
                    persistenceManager.UpdateRoute(_rl.RouteId, effFromDateForRetire, out notUsed,
                        null, null);
                }
            }
            finally
            {
                // prog may be null; the dialog is hidden on every exit, including Cancelled,
                // Failed and exceptions.
                if (prog != null)
                {
                    prog.ProgDialog.HideDialog();
                }
            }

            return EnumTransCoreApplyReturnValues.Success;
        }

        /// <summary>
        /// Retires calibration points on centerlines the split left unused, builds cpValues for the
        /// activity record, optionally adjusts for changed gaps, updates downstream points and adds
        /// points at split locations. Example: FromMeasure 2 and ToMeasure 5 give originalMLength
        /// 3, OldFromMeasure 5 and NewFromMeasure 2, and UpdateCPsDownstream receives 3.
        /// </summary>
        private void HandleCalibrationPoints(IHighwaysToolsShared ext,
                                             ActivityDataObject dataObject,
                                             CalibrationPointEditor cpEditor,
                                             SplitInfo splitInfo,
                                             List<CalibrationPoint> origCps,
                                             List<CalibrationPoint> loopCpsToRetire,
                                             List<CpDistance> downStreamList,
                                             IPolyline routePolyline, double? oldToMeasure,
                                             out OldNewCpMValues cpValues)
        {
            List<CalibrationPoint> cpsToRetireAtBreakpnts;
            var cpsToRetireList = cpEditor.RetireCalibrationPointsOnUnusedCenterlines(dataObject, splitInfo, origCps,
                                                                                      loopCpsToRetire,
                                                                                      out cpsToRetireAtBreakpnts);
            var ptOfFromM = dataObject.PntOfFromM;
            var ptOfToM = dataObject.PntOfToM;
            var originalMLength = (_rl.ToMeasure - _rl.FromMeasure);
            var gapMAdjust = 0.0;
            double? origToMeasure = null;

            //if we end on a loop split between start and end portion
            var geomCol = (IGeometryCollection) routePolyline;
            // Loop case: if the retired portion starts at the route's from point on a multipart
            // route, the to point moves to the start of the part after the one ending there.
            // ToMeasure becomes that point's M rounded to display precision and originalMLength
            // the same, so NewFromMeasure is 0; dataObject.OrigToPnt is changed for the caller
            // too.
            if (routePolyline.FromPoint.IsEqualByLocation(ptOfFromM))
            {
                if (geomCol.GeometryCount > 1)
                {
                    // Stops one part short so Geometry[i + 1] always exists; only the first match
                    // is used.
                    for (int i = 0; i < geomCol.GeometryCount - 1; i++)
                    {
                        var pathTo = (IPath)geomCol.Geometry[i];
                        if (pathTo.ToPoint.IsEqualByLocation(ptOfToM))
                        {
                            var pathFrom = (IPath)geomCol.Geometry[i + 1];
                            ptOfToM = pathFrom.FromPoint;
                            dataObject.OrigToPnt = ptOfToM;
                            origToMeasure = _rl.ToMeasure;
                            _rl.ToMeasure = Math.Round(ptOfToM.M, ext.Network.MeasuresDisplayPrecision);
                            originalMLength = _rl.ToMeasure;
                            break;
                        }
                    }
                    
                }
            }

            // oldToMeasure is read with .Value, so it must have a value here.
            cpValues = new OldNewCpMValues
                           {
                               OldFromMeasure = _rl.ToMeasure,
                               NewFromMeasure = _rl.ToMeasure - originalMLength,
                               OldToMeasure = oldToMeasure.Value
                           }; 

            // Update downstream values, if checkbox marked in task pane
            bool retireUpdateDownstream = _rl.UpdateDownstream && CoreRouteUtils.UsingRouteMiddlePortion(ext, dataObject, routePolyline);

            //locate start and end portion
           var polyline = RouteGeometry.Locate(ext.Lrs, _network.NetworkId, ext.RedlineSelected.RouteId, ext.RedlineSelected.EffectiveDate);

            //adjust gap on downstream calpnts to account for MSignAfter changes
            if (retireUpdateDownstream)
            {
                // Measures are reapplied from the first downstream feature's first point, or from
                // the from point when the split produced no downstream features.
                var ptOfFromMDwnStrm = splitInfo.DownstreamFeatures.Count == 0 ? ptOfFromM : splitInfo.DownstreamFeatures[0].First;

                var rgChecker = (IRouteGeometryChecker) new RouteGeometryCheckerClass();

                IPoint firstMeasureEndPt;
                int dirIndicator;
                bool geomChanged;
                polyline.ApplyFirstMeasures(ptOfFromMDwnStrm, out firstMeasureEndPt, out dirIndicator,
                                            out geomChanged);

                // Gap values are adjusted only when the new shape has gaps and its group count
                // differs; 3 groups before and 2 after gives isGapBetween true, 1 before and 2
                // after gives false.
                var gapsBefore = rgChecker.CountConnectedGroups(new IPolyline[] {routePolyline});
                var gapsAfter = rgChecker.CountConnectedGroups(new IPolyline[] { polyline });

                if (rgChecker.HasGaps(new IPolyline[] { polyline }) && gapsAfter != gapsBefore)
                {
                    var isGapBetween = gapsAfter < gapsBefore;
                    // May change cpValues, ptOfToM, originalMLength and gapMAdjust through ref;
                    // the steps after this use the adjusted values.
                    CoreRouteUtils.UpdateGapValues(ext, dataObject, splitInfo,
                        downStreamList, ref cpValues, ref ptOfToM, ref originalMLength, ref gapMAdjust, isGapBetween);
                }
            }

            //Update calibration range on downstream calibration points
            //ALWAYS do from same original list using comparable values
            cpEditor.UpdateCPsDownstream(downStreamList, originalMLength, cpsToRetireList);

            //Add or update calibration ranges on remaining calibration points             
            cpValues.NewToMeasure = CpQueryHelper.GetLastMeasure(ext, _rl.RouteId, true);

            // Compares the old and newly located shapes, offset by gapMAdjust, which stays 0
            // unless the gap branch changed it.
            cpEditor.AddCalibrationPointsAtSplitLocations(routePolyline, polyline, ptOfFromM, 
                ptOfToM, loopCpsToRetire, gapMAdjust);

            //fixup old MTo value if point on a lollipop!
            if(origToMeasure != null) _rl.ToMeasure = origToMeasure.Value;
        }

        private void GetExtObjects(IHighwaysToolsShared ext)
        {
            _rl = ext.RedlineSelected;
            _network = ext.Network;
        }
    }
}
