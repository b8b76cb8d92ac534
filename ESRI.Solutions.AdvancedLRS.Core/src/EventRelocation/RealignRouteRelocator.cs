using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using UpdatedEventRecord = ESRI.Solutions.AdvancedLRS.Core.EventRelocation.ExtendRouteRelocator.UpdatedEventRecord;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    /// <summary>
    /// Builds on the retire relocator's helpers. Inherited members such as Context, Edit, Behavior,
    /// CalibrateBehavior, FirstM, LastM, NewEvents, Copy and GetOperationDate supply the edit, the
    /// tolerance and the route's first and last measures that every method here reads.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class RealignRouteRelocator : RetireRouteRelocator, IEventRelocator
    {
        #region private variables

        /// <summary>
        /// The edit activity seen as realign information. It is null when the activity has another
        /// type, and in that case RequiresProcessing answers false so the other methods are not
        /// reached through the normal flow.
        /// </summary>
        private readonly RealignRouteInfo _realignRouteInfo;
        /// <summary>
        /// Network settings. MeasuresDisplayPrecision is used to round measures before comparing
        /// them in ProcessCoverEvent, and RoutePriorityRules decides whether priority sections are
        /// skipped when computing non-dominant ranges.
        /// </summary>
        private readonly Network _network;
        /// <summary>
        /// Route ids the edit touches: the edited route, plus every route of the target overlapped
        /// sections when the realign behavior is cover. AppliesTo filters records by this set and
        /// AffectedRouteIds reports it.
        /// </summary>
        protected HashSet<string> _affectedRouteIds = new HashSet<string>();
        /// <summary>
        /// Downstream portion used for all downstream scaling. Without downstream calibration it is
        /// a copy whose from measures are moved to the realigned portion's old and new to measures,
        /// so downstream mapping starts where the realigned stretch ends.
        /// </summary>
        private readonly ModifiedSegment _downstreamPortion;

        /// <summary>
        /// Per-record cover statistics keyed by OID. It stays null until CollectStatisticsForCover
        /// first runs, and HandleCoverBehavior takes its no-statistics path while it is null.
        /// </summary>
        private List<EventStats> _eventStatsList;
        #endregion

        /// <summary>
        /// Reads the realign activity, derives the downstream portion and fills the affected route
        /// set. When the activity is not realign information, nothing but the network is kept and
        /// the route set stays empty.
        /// </summary>
        public RealignRouteRelocator(EventRelocationContext context, Network network, EditLog edit, EventBehaviorType realignBehavior, EventBehaviorType calibrateBehavior) : base(context, edit, realignBehavior, calibrateBehavior)
        {
            // The as cast yields null instead of throwing for other activity types, so every later
            // step is guarded by the null check that follows.
            _realignRouteInfo = edit.RouteEditModel.RouteEditActivity as RealignRouteInfo;
            _network = network;

            if (_realignRouteInfo != null)
            {
                // Re-anchoring happens only when downstream calibration is off and the downstream
                // portion exists and is valid. Example: the realigned portion old to 50 and new to
                // 70 give the copy an old from of 50 and a new from of 70, while its to measures
                // stay as they were.
                if (!_realignRouteInfo.IsPerformDownstreamCalibration && _realignRouteInfo.DownStreamPortion != null && _realignRouteInfo.DownStreamPortion.IsValid())
                {
                    // A new object is built so that changing its from measures leaves the
                    // activity's own DownStreamPortion as it is. HandleCoverForEvent still reads
                    // that original object directly for its shift values.
                    _downstreamPortion = new ModifiedSegment(_realignRouteInfo.DownStreamPortion);
                    _downstreamPortion.OldFromMeasure = _realignRouteInfo.RealignedPortion.OldToMeasure;
                    _downstreamPortion.NewFromMeasure = _realignRouteInfo.RealignedPortion.NewToMeasure;
                }
                else
                    _downstreamPortion = _realignRouteInfo.DownStreamPortion;

                // Routes sharing geometry with the realigned target matter only under cover
                // behavior, because only that behavior moves events onto or off those shared
                // sections.
                if (realignBehavior == EventBehaviorType.EventCover && _realignRouteInfo.TargetOverlappedRoutes != null)
                {
                    foreach (OverlappingRoutes overlapiingRoutes in _realignRouteInfo.TargetOverlappedRoutes)
                    {
                        foreach (OverlappingSection section in overlapiingRoutes.OverlappingRouteSections)
                        {
                            // The set already ignores duplicates. A route id met in several
                            // sections or several overlap groups is stored once.
                            if (!_affectedRouteIds.Contains(section.RouteId))
                                _affectedRouteIds.Add(section.RouteId);
                        }
                    }
                }
                // The edited route is added last and in every behavior, so AppliesTo always
                // accepts records on it once realign information exists.
                _affectedRouteIds.Add(edit.RouteId);
            }
        }

        /// <summary>
        /// Answers whether any record can change. Featurized events always need processing, because
        /// even unchanged measures get a time slice. Otherwise the answer is true when the realign
        /// behavior is not measure-constant, or when downstream calibration runs and the calibrate
        /// behavior is not measure-constant.
        /// </summary>
        public override bool RequiresProcessing()
        {
            if (_realignRouteInfo == null)
                return false;

            if (Context.IsFeaturizedEvent)
                return true;

            if (Behavior != EventBehaviorType.EventMeasureConstant)
                return true;

            if (CalibrateBehavior != EventBehaviorType.EventMeasureConstant &&
                _realignRouteInfo.IsPerformDownstreamCalibration)
                return true;

            return false;
        }

        /// <summary>
        /// The statistics pass is needed only under cover behavior and only when at least one
        /// target overlapped route exists. Otherwise there are no non-dominant ranges to compute.
        /// </summary>
        public override bool RequiresCollectingStatistics()
        {
            if (_realignRouteInfo.TargetOverlappedRoutes == null) return false;

            if (!_realignRouteInfo.TargetOverlappedRoutes.Any()) return false;

            if (Behavior != EventBehaviorType.EventCover) return false;

            return true;
        }

        /// <summary>
        /// Only cover behavior gathers statistics. The other listed behaviors, and any value not
        /// listed, leave the record and the statistics untouched.
        /// </summary>
        public override void CollectStatistics(EventRecord record)
        {
            switch (Behavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                case EventBehaviorType.EventMeasureChanges:
                case EventBehaviorType.EventRetires:
                case EventBehaviorType.EventIsReassigned:
                    break;
                case EventBehaviorType.EventCover:
                    CollectStatisticsForCover(record);
                    break;
            }
        }

        /// <summary>
        /// Adds one EventStats entry per record, telling whether the record comes from an
        /// overlapped route and which non-dominant ranges it must avoid. Nothing is added when
        /// there are no target overlapped routes.
        /// </summary>
        protected void CollectStatisticsForCover(EventRecord evt)
        {
            if (_realignRouteInfo.TargetOverlappedRoutes != null && _realignRouteInfo.TargetOverlappedRoutes.Count > 0)
            {
                if (_eventStatsList == null)
                    _eventStatsList = new List<EventStats>();

                // Entries are matched back to records by OID in HandleCoverBehavior, so a record
                // that gets no entry here is later ignored by the cover path while the list
                // exists.
                EventStats eventStats = new EventStats();
                eventStats.OID = evt.OID;

                // The first overlap group's originating route is treated as the edited route. A
                // record on any other route is an event on a concurrent route that shares the
                // realigned geometry.
                if (_realignRouteInfo.TargetOverlappedRoutes[0].OriginatingRouteId != evt.RouteId)
                    eventStats.IsFromOverlappedRoute = true;
                else
                {
                    eventStats.IsFromOverlappedRoute = false;

                    if (!eventStats.IsOriginalEventInsideOfRealignedPortion)
                    {
                        // An event on the edited route is flagged when either of its ends lies
                        // within the old realigned stretch.
                        if (IsOriginalEventInsideOfRealignedPortion(evt, _realignRouteInfo))
                            eventStats.IsOriginalEventInsideOfRealignedPortion = true;
                    }
                }
                // Runs in statistics mode, which only fills ShouldStayPut, IsRetired and the
                // non-dominant lists. Records are changed later, when Apply reaches
                // HandleCoverBehavior.
                HandleOverlappingEvent(evt, eventStats, true);
                _eventStatsList.Add(eventStats);
            }
        }

        public override void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null)
        {
            // NewEvents is cleared for each record, so it only holds what the current record
            // produces. Code that reads it after Apply sees this record's results only.
            NewEvents.Clear();

            // Point events run through three steps in order: the realigned stretch, then the
            // upstream portion, then the downstream portion. No step's result stops the next one.
            if (record.IsPointEvent)
            {
                HandlePointEventInRealignPortionWithNoOverlaps(record, _realignRouteInfo, Behavior, false, _realignRouteInfo.IsPerformDownstreamCalibration);
                // The same calibrated-portion handler runs once with the upstream portion and once
                // with _downstreamPortion, whose from measures may have been re-anchored in the
                // constructor.
                HandlePointEventInCalibratedPortion(record, Edit.RouteId, _realignRouteInfo.UpStreamPortion, FirstM, LastM, false,
                    _realignRouteInfo.IsPerformDownstreamCalibration, false, false);
                HandlePointEventInCalibratedPortion(record, Edit.RouteId, _downstreamPortion, FirstM, LastM, false, 
                    _realignRouteInfo.IsPerformDownstreamCalibration, false, false);

                return;
            }

            // The calibrated portions are used only when the realigned-portion handler returns
            // false. This happens when the realigned portion is missing or invalid, or the event
            // is outside it under a non-cover behavior.
            if (!HandleLineEventInRealignPortionWithNoOverlaps(record, _realignRouteInfo, Behavior, CalibrateBehavior))
                HandleLineEventInCalibratedPortions(record, _realignRouteInfo.UpStreamPortion, _downstreamPortion, false,
                    _realignRouteInfo.IsPerformDownstreamCalibration, false);
        }

        /// <summary>
        /// Applies the realign behavior to a point event that lies in the old realigned stretch,
        /// and returns true when the record was changed. Cover behavior and any behavior not listed
        /// leave the record alone and return false.
        /// </summary>
        protected bool HandlePointEventInRealignPortionWithNoOverlaps(EventRecord record, RealignRouteInfo realignRouteInfo,
            EventBehaviorType realignBehavior, bool selectBeyondRoutesLeftBoundary, bool selectBeyondRoutesRightBoundary)
        {
            bool processed = false;

            // Events past the left end of the realigned stretch are included when its first point
            // touches, or when the stretch does not start at the route's first measure. Example:
            // FirstM 0 and old from 0 within tolerance give false unless IsFirstPointTouches is
            // set.
            bool selectRoutesBeyondLeftBoundary = realignRouteInfo.IsFirstPointTouches || !GenericUtils.IsWithinTolerance(FirstM,
                realignRouteInfo.RealignedPortion.OldFromMeasure, Context.MTolerance);
            // The same rule at the right end uses LastM and the old to measure. The caller's two
            // select flags are passed on separately as a second pair of boundary options.
            bool selectRoutesBeyondRightBoundary = realignRouteInfo.IsLastPointTouches || !GenericUtils.IsWithinTolerance(LastM,
                realignRouteInfo.RealignedPortion.OldToMeasure, Context.MTolerance);

            bool isEventWithinRealignPortion = EventRelocator.IsPointEventInMeasureRange(record, Edit.RouteId,
                realignRouteInfo.RealignedPortion.OldFromMeasure,
                realignRouteInfo.RealignedPortion.OldToMeasure,
                FirstM, LastM,
                selectRoutesBeyondLeftBoundary, selectRoutesBeyondRightBoundary,
                selectBeyondRoutesLeftBoundary, selectBeyondRoutesRightBoundary,
                Edit.RouteEditModel.RouteEditActivity.OperationTime,
                Context.MTolerance);

            switch (realignBehavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    // A measure-constant event keeps its measures. Only a featurized event in the
                    // stretch is time sliced so that its shape can follow the new geometry.
                    if (Context.IsFeaturizedEvent && isEventWithinRealignPortion)
                    {
                        RelocationUtils.TimeSlice(record, Edit);
                        processed = true;
                    }
                    break;
                case EventBehaviorType.EventMeasureChanges:
                case EventBehaviorType.EventRetires:
                case EventBehaviorType.EventIsReassigned:
                    // Measure-changes, retires and reassigned all retire a point event that lies
                    // in the realigned stretch, using the edit's from date.
                    if (isEventWithinRealignPortion)
                    {
                        RelocationUtils.SetRetireDate(record, Edit.FromDate);
                        processed = true;
                    }
                    break;
            }

            return processed;
        }

        /// <summary>
        /// Handles a line event against the realigned stretch and returns true when it did so. The
        /// portion's validity is checked first because every measure below is read from it.
        /// </summary>
        protected bool HandleLineEventInRealignPortionWithNoOverlaps(EventRecord originalRecord, RealignRouteInfo realignRouteInfo,
            EventBehaviorType realignBehavior, EventBehaviorType calibrateBehavior)
        {
            if (realignRouteInfo.RealignedPortion == null || !realignRouteInfo.RealignedPortion.IsValid())
                return false;

            // The right boundary option follows downstream calibration: with calibration on,
            // events reaching past the old to measure still count as in range.
            bool isEventWithinRealignPortion = EventRelocator.IsLineEventInMeasureRange(originalRecord, Edit.RouteId,
                _realignRouteInfo.RealignedPortion.OldFromMeasure,
                _realignRouteInfo.RealignedPortion.OldToMeasure, false,
                _realignRouteInfo.IsPerformDownstreamCalibration,
                FirstM, LastM,
                Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance);

            // Cover behavior continues even for events outside the stretch, because
            // HandleCoverForEvent also shifts events that lie wholly upstream or downstream of it.
            if (!isEventWithinRealignPortion && realignBehavior != EventBehaviorType.EventCover)
                return false;

            // Measure-constant, retires and cover end here with true. Measure-changes, reassigned
            // and any other value fall through to the code below, which carves off the parts of
            // the event lying outside the realigned stretch.
            switch (realignBehavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    if (Context.IsFeaturizedEvent)
                        RelocationUtils.TimeSlice(originalRecord, Edit);
                    return true;
                case EventBehaviorType.EventRetires:
                    RelocationUtils.SetRetireDate(originalRecord, Edit.FromDate);
                    return true;
                case EventBehaviorType.EventCover:
                    HandleCoverBehavior(originalRecord, realignRouteInfo, realignBehavior, calibrateBehavior);
                    return true;
            }

            // A missing or invalid portion leaves its factor at 1, so the mapping below becomes a
            // plain offset from that portion's old from measure to its new one.
            bool isPreviousUpstreamPortionValid = realignRouteInfo.UpStreamPortion != null && realignRouteInfo.UpStreamPortion.IsValid();
            bool isPreviousDownstreamPortionValid = _downstreamPortion != null && _downstreamPortion.IsValid();

            double upStreamFactor = 1d;
            if (isPreviousUpstreamPortionValid)
                upStreamFactor = realignRouteInfo.UpStreamPortion.GetFactor();

            double downStreamFactor = 1d;
            if (isPreviousDownstreamPortionValid)
                downStreamFactor = _downstreamPortion.GetFactor();

            // Pieces are cut only where the event reaches past the old realigned ends by more than
            // the tolerance. Touching within tolerance produces no extra piece.
            bool isFromMeasureBeyondLeftTolerance = originalRecord.FromMeasure < realignRouteInfo.RealignedPortion.OldFromMeasure - Context.MTolerance;
            bool isToMeasureBeyondRightTolerance = originalRecord.ToMeasure > realignRouteInfo.RealignedPortion.OldToMeasure + Context.MTolerance;

            if (isFromMeasureBeyondLeftTolerance)
            {
                // This reads as: calibrate behavior is not retires, or the upstream portion's
                // measures did not change. Under retires, a recalibrated upstream portion yields
                // no left piece.
                if (calibrateBehavior != EventBehaviorType.EventRetires || realignRouteInfo.UpStreamPortion.NewFromMeasure ==
                    realignRouteInfo.UpStreamPortion.OldFromMeasure && 
                    realignRouteInfo.UpStreamPortion.OldToMeasure == realignRouteInfo.UpStreamPortion.NewToMeasure)
                {
                    double realignSectionFromMeasure = originalRecord.FromMeasure;
                    if (isPreviousUpstreamPortionValid)
                    {
                        // The event start is moved through the upstream mapping when it lies past
                        // the portion's old from measure, or at or before FirstM. Example: from
                        // 20, old from 0, new from 10 and a factor of 1.5 give 20 × 1.5 + 10 = 40.
                        if (realignSectionFromMeasure > realignRouteInfo.UpStreamPortion.OldFromMeasure || realignSectionFromMeasure <= FirstM)
                        {
                            realignSectionFromMeasure = (realignSectionFromMeasure - realignRouteInfo.UpStreamPortion.OldFromMeasure) *
                                upStreamFactor + realignRouteInfo.UpStreamPortion.NewFromMeasure;
                        }
                    }
                    // A left piece is made only when the mapped start lies more than the tolerance
                    // before the new realigned from measure. The piece runs up to that measure, so
                    // it ends where the new stretch begins.
                    if (realignRouteInfo.RealignedPortion.NewFromMeasure - realignSectionFromMeasure > Context.MTolerance)
                    {
                        var realignSectionEventRecord = Copy(originalRecord);
                        realignSectionEventRecord.RouteId = originalRecord.RouteId;
                        realignSectionEventRecord.FromDate = GetOperationDate(originalRecord);
                        realignSectionEventRecord.FromMeasure = realignSectionFromMeasure;
                        realignSectionEventRecord.ToMeasure = realignRouteInfo.RealignedPortion.NewFromMeasure;
                        // The piece's to end now sits on the realign boundary, so its to referent
                        // is reset because the old one no longer describes that end.
                        RelocationUtils.ResetToReferent(realignSectionEventRecord);
                    }
                }
            }

            if (isToMeasureBeyondRightTolerance)
            {
                // This is the downstream counterpart of the upstream condition above. Under
                // retires, a recalibrated downstream portion yields no right piece.
                if (calibrateBehavior != EventBehaviorType.EventRetires || _downstreamPortion.NewFromMeasure ==
                    _downstreamPortion.OldFromMeasure && _downstreamPortion.OldToMeasure == _downstreamPortion.NewToMeasure)
                {
                    double realignSectionToMeasure = originalRecord.ToMeasure;
                    if (isPreviousDownstreamPortionValid)
                    {
                        // The event end is moved through the downstream mapping when it lies
                        // before the portion's old to measure plus the tolerance, or at or past
                        // LastM minus the tolerance.
                        if (realignSectionToMeasure < _downstreamPortion.OldToMeasure + Context.MTolerance ||
                            realignSectionToMeasure >= LastM - Context.MTolerance)
                        {
                            realignSectionToMeasure = (realignSectionToMeasure - _downstreamPortion.OldFromMeasure) *
                                downStreamFactor + _downstreamPortion.NewFromMeasure;
                        }
                    }
                    else
                    {
                        // Without a valid downstream portion, an event running past the route end
                        // grows by the change in the realigned length. Example: old 40–60 (20) and
                        // new 40–75 (35) move a to measure of 100 to 115.
                        if (realignSectionToMeasure > LastM - Context.MTolerance &&
                            realignRouteInfo.RealignedPortion.IsValid())
                            realignSectionToMeasure += realignRouteInfo.RealignedPortion.NewToMeasure -
                                realignRouteInfo.RealignedPortion.NewFromMeasure - (realignRouteInfo.RealignedPortion.OldToMeasure -
                                realignRouteInfo.RealignedPortion.OldFromMeasure);
                    }
                    // A right piece is made only when the mapped end lies more than the tolerance
                    // past the new realigned to measure. The piece starts there, so it begins
                    // where the new stretch ends.
                    if (realignSectionToMeasure - realignRouteInfo.RealignedPortion.NewToMeasure > Context.MTolerance)
                    {
                        var realignSectionEventRecord = Copy(originalRecord);
                        realignSectionEventRecord.RouteId = originalRecord.RouteId;
                        realignSectionEventRecord.FromDate = GetOperationDate(originalRecord);
                        realignSectionEventRecord.FromMeasure = realignRouteInfo.RealignedPortion.NewToMeasure;
                        realignSectionEventRecord.ToMeasure = realignSectionToMeasure;
                        // The piece's from end now sits on the realign boundary, so its from
                        // referent is reset.
                        RelocationUtils.ResetFromReferent(realignSectionEventRecord);
                    }
                }
            }
            // The original record is closed at the operation date whether or not pieces were cut.
            // Returning true keeps Apply from also running the calibrated-portion handler on it.
            originalRecord.ToDate = GetOperationDate(originalRecord);

            return true;
        }

        /// <summary>
        /// Sorts an event between the concurrent-route path and the edited-route path. With
        /// calculatingStatistics set it only fills eventStats; without it, an event on a concurrent
        /// route is trimmed or retired against the ranges collected earlier.
        /// </summary>
        private void HandleOverlappingEvent(EventRecord evt, EventStats eventStats, bool calculatingStatistics = false)
        {
            // Get list of sections to process (They will be on the original route and a realigned route)
            bool IsConcurrentRoute = eventStats.IsFromOverlappedRoute;

            // The event lies wholly past LastM or wholly before FirstM, beyond the tolerance. Such
            // an event is kept where it is, and the edited-route path then skips its non-dominant
            // ranges.
            if ((evt.FromMeasure + Context.MTolerance > LastM && !GenericUtils.IsWithinTolerance(evt.FromMeasure, LastM, Context.MTolerance)) ||
                (evt.ToMeasure - Context.MTolerance < FirstM && !GenericUtils.IsWithinTolerance(evt.ToMeasure, FirstM, Context.MTolerance)))
            {
                // Event is NOT within routes measure range 
                // Always stay put or don't get retired when calibrate downstream is checked
                eventStats.ShouldStayPut = true;
            }

            // In statistics mode a concurrent-route event only gets its ranges and retire flag. In
            // update mode those stored ranges are applied to the record.
            if (IsConcurrentRoute)
            {
                if (calculatingStatistics)
                    SetStatisticssOnOverlappingEvent(evt, eventStats);
                else
                    UpdateOverlappingEvent(evt, eventStats);
            }

            // For an event on the edited route that is not staying put, each overlap group may add
            // one range. These are the parts of the realigned stretch where the event must give
            // way to a concurrent route.
            if (!IsConcurrentRoute && calculatingStatistics && eventStats.ShouldStayPut == false) // Looking at the event on the realigned route
            {
                foreach (OverlappingRoutes overlappedRoute in _realignRouteInfo.TargetOverlappedRoutes)
                {
                    List<double> nonDominantRange = CalculateNonDominantSectionsRealignedRoute(evt, eventStats, overlappedRoute);

                    if (nonDominantRange.Count > 0)
                        eventStats.NonDominantSectionsOrigRoute.Add(nonDominantRange);
                }
            }
        }

        /// <summary>
        /// Gathers, for an event on a concurrent route, the ranges of its route that the realigned
        /// route now dominates, and marks the event retired when they span it.
        /// </summary>
        private void SetStatisticssOnOverlappingEvent(EventRecord evt, EventStats eventStats)
        {
            bool eventOnDominantRoute;

            foreach (OverlappingRoutes overlappedRoute in _realignRouteInfo.TargetOverlappedRoutes)
            {
                // The out flag reports that the event's route dominates in this overlap group,
                // which cancels every range gathered so far.
                List<double> nonDominantRange = CalculateNonDominantSectionsOverlappingRoute(evt, eventStats, overlappedRoute, out eventOnDominantRoute);

                // If an overlapping event is on a route with a higher priority, do nothing
                if (eventOnDominantRoute)
                {
                    // One dominant group means nothing is taken from this event. Earlier ranges
                    // are dropped and the remaining groups are not examined.
                    eventStats.NonDominantSectionsConcurrentRoute.Clear();
                    break;
                }

                if (nonDominantRange.Count > 0)
                    eventStats.NonDominantSectionsConcurrentRoute.Add(nonDominantRange);
            }

            if (eventStats.NonDominantSectionsConcurrentRoute.Count > 0)
            {
                // Sort the sections in ascending order
                eventStats.NonDominantSectionsConcurrentRoute.Sort(delegate(List<double> a, List<double> b)
                {
                    return a[0].CompareTo(b[0]);
                });

                // Adjust fromMeasure of Event if it partially overlaps starting route
                double overallFromMeasure = eventStats.NonDominantSectionsConcurrentRoute[0][0];
                // The extent runs from the first range's start to the last range's end, ignoring
                // any holes between them. Example: ranges [30,50] and [10,20] sort to
                // [10,20],[30,50], so the extent is 10–50, and an event 15–45 inside it is marked
                // retired.
                double overallToMeasure = eventStats.NonDominantSectionsConcurrentRoute[eventStats.NonDominantSectionsConcurrentRoute.Count - 1][1];

                // If the event overlaps with a higher priority route, set to retire
                if (evt.FromMeasure >= overallFromMeasure && evt.ToMeasure <= overallToMeasure) // M-2
                    eventStats.IsRetired = true;
            }
        }

        /// <summary>
        /// Applies the stored non-dominant ranges to an event on a concurrent route, in ascending
        /// order. Copies cover the parts before a range or after the last range, and the event
        /// itself is retired when it was split or falls inside a range.
        /// </summary>
        private void UpdateOverlappingEvent(EventRecord evt, EventStats eventStats)
        {
            // Sort the sections in ascending order
            eventStats.NonDominantSectionsConcurrentRoute.Sort(delegate(List<double> a, List<double> b)
            {
                return a[0].CompareTo(b[0]);
            });

            bool isEventRetired = false;

            // Cover or split events into non-dominant segments
            for (var i = 0; i < eventStats.NonDominantSectionsConcurrentRoute.Count; i++)
            {
                // Only the last range may produce a tail piece. Earlier ranges produce head pieces
                // only, because the part after them still meets later ranges.
                bool lastSection = i == eventStats.NonDominantSectionsConcurrentRoute.Count - 1;

                double nonDominantFromMeasure = eventStats.NonDominantSectionsConcurrentRoute[i][0];
                double nonDominantToMeasure = eventStats.NonDominantSectionsConcurrentRoute[i][1];
                double eventFromMeasure = evt.FromMeasure;
                double eventToMeasure = evt.ToMeasure;

                // Special Case: Higher priority event overlapping a non-dominant section, the event should retire
                if ((nonDominantFromMeasure == eventFromMeasure && nonDominantToMeasure == eventToMeasure) || eventStats.IsRetired)
                {
                    // An exact match with a range, or a retire decision made in the statistics
                    // pass, retires the event at once without producing any copy.
                    RelocationUtils.SetRetireDate(evt, Edit.FromDate);
                    return;
                }

                // An event wholly inside one range is retired, because that stretch now belongs to
                // the dominant route.
                if (eventFromMeasure >= nonDominantFromMeasure && eventToMeasure <= nonDominantToMeasure) // M-2
                {
                    // Retire overlapping event since it is now overlapping a higher priority event
                    RelocationUtils.SetRetireDate(evt, Edit.FromDate);
                    return;
                }
                else if (eventFromMeasure >= nonDominantFromMeasure && eventToMeasure >= nonDominantToMeasure)
                {
                    // Modify Event   
                    if (lastSection)
                    {
                        // The event starts inside or after the range and ends past it. On the last
                        // range the tail from the range end to the event end is copied at the
                        // operation time. Example: range 10–20 and event 15–30 give 20–30.
                        var modEvent1 = evt.Copy();
                        modEvent1.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                        modEvent1.FromMeasure = nonDominantToMeasure;
                        modEvent1.ToMeasure = eventToMeasure;

                        isEventRetired = true;
                    }
                }
                else if (eventFromMeasure <= nonDominantFromMeasure && eventToMeasure <= nonDominantToMeasure)
                {
                    // The event starts before the range and ends inside it, so the head from the
                    // event start to the range start is copied. Example: range 10–20 and event
                    // 5–15 give 5–10.
                    var modEvent = evt.Copy();
                    modEvent.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                    modEvent.FromMeasure = eventFromMeasure;
                    modEvent.ToMeasure = nonDominantFromMeasure;

                    isEventRetired = true;
                }
                else if (eventFromMeasure < nonDominantFromMeasure && eventToMeasure >= nonDominantToMeasure)
                {
                    // The event spans the range. The head up to the range start is always copied,
                    // and on the last range the tail after the range end is copied as well.
                    var modEvent1 = evt.Copy();
                    modEvent1.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                    modEvent1.FromMeasure = eventFromMeasure;
                    modEvent1.ToMeasure = nonDominantFromMeasure;

                    isEventRetired = true;

                    if (lastSection)
                    {
                        // Create new event
                        var modEvent2 = evt.Copy();
                        modEvent2.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                        modEvent2.FromMeasure = nonDominantToMeasure;
                        modEvent2.ToMeasure = eventToMeasure;

                        isEventRetired = true;
                    }
                }
            }

            // Reached after the loop only when no branch returned early. The original is retired
            // whenever any copy branch ran.
            if (isEventRetired)
                RelocationUtils.SetRetireDate(evt, Edit.FromDate);
        }

        /// <summary>
        /// Finds the parts of one overlap group where the realigned route dominates the event's
        /// original route, clipped to the event's extent. If the event's route dominates any
        /// section instead, it returns an empty list and sets the out flag.
        /// </summary>
        private List<double> CalculateNonDominantSectionsOverlappingRoute(EventRecord evt, EventStats eventStats, OverlappingRoutes overlappingRoute, out bool eventOnDominantRoute)
        {
            double overlappedRouteFromMeasure = overlappingRoute.FromMeasure;
            double overlappedRouteToMeasure = overlappingRoute.ToMeasure;

            List<double> nonDominantSection = new List<double>();

            // The out flag starts false on every call, so a group that finds no dominant section
            // leaves it false even after an earlier group found one.
            eventOnDominantRoute = false;

            // Check if an overlapping event is on a higher route that will be overlapped on the starting route
            if (evt.OriginalRouteId != overlappingRoute.OriginatingRouteId)
            {
                foreach (var overlappingSection in overlappingRoute.OverlappingRouteSections)
                {
                    // Checked only when the event's route is not the group's originating route. A
                    // section on the event's route whose priority belongs to another route means
                    // that route outranks the realigned one there.
                    if (evt.OriginalRouteId == overlappingSection.RouteId && overlappingSection.PriorityId != overlappingRoute.OriginatingRouteId)
                    {
                        eventOnDominantRoute = true;
                        break;
                    }
                }
            }

            if (eventOnDominantRoute)
                return nonDominantSection;

            foreach (var overlappingSection in overlappingRoute.OverlappingRouteSections)
            {
                // Looking for non-dominant sections 
                if (overlappingSection.PriorityId == overlappingRoute.OriginatingRouteId && overlappingSection.RouteId != overlappingRoute.OriginatingRouteId && overlappingSection.RouteId == evt.OriginalRouteId)
                {
                    // Get ordered from/to measures
                    double fromMeasure = overlappingSection.FromValue;
                    double toMeasure = overlappingSection.ToValue;

                    // Section values may be stored in descending order, so they are swapped to
                    // give an ascending from–to pair before comparing.
                    if (overlappingSection.FromValue > overlappingSection.ToValue)
                    {
                        fromMeasure = overlappingSection.ToValue;
                        toMeasure = overlappingSection.FromValue;
                    }

                    // The event covers the whole section, so the section's full extent is
                    // recorded. Example: section 10–30 and event 5–40 give [10,30]. A zero-length
                    // section records nothing and moves on to the next section.
                    if (evt.FromMeasure <= fromMeasure && evt.ToMeasure >= toMeasure) // R-1
                    {
                        // Event already covers the entire non-dominant portion  
                        if (fromMeasure != toMeasure)
                        {
                            nonDominantSection.Add(fromMeasure);
                            nonDominantSection.Add(toMeasure);
                            continue;
                        }

                    }
                    else if (evt.FromMeasure < fromMeasure && evt.ToMeasure > fromMeasure && evt.ToMeasure <= toMeasure) // R-3 && R-5j
                    {
                        // Event creation from original route only
                        if (fromMeasure != evt.ToMeasure)
                        {
                            // The event ends inside the section, so the range runs from the
                            // section start to the event end. Example: section 10–30 and event
                            // 5–20 give [10,20].
                            nonDominantSection.Add(fromMeasure);
                            nonDominantSection.Add(evt.ToMeasure);
                            continue;
                        }

                    }
                    else if (evt.FromMeasure >= fromMeasure && evt.FromMeasure <= toMeasure && evt.ToMeasure >= toMeasure) // R-4 && R-6j
                    {
                        // Event creation from original route only
                        if (evt.FromMeasure != toMeasure)
                        {
                            // The event starts inside the section and ends past it, so the range
                            // runs from the event start to the section end. Example: section 10–30
                            // and event 15–40 give [15,30].
                            nonDominantSection.Add(evt.FromMeasure);
                            nonDominantSection.Add(toMeasure);
                            continue;
                        }

                    }
                    else if (evt.FromMeasure >= fromMeasure && evt.ToMeasure > fromMeasure && evt.ToMeasure <= toMeasure) // M6 && M8
                    {
                        // Event is partially inside of concurrent section
                        // Event creation from original route only
                        if (evt.FromMeasure != evt.ToMeasure)
                        {
                            // The event lies inside the section, so its own extent is the range.
                            // Example: section 10–30 and event 15–25 give [15,25]. Exact coverage
                            // of the section is already caught by the first branch.
                            nonDominantSection.Add(evt.FromMeasure);
                            nonDominantSection.Add(evt.ToMeasure);
                            continue;
                        }
                    }
                }
            }

            return nonDominantSection;
        }

        /// <summary>
        /// Finds, for an event on the edited route, the parts of one overlap group's extent that
        /// the event's shifted position reaches on concurrent routes, and marks the event retired
        /// when it falls inside that extent.
        /// </summary>
        private List<double> CalculateNonDominantSectionsRealignedRoute(EventRecord evt, EventStats eventStats, OverlappingRoutes overlappingRoute)
        {
            double overlappedRouteFromMeasure = overlappingRoute.FromMeasure;
            double overlappedRouteToMeasure = overlappingRoute.ToMeasure;
            // The realigned portion's shifts and factor turn the event's old measures into
            // positions on the realigned route, so they can be compared with the overlap group's
            // measures.
            double adjustedToMeasure = _realignRouteInfo.RealignedPortion.ToMeasureShift;
            double adjustedFromMeasure = _realignRouteInfo.RealignedPortion.FromMeasureShift;
            double calibrationFactor = _realignRouteInfo.RealignedPortion.GetFactor();

            // By default the start moves by the realigned from shift. A start past the new
            // realigned from measure is scaled instead. Example: old from 40, new from 40, factor
            // 1.5 and event from 60 give 20 × 1.5 + 40 = 70.
            double eventFromMeasure = evt.FromMeasure + adjustedFromMeasure;

            if (evt.FromMeasure > _realignRouteInfo.RealignedPortion.NewFromMeasure)
                eventFromMeasure = (evt.FromMeasure - _realignRouteInfo.RealignedPortion.OldFromMeasure) *
                    calibrationFactor + _realignRouteInfo.RealignedPortion.NewFromMeasure;

            // The gap calibration offset is added only when this overlap group starts exactly
            // where a new gapped group starts. Otherwise the M-6 test compares against the group's
            // plain from measure.
            double gapCalibrationOffset = 0;

            foreach (List<double> fromTos in _realignRouteInfo.NewGappedGroupsMeasures)
            {
                if (fromTos[0] == overlappedRouteFromMeasure)
                {
                    gapCalibrationOffset = _realignRouteInfo.GapCalibrationOffset;
                    break;
                }
            }

            List<double> nonDominantSection = new List<double>();

            foreach (var overlappingSection in overlappingRoute.OverlappingRouteSections)
            {
                // Sections on the event's own route are skipped, since only concurrent routes can
                // take measures away from it.
                if (overlappingSection.RouteId != evt.RouteId)
                {
                    // When the network has priority rules, a section prioritised to the event's
                    // route is skipped, because the event keeps that stretch.
                    if (overlappingSection.PriorityId == evt.RouteId && _network.RoutePriorityRules.Count > 0)
                        continue;

                    // The shifted event spans the whole group, so the group's full extent is
                    // recorded. The to measure is shifted by the realigned to shift without
                    // scaling.
                    if (eventFromMeasure <= overlappedRouteFromMeasure && evt.ToMeasure + adjustedToMeasure >= overlappedRouteToMeasure) // M-1
                    {
                        nonDominantSection.Add(overlappedRouteFromMeasure);
                        nonDominantSection.Add(overlappedRouteToMeasure);
                    }
                    else if (eventFromMeasure <= overlappedRouteFromMeasure && evt.ToMeasure + adjustedToMeasure >= 
                        overlappedRouteFromMeasure + gapCalibrationOffset && evt.ToMeasure + adjustedToMeasure <= overlappedRouteToMeasure) // M-6
                    {
                        // The shifted event starts before the group and ends inside it, past the
                        // start plus any gap offset. The full group extent is still recorded.
                        nonDominantSection.Add(overlappedRouteFromMeasure);
                        nonDominantSection.Add(overlappedRouteToMeasure);
                    }
                    else if (eventFromMeasure >= overlappedRouteFromMeasure && eventFromMeasure <= overlappedRouteToMeasure &&
                        evt.ToMeasure + adjustedToMeasure >= overlappedRouteToMeasure) // R-2 & R-3j
                    {
                        // The event starts inside the group and ends past it, so the range runs
                        // from the shifted start to the group end. A start that equals the group
                        // end records nothing.
                        if (eventFromMeasure != overlappedRouteToMeasure)
                        {
                            nonDominantSection.Add(eventFromMeasure);
                            nonDominantSection.Add(overlappedRouteToMeasure);
                        }
                    }
                    else if (eventFromMeasure >= overlappedRouteFromMeasure && evt.ToMeasure <= overlappedRouteToMeasure)
                    {
                        // The shifted start and the unshifted end both lie in the group, so the
                        // event sits wholly on a shared stretch and is marked retired and gets no
                        // range.
                        eventStats.IsRetired = true;
                    }
                }
            }

            return nonDominantSection;
        }

        /// <summary>
        /// Turns the measure ranges from ProcessCoverEvent into copies of the original event at the
        /// operation time, leaving out any part that falls in a non-dominant range, and then
        /// retires and flags the original.
        /// </summary>
        private void UpdateEventsWithNonDominantSections(List<UpdatedEventRecord> eventRecords, List<List<double>> nonDominantSections)
        {
            // All updated records from one ProcessCoverEvent call share the same original, so the
            // first one gives the record to retire and flag at the end. An empty list leaves
            // lastEvent null and changes nothing.
            bool lastEventRetired = false;
            EventRecord lastEvent = null;

            foreach (var eventRecord in eventRecords)
            {
                if (lastEvent == null)
                    lastEvent = eventRecord.OriginalRecord;

                double newFromMeasure = eventRecord.NewFromMeasure;
                double newToMeasure = eventRecord.NewToMeasure;

                // A zero-length result produces no copy, but the original is still retired.
                if (newFromMeasure == newToMeasure)
                {
                    lastEventRetired = true;
                    continue;
                }

                bool eventCopiedAlready = false;

                // With no ranges, the whole mapped extent becomes one copy. This path is used when
                // statistics are missing or the event stays put.
                if (nonDominantSections == null || nonDominantSections.Count == 0)
                {
                    // Scenario 8 - No overlaps or non-dominant sections
                    var modEvent2 = eventRecord.OriginalRecord.Copy();
                    modEvent2.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                    modEvent2.FromMeasure = newFromMeasure;
                    modEvent2.ToMeasure = newToMeasure;
                    lastEventRetired = true;
                    eventCopiedAlready = true;
                    continue;
                }

                // Ranges are walked in stored order. Most branches break after producing a copy,
                // so each updated record usually yields at most one head piece and at most one
                // tail piece.
                for (var i = 0; i < nonDominantSections.Count; i++)
                {
                    bool lastSection = i == nonDominantSections.Count - 1;

                    double nonDominantFromMeasure = nonDominantSections[i][0];
                    double nonDominantToMeasure = nonDominantSections[i][1];

                    // The mapped piece ends at or before the range start, so it is copied whole
                    // and the remaining ranges are ignored. Example: piece 5–10 and range 20–30
                    // give 5–10.
                    if (newFromMeasure <= nonDominantFromMeasure && newToMeasure <= nonDominantFromMeasure) // R-1D
                    {
                        var modEvent2 = eventRecord.OriginalRecord.Copy();
                        modEvent2.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                        modEvent2.FromMeasure = newFromMeasure;
                        modEvent2.ToMeasure = newToMeasure;
                        lastEventRetired = true;
                        eventCopiedAlready = true;
                        break;
                    }
                    else if (newFromMeasure < nonDominantFromMeasure && newToMeasure >= nonDominantFromMeasure && newToMeasure <= nonDominantToMeasure
                        && !eventCopiedAlready) // M-3D && R-2D
                    {
                        // A head is cut at the range start. When several ranges exist, the last
                        // range makes the head only when the piece starts after the range before it.
                        if (!lastSection || nonDominantSections.Count == 1 || newFromMeasure >= nonDominantSections[i - 1][1])
                        {
                            // A head from the piece start to the range start. On the last of
                            // several ranges it is cut only when the piece starts at or after the
                            // previous range's end, so a head is not cut over an earlier range.
                            var modEvent1 = eventRecord.OriginalRecord.Copy();
                            modEvent1.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                            modEvent1.FromMeasure = newFromMeasure;
                            modEvent1.ToMeasure = nonDominantFromMeasure;
                            lastEventRetired = true;
                            eventCopiedAlready = true;
                            break;
                        }
                    }
                    else if (newFromMeasure >= nonDominantFromMeasure && newToMeasure <= nonDominantToMeasure) // R-1D
                    {
                        // A piece wholly inside a range is dropped. No copy is made and the
                        // original is still retired.
                        lastEventRetired = true;
                        eventCopiedAlready = true;
                        break;
                    }
                    else if (newFromMeasure >= nonDominantFromMeasure && newFromMeasure <= nonDominantToMeasure && newToMeasure >= nonDominantToMeasure) //R-3D && M-4D
                    {
                        // The piece starts inside the range and ends past it. Only the last range
                        // cuts the tail from the range end. Example: range 10–20 and piece 15–30
                        // give 20–30.
                        if (lastSection)
                        {
                            var modEvent2 = eventRecord.OriginalRecord.Copy();
                            modEvent2.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                            modEvent2.FromMeasure = nonDominantToMeasure;
                            modEvent2.ToMeasure = newToMeasure;
                            lastEventRetired = true;
                            eventCopiedAlready = true;
                            break;
                        }
                    }
                    else if (newFromMeasure < nonDominantFromMeasure && newToMeasure > nonDominantToMeasure) // M-5D
                    {
                        // The piece spans the range. The head is cut once per piece, and on the
                        // last of several ranges only when no head was cut earlier. Example: range
                        // 10–20 and piece 5–30 give a head 5–10 and, as the last range, a tail
                        // 20–30.
                        if (!eventCopiedAlready)
                        {
                            if (!lastSection || nonDominantSections.Count == 1)
                            {
                                // and M-7D
                                var modEvent2 = eventRecord.OriginalRecord.Copy();
                                modEvent2.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                                modEvent2.FromMeasure = newFromMeasure;
                                modEvent2.ToMeasure = nonDominantFromMeasure;
                                lastEventRetired = true;
                                eventCopiedAlready = true;
                            }
                        }

                        if (lastSection)
                        {
                            var modEvent2 = eventRecord.OriginalRecord.Copy();
                            modEvent2.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                            modEvent2.FromMeasure = nonDominantToMeasure;
                            modEvent2.ToMeasure = newToMeasure;
                            lastEventRetired = true;
                            eventCopiedAlready = true;
                        }
                    }

                    // This check runs after the branch chain whenever the loop did not break. A
                    // piece starting at or after the last range's end is copied whole.
                    if (newFromMeasure >= nonDominantToMeasure) // R-4D 
                    {
                        if (lastSection)
                        {
                            var modEvent2 = eventRecord.OriginalRecord.Copy();
                            modEvent2.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                            modEvent2.FromMeasure = newFromMeasure;
                            modEvent2.ToMeasure = newToMeasure;
                            lastEventRetired = true;
                            eventCopiedAlready = true;
                        }
                    }
                }

                // A piece that produced no copy still retires the original, because its old
                // position no longer holds.
                if (!eventCopiedAlready)
                    lastEventRetired = true;
            }

            // The original is retired when any piece was handled. It is always flagged for a shape
            // update, since its measures or its retirement change its geometry.
            if (lastEvent != null)
            {
                if (lastEventRetired)
                    RelocationUtils.SetRetireDate(lastEvent, Edit.FromDate);

                lastEvent.NeedsShapeUpdate = true;
            }
        }

        /// <summary>
        /// Applies cover behavior to one line event and always returns true. With statistics, the
        /// entries for the event's OID decide between trimming it as a concurrent-route event and
        /// relocating it on the edited route. Without statistics, it is relocated with no
        /// non-dominant ranges.
        /// </summary>
        protected bool HandleCoverBehavior(EventRecord originalRecord, RealignRouteInfo realignRouteInfo,
            EventBehaviorType realignBehavior, EventBehaviorType calibrateBehavior)
        {
            if (_eventStatsList != null)
            {
                bool hasConcurrentSegment = _eventStatsList.Where(_eventStats => _eventStats.IsOriginalEventInsideOfRealignedPortion).Any();
                // Every entry with the record's OID is handled. The concurrent-route branch stops
                // the loop after its first match, while edited-route entries keep looping.
                foreach (EventStats eventStats in _eventStatsList)
                {
                    if (eventStats.OID == originalRecord.OID)
                    {
                        if (eventStats.IsFromOverlappedRoute) // Event is on a route that has been overlapped by another route
                        {
                            // Update mode applies the sorted non-dominant ranges gathered earlier
                            // to this concurrent-route event.
                            this.HandleOverlappingEvent(originalRecord, eventStats, false);
                            break;
                        }
                        else
                        {
                            if (!eventStats.ShouldStayPut)
                            {
                                // The event is relocated, and its mapped pieces are then cut
                                // around the concurrent routes' dominant ranges found in the
                                // statistics pass.
                                List<UpdatedEventRecord> resultUpdatedEventRecords = ProcessCoverEvent(originalRecord, realignRouteInfo, realignBehavior, calibrateBehavior);
                                UpdateEventsWithNonDominantSections(resultUpdatedEventRecords, eventStats.NonDominantSectionsOrigRoute);
                            }
                            else
                            {
                                // An event outside the route's measure range is relocated without
                                // cutting any ranges.
                                List<UpdatedEventRecord> resultUpdatedEventRecords = ProcessCoverEvent(originalRecord, realignRouteInfo, realignBehavior, calibrateBehavior);
                                UpdateEventsWithNonDominantSections(resultUpdatedEventRecords, null);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without statistics there are no ranges to avoid, so each mapped piece is copied
                // whole.
                List<UpdatedEventRecord> resultUpdatedEventRecords = ProcessCoverEvent(originalRecord, realignRouteInfo, realignBehavior, calibrateBehavior);
                UpdateEventsWithNonDominantSections(resultUpdatedEventRecords, null);
            }
            return true;
        }

        /// <summary>
        /// Computes the new measure ranges for a cover event. The whole event is mapped first, and
        /// when the realign is gapped, one range is built for each new gap group it reaches. It
        /// returns an empty list when the first mapping reports no shift.
        /// </summary>
        private List<UpdatedEventRecord> ProcessCoverEvent(EventRecord originalRecord, RealignRouteInfo realignRouteInfo,
            EventBehaviorType realignBehavior, EventBehaviorType calibrateBehavior)
        {
            List<UpdatedEventRecord> upEventRecords = new List<UpdatedEventRecord>();

            bool CreateNewEvent;

            // When neither end of the realigned stretch touches existing geometry, the realigned
            // piece sits apart, and the event may need a range on each side.
            bool eventMayNeedMultipleEvents = !realignRouteInfo.IsFirstPointTouches && !realignRouteInfo.IsLastPointTouches;

            // The non-short-circuit or still gives true when there is more than one new gap group
            // or the realigned piece is free-standing.
            bool isGappedEvent = realignRouteInfo.NewGappedGroupsMeasures.Count > 1 | eventMayNeedMultipleEvents;

            // If Gapped event is going to be retired and calibrate downstream gap is not checked
            if (isGappedEvent)
            {
                if (eventMayNeedMultipleEvents)
                {
                    // Measures are rounded to display precision before comparing. Example: with
                    // precision 3, an event from of 50.0004 equals an old realigned to of 50.0001,
                    // so an event starting at the stretch's end is not treated as gapped.
                    if (Math.Round(originalRecord.FromMeasure, _network.MeasuresDisplayPrecision) >= Math.Round(realignRouteInfo.RealignedPortion.OldToMeasure, _network.MeasuresDisplayPrecision))
                        isGappedEvent = false;
                }
            }

            double newFromMeasure;
            double newToMeasure;
            bool EventResultChanged = true;

            // The first call maps the whole event. Its measures serve as the result when gap
            // handling is skipped, and its false return means no shift, so no record is produced.
            if (HandleCoverForEvent(originalRecord, realignRouteInfo, realignBehavior, calibrateBehavior, out newFromMeasure,
                out newToMeasure, out CreateNewEvent, false))
            {
                if (isGappedEvent)
                {
                    // Gap handling needs the event to start at or before the old realigned end (or
                    // within tolerance of it) and to end after the old realigned start. Otherwise
                    // the single mapped range is used.
                    if (Math.Round(originalRecord.FromMeasure, _network.MeasuresDisplayPrecision) <= Math.Round(realignRouteInfo.RealignedPortion.OldToMeasure, _network.MeasuresDisplayPrecision) || GenericUtils.IsWithinTolerance(originalRecord.FromMeasure, realignRouteInfo.RealignedPortion.OldToMeasure, Context.MTolerance))
                    {
                        if (Math.Round(originalRecord.ToMeasure, _network.MeasuresDisplayPrecision) > Math.Round(realignRouteInfo.RealignedPortion.OldFromMeasure, _network.MeasuresDisplayPrecision)) // Check if in range
                        {
                            bool bEventHasBeenAltered = false;
                            double newFromMeasurePrev = -1;
                            double newToMeasurePrev = -1;

                            int iNewGappedGroupsMeasures = realignRouteInfo.NewGappedGroupsMeasures.Count;
                            int currentGap = 0;

                            foreach (List<double> fromTos in realignRouteInfo.NewGappedGroupsMeasures)
                            {
                                currentGap++;

                                // Only the first gap group can start before its own from measure:
                                // it reaches back to the event start when the event begins
                                // earlier.
                                double newFromMeasureGap = originalRecord.FromMeasure < fromTos[0] && currentGap == 1 ? originalRecord.FromMeasure : fromTos[0];
                                double newToMeasureGap = fromTos[1];

                                // Each group passes when it starts at or after the new realigned
                                // from measure, or ends at or before the new realigned to measure.
                                if (newFromMeasureGap >= realignRouteInfo.RealignedPortion.NewFromMeasure || newToMeasureGap <= realignRouteInfo.RealignedPortion.NewToMeasure)
                                {
                                    if (Math.Round(originalRecord.ToMeasure, _network.MeasuresDisplayPrecision) >= realignRouteInfo.RealignedPortion.OldFromMeasure && Math.Round(originalRecord.FromMeasure, _network.MeasuresDisplayPrecision) <= newToMeasureGap)
                                    {
                                        // The call is repeated for this gap, clipped to the gap's
                                        // measures. The last gap is flagged so that its to measure
                                        // is not clipped and the event can run past it.
                                        HandleCoverForEvent(originalRecord, realignRouteInfo, realignBehavior, calibrateBehavior, out newFromMeasure, out newToMeasure, out CreateNewEvent, true,
                                            newFromMeasureGap, newToMeasureGap, currentGap == iNewGappedGroupsMeasures ? true : false);
                                        
                                        // A gap result is kept only when it differs from the
                                        // previous gap's result, has nonzero length and is marked
                                        // to create an event. Only results with from below to are
                                        // added.
                                        if ((newFromMeasure != newFromMeasurePrev || newToMeasure != newToMeasurePrev) &&
                                            newFromMeasure != newToMeasure && CreateNewEvent)
                                        {
                                            bEventHasBeenAltered = true;

                                            if (newFromMeasure < newToMeasure)
                                            {
                                                upEventRecords.Add(new UpdatedEventRecord()
                                                {
                                                    OriginalRecord = originalRecord,
                                                    NewFromMeasure = newFromMeasure,
                                                    NewToMeasure = newToMeasure
                                                });
                                            }
                                        }
                                        newFromMeasurePrev = newFromMeasure;
                                        newToMeasurePrev = newToMeasure;
                                    }
                                }
                            }

                            // When no gap produced a range, the measures from the last call stand
                            // for the event. These may come from a gap call rather than the first
                            // mapping.
                            if (!bEventHasBeenAltered)
                                upEventRecords.Add(new UpdatedEventRecord()
                                {
                                    OriginalRecord = originalRecord,
                                    NewFromMeasure = newFromMeasure,
                                    NewToMeasure = newToMeasure
                                });
                        }
                        else EventResultChanged = false;
                    }
                    else EventResultChanged = false;
                }
                else EventResultChanged = false;

                // Covers every case where gap handling did not run or the event was out of range:
                // the first call's measures become the only range.
                if (!EventResultChanged)
                {
                    upEventRecords.Add(new UpdatedEventRecord()
                    {
                        OriginalRecord = originalRecord,
                        NewFromMeasure = newFromMeasure,
                        NewToMeasure = newToMeasure
                    });
                }
            }

            return upEventRecords;
        }

        /// <summary>
        /// Maps one cover event's measures from the old route to the new one by sorting the event
        /// into cases by where its ends lie relative to the realigned stretch and gap groups. The
        /// new measures come out through out parameters, and createNewEvent tells whether a range
        /// should be made. It returns whether any shift applies.
        /// </summary>
        protected bool HandleCoverForEvent(EventRecord originalRecord,
            RealignRouteInfo realignRouteInfo, EventBehaviorType realignBehavior, EventBehaviorType calibrateBehavior, out double newFromMeasure, out double newToMeasure, out bool createNewEvent,
            bool isGappedEvent, double gappedSegmentFromMeasure = 0, double gappedSegmentToMeasure = 0, bool lastGap = false)
        {
            // Move event down or up when it occurs above or below the realigned segment. On each side there is a segment that is between the older location and the newer location.
            // This condition will happen when the realigned segment grows on whatever side. The old location of the event is between the upstream/downstream new segments.
            // That demands different calculations on the measures to get the right result:
            // 1. Calculate the measure before the alignment rules in the same way that the two sections of the original segment behave together. This will give us the right percentage of the event
            //     in the upstream or downstram portions using the old measures of those smaller sections.
            // 2. Calculate the new measure position from the calculated percentage relative to the newly entered sections.
            // 3. The same will have to be made for the other portions that are beyond or before the realigned segment.
            //
            // This is also predicted to be different when calibrate downstream is not checked. When calibrate downstream is not checked:
            //  1. If the segment is retired, there will be no effect except on the segments that are not existing anymore.
            //  2. if the segment is added or grows in new measures. That will result in moving the downstream segments farther downstream along the route if they are not being affected by the outer realigned portion.
            //  3. if the segment shrinks in measure but not retired those downstream portions that are not over the non-existing segment will have to move upstream.

            createNewEvent = true;

            // Missing or invalid portions keep factor 1, so the scaling formulas below reduce to
            // offsets from the portion's old measures.
            bool isPreviousUpstreamPortionValid = realignRouteInfo.UpStreamPortion != null && realignRouteInfo.UpStreamPortion.IsValid();
            bool isPreviousDownstreamPortionValid = _downstreamPortion != null && _downstreamPortion.IsValid();

            double upStreamFactor = 1d;

            if (isPreviousUpstreamPortionValid)
                upStreamFactor = realignRouteInfo.UpStreamPortion.GetFactor();

            double downStreamFactor = 1d;

            if (isPreviousDownstreamPortionValid)
                downStreamFactor = _downstreamPortion.GetFactor();

            bool eventTablePointsShifted = false;

            // In gap mode the result starts as the gap's own extent. Otherwise it starts as the
            // event's extent, and cases below overwrite whichever end they handle.
            newFromMeasure = isGappedEvent ? gappedSegmentFromMeasure : originalRecord.FromMeasure;
            newToMeasure = isGappedEvent ? gappedSegmentToMeasure : originalRecord.ToMeasure;

            // Parse for overlaps that covers the realigned, gapped or not gapped portion but just partly the complete stretch of the event measure range. At this point there are no stand alone event sections
            // left above or belowe the realigned section.
            // Treatment of the stand alone event sections happened before.
            bool fromMeasurePassesRealignedOld = originalRecord.FromMeasure > realignRouteInfo.RealignedPortion.OldFromMeasure - Context.MTolerance  && originalRecord.FromMeasure < realignRouteInfo.RealignedPortion.OldToMeasure - Context.MTolerance;
            // The end counts as inside the old stretch only when it does not stop at a gap end
            // that is followed by a leftover gap starting at the old realigned end.
            bool toMeasurePassesRealignedOld = originalRecord.ToMeasure > realignRouteInfo.RealignedPortion.OldFromMeasure + Context.MTolerance && originalRecord.ToMeasure < realignRouteInfo.RealignedPortion.OldToMeasure + Context.MTolerance && !EventToTouchesEndGap(originalRecord, realignRouteInfo);
            bool originalEventPassOnRealigned = fromMeasurePassesRealignedOld && toMeasurePassesRealignedOld;

            // Strictly past both old ends, with no tolerance: the event spans the whole realigned
            // stretch.
            bool originalEventCoveringOldRealigned = originalRecord.FromMeasure < realignRouteInfo.RealignedPortion.OldFromMeasure && originalRecord.ToMeasure > realignRouteInfo.RealignedPortion.OldToMeasure;

            // The event starts at or after the old realigned end, less the tolerance, so it lies
            // downstream of the stretch.
            bool originalEventBetweenOldCoordinates = originalRecord.FromMeasure > realignRouteInfo.RealignedPortion.OldToMeasure - Context.MTolerance;

            bool eventFromIsOldmeasureFrom = GenericUtils.IsWithinTolerance(originalRecord.FromMeasure, realignRouteInfo.RealignedPortion.OldFromMeasure, Context.MTolerance);
            bool eventFromIsOldmeasureTo = GenericUtils.IsWithinTolerance(originalRecord.FromMeasure, realignRouteInfo.RealignedPortion.OldToMeasure, Context.MTolerance);
            bool eventToIsOldmeasureFrom = GenericUtils.IsWithinTolerance(originalRecord.ToMeasure, realignRouteInfo.RealignedPortion.OldFromMeasure, Context.MTolerance);
            // An event ending at such a gap end is treated as ending at the old realigned to
            // measure.
            bool eventToIsOldmeasureTo = GenericUtils.IsWithinTolerance(originalRecord.ToMeasure, realignRouteInfo.RealignedPortion.OldToMeasure, Context.MTolerance) || EventToTouchesEndGap(originalRecord, realignRouteInfo);

            // The previous gap group that starts where the event starts, within tolerance, or
            // null.
            List<double> currentFromToGap = realignRouteInfo.PreviousGappedGroupsMeasures.Find(delegate(List<double> FromTos)
            {
                return GenericUtils.IsWithinTolerance(FromTos[0], originalRecord.FromMeasure, Context.MTolerance);
            });

            // The list is copied element by element so that removing its last group leaves the
            // activity's list untouched.
            List<List<double>> copyPreviousGappedGroupsMeasures = new List<List<double>>();

            realignRouteInfo.PreviousGappedGroupsMeasures.ForEach(delegate(List<double> item)
            {
                copyPreviousGappedGroupsMeasures.Add(item);
            });

            if (realignRouteInfo.PreviousGappedGroupsMeasures.Count > 1)
                copyPreviousGappedGroupsMeasures.RemoveAt(copyPreviousGappedGroupsMeasures.Count - 1);

            // A previous gap group other than the last one that ends where the event ends, or
            // null.
            List<double> straightFromToGap = copyPreviousGappedGroupsMeasures.Find(delegate(List<double> FromTos)
             {
                 return GenericUtils.IsWithinTolerance(FromTos[1], originalRecord.ToMeasure, Context.MTolerance);
             });

            // A previous gap group with either end at the event start, within tolerance, or null.
            List<double> fromToGap = realignRouteInfo.PreviousGappedGroupsMeasures.Find(delegate(List<double> fromTos)
            {
                return GenericUtils.IsWithinTolerance(fromTos[0], originalRecord.FromMeasure, Context.MTolerance) || GenericUtils.IsWithinTolerance(fromTos[1], originalRecord.FromMeasure, Context.MTolerance);
            });

            // The previous gap group that ends exactly, with no tolerance, at the old realigned
            // from measure, or null.
            List<double> gappedRealignedPiece = realignRouteInfo.PreviousGappedGroupsMeasures.Find(delegate(List<double> fromTos)
            {
                return fromTos[1] == realignRouteInfo.RealignedPortion.OldFromMeasure;
            });

            // Any nonzero shift on the upstream, downstream or realigned portion makes the method
            // report a shift, even in cases that return early.
            if ((realignRouteInfo.UpStreamPortion != null && (realignRouteInfo.UpStreamPortion.FromMeasureShift != 0 || realignRouteInfo.UpStreamPortion.ToMeasureShift != 0)) ||
                (realignRouteInfo.DownStreamPortion != null && (realignRouteInfo.DownStreamPortion.FromMeasureShift != 0 || realignRouteInfo.DownStreamPortion.ToMeasureShift != 0)) ||
                    (realignRouteInfo.RealignedPortion != null && (realignRouteInfo.RealignedPortion.FromMeasureShift != 0 || realignRouteInfo.RealignedPortion.ToMeasureShift != 0)))
                eventTablePointsShifted = true;

            double realignedFactor = realignRouteInfo.RealignedPortion.GetFactor();

            // An event starting at the old realigned start moves by the upstream from shift.
            // Example: from 40 and a shift of 5 give 45. A NaN shift leaves the start alone.
            if (eventFromIsOldmeasureFrom) // E-1, E2 & E3
            {
                if (realignRouteInfo.UpStreamPortion != null && !Double.IsNaN(realignRouteInfo.UpStreamPortion.FromMeasureShift))
                    newFromMeasure = originalRecord.FromMeasure + realignRouteInfo.UpStreamPortion.FromMeasureShift;
            }

            if (isGappedEvent)
            {
                // In gap mode, a start past the new realigned end plus the gap offset belongs to
                // no gap here, so no range is made for this gap.
                if (!originalEventCoveringOldRealigned && newFromMeasure > realignRouteInfo.RealignedPortion.NewToMeasure + 
                    realignRouteInfo.GapCalibrationOffset) // E-3j
                {
                    createNewEvent = false;
                    return eventTablePointsShifted;
                }

                // In gap mode, a start on the new downstream portion that lines up with a previous
                // gap group's edge makes no range. Only the to measure is shifted.
                if (!originalEventCoveringOldRealigned && newFromMeasure >= realignRouteInfo.DownStreamPortion.NewFromMeasure &&
                    (straightFromToGap != null || currentFromToGap != null))
                {
                    createNewEvent = false;
                    newToMeasure = originalRecord.ToMeasure + realignRouteInfo.DownStreamPortion.FromMeasureShift;
                    return eventTablePointsShifted;
                }
            }

            // An event starting at the old realigned end is handled here and returns from this
            // block whenever the realigned and downstream portions exist and the realigned to
            // shift is a number.
            if (eventFromIsOldmeasureTo) // R-5 & R-6
            {
                if (realignRouteInfo.RealignedPortion != null && realignRouteInfo.DownStreamPortion != null && !Double.IsNaN(realignRouteInfo.RealignedPortion.ToMeasureShift))
                {
                    // The end first moves by the downstream to shift. Example: to 80 and a shift
                    // of 20 give 100.
                    newToMeasure = originalRecord.ToMeasure + realignRouteInfo.DownStreamPortion.ToMeasureShift;

                    // No previous gaps, or no gap group starting at the event start: the event is
                    // moved as a downstream event and no new range is made.
                    if (realignRouteInfo.PreviousGappedGroupsMeasures.Count == 0 || currentFromToGap == null)
                    {
                        createNewEvent = false;

                        // Shifting-off gap calibration with downstream calibration moves the start
                        // by the downstream from shift. Otherwise the start is scaled from the
                        // downstream portion and placed after the new realigned end.
                        if (realignRouteInfo.GapCalibrationType == GapCalibrationType.ShiftingOff && realignRouteInfo.IsPerformDownstreamCalibration) // R-5
                            newFromMeasure = originalRecord.FromMeasure + _downstreamPortion.FromMeasureShift; // When calculate downstream calibrate gaps, new formula will be used even if commandeering the whole preceeding section
                        else
                            newFromMeasure = (originalRecord.FromMeasure - _downstreamPortion.OldFromMeasure) * downStreamFactor +
                                           realignRouteInfo.RealignedPortion.NewToMeasure + realignRouteInfo.RealignedPortion.FromMeasureShift;

                        // If downstream calibration is off, then the downstream gap will take the same weight of the realigned portion 
                        if (!realignRouteInfo.IsPerformDownstreamCalibration)
                        {
                            // Without downstream calibration, the start is pinned to the new
                            // realigned end. An end past LastM moves by the realigned to shift,
                            // and other ends are scaled from the old realigned end.
                            newFromMeasure = realignRouteInfo.RealignedPortion.NewToMeasure;

                            if (originalRecord.ToMeasure > LastM)
                                newToMeasure = LastM + realignRouteInfo.RealignedPortion.ToMeasureShift;
                            else
                                newToMeasure = (originalRecord.ToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) * downStreamFactor +
                                           realignRouteInfo.RealignedPortion.NewToMeasure;
                        }

                        return eventTablePointsShifted;
                    }

                    // In gap mode, a gap ending at or before the new realigned end holds no part
                    // of an event that starts at the old end.
                    if (isGappedEvent && gappedSegmentToMeasure <= realignRouteInfo.RealignedPortion.NewToMeasure)
                    {
                        createNewEvent = false;
                        return eventTablePointsShifted;
                    }

                    // When the last point touches, a gap extending past the new realigned end
                    // keeps the gap extent set at the start.
                    if (isGappedEvent && realignRouteInfo.IsLastPointTouches && gappedSegmentToMeasure > realignRouteInfo.RealignedPortion.NewToMeasure)
                    {
                        return eventTablePointsShifted;
                    }

                    // Same start rule as above, applied when a gap group starts at the event
                    // start.
                    if (realignRouteInfo.GapCalibrationType == GapCalibrationType.ShiftingOff && realignRouteInfo.IsPerformDownstreamCalibration)
                        newFromMeasure = originalRecord.FromMeasure + _downstreamPortion.FromMeasureShift;
                    else
                        newFromMeasure = (originalRecord.FromMeasure - _downstreamPortion.OldFromMeasure) * downStreamFactor +
                                   realignRouteInfo.RealignedPortion.NewToMeasure + realignRouteInfo.RealignedPortion.FromMeasureShift;

                    // The start lies at the old realigned end within the gap offset plus the
                    // tolerance. Example: offset 2, tolerance 0.001 and old to 50 accept starts
                    // from 47.999 to 52.001.
                    if (GenericUtils.IsWithinTolerance(realignRouteInfo.RealignedPortion.OldToMeasure, originalRecord.FromMeasure, realignRouteInfo.GapCalibrationOffset + Context.MTolerance))  // E-6 or E-7
                    {
                        // When only the last point touches and a gap group meets the start, the
                        // start snaps to the new realigned from measure. With a free-standing last
                        // point it snaps to the new downstream from measure.
                        if (!realignRouteInfo.IsFirstPointTouches && realignRouteInfo.IsLastPointTouches && fromToGap != null)
                        {
                            newFromMeasure = realignRouteInfo.RealignedPortion.NewFromMeasure;
                        }
                        else if (eventFromIsOldmeasureTo && !realignRouteInfo.IsLastPointTouches && fromToGap != null)
                            newFromMeasure = _downstreamPortion.NewFromMeasure;
                    }

                    return eventTablePointsShifted;
                }
            }

            // An event ending at the old realigned start is handled here when the upstream portion
            // exists and its to shift is a number.
            if (eventToIsOldmeasureFrom)
            {
                if (realignRouteInfo.UpStreamPortion != null && !Double.IsNaN(realignRouteInfo.UpStreamPortion.ToMeasureShift))
                {
                    // Without a matching gap group, the event is shifted as an upstream event by
                    // the upstream shifts, and a NaN from shift leaves the start alone. No new
                    // range is made.
                    if (realignRouteInfo.PreviousGappedGroupsMeasures.Count == 0 || straightFromToGap == null)
                    {
                        createNewEvent = false;
                        newFromMeasure = Double.IsNaN(realignRouteInfo.UpStreamPortion.FromMeasureShift) ? originalRecord.FromMeasure : 
                            originalRecord.FromMeasure + realignRouteInfo.UpStreamPortion.FromMeasureShift;
                        newToMeasure = originalRecord.ToMeasure + realignRouteInfo.UpStreamPortion.ToMeasureShift;
                        return eventTablePointsShifted;
                    }

                    // In gap mode with the last point touching, a gap reaching the new realigned
                    // end holds no range for an event that ends upstream.
                    if (isGappedEvent && realignRouteInfo.IsLastPointTouches && gappedSegmentToMeasure >= realignRouteInfo.RealignedPortion.NewToMeasure)
                    {
                        createNewEvent = false;
                        return eventTablePointsShifted;
                    }

                    // A gap starting before the new realigned start, with the first point
                    // touching, keeps its end. Its start moves by the upstream from shift.
                    if (isGappedEvent && realignRouteInfo.IsFirstPointTouches && gappedSegmentFromMeasure < realignRouteInfo.RealignedPortion.NewFromMeasure)
                    {
                        newFromMeasure = originalRecord.FromMeasure + realignRouteInfo.UpStreamPortion.FromMeasureShift;
                        return eventTablePointsShifted;
                    }

                    // A gap lying inside the new realigned stretch keeps the gap extent set at the
                    // start.
                    if (isGappedEvent && (gappedSegmentFromMeasure >= realignRouteInfo.RealignedPortion.NewFromMeasure && gappedSegmentToMeasure <= realignRouteInfo.RealignedPortion.NewToMeasure))
                    {
                        return eventTablePointsShifted;
                    }

                    // Otherwise the event now ends where the new upstream portion ends.
                    newToMeasure = realignRouteInfo.UpStreamPortion.NewToMeasure;

                    // An end near the new realigned start, within the gap offset plus the
                    // tolerance, also moves the start by the upstream from shift.
                    if (GenericUtils.IsWithinTolerance(realignRouteInfo.RealignedPortion.NewFromMeasure, originalRecord.ToMeasure, realignRouteInfo.GapCalibrationOffset + Context.MTolerance)) // E-8 
                    {
                        newFromMeasure = originalRecord.FromMeasure + realignRouteInfo.UpStreamPortion.FromMeasureShift;

                        // This condition holds whenever the first point touches, whatever the last
                        // point does. The end extends to the new realigned end only when a
                        // previous gap group ends at the old realigned start.
                        if (realignRouteInfo.IsFirstPointTouches && realignRouteInfo.IsLastPointTouches 
                            || realignRouteInfo.IsFirstPointTouches && !realignRouteInfo.IsLastPointTouches)
                        {
                            if (gappedRealignedPiece != null && newFromMeasure <= realignRouteInfo.RealignedPortion.NewToMeasure)
                                newToMeasure = realignRouteInfo.RealignedPortion.NewToMeasure;
                        }
                    }
                }
            }

            // An end at the old realigned end, or at a gap end treated as such, becomes the new
            // realigned end, unless the end also matched the old start.
            if (eventToIsOldmeasureTo && !eventToIsOldmeasureFrom)
                newToMeasure = realignRouteInfo.RealignedPortion.NewToMeasure;

            // Parse for overlaps that covers the realigned, gapped or not gapped portion but just partly the complete stretch of the event measure range. At this point there are no standalone
            // event sections left above or belowe the realigned section.
            // Treatment of the stand alone event sections happened before.
            if (originalEventCoveringOldRealigned) // E-4
            {
                // E-4: the end is scaled from the old realigned end by the downstream factor.
                // Example: to 80, old to 60, new to 75 and factor 1 give 95.
                newToMeasure = (originalRecord.ToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) * downStreamFactor +
                    realignRouteInfo.RealignedPortion.NewToMeasure;

                // In gap mode the start never moves upstream of the original start. With
                // downstream calibration the end moves by the downstream to shift, and except on
                // the last gap it is clipped to the gap end.
                if (isGappedEvent)
                {
                    if (newFromMeasure < originalRecord.FromMeasure)
                        newFromMeasure = originalRecord.FromMeasure;
                    if (realignRouteInfo.IsPerformDownstreamCalibration)
                        newToMeasure = originalRecord.ToMeasure + _downstreamPortion.ToMeasureShift;
                    if (newToMeasure > gappedSegmentToMeasure && !lastGap)
                    {
                        newToMeasure = gappedSegmentToMeasure;
                    }
                }

                eventTablePointsShifted = true;
            }
            else if (originalEventPassOnRealigned)
            {
                // When in realigned section, the realigned will be treated as the only section in all the event measure range.

                newFromMeasure = (originalRecord.FromMeasure - realignRouteInfo.RealignedPortion.OldFromMeasure) *
                    realignedFactor + realignRouteInfo.RealignedPortion.NewFromMeasure;
                // Both ends are scaled by the realigned factor, the start from the old start and
                // the end from the old end. Example: event 45–55, stretch old 40–60 and new 40–80,
                // factor 2 give from 50 and to 70.
                newToMeasure = (originalRecord.ToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) *
                    realignedFactor + realignRouteInfo.RealignedPortion.NewToMeasure;

                // With several previous gap groups, a start at a later group's start first has the
                // gap before it removed. Example: groups [40,45] and [48,60] and an event from 48
                // give a gap of 3, so 48 − 3 − 40 = 5 before scaling.
                if (realignRouteInfo.PreviousGappedGroupsMeasures.Count > 1)
                {
                    int currentGap = 0;
                    foreach (List<double> fromTos in realignRouteInfo.PreviousGappedGroupsMeasures)
                    {
                        if (originalRecord.FromMeasure == fromTos[0] && currentGap > 0)
                        {
                            double previousGap = fromTos[0] - realignRouteInfo.PreviousGappedGroupsMeasures[currentGap - 1][1];
                            newFromMeasure = (originalRecord.FromMeasure - previousGap - realignRouteInfo.RealignedPortion.OldFromMeasure) *
                                realignedFactor + realignRouteInfo.RealignedPortion.NewFromMeasure;
                            break;
                        }
                        currentGap++;
                    }
                }

                // A mapped range that misses the gap entirely makes no range. Otherwise it is
                // clipped to the gap, and the last gap keeps its end.
                if (isGappedEvent)
                {
                    if (newToMeasure < gappedSegmentFromMeasure || newFromMeasure > gappedSegmentToMeasure)
                    {
                        createNewEvent = false;
                    }
                    else
                    {
                        if (newFromMeasure < gappedSegmentFromMeasure)
                            newFromMeasure = gappedSegmentFromMeasure;
                        if (newToMeasure > gappedSegmentToMeasure && !lastGap)
                        {
                            newToMeasure = gappedSegmentToMeasure;
                        }
                    }
                }

                eventTablePointsShifted = true;
            }
            else
            {
                // Only the end lies in the old stretch, and it is rescaled unless calibrate
                // behavior is retires with a changed downstream portion. The start keeps its
                // earlier value.
                if (toMeasurePassesRealignedOld && (calibrateBehavior != EventBehaviorType.EventRetires || _downstreamPortion.NewFromMeasure ==
                    _downstreamPortion.OldFromMeasure && _downstreamPortion.OldToMeasure == _downstreamPortion.NewToMeasure))
                {
                    newToMeasure = (originalRecord.ToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) *
                        realignedFactor + realignRouteInfo.RealignedPortion.NewToMeasure;
                    if (isGappedEvent)
                    {
                        // In gap mode a start before the old realigned start falls back to the
                        // event's own start. A range ending before the gap makes no range, and a
                        // longer one is clipped to the gap end.
                        if (newFromMeasure < realignRouteInfo.RealignedPortion.OldFromMeasure)
                            newFromMeasure = originalRecord.FromMeasure;
                        if (newToMeasure < gappedSegmentFromMeasure)
                        {
                            createNewEvent = false;
                        }
                        else if (newToMeasure > gappedSegmentToMeasure)
                        {
                            newToMeasure = gappedSegmentToMeasure;
                        }
                    }

                    eventTablePointsShifted = true;
                }
                else if (fromMeasurePassesRealignedOld && (calibrateBehavior != EventBehaviorType.EventRetires || realignRouteInfo.UpStreamPortion.NewFromMeasure ==
                    realignRouteInfo.UpStreamPortion.OldFromMeasure && realignRouteInfo.UpStreamPortion.OldToMeasure == realignRouteInfo.UpStreamPortion.NewToMeasure))
                {
                    // Only the start lies in the old stretch, and it is rescaled by the realigned
                    // factor unless calibrate behavior is retires with a changed upstream portion.
                    // Gap groups are removed as in the case above.
                    newFromMeasure = (originalRecord.FromMeasure - realignRouteInfo.RealignedPortion.OldFromMeasure) *
                        realignedFactor + realignRouteInfo.RealignedPortion.NewFromMeasure;

                    if (realignRouteInfo.PreviousGappedGroupsMeasures.Count > 1)
                    {
                        int currentGap = 0;
                        foreach (List<double> fromTos in realignRouteInfo.PreviousGappedGroupsMeasures)
                        {
                            if (originalRecord.FromMeasure == fromTos[0] && currentGap > 0)
                            {
                                double previousGap = fromTos[0] - realignRouteInfo.PreviousGappedGroupsMeasures[currentGap - 1][1];
                                newFromMeasure = (originalRecord.FromMeasure - previousGap - realignRouteInfo.RealignedPortion.OldFromMeasure) *
                                    realignedFactor + realignRouteInfo.RealignedPortion.NewFromMeasure;
                                break;
                            }
                            currentGap++;
                        }
                    }

                    double adjustedMeasure = originalRecord.ToMeasure;
                    if (isPreviousDownstreamPortionValid)
                    {
                        // The end outside the stretch goes through the downstream mapping when it
                        // lies before the downstream old end or at or past LastM. Without a valid
                        // downstream portion, an end past LastM grows by the change in realigned
                        // length.
                        if (adjustedMeasure < _downstreamPortion.OldToMeasure ||
                            adjustedMeasure >= LastM)
                        {
                            adjustedMeasure = (adjustedMeasure - _downstreamPortion.OldFromMeasure) *
                                downStreamFactor + _downstreamPortion.NewFromMeasure;
                        }
                    }
                    else
                    {
                        if (adjustedMeasure > LastM &&
                            realignRouteInfo.RealignedPortion.IsValid())
                            adjustedMeasure += realignRouteInfo.RealignedPortion.NewToMeasure -
                                realignRouteInfo.RealignedPortion.NewFromMeasure - (realignRouteInfo.RealignedPortion.OldToMeasure -
                                realignRouteInfo.RealignedPortion.OldFromMeasure);
                    }
                    // The mapped end is used only when it lies past the new realigned end by more
                    // than the tolerance. Otherwise the end keeps its earlier value.
                    if (adjustedMeasure - realignRouteInfo.RealignedPortion.NewToMeasure > Context.MTolerance)
                        newToMeasure = adjustedMeasure;

                    if (isGappedEvent)
                    {

                        if (newFromMeasure > gappedSegmentToMeasure)
                        {
                            createNewEvent = false;
                        }
                        else
                        {
                            if (newFromMeasure < gappedSegmentFromMeasure)
                                newFromMeasure = gappedSegmentFromMeasure;
                            if (newToMeasure > gappedSegmentToMeasure && !lastGap)
                            {
                                newToMeasure = gappedSegmentToMeasure;
                            }
                        }
                    }

                    eventTablePointsShifted = true;
                }
                else if (originalEventBetweenOldCoordinates) // Upper portion
                {
                    // The event lies downstream of the old stretch but starts before the new
                    // realigned end, so it overlaps the grown stretch or a gap.
                    if (originalRecord.FromMeasure < realignRouteInfo.RealignedPortion.NewToMeasure)
                    {
                        // Event is split between gap and unchanged section
                        if (isPreviousDownstreamPortionValid)
                        {
                            // With a valid downstream portion, shifting-off or adding-increment
                            // calibration plus downstream calibration shifts the start directly.
                            // Any other combination scales it from the downstream portion's old
                            // start past the new realigned end.
                            if (realignRouteInfo.GapCalibrationType == GapCalibrationType.ShiftingOff || realignRouteInfo.GapCalibrationType == GapCalibrationType.AddingIncrement)
                            {
                                // In case the calibrate downstream is checked, the event at the downstream portion will be shifted
                                // according to its own realigned measures in shifting off mode or from its upstream gap measures
                                // plus the older ones between the gap in adding increment mode.
                                if (realignRouteInfo.IsPerformDownstreamCalibration)
                                    newFromMeasure = originalRecord.FromMeasure + _downstreamPortion.FromMeasureShift;
                                else
                                    newFromMeasure = (originalRecord.FromMeasure - _downstreamPortion.OldFromMeasure) * downStreamFactor +
                                        realignRouteInfo.RealignedPortion.NewToMeasure + realignRouteInfo.RealignedPortion.FromMeasureShift;
                            }
                            else
                                newFromMeasure = (originalRecord.FromMeasure - _downstreamPortion.OldFromMeasure) * downStreamFactor +
                                    realignRouteInfo.RealignedPortion.NewToMeasure + realignRouteInfo.RealignedPortion.FromMeasureShift;

                            // With downstream calibration, shifting-off shifts the end directly
                            // and other modes scale it from the downstream ends. Without it, the
                            // end moves by the downstream to shift.
                            if (realignRouteInfo.IsPerformDownstreamCalibration)
                            {
                                if (realignRouteInfo.GapCalibrationType == GapCalibrationType.ShiftingOff)
                                    newToMeasure = originalRecord.ToMeasure + _downstreamPortion.ToMeasureShift;
                                else
                                    newToMeasure = (originalRecord.ToMeasure - _downstreamPortion.OldToMeasure) * downStreamFactor +
                                                    _downstreamPortion.NewToMeasure;
                            }
                            else
                            {
                                newToMeasure = originalRecord.ToMeasure + _downstreamPortion.ToMeasureShift;
                            }
                        }
                        else{
                            // Without a valid downstream portion, shifting-off moves the start by
                            // the realigned to shift. Other modes add the change of the realigned
                            // end, times the factor, to the original start.
                            if (realignRouteInfo.GapCalibrationType == GapCalibrationType.ShiftingOff)
                            {
                                newFromMeasure = newFromMeasure + realignRouteInfo.RealignedPortion.ToMeasureShift;
                            }
                            else
                            {
                                newFromMeasure = (realignRouteInfo.RealignedPortion.NewToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) * downStreamFactor +
                                    originalRecord.FromMeasure;
                            }

                            // Both branches move the end by the realigned end's change times the
                            // downstream factor. Example: old to 60, new to 75, factor 1 and an
                            // event end of 90 give 105.
                            if (realignRouteInfo.IsPerformDownstreamCalibration)
                            {
                                newToMeasure = (realignRouteInfo.RealignedPortion.NewToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) * downStreamFactor +
                                    originalRecord.ToMeasure;
                            }
                            else
                            {
                                newToMeasure = (originalRecord.ToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) * downStreamFactor +
                                    realignRouteInfo.RealignedPortion.NewToMeasure;
                            }
                        }
                    }
                    else
                    {
                        // Event starts and ends after realigned portion
                        newFromMeasure = realignRouteInfo.DownStreamPortion != null ? originalRecord.FromMeasure + realignRouteInfo.DownStreamPortion.ToMeasureShift : originalRecord.FromMeasure;
                        // An event starting past the new realigned end moves by the downstream to
                        // shift, or stays put when there is no downstream portion.
                        newToMeasure = realignRouteInfo.DownStreamPortion != null ? originalRecord.ToMeasure + realignRouteInfo.DownStreamPortion.ToMeasureShift : originalRecord.ToMeasure;

                        // Without downstream calibration, ends before LastM are rescaled instead:
                        // the start from the downstream portion and the end from the realigned
                        // end.
                        if (!realignRouteInfo.IsPerformDownstreamCalibration)
                        {
                            if (originalRecord.FromMeasure < LastM && _downstreamPortion != null)
                                newFromMeasure = (originalRecord.FromMeasure - _downstreamPortion.OldFromMeasure) * downStreamFactor + 
                                    _downstreamPortion.NewFromMeasure;

                            if (originalRecord.ToMeasure < LastM)
                                newToMeasure = (originalRecord.ToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) * downStreamFactor + 
                                    realignRouteInfo.RealignedPortion.NewToMeasure;
                        }
                    }
                    if (isGappedEvent)
                    {
                        // Gap mode sets the end according to the gap calibration type and
                        // downstream calibration, then clips to the gap. Shifting-off uses a
                        // downstream factor that includes the gap offset.
                        if (realignRouteInfo.GapCalibrationType == GapCalibrationType.ShiftingOff)
                        {
                            downStreamFactor = _downstreamPortion.GetFactorWithCalibration(realignRouteInfo.GapCalibrationOffset);
                            newToMeasure = (originalRecord.ToMeasure - realignRouteInfo.RealignedPortion.OldToMeasure) * downStreamFactor + realignRouteInfo.RealignedPortion.NewToMeasure;
                        }
                        else if (realignRouteInfo.GapCalibrationType == GapCalibrationType.AddingIncrement ||
                            realignRouteInfo.GapCalibrationType == GapCalibrationType.AddingEuclideanDistance)
                        {
                            newToMeasure = originalRecord.ToMeasure + _downstreamPortion.ToMeasureShift;
                        }

                        // With downstream calibration the end moves by the realigned to shift.
                        // Without it, the end keeps its original measure.
                        if (realignRouteInfo.IsPerformDownstreamCalibration)
                        {
                            newToMeasure = originalRecord.ToMeasure + realignRouteInfo.RealignedPortion.ToMeasureShift;
                        }
                        else
                        {
                            newToMeasure = originalRecord.ToMeasure;
                        }

                        // Clip to the gap's start. The end is clipped only when this is not the
                        // last gap, which lets the last range run past the gap.
                        if (newFromMeasure < gappedSegmentFromMeasure)
                            newFromMeasure = gappedSegmentFromMeasure;

                        if (newToMeasure > gappedSegmentToMeasure && !lastGap)
                        {
                            newToMeasure = gappedSegmentToMeasure;  
                        }
                    }

                    eventTablePointsShifted = true;
                }
            }

            // Without downstream calibration, measures are capped at the route's shifted last
            // measure. The downstream shifts are used when the downstream portion exists and both
            // are numbers, otherwise the realigned to-shift. This stops events running past the
            // new route end.
            if (!realignRouteInfo.IsPerformDownstreamCalibration)
            {
                if (realignRouteInfo.DownStreamPortion != null &&
                    !Double.IsNaN(realignRouteInfo.DownStreamPortion.FromMeasureShift) && 
                    !Double.IsNaN(realignRouteInfo.DownStreamPortion.ToMeasureShift))
                {
                    // Example: LastM 100 and a downstream from shift of 15 cap the start at 115.
                    if (newFromMeasure > LastM + realignRouteInfo.DownStreamPortion.FromMeasureShift)
                        newFromMeasure = LastM + realignRouteInfo.DownStreamPortion.FromMeasureShift;

                    if (newToMeasure > LastM + realignRouteInfo.DownStreamPortion.ToMeasureShift)
                        newToMeasure = LastM + realignRouteInfo.DownStreamPortion.ToMeasureShift;
                }
                else
                {
                    if (newFromMeasure > LastM + realignRouteInfo.RealignedPortion.ToMeasureShift)
                        newFromMeasure = LastM + realignRouteInfo.RealignedPortion.ToMeasureShift;

                    if (newToMeasure > LastM + realignRouteInfo.RealignedPortion.ToMeasureShift)
                        newToMeasure = LastM + realignRouteInfo.RealignedPortion.ToMeasureShift;
                }
            }

            return eventTablePointsShifted;
        }

        /// <summary>
        /// True when either end lies within the old realigned stretch, using the same tolerance
        /// bounds as the pass checks in HandleCoverForEvent.
        /// </summary>
        private bool IsOriginalEventInsideOfRealignedPortion(EventRecord originalRecord, RealignRouteInfo realignRouteInfo)
        {
            // Is there a complete coincidence?
            bool fromMeasurePassesRealignedOld = originalRecord.FromMeasure > realignRouteInfo.RealignedPortion.OldFromMeasure - Context.MTolerance &&
                originalRecord.FromMeasure < realignRouteInfo.RealignedPortion.OldToMeasure - Context.MTolerance;
            bool toMeasurePassesRealignedOld = originalRecord.ToMeasure > realignRouteInfo.RealignedPortion.OldFromMeasure + Context.MTolerance &&
                originalRecord.ToMeasure < realignRouteInfo.RealignedPortion.OldToMeasure + Context.MTolerance;

            // The non-short-circuit or gives the same result as || here, because both operands are
            // plain booleans already computed.
            return fromMeasurePassesRealignedOld | toMeasurePassesRealignedOld;
        }

        /// <summary>
        /// Tells whether the event ends at the end of a previous gap group that is different from
        /// the leftover group starting at the old realigned end.
        /// </summary>
        private bool EventToTouchesEndGap(EventRecord originalRecord, RealignRouteInfo realignRouteInfo)
        {
            // To be true the event has to touch the end of a gap and not overlaps of touches the next unchanged section 

            if (originalRecord.OriginalToMeasure < realignRouteInfo.RealignedPortion.OldFromMeasure &&
                !GenericUtils.IsWithinTolerance(originalRecord.OriginalToMeasure, realignRouteInfo.RealignedPortion.OldFromMeasure, Context.MTolerance))
                return false;

            // The gap group whose end matches the event end within tolerance, or null.
            List<double> currentFromToGap = realignRouteInfo.PreviousGappedGroupsMeasures.Find(delegate(List<double> FromTos)
            {
                return GenericUtils.IsWithinTolerance(FromTos[1], originalRecord.ToMeasure, Context.MTolerance);
            });

            // The gap group that starts at the old realigned end within tolerance, or null. Such a
            // group can only exist when gaps lie past the realigned stretch.
            List<double> leftoverFromToGap = realignRouteInfo.PreviousGappedGroupsMeasures.Find(delegate(List<double> fromTos)
            {
                return GenericUtils.IsWithinTolerance(fromTos[0], realignRouteInfo.RealignedPortion.OldToMeasure, Context.MTolerance);
            });

            // Both groups must exist and differ in both start and end. An event ending at the
            // leftover group's own end does not count.
            return (currentFromToGap != null && leftoverFromToGap != null && currentFromToGap[0] != leftoverFromToGap[0] && !(currentFromToGap[1] == leftoverFromToGap[1]));
        }

        /// <summary>
        /// Applies the calibrate behavior to a line event over the upstream and downstream portions
        /// whose measures changed. Measure-constant events that are not featurized are left alone.
        /// </summary>
        protected void HandleLineEventInCalibratedPortions(EventRecord originalRecord, ModifiedSegment upstreamPortion,
            ModifiedSegment downstreamPortion, bool selectBeyondLeftBoundary, bool selectBeyondRightBoundary, bool isEventReassigned)
        {
            if (CalibrateBehavior == EventBehaviorType.EventMeasureConstant && !Context.IsFeaturizedEvent)
                return;

            List<ModifiedSegment> affectedSegments = new List<ModifiedSegment>();
            // Only portions whose old and new measures differ are affected. The upstream entry
            // added is the activity's own upstream portion, which is the object Apply passes in.
            if (upstreamPortion != null && upstreamPortion.IsValid())
            {
                if (upstreamPortion.OldFromMeasure != upstreamPortion.NewFromMeasure ||
                    upstreamPortion.OldToMeasure != upstreamPortion.NewToMeasure)
                    affectedSegments.Add(_realignRouteInfo.UpStreamPortion);
            }

            if (downstreamPortion != null && downstreamPortion.IsValid())
            {
                if (downstreamPortion.OldFromMeasure != downstreamPortion.NewFromMeasure ||
                    downstreamPortion.OldToMeasure != downstreamPortion.NewToMeasure)
                {
                    // The downstream portion counts when downstream calibration runs, or when the
                    // event starts before either the new or the old downstream from measure.
                    if (_realignRouteInfo.IsPerformDownstreamCalibration || originalRecord.FromMeasure < downstreamPortion.NewFromMeasure ||
                        originalRecord.FromMeasure < downstreamPortion.OldFromMeasure)
                        affectedSegments.Add(downstreamPortion);
                }
            }

            switch (CalibrateBehavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    if (!Context.IsFeaturizedEvent)
                        break;
                    // A featurized event is time sliced once if it lies in any affected portion.
                    // The loop stops at the first match, so the slice happens once.
                    foreach (ModifiedSegment section in affectedSegments)
                    {
                        if (EventRelocator.IsLineEventInMeasureRange(originalRecord, Edit.RouteId, section.OldFromMeasure,
                            section.OldToMeasure, selectBeyondLeftBoundary, selectBeyondRightBoundary, FirstM, LastM,
                            Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                        {
                            RelocationUtils.TimeSlice(originalRecord, Edit);
                            break;
                        }
                    }
                    break;
                case EventBehaviorType.EventMeasureChanges:
                case EventBehaviorType.EventIsReassigned:
                    // Measure-changes and reassigned preserve the event's location across the
                    // affected portions, with the old realigned measures passed as the excluded
                    // stretch.
                    PreserveLocationForLineEvents(originalRecord, Edit.RouteId, affectedSegments, _realignRouteInfo.RealignedPortion.OldFromMeasure,
                        _realignRouteInfo.RealignedPortion.OldToMeasure, true, false, selectBeyondLeftBoundary, selectBeyondRightBoundary, FirstM, LastM);

                    // Only a reassigned event also updates the records produced for this Apply
                    // call, which NewEvents holds.
                    if (!isEventReassigned) break;

                    foreach (EventRecord evtRec in NewEvents)
                    {
                        PreserveLocationForLineEvents(evtRec, Edit.RouteId, affectedSegments, _realignRouteInfo.RealignedPortion.OldFromMeasure,
                            _realignRouteInfo.RealignedPortion.OldToMeasure, false, false, selectBeyondLeftBoundary, selectBeyondRightBoundary, FirstM, LastM);
                    }
                    break;
                case EventBehaviorType.EventRetires:
                    // Retires and cover both retire the event on its first affected portion that
                    // contains it. Events in no changed portion keep their measures.
                    foreach (ModifiedSegment section in affectedSegments)
                    {
                        if (EventRelocator.IsLineEventInMeasureRange(originalRecord, Edit.RouteId, section.OldFromMeasure, section.OldToMeasure,
                            selectBeyondLeftBoundary, selectBeyondRightBoundary, FirstM, LastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                        {
                            RelocationUtils.SetRetireDate(originalRecord, Edit.FromDate);
                            break;
                        }
                    }
                    break;
                case EventBehaviorType.EventCover:
                    foreach (ModifiedSegment section in affectedSegments)
                    {
                        if (EventRelocator.IsLineEventInMeasureRange(originalRecord, Edit.RouteId, section.OldFromMeasure, section.OldToMeasure,
                            selectBeyondLeftBoundary, selectBeyondRightBoundary, FirstM, LastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                        {
                            RelocationUtils.SetRetireDate(originalRecord, Edit.FromDate);
                            break;
                        }
                    }
                    break;
                // Referent- and measure-honoring behaviors leave the record unchanged here.
                case EventBehaviorType.HonorReferentLocation:
                case EventBehaviorType.HonorRouteMeasure:
                    break;
            }
        }

        /// <summary>
        /// ToList returns a new list, so callers can change it without touching the set this
        /// relocator keeps.
        /// </summary>
        [Pure]
        public override IList<string> AffectedRouteIds()
        {
            return _affectedRouteIds.ToList();
        }

        /// <summary>
        /// A record applies when its date span overlaps the edit's span and its route is in the
        /// affected set. The set is empty when the activity was not realign information.
        /// </summary>
        [Pure]
        public override bool AppliesTo(EventRecord record)
        {
            return GenericUtils.TimeSpansOverlap(Edit.FromDate, Edit.ToDate, record.FromDate, record.ToDate) && _affectedRouteIds.Contains(record.RouteId);
        }
    }
}
