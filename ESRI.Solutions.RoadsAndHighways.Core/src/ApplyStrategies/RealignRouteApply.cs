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

namespace ESRI.Solutions.RoadsAndHighways.Core.ApplyStrategies
{
public sealed class RealignRouteApply : ITransCoreApply
{
    #region Members

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    private Network _network;
    private Redline _rl;
    private bool _subtractStep;

    #endregion

    #region ITransCoreApply

    public string Name
    {
        get { return ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.RealignRoute; }
    }

    public EnumTransCoreApplyReturnValues DoApply(IHighwaysToolsShared ext, ActivityDataObject dataObject)
    {
        Logger.Debug("--> Do Apply on activity: " + Name);

        // The dialog is created with six steps, matching the progress updates below.
        var progDialogObj = ext.CreateProg(Name, 6);

        try
        {
            if (!ArcGISHelper.UpdateProgressDialog(progDialogObj))
            {
                return EnumTransCoreApplyReturnValues.Cancelled;
            }

            //
            // Validate redlines -- check to see if redline features are missing
            //
            var returnValue = ValidationUtils.ExtensionValidationRetireRoute(ext);

            // Any result other than Success is shown to the user and returned unchanged.
            if (returnValue != EnumTransCoreApplyReturnValues.Success)
            {
                MsgHelper.ShowInfoMesssage(string.Format(Properties.Resources.ExtensionObjectsError, returnValue), Name);
                return returnValue;
            }

            //
            // Get extension objects
            //
            GetExtObjects(ext);

            //
            // Get editors
            //
            var cpEditor = new CalibrationPointEditor(ext);
            var centerlineSeqEditor = new CenterlineSequenceEditor(ext);
            var centerlineEditor = new CenterlineEditor(ext);

            //
            // Retrieve the Network route to be edited.
            //
            var nrRepository = new NetworkRouteRepository(ext.Lrs, ext.NetworkId);
            nrRepository.TemporalViewDate = ext.TemporalDate;

            var nRoute = nrRepository.GetSingleByRouteId(_rl.RouteId);

            // Without the route at the temporal view date there is nothing to realign.
            if (nRoute == null)
            {
                MsgHelper.ShowInfoMesssage(string.Format(Properties.Resources.CannotRetrieveRouteValue, _rl.RouteId),
                                           Name);
                return EnumTransCoreApplyReturnValues.Failed;
            }

            // The original shape is captured here and used to detect loop forms and to split the
            // route, before UpdateRoute replaces it.
            var lollipopPolyline = nRoute.Shape as IPolyline;
            bool isLollipop = LollipopUtils.IsLollipop(lollipopPolyline);
            bool isSelfclosingLoop = LollipopUtils.IsSelfclosingLoop(lollipopPolyline);

            // Direction is fixed before any measure or point lookup so that upstream and
            // downstream mean the same thing in every later step.
            LollipopUtils.FixSelfclosingLoopDirection(nrRepository, nRoute);
            LollipopUtils.FixLollipopDirection(nrRepository, nRoute);

            // The redline is given the route's retire date so that new centerline sequences and
            // the active point query share the route's time span.
            _rl.RetireDate = nRoute.ToDate;

            SetSubtractStepParameter(dataObject, nRoute);

            var xyTolerance = ext.PersistedNetworkFeatureClass.GetXYTolerance();

            // Worked out from the route shape before any edit, because the rebuilt shape no longer
            // shows the original gap.
            var isRealigningAtBeginningOfAGap = IsRealigningAtBeginningOfAGap(
                lollipopPolyline, dataObject, ext.SelectedCenterlines, xyTolerance);

            foreach (var cl in ext.SelectedCenterlines)
            {
                if (!cl.RoadwayId.HasValue)
                {
                    // New centerlines get a roadway id here so that sequences can be written for
                    // them further down.
                    cl.RoadwayId = centerlineEditor.UpdateNewCenterline(cl.ObjectId);
                }
            }

            List<OverlappedPortion> modRouteSegments =
                ModInfoSegHelper.GetModifiedRouteSegmentsForOverlaps(dataObject.Overlaps);

            IOrderedEnumerable<CpDistance> sortedList =
                CpQueryHelper.SortCpDistancesForRoute(ext, _rl.RouteId, _rl.EffectiveDate);

            List<CpDistance> cpList = CpQueryHelper.GetOrderedCalPointsUsingPoint(ext, _rl,
                                                                                  dataObject.PntOfToM,
                                                                                  UpstreamOrDownstream.Downstream,
                                                                                  sortedList);
            if (cpList != null && cpList.Count > 0)
            {
                // For loops the first downstream point can coincide with the from point and still
                // belong to the route, so it is kept.
                if (!isSelfclosingLoop && !isLollipop)
                {
                    // On an ordinary route, a point lying at the from point is the start of the
                    // realigned section and not downstream of it.
                    if (CpQueryHelper.ArePointsEqual(cpList[0].Cp.Shape as IPoint, dataObject.PntOfFromM))
                    {
                        cpList.RemoveAt(0);
                    }
                }
            }
            //
            // Retrieve all active calibration points for the parent route.
            //

            bool getOnlyActiveCps = _rl.EffectiveDate.HasValue && _rl.RetireDate.HasValue &&
                                    _rl.EffectiveDate.Value == _rl.RetireDate.Value;

            // When the effective and retire dates are equal, only active calibration points are
            // read.
            var activeCalPoints = ext.GetCalibrationPointRepository().GetMultipleByRouteId(
                _network.NetworkId, ext.RedlineSelected.RouteId,
                null, true, null, 100, getOnlyActiveCps);

            //
            // Get the last measure on the route and the measures of the CPs
            // before and after the realigned portion.
            //

            double? lastMeasure = CpQueryHelper.GetLastMeasure(ext, _rl.RouteId, true);

            double? prevCpMeasure;
            double? nextCpMeasure;

            CpQueryHelper.GetPrevNextCp(ext, dataObject.PntOfFromM,
                                       sortedList, out prevCpMeasure,
                                       dataObject.PntOfToM, out nextCpMeasure);

            //
            // Split the ugly feature and get information about the nodes that
            // will be used to node the other route that overlaps this route.
            //
            var featureSplitter = new FeatureSplitter(ext, dataObject);
            // Any error in splitting stops the apply before a sequence or calibration point is
            // changed.
            var splitInfo = featureSplitter.Split2(nRoute.Shape as IPolyline);

            if (splitInfo.HasErrors)
            {
                return EnumTransCoreApplyReturnValues.Failed;
            }

            //
            // Update the centerline sequences on the original route
            // to be between FromMeasure and ToMeasure.
            //
            centerlineSeqEditor.UpdateCenterlineSeqOnThisRoute(splitInfo, dataObject);

            //
            // Update the centerline sequences on the other routes.
            //
            centerlineSeqEditor.UpdateCenterlineSeqOnOtherRoute(splitInfo, out var uniqueIDsOnOtherRoute, out var rSidsOnOtherRoute);

            //
            // Update redline's measures with Orig measures.
            //
            _rl.SwapMsToOrigForRealign(ext.ActivityType);

            if (!ArcGISHelper.UpdateProgressDialog(progDialogObj))
            {
                return EnumTransCoreApplyReturnValues.Cancelled;
            }

            if (!ArcGISHelper.UpdateProgressDialog(progDialogObj))
            {
                return EnumTransCoreApplyReturnValues.Cancelled;
            }

            //
            // Add new CSs on new route
            //
            var roadwayIds = ext.SelectedCenterlines
                .Select(cl => cl.RoadwayId)
                .ToList();

            if (roadwayIds.Count > 0)
            {
                var centerlineSequenceEditor = new CenterlineSequenceEditor(ext);

                centerlineSequenceEditor.AddSgListToTable(_rl.RouteId, roadwayIds, _rl.EffectiveDate,
                                                          _rl.RetireDate);
            }

            if (!ArcGISHelper.UpdateProgressDialog(progDialogObj))
            {
                return EnumTransCoreApplyReturnValues.Cancelled;
            }

            //
            // Get the CPs that are on the portion that is being retired then retire those CPs
            //
            List<CalibrationPoint> loopCPsToRetire =
                cpEditor.GetLoopCalibrationPointsToRetire(lollipopPolyline, activeCalPoints,
                    dataObject.PntOfFromM, dataObject.PntOfToM);


            //
            // Get orphaned cps which are on centerlines that will not be used
            //
            var calibrationPointIDsToNeverUse =
                cpEditor.RetireCalibrationPointsOnUnusedCenterlines(dataObject, splitInfo,
                    activeCalPoints, loopCPsToRetire, out var cpsOnCenterlinesNotUsed);

            //
            // Store the old measure values for the CPs downstream of the Realign end measure to _rl.ToMeasure
            //
            OldNewCpMValues downstreamRealignCpValues = new OldNewCpMValues()
            {
                OldFromMeasure = _rl.ToMeasure,
                NewFromMeasure = _rl.ToMeasure - (_rl.ToMeasure - _rl.FromMeasure),
                OldToMeasure = lastMeasure
            };

            //
            // Update the CPs on the old parent route that are downstream of the realign
            //
            cpEditor.UpdateCPsDownstreamRealign(lollipopPolyline,
                cpList, calibrationPointIDsToNeverUse, splitInfo,
                dataObject, _rl.ToMeasure, out var downstreamAfterValues);

            // Update the NewToMeasure for downstreamRealignCpValues.
            // Logic: need to find the last CP on the route.  It isn't necessarily
            // the first CP.
            downstreamRealignCpValues.NewToMeasure = CpQueryHelper.GetLastMeasure(ext, _rl.RouteId, true);

            if (ext.ActivityType == ActivityTypes.CartoRealignRoute)
            {
                if (dataObject.CartoRealignExistingPoints == CartoRealignExistingPoints.TransferProportionally)
                {
                    cpEditor.ProportionallyPseudoTransfer(
                        dataObject.CpsBtwnFmToIncludingFmAndTo, dataObject.OrigSubPolyline);
                }
            }

            //
            // Add the CPs for the redline section
            //
            cpEditor.AddCpsForRealign(splitInfo, dataObject, _rl.FromMeasure, _rl.ToMeasure, _rl.RouteId);

            //
            // Get the full new sortedList
            //
            sortedList = CpQueryHelper.SortCpDistancesForRoute(ext, _rl.RouteId, _rl.EffectiveDate);

            //
            //Update the downstream realign cp values
            //
            UpdateDownstreamRealignCpValues(ext, dataObject, sortedList, ref downstreamAfterValues);

            if (!ArcGISHelper.UpdateProgressDialog(progDialogObj))
            {
                return EnumTransCoreApplyReturnValues.Cancelled;
            }

            //
            // Update the route with the new shape
            //
            NetworkPersistenceManager npm = new NetworkPersistenceManager(ext.Lrs, ext.Network);
            // With no temporal view date the route is rebuilt as of the current time.
            var temporalViewDate = ext.TemporalDate.HasValue ? ext.TemporalDate.GetValueOrDefault() : DateTime.Now;

            IPolyline shapeBeforeSimplifying;
            var orgShape = nRoute.Shape as IPolyline;

            // The shape before simplification is kept so that event behaviors can compare it with
            // the original shape.
            npm.UpdateRoute(_rl.RouteId, temporalViewDate, out shapeBeforeSimplifying, null);

            if (!ArcGISHelper.UpdateProgressDialog(progDialogObj))
            {
                return EnumTransCoreApplyReturnValues.Cancelled;
            }

            //
            // Get Overlaps
            //
            List<OverlappingRoutes> overlaps = null;

            var prioritizeModel = new PrioritizeRoutesModel();
            prioritizeModel.RouteId = ext.RedlineSelected.RouteId;
            prioritizeModel.Network = ext.Network;
            prioritizeModel.FromMeasure = ext.RedlineSelected.FromMeasure;
            prioritizeModel.ToMeasure = ext.RedlineSelected.ToMeasure;
            prioritizeModel.LRS = ext.Lrs;
            prioritizeModel.TemporalViewDate = ext.TemporalDate;
            prioritizeModel.SelectedCenterlines = ext.SelectedCenterlines;

            var roController = new PrioritizeRoutesController(prioritizeModel);
            roController.GetOverlaps();

            // Priority rules are applied only when overlaps exist; otherwise null is passed on as
            // the overlap list.
            if (prioritizeModel.Overlaps != null && prioritizeModel.Overlaps.Count > 0)
            {
                //Apply the Priority Rule for each section
                roController.ApplyPriorityRulesForEachSection();

                overlaps = prioritizeModel.Overlaps;
            }

            // The edit is recorded only for a plain realignment, not for the attribute-change
            // variant.
            if (ext.ActivityType == ActivityTypes.RealignRoute)
            {
                if (isLollipop || isSelfclosingLoop)
                {
                    // Downstream values on a loop cannot be split cleanly by measure, so none are
                    // recorded.
                    downstreamAfterValues = null;
                }

                RouteEditActivityInfoWriter.Realign(
                    ext, downstreamRealignCpValues,
                    downstreamAfterValues, prevCpMeasure, nextCpMeasure,
                    dataObject, modRouteSegments, overlaps,
                    isRealigningAtBeginningOfAGap, dataObject.DoNotApplyEventBehaviors,
                    shapeBeforeSimplifying, orgShape);
            }
        }
        finally
        {

            // The dialog is hidden on every exit path, including cancels and failures.
            if (progDialogObj != null)
            {
                progDialogObj.ProgDialog.HideDialog();
            }
        }
        return EnumTransCoreApplyReturnValues.Success;  
    }



