/*
 * Applies a route-reassign activity to the rows of one LRS event table. Events on the stretch of
 * RouteId that moved to NewRouteId are snapped, re-measured, split, kept or retired by the
 * reassign behavior, and events on the recalibrated downstream stretches of either route are
 * handled by the calibrate behavior. ApplyBehavior is the entry point: it stores the LRS, network
 * and network feature class in fields, then queries three route shapes. These are the from-route
 * and the to-route at OperationTime, plus the from-route just before it. It then branches on point
 * versus line events and on reference offset type; locational and station events go through the
 * Handle* methods, and other offset types only have their shapes regenerated.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Reassign activity record whose three ModifiedSegment properties hold the measure ranges used
    /// to select and re-measure event rows; the inherited RouteId, NewRouteId and OperationTime
    /// name the source route, target route and effective time.
    /// </summary>
    public class ReassignRouteInfo : RouteEditActivityInfo
    {
        /// <summary>
        /// Used by the Handle* methods to log a failure for one event table and continue instead of
        /// aborting the whole activity.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Serialized as an XML attribute; when set, ApplyBehavior also processes events in
        /// DownStreamReassignedPortion on NewRouteId with the calibrate behavior.
        /// </summary>
        [XmlAttribute]
        public bool IsPerformDownstreamReassignedCalibration { get; set; }

        /// <summary>
        /// Measure range that moved: its Old measures select events on RouteId, and its New
        /// measures are the range those events get on NewRouteId; when null, the reassigned-portion
        /// handlers do nothing.
        /// </summary>
        [XmlElement]
        public ModifiedSegment ReassignedPortion { get; set; }

        /// <summary>
        /// Downstream range on RouteId that was recalibrated; its Old measures select events and
        /// its New measures are where split-off end parts of line events land; when null, the point
        /// handler may widen its query range by the M tolerance.
        /// </summary>
        [XmlElement]
        public ModifiedSegment DownStreamPortion { get; set; }

        /// <summary>
        /// Downstream range on NewRouteId that was recalibrated, processed only when
        /// IsPerformDownstreamReassignedCalibration is set.
        /// </summary>
        [XmlElement]
        public ModifiedSegment DownStreamReassignedPortion { get; set; }

        /// <summary>
        /// Set at the start of every ApplyBehavior call and passed to the route shape queries and
        /// reference-offset regeneration made during that call.
        /// </summary>
        private Lrs _lrs;
        private Network _network;
        private IFeatureClass _networkFeatureClass;

        /// <summary>
        /// Fills the ReassignedRouteInfo_Activity resource format with a newline as the first
        /// argument, then the three portions in the order reassigned, downstream, downstream
        /// reassigned, writing the Null resource for any that is missing.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                Properties.Resources.ReassignRouteInfo_Activity,
                Environment.NewLine,
                ReassignedPortion == null
                    ? Properties.Resources.Null
                    : ReassignedPortion.ToString(),
                DownStreamPortion == null
                    ? Properties.Resources.Null
                    : DownStreamPortion.ToString(),
                DownStreamReassignedPortion == null
                    ? Properties.Resources.Null
                    : DownStreamReassignedPortion.ToString());
        }

        /// <summary>
        /// Decides whether ApplyBehavior has work for this event table: true for featurized events,
        /// for any non-constant reassign behavior, or for a non-constant calibrate behavior when a
        /// downstream flag is set. For example, a non-featurized table with constant reassign and
        /// changing calibrate behavior but neither downstream flag returns false; a null table
        /// returns false.
        /// </summary>
        public override bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
        {
            if (lrsEvent == null)
                return false;

            // Both behaviors are looked up for this event table: ReassignRoute governs the moved
            // stretch and CalibrateRoute governs the downstream stretches.
            var reassignEventBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.ReassignRoute);
            var changeMeasureBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.CalibrateRoute);
            // Forcing both behaviors to constant leaves only featurized tables qualifying, since
            // their shapes still have to follow the new geometry.
            if (DoNotApplyEventBehaviors)
            {
                changeMeasureBehaviorType = EventBehaviorType.EventMeasureConstant;
                reassignEventBehaviorType = EventBehaviorType.EventMeasureConstant;
            }

            return lrsEvent.IsFeaturized
                   || reassignEventBehaviorType != EventBehaviorType.EventMeasureConstant
                   || (changeMeasureBehaviorType != EventBehaviorType.EventMeasureConstant
                       && (IsPerformDownstreamCalibration || IsPerformDownstreamReassignedCalibration));
        }

        /// <summary>
        /// Entry point for one event table; the fields must be assigned first because the shape
        /// queries and regeneration calls read them. Calls into the portion handlers run in a fixed
        /// order: reassigned portion, then downstream on RouteId, then downstream on NewRouteId.
        /// </summary>
        public override void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent, ITable eventTable,
                                           Lrs lrs, Network network, IFeatureClass networkFeatureClass,
                                           IProgressDialogObjects progressDialogObjects)
        {
            _lrs = lrs;
            _network = network;
            _networkFeatureClass = networkFeatureClass;

            // Read before the null check on lrsEvent, so networkFeatureClass must not be null even
            // when there is no event table to process.
            var mTolerance = _networkFeatureClass.GetMTolerance();
            if (lrsEvent == null)
                return;

            // Same behavior lookup and override as ShouldEventsBeModifed. The early return below
            // is looser than that method, because a non-constant calibrate behavior alone lets
            // processing continue even with no downstream flag set.
            var reassignEventBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.ReassignRoute);
            var changeMeasureBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.CalibrateRoute);
            if (DoNotApplyEventBehaviors)
            {
                changeMeasureBehaviorType = EventBehaviorType.EventMeasureConstant;
                reassignEventBehaviorType = EventBehaviorType.EventMeasureConstant;
            }

            // A non-featurized event with constant calibration and constant reassign behavior
            // returns here.
            if (changeMeasureBehaviorType == EventBehaviorType.EventMeasureConstant
                && reassignEventBehaviorType == EventBehaviorType.EventMeasureConstant
                && !lrsEvent.IsFeaturized)
                return;

            // Route shapes at OperationTime: the from-route as it is after the stretch left it,
            // and the to-route that now includes the stretch.
            var reassignedFromRoute = RouteGeometry.QueryRouteShape(
                _lrs, _network, RouteId, OperationTime, _networkFeatureClass);
            var reassignedToRoute = RouteGeometry.QueryRouteShape(
                _lrs, _network, NewRouteId, OperationTime, _networkFeatureClass);

            // Steps back 1,000,000 ticks (0.1 s at 100 ns per tick) so the query returns the
            // from-route as it was before the reassign. That old shape still contains the moved
            // stretch at its old measures.
            var timeBeforeReassign = new DateTime(OperationTime.Ticks - 1000000L);
            var reassignedFromRouteOld = RouteGeometry.QueryRouteShape(
                _lrs, _network, RouteId, timeBeforeReassign, _networkFeatureClass);

            // The point and line branches follow the same pattern and differ only in repository
            // type and handler methods.
            if (lrsEvent.IsPointEvent)
            {
                // Repository reads rows of this event table as of OperationTime; the same instance
                // is shared by all three handler calls below.
                var pointEventRepository = new PointEventRepository(
                    eventTable, lrsEvent, OperationTime, false);

                // Locational and station events are selected by measure and re-measured or
                // snapped; every other reference offset type is handled by shape regeneration in
                // the else branch.
                if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Locational
                    || lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
                {
                    HandlePointEventsInReassignedPortion(
                        reassignEventBehaviorType, lrsEvent, pointEventRepository,
                        reassignedFromRoute, reassignedToRoute, reassignedFromRouteOld,
                        progressDialogObjects, mTolerance);

                    // Downstream stretch on the old route is handled with the calibrate behavior
                    // against the post-reassign from-route shape.
                    if (IsPerformDownstreamCalibration)
                        HandlePointEventsInCalibratedPortion(
                            RouteId, changeMeasureBehaviorType, lrsEvent, pointEventRepository,
                            DownStreamPortion, reassignedFromRoute, progressDialogObjects, mTolerance);

                    // Downstream stretch on the new route uses NewRouteId and the to-route shape,
                    // so the same handler serves both routes.
                    if (IsPerformDownstreamReassignedCalibration)
                        HandlePointEventsInCalibratedPortion(
                            NewRouteId, changeMeasureBehaviorType, lrsEvent, pointEventRepository,
                            DownStreamReassignedPortion, reassignedToRoute, progressDialogObjects, mTolerance);
                }
                else
                {
                    // For reference-offset events, shapes are regenerated over the reassigned
                    // portion and then over each flagged downstream portion. The reassigned
                    // portion is regenerated against the from-route under RouteId, while the
                    // downstream reassigned portion uses NewRouteId and the to-route.
                    PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository,
                                                               ReassignedPortion, OperationTime,
                                                               eventTable as IFeatureClass, reassignedFromRoute, _lrs, _network, true, mTolerance);
                    if (IsPerformDownstreamCalibration)
                    {
                        PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository,
                                                                   DownStreamPortion, OperationTime,
                                                                   eventTable as IFeatureClass, reassignedFromRoute, _lrs, _network, true, mTolerance);
                    }
                    if (IsPerformDownstreamReassignedCalibration)
                    {
                        PointEventsRegenerateShape_ReferenceOffset(NewRouteId, lrsEvent, pointEventRepository,
                                                                   DownStreamReassignedPortion, OperationTime,
                                                                   eventTable as IFeatureClass, reassignedToRoute, _lrs, _network, true, mTolerance);
                    }
                }
            }
            else
            {
                // Line events use a line repository built the same way, and the same ordering of
                // reassigned, downstream and downstream-reassigned steps.
                var lineEventRepository = new LineEventRepository(
                    eventTable, lrsEvent, OperationTime, false);

                if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Locational
                    || lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
                {
                    HandleLineEventsInReassignedPortion(
                        reassignEventBehaviorType, lrsEvent, lineEventRepository,
                        reassignedFromRoute, reassignedToRoute, reassignedFromRouteOld,
                        progressDialogObjects, mTolerance);


                    // Runs after the reassigned portion, so rows split or moved there are already
                    // recorded in ProcessedEvents when the calibrated portion is processed.
                    if (IsPerformDownstreamCalibration)
                        HandleLineEventsInCalibratedPortions(
                            RouteId, changeMeasureBehaviorType, lrsEvent, lineEventRepository,
                            DownStreamPortion, reassignedFromRoute, progressDialogObjects, mTolerance);

                    if (IsPerformDownstreamReassignedCalibration)
                        HandleLineEventsInCalibratedPortions(
                            NewRouteId, changeMeasureBehaviorType, lrsEvent, lineEventRepository,
                            DownStreamReassignedPortion, reassignedToRoute, progressDialogObjects, mTolerance);
                }
                else
                {
                    // Mirrors the point branch: shapes of reference-offset line events are
                    // regenerated per portion, with the route id and route shape matching each
                    // portion's route.
                    LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository,
                                                              ReassignedPortion, OperationTime,
                                                              eventTable as IFeatureClass, reassignedFromRoute, _lrs, _network, true, mTolerance);

                    if (IsPerformDownstreamCalibration)
                    {
                        LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository,
                                                                  DownStreamPortion, OperationTime,
                                                                  eventTable as IFeatureClass, reassignedFromRoute, _lrs, _network, true, mTolerance);
                    }
                    if (IsPerformDownstreamReassignedCalibration)
                    {
                        LineEventsRegenerateShape_ReferenceOffset(NewRouteId, lrsEvent, lineEventRepository,
                                                                  DownStreamReassignedPortion, OperationTime,
                                                                  eventTable as IFeatureClass, reassignedToRoute, _lrs, _network, true, mTolerance);
                    }
                }
            }
        }

        /// <summary>
        /// Handle the point events belong to reassigned portion of the route
        /// </summary>
        /// <param name="behaviorType"></param>
        /// <param name="lrsEvent"></param>
        /// <param name="pointEventRepository"></param>
        /// <param name="reassignedFromRoute"></param>
        /// <param name="reassignedToRoute"></param>
        /// <param name="reassignedFromRouteOld">Reassigned from route before reassign</param>
        /// <param name="progressDialogObjects"></param>
        /// <param name="mTolerance"></param>
        private void HandlePointEventsInReassignedPortion(
            EventBehaviorType behaviorType, EventTable lrsEvent,
            PointEventRepository pointEventRepository,
            IPolyline reassignedFromRoute, IPolyline reassignedToRoute, IPolyline reassignedFromRouteOld,
            IProgressDialogObjects progressDialogObjects, double mTolerance)
        {
            // Returns without change for non-locational, non-station tables and when there is no
            // reassigned portion.
            if (lrsEvent == null || ReassignedPortion == null)
                return;

            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Locational
                && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
                return;

            // Query range starts as the portion's old measures on RouteId; it may be widened
            // below.
            var fromMeasure = ReassignedPortion.OldFromMeasure;
            var toMeasure = ReassignedPortion.OldToMeasure;

            bool addMTolerenceOnFromMeasure = false;
            bool addMTolerenceOnToMeasure = false;
            // Widening is tried only when there is no downstream portion. Each bound is compared
            // with the old from-route's measure range, sorted so the lower M comes first, even on
            // a route measured in descending order.
            if (DownStreamPortion == null)
            {
                var reassignedFromRouteOldFromPoint = reassignedFromRouteOld.IfNotNull(polyline => polyline.FromPoint);
                var reassignedFromRouteOldToPoint = reassignedFromRouteOld.IfNotNull(polyline => polyline.ToPoint);
                if (reassignedFromRouteOldFromPoint != null && reassignedFromRouteOldToPoint != null)
                {
                    var reassignedFromRouteOldInitialMeasure = reassignedFromRouteOldFromPoint.M;
                    var reassignedFromRouteOldFinalMeasure = reassignedFromRouteOldToPoint.M;
                    if (!reassignedFromRouteOldInitialMeasure.IsNaNOrInfinity()
                        && !reassignedFromRouteOldFinalMeasure.IsNaNOrInfinity())
                    {
                        if (reassignedFromRouteOldInitialMeasure > reassignedFromRouteOldFinalMeasure)
                        {
                            var temp = reassignedFromRouteOldInitialMeasure;
                            reassignedFromRouteOldInitialMeasure = reassignedFromRouteOldFinalMeasure;
                            reassignedFromRouteOldFinalMeasure = temp;
                        }
                        // A bound within the M tolerance of the old route's end is pushed outward
                        // by the tolerance so events sitting at the route end are still selected.
                        // For example, with old route measures 0..100, a portion 0.0004..100 and
                        // tolerance 0.001, the range becomes -0.0006..100.001.
                        if (Math.Abs(fromMeasure - reassignedFromRouteOldInitialMeasure) < mTolerance)
                        {
                            addMTolerenceOnFromMeasure = true;
                            fromMeasure = fromMeasure - Math.Abs(mTolerance);
                        }
                        if (Math.Abs(toMeasure - reassignedFromRouteOldFinalMeasure) < mTolerance)
                        {
                            addMTolerenceOnToMeasure = true;
                            toMeasure = toMeasure + Math.Abs(mTolerance);
                        }
                    }
                }
            }

            // Events on RouteId within the (possibly widened) range; with none found there is
            // nothing to change.
            var pointEvents = GetPointEvents(RouteId, lrsEvent, pointEventRepository, fromMeasure, toMeasure, mTolerance);
            if (pointEvents == null || pointEvents.Count == 0)
                return;

            try
            {
                // The three measure-keeping behaviors all snap events to the other route, and the
                // behavior type is passed on; only EventRetires ends the selected events instead.
                switch (behaviorType)
                {
                    case EventBehaviorType.EventMeasureChanges:
                    case EventBehaviorType.EventMeasureConstant:
                    case EventBehaviorType.EventIsReassigned:
                        // The overload taking mTolerance is used only when a bound was widened, so
                        // the snapping step knows events at the route ends were included by
                        // tolerance.
                        if (addMTolerenceOnFromMeasure || addMTolerenceOnToMeasure)
                        {
                            PointEventSnapToDifferentRoute(
                                pointEvents, behaviorType, lrsEvent.EventId, pointEventRepository, this,
                                ReassignedPortion, reassignedFromRoute, reassignedToRoute, reassignedFromRouteOld, progressDialogObjects, mTolerance);
                        }
                        else
                        {
                            PointEventSnapToDifferentRoute(
                                pointEvents, behaviorType, lrsEvent.EventId, pointEventRepository, this,
                                ReassignedPortion, reassignedFromRoute, reassignedToRoute, reassignedFromRouteOld, progressDialogObjects);
                        }
                        break;
                    case EventBehaviorType.EventRetires:
                        PointEventRetire(
                            pointEvents, lrsEvent.EventId, pointEventRepository,progressDialogObjects);
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and swallowed so ApplyBehavior goes on to the downstream
                // portions.
                Logger.ErrorException(ex.Message, ex);
                //log and continue next.
            }
        }

        /// <summary>
        /// Handle the point events belong to calibrated portion of the route
        /// use this method also handle the new reassigned route's calibrated portion
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="calibrateBehaviorType"></param>
        /// <param name="lrsEvent"></param>
        /// <param name="pointEventRepository"></param>
        /// <param name="segmentInfo"></param>
        /// <param name="routePolyline">Poly line after reassigned operation, also not snap to reassigned portion to route</param>
        /// <param name="progressDialogObjects"></param>
        /// <param name="mTolerance"></param>
        private void HandlePointEventsInCalibratedPortion(
            string routeId, EventBehaviorType calibrateBehaviorType, EventTable lrsEvent,
            PointEventRepository pointEventRepository, ModifiedSegment segmentInfo,
            IPolyline routePolyline,
            IProgressDialogObjects progressDialogObjects, double mTolerance)
        {
            // Returns early for a missing table or segment, and for a non-featurized table whose
            // calibrate behavior is constant, since neither its measures nor a shape would change.
            if (lrsEvent == null || segmentInfo == null
                || (!lrsEvent.IsFeaturized && calibrateBehaviorType == EventBehaviorType.EventMeasureConstant))
                return;

            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Locational
                && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
                return;

            // Query range starts as the segment's old measures on routeId, the route the segment
            // belongs to.
            var fromMeasure = segmentInfo.OldFromMeasure;
            var toMeasure = segmentInfo.OldToMeasure;

            // The range is widened against the post-reassign route passed in, sorted low-to-high
            // like the reassigned-portion handler. Unlike there, this runs whether or not a
            // downstream portion exists.
            var routePolylineFromPoint = routePolyline.IfNotNull(polyline => polyline.FromPoint);
            var routePolylineToPoint = routePolyline.IfNotNull(polyline => polyline.ToPoint);
            if (routePolylineFromPoint != null && routePolylineToPoint != null)
            {
                var routeInitialMeasure = routePolylineFromPoint.M;
                var routeFinalMeasure = routePolylineToPoint.M;
                if (!routeInitialMeasure.IsNaNOrInfinity()
                    && !routeFinalMeasure.IsNaNOrInfinity())
                {
                    if (routeInitialMeasure > routeFinalMeasure)
                    {
                        var temp = routeInitialMeasure;
                        routeInitialMeasure = routeFinalMeasure;
                        routeFinalMeasure = temp;
                    }
                    if (Math.Abs(fromMeasure - routeInitialMeasure) < mTolerance)
                    {
                        fromMeasure = fromMeasure - Math.Abs(mTolerance);
                    }
                    // The upper check compares the segment's new to-measure with the route's
                    // current final measure, while the widening is applied to the old to-measure.
                    // For example, with a route ending at 120, a new to-measure of 119.9995 and
                    // tolerance 0.001, the old to-measure 80 becomes 80.001.
                    if (Math.Abs(segmentInfo.NewToMeasure - routeFinalMeasure) < mTolerance)
                    {
                        toMeasure = toMeasure + Math.Abs(mTolerance);
                    }
                }
            }

            var pointEvents = GetPointEvents(routeId, lrsEvent, pointEventRepository, fromMeasure, toMeasure, mTolerance);
            if (pointEvents == null || pointEvents.Count == 0)
                return;

            try
            {
                // Constant behavior keeps measures and only relocates against routePolyline;
                // changing and reassigned behaviors re-measure through the segment; EventRetires
                // ends the events.
                switch (calibrateBehaviorType)
                {
                    case EventBehaviorType.EventMeasureConstant:
                        PointEventMeasureConstant(
                            pointEvents, lrsEvent.EventId, pointEventRepository, routePolyline, progressDialogObjects);
                        break;
                    case EventBehaviorType.EventMeasureChanges:
                    case EventBehaviorType.EventIsReassigned:
                        PointEventChangeMeasure(
                            pointEvents, lrsEvent.EventId, pointEventRepository, segmentInfo, routePolyline,
                            progressDialogObjects);
                        break;
                    case EventBehaviorType.EventRetires:
                        PointEventRetire(
                            pointEvents, lrsEvent.EventId, pointEventRepository, progressDialogObjects);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failure is logged and processing continues with the next portion.
                Logger.ErrorException(ex.Message, ex);
                //log and continue next.
            }
        }

        /// <summary>
        /// Handle line events belong to reassigned portion
        /// </summary>
        /// <param name="behaviorType"></param>
        /// <param name="lrsEvent"></param>
        /// <param name="lineEventRepository"></param>
        /// <param name="reassignedFromRoute"></param>
        /// <param name="reassignedToRoute"></param>
        /// <param name="reassignedFromRouteOld"></param>
        /// <param name="progressDialogObjects"></param>
        /// <param name="mTolerance"></param>
        private void HandleLineEventsInReassignedPortion(
            EventBehaviorType behaviorType, EventTable lrsEvent,
            LineEventRepository lineEventRepository,
            IPolyline reassignedFromRoute, IPolyline reassignedToRoute, IPolyline reassignedFromRouteOld,
            IProgressDialogObjects progressDialogObjects, double mTolerance)
        {
            // Only null ReassignedPortion is checked here; lrsEvent is dereferenced right after,
            // so callers must pass a non-null table.
            if (ReassignedPortion == null)
                return;

            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Locational
                && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
                return;

            // Line events are selected by the unwidened old measures of the reassigned portion on
            // RouteId; mTolerance is passed only to the lookup.
            var lineEvents = GetLineEvents(
                RouteId, lrsEvent, lineEventRepository, ReassignedPortion.OldFromMeasure, ReassignedPortion.OldToMeasure, mTolerance);
            if (lineEvents == null || lineEvents.Count == 0)
                return;

            try
            {
                // The measure-keeping behaviors are split and aligned in
                // LineEventChangeMeasureAlign; EventRetires retires the selected rows instead.
                switch (behaviorType)
                {
                    case EventBehaviorType.EventMeasureChanges:
                    case EventBehaviorType.EventMeasureConstant:
                    case EventBehaviorType.EventIsReassigned:
                        LineEventChangeMeasureAlign(
                            lineEvents, behaviorType, lrsEvent, lineEventRepository,
                            reassignedFromRoute, reassignedToRoute,
                            reassignedFromRouteOld, progressDialogObjects);
                        break;
                    case EventBehaviorType.EventRetires:
                        LineEventRetire(lineEvents, lrsEvent, lineEventRepository, progressDialogObjects);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                //log and continue next.
            }
        }

        /// <summary>
        /// Handle line events belong to calibrated portion
        /// use this method also handle the new reassigned route's calibrated portion
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="calibrateBehaviorType"></param>
        /// <param name="lrsEvent"></param>
        /// <param name="lineEventRepository"></param>
        /// <param name="segmentInfo"></param>
        /// <param name="routePolyline">Polyline after reassign action, NOT snap to new reassigned route</param>
        /// <param name="progressDialogObjects"></param>
        /// <param name="mTolerance"></param>
        private void HandleLineEventsInCalibratedPortions(
            string routeId, EventBehaviorType calibrateBehaviorType, EventTable lrsEvent,
            LineEventRepository lineEventRepository, ModifiedSegment segmentInfo, IPolyline routePolyline,
            IProgressDialogObjects progressDialogObjects, double mTolerance)
        {
            // Same early returns as the point calibrated-portion handler.
            if (lrsEvent == null || segmentInfo == null
                || (!lrsEvent.IsFeaturized && calibrateBehaviorType == EventBehaviorType.EventMeasureConstant))
                return;

            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Locational
                && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
                return;

            // No tolerance widening is done for line events; the old segment measures are used as
            // they are.
            var lineEvents
                = GetLineEvents(routeId, lrsEvent, lineEventRepository,
                                segmentInfo.OldFromMeasure, segmentInfo.OldToMeasure, mTolerance);

            if (lineEvents == null || lineEvents.Count == 0)
                return;

            try
            {
                switch (calibrateBehaviorType)
                {
                    case EventBehaviorType.EventMeasureConstant:
                        LineEventMeasureConstant(lineEvents, lrsEvent, lineEventRepository,
                                                 routePolyline, progressDialogObjects);
                        break;
                    case EventBehaviorType.EventMeasureChanges:
                    case EventBehaviorType.EventIsReassigned:
                        // The single segment is wrapped in a list because LineEventChangeMeasures
                        // takes a collection of modified segments.
                        var modifiedSegments = new List<ModifiedSegment> { segmentInfo };
                        LineEventChangeMeasures(lineEvents, lrsEvent, lineEventRepository,
                                                modifiedSegments, routePolyline, progressDialogObjects, mTolerance);
                        break;
                    case EventBehaviorType.EventRetires:
                        LineEventRetire(lineEvents, lrsEvent, lineEventRepository, progressDialogObjects);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                //log and continue next.
            }
        }

        /// <summary>
        /// aligns the line event.  it may need to be broken into multiple events if it does not align with the reassign portion
        /// </summary>
        /// <param name="lineEvents"></param>
        /// <param name="behaviorType"></param>
        /// <param name="lrsEvent"></param>
        /// <param name="lineEventRepository"></param>
        /// <param name="reassignedFromRoute"></param>
        /// <param name="reassignedToRoute"></param>
        /// <param name="reassignedFromRouteOld"></param>
        /// <param name="progressDialogObjects"></param>
        private void LineEventChangeMeasureAlign(List<LineEvent> lineEvents, EventBehaviorType behaviorType,
                                                 EventTable lrsEvent, LineEventRepository lineEventRepository,
                                                 IPolyline reassignedFromRoute, IPolyline reassignedToRoute,
                                                 IPolyline reassignedFromRouteOld,
                                                 IProgressDialogObjects progressDialogObjects)
        {
            // Nothing is done without a reassigned portion with numeric old measures, or without a
            // repository.
            if (ReassignedPortion == null || double.IsNaN(ReassignedPortion.OldFromMeasure)
                || double.IsNaN(ReassignedPortion.OldToMeasure)
                || lineEventRepository == null)
                return;

            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Locational
                && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
                return;

            // The downstream factor defaults to 1.0 and is only used when the downstream portion
            // exists and reports itself valid.
            bool isDownStreamPortionValid = DownStreamPortion != null && DownStreamPortion.IsValid();
            var downstreamFactor = 1.0;
            if (isDownStreamPortionValid)
            {
                downstreamFactor = DownStreamPortion.GetFactor();
            }

            // Progress advances once per event, including events that are skipped.
            progressDialogObjects.Reset(0, lineEvents.Count, 0);
            foreach (LineEvent lineEvent in lineEvents)
            {
                progressDialogObjects.Step();

                //Already Processed This Line Event
                if (IsInProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId))
                    continue;

                // An event sticking out before or after the moved stretch gets a separate start or
                // end copy that stays on RouteId, unless the behavior is constant. For example,
                // event 5..25 over portion 10..20 gets start 5..10, end part from 20 and a
                // reassigned part.
                var needAddNewEventPartInStart = lineEvent.FromMeasure.Value < ReassignedPortion.OldFromMeasure 
                                                 && behaviorType != EventBehaviorType.EventMeasureConstant;
                var needAddNewEventPartInEnd = lineEvent.ToMeasure.Value > ReassignedPortion.OldToMeasure
                                               && behaviorType != EventBehaviorType.EventMeasureConstant;
                // The reassigned copy is wanted for every behavior except EventRetires; the shown
                // caller routes EventRetires elsewhere, so from there it is always requested.
                var needAddNewEventForReassignRoute = behaviorType != EventBehaviorType.EventRetires;

                // Events lying wholly before or wholly after the moved stretch do not touch it and
                // are left unchanged.
                if (needAddNewEventPartInStart && lineEvent.ToMeasure.Value < ReassignedPortion.OldFromMeasure)
                    continue; //in main line, not intercepting the re-assigned portion

                if (needAddNewEventPartInEnd && lineEvent.FromMeasure.Value > ReassignedPortion.OldToMeasure)
                    continue;//in calibrated portion which not belongs to selected routes, not intercepting the re-assigned portion

                // The flag order matches the copies slots read below: 0 is the start part, 1 the
                // end part, 2 the reassigned part.
                var addingEntries = new[]
                                    {
                                        needAddNewEventPartInStart, needAddNewEventPartInEnd,
                                        needAddNewEventForReassignRoute
                                    };
                var copies = new LineEvent[3];
                // Copies are created from the original row before the original is ended, so they
                // start from its attribute values.
                lineEventRepository.AddMultipleCopies(lineEvent.ObjectId, addingEntries, copies);

                // The original row is ended at OperationTime rather than deleted, and its
                // replacements start at the same time, keeping the history continuous.
                lineEvent.ToDate = OperationTime;
                lineEventRepository.Update(lineEvent);
                //record processed events;
                if (ProcessedEvents != null)
                {
                    ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, lineEvent.ObjectId));
                }

                // With no copy requested, the original is only ended.
                if (!needAddNewEventPartInStart && !needAddNewEventPartInEnd && !needAddNewEventForReassignRoute)
                    continue;

                var startPart = copies[0];
                var endPart = copies[1];
                var reassignedPart = copies[2];

                if (needAddNewEventPartInStart && startPart != null)
                {
                    // The start part keeps the original from-measure and is clipped to end where
                    // the moved stretch began, staying on RouteId.
                    startPart.FromMeasure = lineEvent.FromMeasure;

                    if (startPart.ToMeasure > ReassignedPortion.OldFromMeasure)
                        startPart.ToMeasure = ReassignedPortion.OldFromMeasure;

                    startPart.FromDate = OperationTime;

                    IGeometry shape;
                    LocatingError errorCode;
                    // Only featurized tables store a shape; the locating error code is saved with
                    // it so a failed locate is visible on the row.
                    if (lrsEvent.IsFeaturized)
                    {
                        EventGeometry.LocateLineEvent(reassignedFromRoute, startPart.FromMeasure, startPart.ToMeasure,
                                                      out shape, out errorCode);
                        startPart.Shape = shape as IPolyline;
                        startPart.LocError = errorCode.ToString();
                    }

                    lineEventRepository.Update(startPart);

                    //record processed events;
                    if (ProcessedEvents != null)
                    {
                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, startPart.ObjectId));
                    }
                }

                if (needAddNewEventPartInEnd && endPart != null)
                {
                    // With a valid downstream portion, the end part is re-measured into the
                    // recalibrated range by new = (old - DownOldFrom) * factor + DownNewFrom. For
                    // example, to 25, DownOldFrom 20, factor 2, DownNewFrom 0 gives 0..10.
                    // Otherwise the end part keeps its to-measure and starts at the portion's old
                    // to-measure.
                    var newToMeasure = lineEvent.ToMeasure.Value;
                    if (isDownStreamPortionValid)
                    {
                        newToMeasure = (lineEvent.ToMeasure.Value - DownStreamPortion.OldFromMeasure) * downstreamFactor
                                       + DownStreamPortion.NewFromMeasure;
                        endPart.FromMeasure = DownStreamPortion.NewFromMeasure;
                    }
                    else
                    {
                        endPart.FromMeasure = ReassignedPortion.OldToMeasure;
                    }
                    endPart.ToMeasure = newToMeasure;
                    endPart.FromDate = OperationTime;

                    IGeometry shape;
                    LocatingError errorCode;
                    if (lrsEvent.IsFeaturized)
                    {
                        EventGeometry.LocateLineEvent(reassignedFromRoute, endPart.FromMeasure, endPart.ToMeasure,
                                                      out shape, out errorCode);
                        endPart.Shape = shape as IPolyline;
                        endPart.LocError = errorCode.ToString();
                    }

                    lineEventRepository.Update(endPart);

                    //record processed events;
                    if (ProcessedEvents != null)
                    {
                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, endPart.ObjectId));
                    }
                }

                //re-assigned portion is in the middle

                if (needAddNewEventForReassignRoute && reassignedPart != null)
                {
                    reassignedPart.FromDate = OperationTime;

                    if (behaviorType != EventBehaviorType.EventMeasureConstant)
                    {
                        reassignedPart.RouteId = NewRouteId;

                        // A copy without a stored shape is located on the pre-reassign from-route
                        // at its old measures, so its endpoints can be projected onto the to-route
                        // below.
                        var reassignedPartShape = reassignedPart.Shape;
                        if (reassignedPartShape.IsNullOrEmpty())
                        {
                            IGeometry shape;
                            LocatingError errorCode;
                            EventGeometry.LocateLineEvent(reassignedFromRouteOld, reassignedPart.FromMeasure,
                                                          reassignedPart.ToMeasure, out shape, out errorCode);
                            reassignedPartShape = shape as IPolyline;
                        }

                        // A copy starting before the moved stretch is clamped to the stretch's new
                        // start; otherwise its start point is projected onto the to-route.
                        if (reassignedPart.FromMeasure.Value < ReassignedPortion.OldFromMeasure)
                        {
                            reassignedPart.FromMeasure = ReassignedPortion.NewFromMeasure;
                        }
                        else
                        {
                            var measurePoint = Double.NaN;
                            // Any exception while projecting leaves measurePoint as NaN, which
                            // sends the code to interpolation.
                            try
                            {
                                if (!reassignedPartShape.IsNullOrEmpty())
                                {
                                    measurePoint = GetMeasure(reassignedToRoute, reassignedPartShape.FromPoint);
                                }
                            }
                            catch { }

                            // Linear interpolation anchored at the portion's start: new = (old -
                            // OldFrom) * factor + NewFrom. For example, old 12, OldFrom 10, factor
                            // 2, NewFrom 0 gives 4.
                            if (measurePoint.IsNaNOrInfinity())
                            {
                                //Interpolate measurePoint
                                var factor = ReassignedPortion.GetFactor();
                                reassignedPart.FromMeasure =
                                    (reassignedPart.FromMeasure.Value - ReassignedPortion.OldFromMeasure)
                                    * factor + ReassignedPortion.NewFromMeasure;
                            }
                            else
                            {
                                reassignedPart.FromMeasure = measurePoint;
                            }
                        }
                        // The to-measure follows the same rules, clamped to the new end when the
                        // copy runs past the stretch, otherwise projected from the shape's end
                        // point.
                        if (reassignedPart.ToMeasure.Value > ReassignedPortion.OldToMeasure)
                        {
                            reassignedPart.ToMeasure = ReassignedPortion.NewToMeasure;
                        }
                        else
                        {
                            var measurePoint = Double.NaN;
                            try
                            {
                                if (!reassignedPartShape.IsNullOrEmpty())
                                {
                                    measurePoint = GetMeasure(reassignedToRoute, reassignedPartShape.ToPoint);
                                }
                            }
                            catch { }

                            // Interpolation here is anchored at the portion's end: new = (old -
                            // OldTo) * factor + NewTo. For example, old 18, OldTo 20, factor 1,
                            // NewTo 50 gives 48.
                            if (measurePoint.IsNaNOrInfinity())
                            {
                                // Interpolate measurePoint
                                var factor = ReassignedPortion.GetFactor();
                                reassignedPart.ToMeasure =
                                    (reassignedPart.ToMeasure.Value - ReassignedPortion.OldToMeasure) * factor
                                    + ReassignedPortion.NewToMeasure;
                            }
                            else
                            {
                                reassignedPart.ToMeasure = measurePoint;
                            }
                        }
                    }

                    IGeometry newShape = null;
                    LocatingError errorCodeRc;
                    // Constant behavior kept the route id and measures, so the shape is located on
                    // the from-route; otherwise the new measures are located on the to-route.
                    if (lrsEvent.IsFeaturized)
                    {
                        if (behaviorType == EventBehaviorType.EventMeasureConstant)
                            EventGeometry.LocateLineEvent(reassignedFromRoute, reassignedPart.FromMeasure,
                                                      reassignedPart.ToMeasure, out newShape, out errorCodeRc);
                        else
                            EventGeometry.LocateLineEvent(reassignedToRoute, reassignedPart.FromMeasure,
                                                      reassignedPart.ToMeasure, out newShape, out errorCodeRc);
                        reassignedPart.Shape = newShape as IPolyline;
                        reassignedPart.LocError = errorCodeRc.ToString();
                    }

                    // All three parts are written through the same repository and recorded with
                    // the event table id, so later passes over these rows can recognize them.
                    lineEventRepository.Update(reassignedPart);

                    //record processed events;
                    if (ProcessedEvents != null)
                    {
                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, reassignedPart.ObjectId));
                    }
                }
            }
        }
    }
}
