/*
 * Applies a route reassignment: the selected redline's part of a source route, or the whole route,
 * is moved onto a target route ID that may already exist or is created here. DoApply loads the
 * source route at the temporal view date and gathers before-edit measures and calibration points.
 * It then rewrites centerline sequences and calibration points, records the edit activity, and
 * updates the network feature class last. The helpers read the _rl and _network fields that
 * DoApply sets, so they only work after DoApply has set them. IsPseudoExtend decides whether the
 * moved geometry touches an end of an existing target route, and that choice controls how
 * calibration points are added and how target measures shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.RoadsAndHighways;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS;
using NLog;
using Classes = ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Properties = ESRI.Solutions.RoadsAndHighways.Core.Properties;

namespace ESRI.Solutions.RoadsAndHighways.Core.ApplyStrategies
{
    /// <summary>
    /// Each DoApply call overwrites the redline and network fields, so an instance keeps the state
    /// of its most recent apply.
    /// </summary>
    public class ReassignRouteApply : ITransCoreApply
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Private members

        /// <summary>
        /// Set from ext.Network in DoApply; the helpers read its NetworkId and
        /// MeasuresDisplayPrecision.
        /// </summary>
        private Network _network;
        /// <summary>
        /// Selected redline; its route IDs and measures drive every helper, and
        /// ModifyCalibrationPoints changes ToMeasure for a while and then restores it.
        /// </summary>
        private Redline _rl;

        #endregion

        /// <summary>
        /// Used as the progress dialog title and as the caption of every message this activity
        /// shows.
        /// </summary>
        public string Name => CorePublicConsts.ActivityNameReasignRoute;

        /// <summary>
        /// Returns Cancelled when a progress update reports cancellation, the validation result
        /// when validation fails, Failed when the source route cannot be read, and Success
        /// otherwise. Each early return still passes through the finally block, which hides the
        /// dialog.
        /// </summary>
        public EnumTransCoreApplyReturnValues DoApply(IHighwaysToolsShared ext, ActivityDataObject dataObject)
        {
            Logger.Debug($"--> Do Apply on activity: {Name}");
            var prog = ext.CreateProg(Name, 5);
            try
            {
                if (!ArcGISHelper.UpdateProgressDialog(prog))
                    return EnumTransCoreApplyReturnValues.Cancelled;
                // Validation runs before _rl and _network are assigned, so a failed validation
                // leaves them as the previous call set them.
                var result = ValidationUtils.ExtensionValidateCore(ext);
                if (result != EnumTransCoreApplyReturnValues.Success)
                {
                    MsgHelper.ShowInfoMesssage(
                        string.Format(Properties.Resources.ExtensionObjectsError, result), Name);
                    return result;
                }

                _rl = ext.RedlineSelected;
                _network = ext.Network;

                #region First - get all needed info

                // Setting TemporalViewDate before the lookup makes the route query reflect the
                // extension's temporal date.
                var nrr = new NetworkRouteRepository(ext.Lrs, ext.NetworkId, false);
                nrr.TemporalViewDate = ext.TemporalDate;

                var nr = nrr.GetSingleByRouteId(_rl.RouteId, true);

                // A missing source route stops the apply before any edit is written.
                if (nr is null)
                {
                    MsgHelper.ShowInfoMesssage(
                        string.Format(Properties.Resources.CannotRetrieveRouteValue,
                            _rl.RouteId), Name);
                    return EnumTransCoreApplyReturnValues.Failed;
                }

                // The cast yields null when the shape is not a polyline; this geometry is used
                // later for loop points, multipart checks and gap comparisons.
                var routePolyline = nr.Shape as IPolyline;
                // The returned flag is used only in the whole-route branch, where loop points are
                // added when the target route is new. Both direction fixes run before any measure
                // is read from the route.
                var fromPointReversal = LollipopUtils.FixSelfclosingLoopDirection(nrr, nr); //fix only self closing loops
                LollipopUtils.FixLollipopDirection(nrr, nr);
                // The source route's end date becomes the redline retire date, which is later used
                // as the ToDate of new calibration points and realign sequence records.
                _rl.RetireDate = nr.ToDate;
                double? origFirstM = null, origLastM = null;
                IEnumerable<CpDistance> downstreamOfReassignRoute = null;
                IPoint origReassignFromPnt = null, origReassignToPnt = null;
                // Measure of the last calibration point on the source route; it becomes the old
                // end of the downstream range.
                var calPointsOrigToMValue = CpQueryHelper.GetLastMeasure(ext, _rl.RouteId);
                // The downstream part shifts back by the redlined length. Example: FromMeasure 10,
                // ToMeasure 20, last measure 50 gives an old range of 20 to 50 and a new range of
                // 10 to 40. The partial-reassign path can still change these values through its
                // ref parameter.
                var downstreamCpValues = new OldNewCpMValues
                {
                    OldFromMeasure = _rl.ToMeasure,
                    NewFromMeasure = _rl.FromMeasure,
                    OldToMeasure = calPointsOrigToMValue,
                    NewToMeasure = _rl.FromMeasure + calPointsOrigToMValue -
                                   _rl.ToMeasure
                };

                // Cal point distances of the source route at the effective date; they are the
                // input for selecting the cal points downstream of the redline end point.
                var orderedDwnstrmMList = CpQueryHelper.SortCpDistancesForRoute(ext,
                    _rl.RouteId, _rl.EffectiveDate);

                var dwstrmCps = CpQueryHelper.GetOrderedCalPointsUsingPoint(ext, _rl,
                    dataObject.PntOfToM, UpstreamOrDownstream.Downstream, orderedDwnstrmMList);

                // This decides whether the target's downstream cal points are measured and
                // shifted, and whether the target route is updated or created in
                // UpdateNetworkFeatureClass.
                var reassignRouteExists = CoreRouteUtils.DoesRouteExist(ext, _rl.ReassignToRouteId);

                // route is being realigned onto an existing route
                // after redline is made.  The downstream portion of the
                // route may overlap with or touch measures of downstream
                // portion of the route being reassigned to.
                if (reassignRouteExists)
                {
                    // Reads the target route's minimum and maximum measures at the temporal date;
                    // the block below compares them with the reassign measures.
                    var measId = new MeasureIdentifier(ext.Lrs, 9, false);
                    measId.GetRouteMinMaxMeasures(ext.PersistedNetworkFeatureClass,
                        ext.Network, _rl.ReassignToRouteId,
                        ext.TemporalDate, out var rtToMin, out var rtToMax);

                    //route being reassigned to
                    origFirstM = CpQueryHelper.GetFirstMeasure(ext, _rl.ReassignToRouteId);
                    origLastM =
                        CpQueryHelper.GetLastMeasure(ext, _rl.ReassignToRouteId);

                    // Location on the source route at the redline FromMeasure, taken before any
                    // edit; GetFirstDownstreamM and AddCps test it against the target route.
                    origReassignFromPnt = CpQueryHelper.GetPointAtM(ext.Lrs,
                        ext.PersistedNetworkFeatureClass,
                        ext.Network, _rl.RouteId, _rl.FromMeasure,
                        false, ext.TemporalDate);

                    // Location at the redline ToMeasure; the last argument differs from the From
                    // call above.
                    origReassignToPnt = CpQueryHelper.GetPointAtM(ext.Lrs,
                        ext.PersistedNetworkFeatureClass,
                        ext.Network, _rl.RouteId, _rl.ToMeasure,
                        true, ext.TemporalDate);

                    if (!(_rl.FromReassignMeasure >
                          rtToMax)) //if from reassign m is greater than the max m of to route, there will be nothing downstream
                    {
                        // Lowers the starting M to where an original redline end point lies on the
                        // target route, and reports which end touches.
                        GetFirstDownstreamM(ext, origReassignFromPnt,
                            origReassignToPnt,
                            out var startingMValue,
                            out var routesTouchFromPoint,
                            out var routesTouchToPoint);

                        // True when the To point does not touch the target and the reassign From
                        // measure, rounded to display precision, is at or below the target
                        // minimum. For example, at precision 3 a value of 0.0004 and a minimum of
                        // 0 both round to 0.000 and pass. Otherwise the flag is true only when the
                        // From point does not touch.
                        var touchingCalPointsIncludingTouchingPoints =
                            !routesTouchToPoint && Math.Round(_rl.FromReassignMeasure,
                                ext.Network.MeasuresDisplayPrecision) <=
                            Math.Round(rtToMin, ext.Network.MeasuresDisplayPrecision);
                        if (!touchingCalPointsIncludingTouchingPoints)
                            touchingCalPointsIncludingTouchingPoints =
                                !routesTouchFromPoint;

                        downstreamOfReassignRoute = CpQueryHelper.GetOrderedCalPointsUsingMValue(
                            ext, _rl.ReassignToRouteId, _rl.EffectiveDate,
                            startingMValue, UpstreamOrDownstream.Downstream,
                            touchingCalPointsIncludingTouchingPoints);
                    }
                }

                // True only when both dates are set and equal; it is passed to the repository as
                // routeHasSameFromToDates.
                var activeLayerDateEqualsCurrentEditingDate = _rl.EffectiveDate != null &&
                                                              _rl.RetireDate != null &&
                                                              _rl.EffectiveDate == _rl.RetireDate;

                // Read before any edit, so these calibration points show the pre-edit state; only
                // the partial branch uses them.
                var ourExistingCpsOnOffAndDownstream =
                    ext.GetCalibrationPointRepository().GetMultipleByRouteId(
                        _network.NetworkId, ext.RedlineSelected.RouteId, routeHasSameFromToDates: activeLayerDateEqualsCurrentEditingDate);
                if (!ArcGISHelper.UpdateProgressDialog(prog))
                    return EnumTransCoreApplyReturnValues.Cancelled;

                var cpEditor = new CalibrationPointEditor(ext);
                var sequenceEditor = new CenterlineSequenceEditor(ext);
                OldNewCpMValues reassignCpValues;

                // Whole-route reassignment: every centerline of the source route moves to the
                // target, and the source sequences and cal points are retired afterwards.
                if (dataObject.RetireWhole)
                {
                    #region Reassign Whole Route

                    var csRepo = ext.GetCenterlineSequenceRepository();
                    var clRepo = ext.GetCenterlineRepository();

                    //Note: reassigned calpoints are already handled CalibrationPointEditor.AddCalPointsBasedOnDomain
                    var cenSeqs = csRepo.GetMultipleByRouteId(ext.Network.NetworkId,
                        ext.RedlineSelected.RouteId);
                    // No sequence records means nothing is copied. Each copy gets the redline
                    // effective date and a null ToDate, unlike the realign records in
                    // ModifyCenterlineSequences.
                    if (cenSeqs != null)
                    {
                        foreach (var currCs in cenSeqs)
                            sequenceEditor.AddToCenterlineSequenceTable(
                                ext.RedlineSelected.ReassignToRouteId,
                                currCs.RoadwayId.Value, _rl.EffectiveDate,
                                _network.NetworkId, null);
                    }

                    // Passing false skips this route's sequence update and the realign records,
                    // because the loop above already added whole-route sequences; other routes and
                    // extra segments are still handled.
                    ModifyCenterlineSequences(ext, dataObject, sequenceEditor, nr, false);

                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                        return EnumTransCoreApplyReturnValues.Cancelled;

                    // Read after the split, ordered by sequence, and flipped when they run
                    // opposite to the redline.
                    var centerlines = clRepo.GetMultipleByRouteId(ext.Network.NetworkId,
                        ext.RedlineSelected.RouteId);
                    centerlines = OrderCenterlines(ext, dataObject, centerlines);

                    var sgList = CreateSgList(ext, centerlines);

                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                        return EnumTransCoreApplyReturnValues.Cancelled;

                    // Shifts cal points on an existing target route before new points are added,
                    // so the new points are not shifted along with them.
                    reassignCpValues = UpdateDownstreamCps(ext, sgList,
                        downstreamOfReassignRoute, cpEditor,
                        reassignRouteExists,
                        origFirstM, origLastM);

                    AddCps(ext, cpEditor, origReassignToPnt, origReassignFromPnt, sgList,
                        dataObject.TransferCpsToTargetRoute);
                    // Extra loop points are added only for a new target route whose self-closing
                    // loop direction was reversed above.
                    if (!reassignRouteExists & fromPointReversal)
                        AddIntermediatePointsForSelfclosingLoop(ext, routePolyline);

                    // Retirement follows the target-side additions; the retired cal points are
                    // then copied onto the target when transfer is requested and at least one was
                    // retired.
                    sequenceEditor.RetireWhole(ext);
                    cpEditor.RetireWhole(ext, dataObject, out var retiredCps);
                    if (dataObject.TransferCpsToTargetRoute && !retiredCps.IsEmpty())
                        TransferIntermediateCpsFromSourceToTargetRoute(ext, retiredCps);

                    #endregion
                }
                else
                {
                    #region old non-whole route reassign code

                    // Partial reassignment: the route is split at the redline ends, and only the
                    // redlined centerlines move to the target.
                    var splitInfo = ModifyCenterlineSequences(ext, dataObject, sequenceEditor, nr);
                    if (!ArcGISHelper.UpdateProgressDialog(prog))
                        return EnumTransCoreApplyReturnValues.Cancelled;

                    reassignCpValues = ModifyCalibrationPoints(ext, dataObject,
                        cpEditor,
                        splitInfo, downstreamOfReassignRoute,
                        reassignRouteExists,
                        origFirstM, origLastM, origReassignFromPnt, origReassignToPnt,
                        dwstrmCps, ourExistingCpsOnOffAndDownstream, routePolyline,
                        ref downstreamCpValues);

                    #endregion
                }

                if (!ArcGISHelper.UpdateProgressDialog(prog))
                    return EnumTransCoreApplyReturnValues.Cancelled;

                // Records both the source downstream shift and the target shift for later event
                // handling.
                RouteEditActivityInfoWriter.Reassign(ext, _rl, downstreamCpValues, reassignCpValues,
                    dataObject.DoNotApplyEventBehaviors);
                if (!ArcGISHelper.UpdateProgressDialog(prog))
                    return EnumTransCoreApplyReturnValues.Cancelled;

                // The network feature class is rebuilt last, after the sequence and cal point
                // tables hold their final state.
                UpdateNetworkFeatureClass(ext, dataObject, reassignRouteExists);
                if (!ArcGISHelper.UpdateProgressDialog(prog))
                    return EnumTransCoreApplyReturnValues.Cancelled;

                #endregion
            }
            finally
            {
                // The null check covers a progress object that was never created.
                prog?.ProgDialog.HideDialog();
            }

            return EnumTransCoreApplyReturnValues.Success;
        }

        #region Helpers      
        
        /// <summary>
        /// Returns an empty value object when the target route is new. Otherwise it shifts the
        /// target's cal points and reports the target's old and new measure span with From no
        /// greater than To.
        /// </summary>
        private OldNewCpMValues UpdateDownstreamCps(IHighwaysToolsShared ext,
            List<SourceGeometry> sglist, IEnumerable<CpDistance> downstreamOfReassignRoute,
            CalibrationPointEditor cpEditor,
            bool reassignRouteExists, double? origfirstM, double? origLastM)
        {
            var downstreamCpValues = new OldNewCpMValues();

            if (!reassignRouteExists) return downstreamCpValues;

            // IsPseudoExtend is always evaluated first, so gapLength is set in both branches. The
            // whole target is shifted when the redline touches the target's start, or when the
            // target's first measure is at or above the reassign From measure. A null first
            // measure makes that comparison false.
            if (IsPseudoExtend(ext, sglist, _rl.ReassignToRouteId,
                downstreamOfReassignRoute, out var routeFromOrToTouching,
                out _, out var gapLength,
                out _) &&
                routeFromOrToTouching == FromOrToTouching.FromTouching ||
                origfirstM >= _rl.FromReassignMeasure)

            {
                // After every existing target point is shifted by the gap length, the target's
                // first and last measures are read again as the new span.
                cpEditor.UpdateAllExisting2(_rl.UpdateDownstreamRealign, gapLength);
                var firstM = CpQueryHelper.GetFirstMeasure(ext,
                    _rl.ReassignToRouteId);
                var lastM = CpQueryHelper.GetLastMeasure(ext,
                    _rl.ReassignToRouteId);

                downstreamCpValues = new OldNewCpMValues
                {
                    OldFromMeasure = origfirstM,
                    OldToMeasure = origLastM,
                    NewFromMeasure = firstM,
                    NewToMeasure = lastM
                };
            }
            else
                cpEditor.UpdateCalPointsForReassignRoute(true, downstreamOfReassignRoute, gapLength, out downstreamCpValues);

            // order is reversed if mvalues to start with are reversed
            if (!(downstreamCpValues is null))
            {
                // Reversed measures are swapped. Example: old From 30 and old To 10 become 10 and
                // 30. The new pair is handled the same way below.
                if (downstreamCpValues.OldFromMeasure != null &&
                    downstreamCpValues.OldToMeasure != null &&
                    downstreamCpValues.OldFromMeasure.Value >
                    downstreamCpValues.OldToMeasure.Value)
                {
                    var x = downstreamCpValues.OldFromMeasure.Value;
                    downstreamCpValues.OldFromMeasure =
                        downstreamCpValues.OldToMeasure.Value;
                    downstreamCpValues.OldToMeasure = x;
                }

                if (downstreamCpValues.NewFromMeasure != null &&
                    downstreamCpValues.NewToMeasure != null &&
                    downstreamCpValues.NewFromMeasure.Value >
                    downstreamCpValues.NewToMeasure.Value)
                {
                    var x = downstreamCpValues.NewFromMeasure.Value;
                    downstreamCpValues.NewFromMeasure = downstreamCpValues.NewToMeasure.Value;
                    downstreamCpValues.NewToMeasure = x;
                }
            }

            return downstreamCpValues;
        }

        /// <summary>
        /// Adds target cal points for the reassigned geometry; the duplicate-comparison mode and
        /// the extra end point depend on which end of the target is touched.
        /// </summary>
        private void AddCps(IHighwaysToolsShared ext, CalibrationPointEditor cpEditor,
            IPoint origReassignToPnt, IPoint origReassignFromPnt,
            List<SourceGeometry> sglist, bool transferIntermediateCPs = true)
        {
            // When there is no pseudo-extension, or downstream realignment is off, points are
            // added by location only and no touching point is passed. createsLoop can still be
            // true here, because IsPseudoExtend sets it for a self-closing drawing when the target
            // has no geometry.
            if (!IsPseudoExtend(ext, sglist, _rl.ReassignToRouteId, null,
                    out var routeFromOrToTouching,
                    out var touchingPoint, out _,
                    out var createsLoop) ||
                !_rl.UpdateDownstreamRealign)
            {
                routeFromOrToTouching = FromOrToTouching.Unknown;
                cpEditor.AddCalPointsFromSgListForReassign(routeFromOrToTouching, null, _rl.RouteId, _rl.ReassignToRouteId,
                    _rl.FromReassignMeasure, _rl.ToReassignMeasure, sglist, createsLoop,
                    DupCompare.LocationOnly, true, transferIntermediateCPs);
                return;
            }

            // From touching: the new geometry joins the target's start. A point is then placed at
            // the first segment's start with the reassign To measure, and the original To location
            // is passed in.
            if (routeFromOrToTouching == FromOrToTouching.FromTouching)
            {
                cpEditor.AddCalPointsFromSgListForReassign(routeFromOrToTouching, touchingPoint, _rl.RouteId, _rl.ReassignToRouteId, _rl.FromReassignMeasure,
                    _rl.ToReassignMeasure, sglist, false, DupCompare.ExMLtOrEqToNewMAndLoc,
                    true, true);
                cpEditor.AddCpAtOrigMeasureLocIfDup(_rl.ToReassignMeasure,
                    sglist[0].FromPointShpCopy(), _rl.ReassignToRouteId,
                    origReassignToPnt,
                    ExtendingAt.AtBeginning,
                    _rl.UpdateDownstreamRealign);
            }

            // To touching: the new geometry joins the target's end. The extra end point is skipped
            // when the addition closes a loop, since that end already meets the target's start.
            if (routeFromOrToTouching == FromOrToTouching.ToTouching)
            {
                cpEditor.AddCalPointsFromSgListForReassign(routeFromOrToTouching, touchingPoint,
                    _rl.RouteId, _rl.ReassignToRouteId,
                    _rl.FromReassignMeasure,
                    _rl.ToReassignMeasure, sglist,
                    createsLoop,
                    DupCompare.ExMGtOrEqToNewAndLoc, true,
                    true);

                if (!createsLoop)
                {
                    cpEditor.AddCpAtOrigMeasureLocIfDup(_rl.FromReassignMeasure,
                        sglist[sglist.Count - 1].ToPointShpCopy(),
                        _rl.ReassignToRouteId,
                        origReassignFromPnt,
                        ExtendingAt.AtEnd,
                        _rl.UpdateDownstreamRealign);
                }
            }
        }

        /// <summary>
        /// Adds two cal points on the target inside a self-closing loop, with measures interpolated
        /// linearly along the reassign range.
        /// </summary>
        private void AddIntermediatePointsForSelfclosingLoop(IHighwaysToolsShared ext, IPolyline routePolyline)
        {
            var has3DGeometry = routePolyline.Supports3D();
            LollipopUtils.GetIntermediatePointsForSelfclosingLoop(routePolyline,
                has3DGeometry,
                out var point1, out var point2, out var m, out var m2,
                out var routepolylineLength);
            // Nothing is added without both points or with a zero length, which also avoids
            // dividing by zero below.
            if (point1 == null || point2 == null || routepolylineLength == 0)
                return;

            var calibrationPointRepository = ext.GetCalibrationPointRepository();
            // Measure = FromReassign + (m / length) * (ToReassign - FromReassign). Example: range
            // 0 to 100, length 200 and m 50 give 25.
            var calibrationPoint = new CalibrationPoint
            {
                NetworkId = ext.Network.NetworkId,
                RouteId = _rl.ReassignToRouteId,
                FromDate = _rl.EffectiveDate,
                ToDate = _rl.RetireDate,
                LRMMeasure = _rl.FromReassignMeasure +
                             (m / routepolylineLength) *
                             (_rl.ToReassignMeasure - _rl.FromReassignMeasure),
                Shape = point1
            };
            calibrationPointRepository.Add(calibrationPoint);
            _rl.AddToModifiedCalibrationPoints(calibrationPoint);

            // The copy keeps the network, route and dates of the first point; only the measure and
            // shape are replaced.
            calibrationPoint = new CalibrationPoint(calibrationPoint)
            {
                LRMMeasure = _rl.FromReassignMeasure +
                             (m2 / routepolylineLength) *
                             (_rl.ToReassignMeasure - _rl.FromReassignMeasure),
                Shape = point2
            };
            calibrationPointRepository.Add(calibrationPoint);
            _rl.AddToModifiedCalibrationPoints(calibrationPoint);
        }

        /// <summary>
        /// Copies source cal points onto the target route, moving each measure so it keeps its
        /// offset from the redline start.
        /// </summary>
        private void TransferIntermediateCpsFromSourceToTargetRoute(IHighwaysToolsShared ext,
            List<CalibrationPoint> sourceIntermediateCps)
        {
            var calibrationPointRepository = ext.GetCalibrationPointRepository();

            //retrieve modified calibration points
            var modifiedCps = _rl.GetModifiedCalibrationPoints() ?? new List<CalibrationPoint>();
            var newModifiedCps = new List<CalibrationPoint>();

            //get new cps
            foreach (var cp in sourceIntermediateCps)
            {
                var geometry = cp.Shape as IPoint;
                var newCp = new CalibrationPoint
                {
                    NetworkId = ext.Network.NetworkId,
                    RouteId = _rl.ReassignToRouteId,
                    FromDate = _rl.EffectiveDate,
                    ToDate = _rl.RetireDate,
                    LRMMeasure = cp.LRMMeasure - _rl.FromMeasure + _rl.FromReassignMeasure,
                    Shape = geometry
                };

                // A point is skipped when an already modified point on the target route overlaps
                // it in time and touches its location. The check uses only the list read before
                // the loop, because points added here are registered afterwards.
                if (!modifiedCps.Exists(cp1 =>
                    cp1.RouteId == newCp.RouteId &&
                    GenericUtils.TimeSpansOverlap(cp1.FromDate, cp1.ToDate, newCp.FromDate, newCp.ToDate) &&
                    geometry.TouchesPoint(cp1.Shape as IPoint)))
                {
                    calibrationPointRepository.Add(newCp);
                    newModifiedCps.Add(newCp);
                }
            }

            //add new saved (because we don't want to modify new added cps)
            if (newModifiedCps.Count > 0)
            {
                foreach (var cp in newModifiedCps)
                    _rl.AddToModifiedCalibrationPoints(cp);
            }
        }

        /// <summary>
        /// Returns true when the reassigned geometry touches an end of the existing target route,
        /// and reports which end, the touching point and whether a loop is closed. The gap length
        /// is computed only when neither end touches.
        /// </summary>
        private bool IsPseudoExtend(IHighwaysToolsShared ext, List<SourceGeometry> sglist,
            string reassignRouteId, IEnumerable<CpDistance> downstreamOfReassignRoute,
            out FromOrToTouching routeFromOrToTouching, out IPoint touchingPoint,
            out double gapLength, out bool creatingLoop)
        {
            routeFromOrToTouching = FromOrToTouching.Unknown;
            touchingPoint = null;
            gapLength = 0;
            creatingLoop = false;
            var result = false;
            var routePolyline = CoreRouteUtils.GetRoutePolyline(ext.PersistedNetworkFeatureClass, ext.Lrs,
                _network, reassignRouteId, ext.TemporalDate);
            // Without target geometry, the only output set is the loop flag, taken from whether
            // the merged drawing closes on itself.
            if (routePolyline is null || routePolyline.IsEmpty)
            {
                var drawingPolyline = sglist.GetSingleShp(ext.Lrs.CenterlineFeatureClass);
                creatingLoop = LollipopUtils.IsSelfclosingLoop(drawingPolyline);

                return false;
            }

            var fromShp = sglist[0].GetShape() as IPolyline;
            var toShp = sglist[sglist.Count - 1].GetShape() as IPolyline;
            if (fromShp != null && toShp != null)
            {
                // The first segment starts at the target's end and the last segment ends at the
                // target's start with no gaps between, so the addition closes the target into a
                // loop. This counts as touching at the To end.
                if (fromShp.FromPoint.TouchesPoint(routePolyline.ToPoint) &&
                    toShp.ToPoint.TouchesPoint(routePolyline.FromPoint) &&
                    !sglist.HasGaps())
                {
                    creatingLoop = true;
                    routeFromOrToTouching = FromOrToTouching.ToTouching;
                    touchingPoint = routePolyline.ToPoint;
                    return true;
                }
            }

            // The segments are checked in order, and the first segment that shares an endpoint
            // with the target sets the result and touching side.
            foreach (var currSg in sglist)
            {
                result = ArcGISHelper.ComparePolylineStartAndEndPoints(routePolyline,
                    currSg.GetShape(), out touchingPoint, out routeFromOrToTouching);

                if (result)

                    break;
            }

            if (routeFromOrToTouching == FromOrToTouching.Unknown
            ) // gap length only needed if redline is extending to from or to touch the route to be reassigned to
            {
                // The gap is measured against the part of the target between the first and last
                // downstream cal point measures, in the order they are listed, or against the
                // whole target when there are none.
                var polygetZs = routePolyline;
                if (downstreamOfReassignRoute != null)
                {
                    double? firstM = null;
                    double? lastM = null;
                    foreach (var cpDistance in downstreamOfReassignRoute)
                    {
                        if (!firstM.HasValue)
                            firstM = cpDistance.MValue;

                        lastM = cpDistance.MValue;
                    }

                    if (firstM != null && lastM != null)
                        polygetZs = routePolyline.GetSubcurveBetweenMs(firstM.Value,
                            lastM.Value, 0);
                }

                gapLength = CalibrationPointEditor.GetGapLenth(ext, sglist, polygetZs);
            }

            return result;
        }

        /// <summary>
        /// Wraps each centerline shape in a SourceGeometry with the M/Z flags and Z ranges of the
        /// centerline, calibration point and redline geometry definitions.
        /// </summary>
        private static List<SourceGeometry> CreateSgList(IHighwaysToolsShared ext,
            List<Centerline> clList)
        {
            var sgList = new List<SourceGeometry>();
            // A null input or any missing geometry definition yields an empty list, so later
            // callers get no segments rather than an exception from here.
            if (ext is null || clList is null) return sgList;
            ext.GetDomainInfoCalPoints(out var gdefCalPt, out var calMin, out var calMax,
                out var calZmin, out var calZmax);
            if (gdefCalPt is null) return sgList;
            ext.GetDomainInfoCenterline(out var gdefCl, out var clMMin, out var clMMax,
                out var clZmin, out var clZmax);
            if (gdefCl is null) return sgList;
            ext.GetZDomainInfoRedline(out var gdefRedline, out var rlZmin, out var rlZmax);
            if (gdefRedline is null) return sgList;

            // A spatial reference stays null when the LRS or its feature class is unavailable, and
            // it is passed on as null.
            ISpatialReference redlineSpatRef = null;
            if (ext.Lrs != null && ext.Lrs.RedlineFeatureClass != null)
                redlineSpatRef = ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.FeatureClassExtensionMethods.GetSpatialReference(
                    ext.Lrs.RedlineFeatureClass);

            ISpatialReference centerlineSpatRef = null;
            if (ext.Lrs != null && ext.Lrs.CenterlineFeatureClass != null)
                centerlineSpatRef =
                    ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.FeatureClassExtensionMethods.GetSpatialReference(
                        ext.Lrs.CenterlineFeatureClass);

            foreach (var cl in clList ?? new List<Centerline>())
            {
                // Null entries are skipped, so the output can be shorter than the input.
                if (cl is null) continue;
                var sg = new SourceGeometry(cl.Shape, gdefCl.HasM,
                    gdefCl.HasZ, clZmin, clZmax,
                    gdefCalPt.HasM, gdefCalPt.HasZ, calZmin,
                    calZmax,
                    gdefRedline.HasM, gdefRedline.HasZ, rlZmin,
                    rlZmax, redlineSpatRef, centerlineSpatRef);
                sgList.Add(sg);
            }

            return sgList;
        }

        /// <summary>
        /// Returns the centerlines in route sequence order, flipped to run from the redline's From
        /// point to its To point.
        /// </summary>
        private List<Centerline> OrderCenterlines(IHighwaysToolsShared ext, ActivityDataObject dataObject,
            List<Centerline> centerlines)
        {
            if (centerlines is null || centerlines.Count == 0) return centerlines;

            var orderedList = ext.GetCenterlineRepository().GetOrderClGuidList(ext.PersistedNetworkFeatureClass,
                ext.Lrs, ext.Network,
                ext.RedlineSelected.RouteId, ext.RedlineSelected.EffectiveDate);
            // Without ordering information the list is returned unchanged and unflipped.
            if (orderedList is null || orderedList.Count == 0) return centerlines;

            var clList = new List<Centerline>();
            // Only centerlines whose RoadwayId appears in the order list are kept; IDs with no
            // matching centerline are dropped.
            foreach (var guid in orderedList)
            {
                var cl = centerlines.Find(theCl => theCl.RoadwayId == guid);
                if (cl != null)
                    clList.Add(cl);
            }

            var fromShp = clList[0].Shape as IPolyline;
            var toShp = clList[clList.Count - 1].Shape as IPolyline;
            if (fromShp != null && toShp != null)
            {
                // The chain starts at the original To point and ends at the original From point,
                // so it runs against the redline. The list order and each shape's orientation are
                // reversed in place.
                if (dataObject.OrigToPnt.TouchesPoint(fromShp.FromPoint) && dataObject.OrigFromPnt.TouchesPoint(toShp.ToPoint))
                {
                    clList.Reverse();
                    foreach (var currCl in clList)
                    {
                        var p = currCl.Shape as IPolyline;
                        p?.ReverseOrientation();
                    }
                }
            }

            return clList;
        }

        /// <summary>
        /// Splits the source route polyline at the redline ends, updates sequence records, then
        /// deletes surplus segments; the split result is returned for cal point work.
        /// </summary>
        private SplitInfo ModifyCenterlineSequences(IHighwaysToolsShared ext,
            ActivityDataObject dataObject,
            CenterlineSequenceEditor seqEditor, NetworkRoute networkRoute,
            bool shouldUpdateCenterlineSeq = true)
        {
            var clEditor = new CenterlineEditor(ext);
            var featureSplitter = new FeatureSplitter(ext, dataObject);
            var splitInfo = featureSplitter.Split2(networkRoute.Shape as IPolyline);
            if (shouldUpdateCenterlineSeq)
            {
                // Skipped for whole-route reassignment, where the source sequences are retired
                // instead.
                seqEditor.UpdateCenterlineSeqOnThisRoute(splitInfo, dataObject);
            }

            // Other routes' sequences are updated in both modes.
            seqEditor.UpdateCenterlineSeqOnOtherRoute(splitInfo, out _, out _);
            if (shouldUpdateCenterlineSeq)
            {
                // Each realigned centerline gets a target sequence record that ends at the redline
                // retire date.
                foreach (var realignGuid in splitInfo.RealignList)
                    seqEditor.AddToCenterlineSequenceTable(ext.RedlineSelected.ReassignToRouteId,
                        realignGuid, _rl.EffectiveDate, _network.NetworkId, _rl.RetireDate);
            }

            // Extra segments are deleted only after every sequence update has used the split
            // result.
            clEditor.DeleteExtraSegments(splitInfo);
            return splitInfo;
        }

        /// <summary>
        /// Partial-reassign cal point work. Target points are shifted and added first, then source
        /// points on unused centerlines are retired, downstream source points are shifted, and new
        /// points go in at the split locations. Returns the target's old and new measure span.
        /// </summary>
        private OldNewCpMValues ModifyCalibrationPoints(IHighwaysToolsShared ext, ActivityDataObject dataObject, CalibrationPointEditor cpEditor,
            SplitInfo splitInfo, IEnumerable<CpDistance> dwstrmOfFromMValue,
            bool reassignRouteExists, double? oldFromMValueReassign,
            double? oldToMValueReassign, IPoint origReassignFromPnt,
            IPoint origReassignToPnt,
            List<CpDistance> downStreamList, List<CalibrationPoint> origCps, IPolyline routePolyline,
            ref OldNewCpMValues downstreamCpValues)
        {
            var clList = splitInfo.GetCenterlinesForReassign();
            // The first and last centerlines must exist before their shapes are compared; they are
            // flipped in the same way as in OrderCenterlines.
            if (!clList.IsEmpty() && !(clList[0] is null) && !(clList[clList.Count - 1] is null))
            {
                var fromShp = clList[0].Shape as IPolyline;
                var toShp = clList[clList.Count - 1].Shape as IPolyline;
                if (fromShp != null && toShp != null && dataObject.OrigToPnt.TouchesPoint(fromShp.FromPoint) &&
                    dataObject.OrigFromPnt.TouchesPoint(toShp.ToPoint))
                {
                    clList.Reverse();
                    foreach (var currCl in clList)
                    {
                        var p = currCl.Shape as IPolyline;
                        p?.ReverseOrientation();
                    }
                }
            }

            var sgList = CreateSgList(ext, clList);

            var reassignCpValues =
                UpdateDownstreamCps(ext, sgList,
                    dwstrmOfFromMValue, cpEditor, reassignRouteExists,
                    oldFromMValueReassign, oldToMValueReassign);

            // Transfer of intermediate points keeps AddCps's default of true here, whatever the
            // data object requests.
            AddCps(ext, cpEditor, origReassignToPnt, origReassignFromPnt, sgList);

            List<int> idsOfDsCpsToUpstreamFromMValueAtSplitPnt = null;
            // Loop cal points at the split points are found before retirement, and their original
            // measures are passed on for the split-location points.
            var origMAtPntOfFromMCps = cpEditor.GetLoopCalibrationPointsToRetire(routePolyline, origCps,
                dataObject.PntOfFromM, dataObject.PntOfToM);
            idsOfDsCpsToUpstreamFromMValueAtSplitPnt = cpEditor.RetireCalibrationPointsOnUnusedCenterlines(dataObject,
                splitInfo, origCps, origMAtPntOfFromMCps, out var modifiedCps);

            var currPointOfFromM = dataObject.PntOfFromM;
            var currPointOfToM = dataObject.PntOfToM;
            var toM = _rl.ToMeasure - _rl.FromMeasure;
            var gapCoveredbyReassignment = 0.0;
            double? newM = null;

            var gc = (IGeometryCollection)routePolyline;
            // On a multipart route whose start is the redline From point, a redline ending at a
            // part's end is moved to the next part's start. Example: parts 0-20 and 25-50 with a
            // redline from 0 to 20 make ToMeasure 25 and the shift 25.
            if (ExtensionMethods.ArcGIS.PointExtensionMethods.IsEqualByLocation(routePolyline.FromPoint, currPointOfFromM) &&
                gc.GeometryCount > 1)
                for (var i = 0; i < gc.GeometryCount - 1; i++)
                {
                    var pathVertex = (gc.Geometry[i] as IPath).ToPoint;
                    if (ExtensionMethods.ArcGIS.PointExtensionMethods.IsEqualByLocation(pathVertex, currPointOfToM))
                    {
                        currPointOfToM = (gc.Geometry[i + 1] as IPath).FromPoint;
                        // The data object's original To point is changed and is not restored
                        // afterwards.
                        dataObject.OrigToPnt = currPointOfToM;
                        // The original ToMeasure is kept so it can be restored before returning.
                        newM = _rl.ToMeasure;
                        _rl.ToMeasure = Math.Round(currPointOfToM.M, ext.Network.MeasuresDisplayPrecision);
                        toM = _rl.ToMeasure - _rl.FromMeasure;
                        downstreamCpValues.OldFromMeasure = _rl.ToMeasure;
                        break;
                    }
                }

            // The gap check runs only when downstream updating is on and the redline covers a
            // middle part of the route.
            var usingRouteMiddlePortion =
                _rl.UpdateDownstream && CoreRouteUtils.UsingRouteMiddlePortion(ext, dataObject, routePolyline);
            // The route is located again after the edits; it gives the post-edit shape for the gap
            // check and the split-location points.
            var routePolylinePostEdit = RouteGeometry.Locate(ext.Lrs, _network.NetworkId,
                ext.RedlineSelected.RouteId, ext.RedlineSelected.EffectiveDate, null, false);
            if (usingRouteMiddlePortion)
            {
                ESRI.Solutions.LocationReferencing.Core.IRouteGeometryChecker routeGeometryChecker =
                    new ESRI.Solutions.LocationReferencing.Core.RouteGeometryCheckerClass();
                var prePolylines = new[] { routePolyline };
                // Connected-group counts before and after the edit are compared; the gap values
                // change only when the edited route has gaps and the count differs.
                var routePrePolylineNumbers = routeGeometryChecker.CountConnectedGroups(prePolylines);
                var postPolylines = new[] { routePolylinePostEdit };
                var routePolylinePostEditNumbers =
                    routeGeometryChecker.CountConnectedGroups(postPolylines);
                if (routeGeometryChecker.HasGaps(postPolylines) &&
                    routePolylinePostEditNumbers != routePrePolylineNumbers)
                {
                    var gapIsIncreasing = routePolylinePostEditNumbers < routePrePolylineNumbers;
                    CoreRouteUtils.UpdateGapValues(ext, dataObject, splitInfo,
                        downStreamList, ref downstreamCpValues, ref currPointOfToM, ref toM,
                        ref gapCoveredbyReassignment, gapIsIncreasing);
                }
            }

            // Downstream points are shifted by toM unless the recorded last measure equals
            // ToMeasure within 1e-7. A NaN or infinite last measure always triggers the shift. The
            // new last measure then becomes the downstream new To value.
            if (ext.LastM.IsNaNOrInfinity() || Math.Abs(ext.LastM - _rl.ToMeasure) > .0000001)
            {
                cpEditor.UpdateCPsDownstream(downStreamList, toM,
                    idsOfDsCpsToUpstreamFromMValueAtSplitPnt);
                downstreamCpValues.NewToMeasure =
                    CpQueryHelper.GetLastMeasure(ext, _rl.RouteId);
            }

            cpEditor.AddCalibrationPointsAtSplitLocations(routePolyline, routePolylinePostEdit,
                currPointOfFromM,
                currPointOfToM, origMAtPntOfFromMCps, gapCoveredbyReassignment);

            if (dataObject.TransferCpsToTargetRoute && !modifiedCps.IsEmpty())
                TransferIntermediateCpsFromSourceToTargetRoute(ext, modifiedCps);

            // Puts back the ToMeasure changed in the multipart adjustment, so later steps see the
            // redline's own value.
            if (newM != null)
                _rl.ToMeasure = newM.Value;
            
            return reassignCpValues;
        }

        /// <summary>
        /// Starts at the reassign From measure and lowers it to the target measure at an original
        /// redline end point lying on the target route. It also reports which end touches.
        /// </summary>
        private void GetFirstDownstreamM(IHighwaysToolsShared ext,
            IPoint origReassignFromPnt, IPoint origReassignToPnt,
            out double startingMValue, out bool routesTouchFromPoint,
            out bool routesTouchToPoint)
        {
            startingMValue = _rl.FromReassignMeasure;
            routesTouchFromPoint = false;
            routesTouchToPoint = false;

            var routePolyline = CoreRouteUtils.GetRoutePolyline(ext.PersistedNetworkFeatureClass, ext.Lrs, _network,
                _rl.ReassignToRouteId, ext.TemporalDate);
            // With no target geometry or missing points, the defaults are kept: the reassign From
            // measure and both flags false.
            if (routePolyline is null || routePolyline.IsEmpty ||
                origReassignFromPnt is null || origReassignToPnt is null) return;

            var measId = new MeasureIdentifier(ext.Lrs, 9, false);

            var relationalOperator =
                routePolyline as IRelationalOperator;
            if (relationalOperator != null)
            {
                // The To point is tested only when the From point misses the target, so both flags
                // are never set together.
                if (!(relationalOperator.Disjoint(origReassignFromPnt)))
                {
                    routesTouchFromPoint = true;
                    // Example: reassign From 12 and a From point on the target at M 8 give a
                    // starting M of 8. A larger value keeps 12 and skips the To point check.
                    var firstM = Math.Round(
                        measId.GetMAtPoint(routePolyline, origReassignFromPnt),
                        _network.MeasuresDisplayPrecision);

                    if (firstM < startingMValue)
                    {
                        startingMValue = firstM;
                        return;
                    }
                }
                else if (!(relationalOperator.Disjoint(origReassignToPnt)))
                {
                    routesTouchToPoint = true;
                    var lastM = Math.Round(
                        measId.GetMAtPoint(routePolyline, origReassignToPnt),
                        _network.MeasuresDisplayPrecision);

                    if (lastM < startingMValue)

                        startingMValue = lastM;
                }
            }
        }

        /// <summary>
        /// Retires or updates the source route, then updates or creates the target route, all at
        /// the temporal date or the current time when none is set.
        /// </summary>
        private void UpdateNetworkFeatureClass(IHighwaysToolsShared ext, ActivityDataObject dataObject, bool reassignRouteExists)
        {
            var pmgr = new NetworkPersistenceManager(ext.Lrs, ext.Network);
            var timeStart = ext.TemporalDate ?? DateTime.Now;

            IPolyline polyline = null;
            if (dataObject.RetireWhole)
            {
                pmgr.RetireRoute(_rl.RouteId, timeStart);
            }
            else
            {
                pmgr.UpdateRoute(_rl.RouteId, timeStart, out polyline);
            }

            #region handle route existing

            if (reassignRouteExists)
            {
                // An existing target is updated and gets the redline's optional attributes; a new
                // one is created from them with the retire date as its end.
                var rtFid = pmgr.UpdateRoute(_rl.ReassignToRouteId, timeStart, out polyline);
                pmgr.UpdateOptionalAttributes(rtFid, _rl.OptionalRouteAttributes);
            }
            else
            {
                pmgr.CreateRoute(_rl.ReassignToRouteId, _rl.RouteIdAsList,
                    _rl.OptionalRouteAttributes, timeStart, _rl.RetireDate);
            }

            #endregion
        }

        #endregion
    }
}