    #endregion

    #region Private Methods

    /// <summary>
    /// Update the real align cp values for all CPs downstream realigned portion
    /// </summary>
    private void UpdateDownstreamRealignCpValues(IHighwaysToolsShared ext, ActivityDataObject dataObject, IOrderedEnumerable<CpDistance> sortedList, ref OldNewCpMValues downstreamRealignCpValues)
    {
        // Callers may pass null; this happens for lollipops and self-closing loops, where no
        // downstream values are recorded.
        if (downstreamRealignCpValues != null)
        {
            List<CpDistance> cpList = CpQueryHelper.GetOrderedCalPointsUsingPoint(ext, _rl,
                                                                                  dataObject.PntOfToM,
                                                                                  UpstreamOrDownstream.Downstream,
                                                                                  sortedList);
            foreach(var cpDist in cpList)
            {
                // Points whose centerline measure is NaN could not be placed on the rebuilt shape,
                // so they take no part in the new range.
                if (!double.IsNaN(cpDist.PolylineCenterM))
                {
                    double? cpM = cpDist.Cp.LRMMeasure;
                    // A comparison with a null measure is false, so points without an LRM measure
                    // never widen the range.
                    if (cpM < downstreamRealignCpValues.NewFromMeasure)
                    {
                        downstreamRealignCpValues.NewFromMeasure = cpDist.Cp.LRMMeasure;

                        //
                        // if it's a gap, adjust by the gap for 2-segment gaps
                        //
                        if (_subtractStep)
                        {
                            // For a gap at the start of a multi-path route, the new from measure
                            // is pushed back by the gap offset so the recorded shift covers the
                            // gap as well.
                            downstreamRealignCpValues.NewFromMeasure = downstreamRealignCpValues.NewFromMeasure - _network.GapCalibrationOffset;
                        }
                    }

                    if (cpM > downstreamRealignCpValues.NewToMeasure)
                    {
                        downstreamRealignCpValues.NewToMeasure = cpDist.Cp.LRMMeasure;
                    }
                }
            }
        }
    }

    private void SetSubtractStepParameter(ActivityDataObject dataObject, NetworkRoute networkRoute)
    {
        // Reset on every call because the field outlives a single apply and is read later by
        // UpdateDownstreamRealignCpValues.
        _subtractStep = false;
        // The step is only considered when the network uses no gap calibration; every other
        // setting leaves it false.
        if (_network.GapCalibration != GapCalibrationType.None)
        {
            return;
        }

        //
        // check to see if the user is gaping at the beginning (dontGapPoint == dataObject.PntOfToM)
        //
        if (dataObject.IsFirstPointTouches && !dataObject.IsLastPointTouches)
        {
            //
            // make sure the route has more than one path
            //
            ESRI.ArcGIS.Geometry.IGeometryCollection geomCollection = networkRoute.Shape as ESRI.ArcGIS.Geometry.IGeometryCollection;
            if (geomCollection != null && geomCollection.GeometryCount > 1)
            {
                //
                // We want to ensure that the start point of the redline is not on the last path.
                // We know that the user is gapping at the beginning, so they will be gaping from the first vertex of the first path.
                //  if the start point is not on the last path then a gap cp will be necessary.
                //
                double distanceFromPolyline = 0;                //output: distance from the hit point
                int hitPath = 0;                                //output: index of the path that was hit, 0 = first path
                int hitSegment = 0;                             //output: index of the segment that was hit, 0 = first segment
                bool bRight = false;                            //output: right side of path?
                ESRI.ArcGIS.Geometry.IPoint pHitPoint = new ESRI.ArcGIS.Geometry.PointClass();  //output: hit test point
                ESRI.ArcGIS.Geometry.IHitTest geomHitTest = networkRoute.Shape as ESRI.ArcGIS.Geometry.IHitTest;

                //
                // hit test the original from point, we want a hit on the boundary of a path.
                // only need to check that the path is not the last one.
                //
                if (geomHitTest != null && geomHitTest.HitTest(dataObject.OrigFromPnt, -1,
                    ESRI.ArcGIS.Geometry.esriGeometryHitPartType.esriGeometryPartBoundary,
                    pHitPoint, ref distanceFromPolyline, ref hitPath, ref hitSegment, ref bRight) &&
                    hitPath != geomCollection.GeometryCount - 1)
                {
                    // The route is gapped at its start and the original from point lies on the
                    // boundary of a path other than the last, so downstream measures must also
                    // subtract the network's gap calibration offset.
                    _subtractStep = true;
                }
            }
        }
    }

    private bool IsRealigningAtBeginningOfAGap(IPolyline routePolyline, ActivityDataObject dataObject,
                                               List<Centerline> selectedCenterlines, double xyTolerance)
    {
        //
        // check to make sure that there is more than one path
        //
        var pGeomCollection = routePolyline as IGeometryCollection;
        // A gap needs at least two paths, and with no selected centerlines there is nothing to
        // test.
        if (pGeomCollection == null || pGeomCollection.GeometryCount < 2 || selectedCenterlines.IsEmpty())
        {
            return false;
        }

        //
        // check to see if the selected selected features touches the endpoint of the parent route.
        //
        var lastSelectedCenterline = selectedCenterlines[selectedCenterlines.Count - 1];
        var lastPolyline = lastSelectedCenterline.Shape as IPolyline;

        if (lastPolyline == null || lastPolyline.IsEmpty)
        {
            return false;
        }
        // If the last chosen centerline ends on the route, the realignment rejoins existing
        // geometry and does not start a gap.
        if (lastPolyline.ToPoint.TouchesPolyline(routePolyline, xyTolerance))
        {
            return false;
        }

        //
        // We can determine if the selected features are over a gap by checking if the
        // original realign end point touches the end of any path besides the last.
        //
        var origFromPoint = dataObject.OrigToPnt;

        // The last path is skipped because its end is the end of the route, not the start of a
        // gap.
        for (int i = 0; i < pGeomCollection.GeometryCount - 1; i++)
        {
            var currPath = pGeomCollection.Geometry[i] as IPath;

            if (origFromPoint.TouchesPoint(currPath.ToPoint))
            {
                return true;
            }   
        }

        return false;
    }

    private void GetExtObjects(IHighwaysToolsShared ext)
    {
        _rl = ext.RedlineSelected;
        _network = ext.Network;
    }

    #endregion
}
}
