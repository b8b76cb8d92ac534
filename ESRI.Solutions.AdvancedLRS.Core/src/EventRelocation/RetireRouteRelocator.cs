/*
 * Relocates one event record at a time when a route, or a measure range of it, is retired. Apply
 * clears the per-record NewEvents list and runs ApplyRetireBehavior. That method first applies the
 * retire behavior, which can time-slice, snap onto overlapping routes, split or retire the record.
 * When downstream calibration is on, it then shifts or translates events lying after the retired
 * range. Each copy made through Copy is added to NewEvents, so the calibration pass and the
 * duplicate checks in SnapLineEvent also reach pieces created earlier for the same record. The
 * downstream segment and the normalized overlapped portions are prepared once in the constructor
 * and shared by every record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    /// <summary>
    /// Handles relocation of events in a route being retired.
    /// </summary>
    internal class RetireRouteRelocator : EventRelocator
    {
        /// <summary>
        /// Retire details taken from the edit's activity; null when that activity is not a
        /// RetireRouteInfo, and RequiresProcessing then reports false.
        /// </summary>
        private RetireRouteInfo _retireRouteInfo;
        /// <summary>
        /// Downstream portion whose measures are recalibrated; the constructor may replace it with
        /// a segment re-anchored at the route's last measure, and that segment is used for every
        /// record.
        /// </summary>
        private ModifiedSegment _downstreamSegment;
        protected static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is set while handling the event. Usually it is just one event but during the retire of
        /// routes with multiple overlapping routes, it will have all records that are generated.
        /// </summary>
        protected List<EventRecord> NewEvents = new List<EventRecord>();

        /// <summary>
        /// Caches the retire info and its downstream portion, re-anchors the downstream segment
        /// when its old end differs from LastM, and normalizes the overlapped portions once for all
        /// records.
        /// </summary>
        public RetireRouteRelocator(EventRelocationContext context, EditLog edit, EventBehaviorType retireBehavior, EventBehaviorType calibrateBehavior)
            : base(context, edit, retireBehavior, calibrateBehavior)
        {
            _retireRouteInfo = edit.RouteEditModel.RouteEditActivity as RetireRouteInfo;
            _downstreamSegment = _retireRouteInfo != null ? _retireRouteInfo.DownStreamPortion : null;

            // special case when the from measures are different
            // downstream segment is being counted too soon
            // when downstream segment is used, the measures of the upwstream segment are changing so this should be doing another iteration of the for loop on every event.
            // So - make a new modified segment that represents the downstream segment for the measures that the function is expecting.
            // Make sure to set the old and new to as expected by the function.
            if (_retireRouteInfo != null && _retireRouteInfo.IsPerformDownstreamCalibration &&
                _downstreamSegment != null && _downstreamSegment.IsValid() &&
                !GenericUtils.IsWithinTolerance(LastM, _downstreamSegment.OldToMeasure, context.MTolerance))
            {
                 // The object initializer runs before the assignment, so _downstreamSegment on the
                 // right still reads the original portion. The shift OldTo - NewTo is kept while
                 // the end moves to LastM: with OldTo 80, NewTo 70 and LastM 100, the new segment
                 // has OldTo 100 and NewTo 90.
                 _downstreamSegment = new ModifiedSegment(_retireRouteInfo.DownStreamPortion)
                            {
                                NewToMeasure = LastM - (_downstreamSegment.OldToMeasure - _downstreamSegment.NewToMeasure),
                                OldToMeasure = LastM
                            };
            }
            // Normalized here with the measure tolerance, before any record reaches SnapPointEvent
            // or SnapLineEvent, which both read this same list.
            if (_retireRouteInfo != null) OverlappedPortion.Normalize(_retireRouteInfo.OverlappedPortions, context.MTolerance);
        }

        public override bool RequiresProcessing()
        {
            // True when there is retire info and either events are featurized, the retire behavior
            // is not constant, or downstream calibration is on with a non-constant calibrate
            // behavior; && binds tighter than ||, so the calibration flag only qualifies the last
            // clause.
            return _retireRouteInfo != null && 
                (Context.IsFeaturizedEvent || Behavior != EventBehaviorType.EventMeasureConstant || 
                    CalibrateBehavior != EventBehaviorType.EventMeasureConstant && _retireRouteInfo.IsPerformDownstreamCalibration);
        }

        /// <summary>
        /// Collects the statistics of this relocator. This will be used by the logger to write the post-process logs.
        /// </summary>
        /// <param name="evt"></param>
        public override void CollectStatistics(EventRecord evt)
        {
        }

        /// <summary>
        /// Processes a route's events for Route.ModeRetire
        /// </summary>
        /// <param name="record"></param>
        /// <param name="routeFeatures"></param>
        public override void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null)
        {
            // Reset per record so the calibration loops and the duplicate checks only see copies
            // made for the current record.
            NewEvents.Clear();
            // The downstream segment passed here is the one prepared in the constructor, not
            // necessarily the raw DownStreamPortion from the retire info.
            ApplyRetireBehavior(record, _retireRouteInfo.RetiredPortion, _retireRouteInfo.IsPerformDownstreamCalibration, _retireRouteInfo.IsUseWholeRoute, _downstreamSegment, _retireRouteInfo.OverlappedPortions);
        }

        /// <summary>
        /// Works in two phases on the same record: the retire behavior decides whether it is
        /// time-sliced, snapped, split or retired; then, with downstream calibration, the record
        /// and, for line events, the copies in NewEvents are adjusted for the shifted measures.
        /// </summary>
        protected void ApplyRetireBehavior(EventRecord record, ModifiedSegment retiredPortion, bool isPerformDownstreamCalibration, bool isUseWholeRoute, ModifiedSegment downstreamSegment, List<OverlappedPortion> overlappedPortions)
        {
            // first split any events if applicable

            if (record.IsPointEvent)
            {
                // point event where the retire portion is not the whole route
                bool isEntireSelectionRange = !GenericUtils.IsWithinTolerance(FirstM, retiredPortion.OldFromMeasure, Context.MTolerance);
                // point event where the retire route extends the whole selection range
                bool isEntireSelectionRangeEnd = !GenericUtils.IsWithinTolerance(LastM, retiredPortion.OldToMeasure, Context.MTolerance);

                // The two endpoint flags are true when the retired range starts after FirstM or
                // ends before LastM, and fill the slots that HandlePointEventInCalibratedPortion
                // names ignoreLeftEndPoint and ignoreRightEndPoint. isUseWholeRoute fills both
                // before-start and after-end selectors.
                var isWithinMeasureRange = IsPointEventInMeasureRange(record, Edit.RouteId, retiredPortion.OldFromMeasure, retiredPortion.OldToMeasure,
                    FirstM, LastM, isEntireSelectionRange, isEntireSelectionRangeEnd, 
                    isUseWholeRoute, isUseWholeRoute, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance);

                switch (Behavior)
                {
                    case EventBehaviorType.EventMeasureConstant:
                        // Constant measures leave the point where it is; only a featurized point
                        // in the retired range is time-sliced at the edit.
                        if (Context.IsFeaturizedEvent && isWithinMeasureRange)
                            record.TimeSlice(Edit);
                        break;

                    case EventBehaviorType.EventIsReassigned:
                        // SnapPointEvent retires the original itself when any overlapping route
                        // takes the point, so the retire below runs only when no overlapped
                        // portion covers it.
                        if (isWithinMeasureRange &&
                            !SnapPointEvent(record, overlappedPortions, isPerformDownstreamCalibration, isUseWholeRoute))
                        {
                            record.SetRetireDate(Edit.FromDate);
                        }
                        break;

                    case EventBehaviorType.EventMeasureChanges:
                    // A point has no extent to split, so both behaviors simply end a point lying
                    // in the retired range.
                    case EventBehaviorType.EventRetires:
                        if (isWithinMeasureRange)
                        {
                            record.SetRetireDate(Edit.FromDate);
                        }
                        break;
                }

                // calibrate the point event after split
                if (isPerformDownstreamCalibration)
                {
                    // When the retired range ends at the route end and the whole route is not
                    // used, points past LastM move back by the retired length. Otherwise the point
                    // is translated through the downstream segment, selecting beyond both route
                    // ends and ignoring neither endpoint.
                    if (!isUseWholeRoute && GenericUtils.IsWithinTolerance(LastM, retiredPortion.OldToMeasure, Context.MTolerance))
                    {
                        HandlePointEventAfterRoute(record, retiredPortion);
                    }
                    else
                    {
                        HandlePointEventInCalibratedPortion(record, Edit.RouteId, downstreamSegment,
                                    FirstM, LastM, true, true, false, false);
                    }
                    
                }
            }
            else
            {
                // Arguments follow the order used throughout for IsLineEventInMeasureRange: range,
                // left and right beyond-boundary selectors, route first and last measure,
                // operation time, tolerance. Whole-route retires open both selectors.
                var isWithinMeasureRange = IsLineEventInMeasureRange(record, Edit.RouteId, retiredPortion.OldFromMeasure, retiredPortion.OldToMeasure, isUseWholeRoute, 
                    isUseWholeRoute, FirstM, LastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance);

                switch (Behavior)
                {
                    case EventBehaviorType.EventMeasureConstant:
                        if (Context.IsFeaturizedEvent && isWithinMeasureRange)
                            record.TimeSlice(Edit);
                        break;

                    case EventBehaviorType.EventIsReassigned:
                        // The right-hand selector also opens when downstream calibration is on. If
                        // no overlapped portion covers the event, it falls back to the same split
                        // as EventMeasureChanges, keeping copies of the parts outside the retired
                        // range.
                        if (isWithinMeasureRange &&
                            !SnapLineEvent(record, overlappedPortions, retiredPortion.OldFromMeasure, retiredPortion.OldToMeasure, isUseWholeRoute, isUseWholeRoute | isPerformDownstreamCalibration))
                        {
                            // Split the event that occupies the retired event based on retire tool parameters.
                            SplitLineEvent(record, retiredPortion.OldFromMeasure, retiredPortion.OldToMeasure);
                        }
                        break;

                    case EventBehaviorType.EventMeasureChanges:
                        // With the whole route retired there is nothing to keep, so the event is
                        // retired without a range test.
                        if (isUseWholeRoute)
                        {
                            record.SetRetireDate(Edit.FromDate);
                        }
                        else if (isWithinMeasureRange)
                        {
                            SplitLineEvent(record, retiredPortion.OldFromMeasure, retiredPortion.OldToMeasure);
                        }
                        break;

                    case EventBehaviorType.EventRetires:
                        // Unlike the split behaviors, this ends the whole event even if only part
                        // of it lies in the retired range.
                        if (isWithinMeasureRange)
                        {
                            record.SetRetireDate(Edit.FromDate);
                        }
                        break;
                }

                // calibrate the line event after the split
                if (isPerformDownstreamCalibration)
                {
                    // Pieces made by the split above sit in NewEvents and need the same shift as
                    // the record. HandleLineEventAfterRoute never calls Copy, so this loop adds
                    // nothing to the list it walks.
                    if (!isUseWholeRoute && GenericUtils.IsWithinTolerance(LastM, retiredPortion.OldToMeasure, Context.MTolerance))
                    {
                        HandleLineEventAfterRoute(record, retiredPortion);
                        foreach (var iRec in NewEvents)
                        {
                        HandleLineEventAfterRoute(iRec, retiredPortion);
                    }
                    }
                    else
                        HandleLineEventInDownstreamCalibratedPortion(record, Edit.RouteId, retiredPortion, 
                            downstreamSegment, FirstM, LastM);
                }
            }
        }

        #region Route Methods

        /// <summary>
        /// If the overlappedPortions are not empty, going through every element, then snap the point event to the other overlapped route.
        /// </summary>
        /// <returns></returns>
        protected bool SnapPointEvent(EventRecord record, List<OverlappedPortion> overlappedPortions, bool calibrateDownstream, bool useWholeRoute)
        {
            // Stays false when no translation covers the point; on true the original is already
            // retired here.
            var hasOverlappingPortion = false;

            if (overlappedPortions.IsEmpty())
                return hasOverlappingPortion;

            // If there are overlapped portions, go through every individual portion
            // to translate the measures according to where the event is located.
            foreach (var iPortion in overlappedPortions)
            {
                // Process only with valid measure translations
                if (iPortion.MeasureTranslations != null)
                {
                    // Transform measure translations into ModifiedSegments
                    foreach (var iSegment in iPortion.MeasureTranslations)
                    {
                        // A translation is used only if its old range and new from-measure are
                        // defined. The point is tested with no endpoint ignored, and the after-end
                        // selector also opens when downstream calibration is on.
                        if (iSegment != null && !double.IsNaN(iSegment.OldFromMeasure) && !double.IsNaN(iSegment.OldToMeasure) && !double.IsNaN(iSegment.NewFromMeasure) &&
                            IsPointEventInMeasureRange (record, Edit.RouteId, iSegment.OldFromMeasure, iSegment.OldToMeasure, FirstM, LastM, 
                            false, false, useWholeRoute, useWholeRoute | calibrateDownstream,
                                    Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                        {
                            // The copy moves to the overlapping route with a translated measure
                            // and starts at the operation date. break leaves only the inner loop,
                            // so each further portion covering the point can add its own copy.
                            var overlappedEvent = Copy(record);
                            overlappedEvent.RouteId = iPortion.NewRouteId;
                            overlappedEvent.FromMeasure = iSegment.Translate(overlappedEvent.FromMeasure, Context.MTolerance);
                            overlappedEvent.FromDate = GetOperationDate(record);
                            record.SetRetireDate(Edit.FromDate);
                            hasOverlappingPortion = true;
                            break;
                        }
                    }
                }
            }
            return hasOverlappingPortion;
        }

        /// <summary>
        /// Applies CalibrateBehavior to a point inside segmentInfo's old range: translate it to the
        /// calibrated measure, time-slice it, or retire it. Unchanged segments and out-of-range
        /// points are left alone.
        /// </summary>
        protected void HandlePointEventInCalibratedPortion(EventRecord record, String routeId, ModifiedSegment segmentInfo,
                                                             double routeMinM, double routeMaxM, bool processEventsBeforeRouteStart, bool processEventsAfterRouteEnd, bool ignoreLeftEndPoint, bool ignoreRightEndPoint)
        {
            // Nothing to do without a valid segment, or when measures stay constant and the event
            // is not featurized, since there is then no history to slice.
            if (segmentInfo == null || !segmentInfo.IsValid() || 
                CalibrateBehavior == EventBehaviorType.EventMeasureConstant && !Context.IsFeaturizedEvent)
                return;

            // Skip when the measures of the segment are unchanged.
            if (segmentInfo.IsValid() && segmentInfo.OldFromMeasure == segmentInfo.NewFromMeasure && segmentInfo.OldToMeasure == segmentInfo.NewToMeasure)
                return;

            // Skip this event record if it is not in the required portion.
            if (!IsPointEventInMeasureRange(record, routeId, segmentInfo.OldFromMeasure, segmentInfo.OldToMeasure,
                routeMinM, routeMaxM, ignoreLeftEndPoint, ignoreRightEndPoint, processEventsBeforeRouteStart, processEventsAfterRouteEnd,
                Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                return;

            // Since the route direction is reversed,
            // change the value: NewFromMeasure to NewToMeaure, NewToMeasure to NewFromMeasure.
            RelocationUtils.OrderNewFromToMeasures(segmentInfo);

            // The moving behaviors time-slice the record before its FromMeasure is replaced by the
            // value translated through the segment.
            switch(CalibrateBehavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    if (Context.IsFeaturizedEvent)
                        record.TimeSlice(Edit);
                    break;

                case EventBehaviorType.EventMeasureChanges:
                case EventBehaviorType.EventIsReassigned:
                    record.TimeSlice(Edit);
                    record.FromMeasure = segmentInfo.Translate(record.FromMeasure, Context.MTolerance);
                    break;

                case EventBehaviorType.EventRetires:
                    record.SetRetireDate(Edit.FromDate);
                    break;
            }
        }

        /// <summary>
        /// Used when the retired range ends at the route end. A point on the edited route that lies
        /// past LastM by more than the tolerance is moved back by the retired length. Points on
        /// other routes, or at or before that limit, are untouched.
        /// </summary>
        private void HandlePointEventAfterRoute(EventRecord record, ModifiedSegment retiredPortion)
        {
            // Only work for records belong to the same route.
            if (record.RouteId != Edit.RouteId) return;

            // Only events beyond the end of the route are handled.
            if (record.FromMeasure <= LastM + Context.MTolerance) return;

            switch (CalibrateBehavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    if (Context.IsFeaturizedEvent)
                        record.TimeSlice(Edit);
                    break;

                case EventBehaviorType.EventMeasureChanges:
                case EventBehaviorType.EventIsReassigned:
                    {
                        // Split the original record into two.
                        record.TimeSlice(Edit);

                        // Reduce the FromMeasure of the record by the length of the retired portion.
                        double delt = retiredPortion.OldToMeasure - retiredPortion.OldFromMeasure;
                        // With a retired range 80..100 the shift is 20, so a point at 120 becomes
                        // 100.
                        record.FromMeasure = record.FromMeasure - delt;
                        break;
                    }

                case EventBehaviorType.EventRetires:
                    record.SetRetireDate(Edit.FromDate);
                    break;
            }
        }

        // This method retires the overlapping portion.
        // In other methods, we set the dates of original events because there is only one route being edited.
        // But in this retire routes tool, there can be 2 overlapping routes created at a time
        // which means 2 different "to dates" are needed.
        // Therefore, we set dates object that is returned from this method with route edit's from date
        protected bool SnapLineEvent(EventRecord originalRecord, List<OverlappedPortion> overlappedPortions, double mMin, double mMax, bool selectBeyondLeftBoundary, bool selectBeyondRightBoundary, bool isRealignBehaviorCover = false)
        {
            // Stays false when no portion covers the event; when true the original is retired at
            // the end of the method.
            var hasOverlappingPortion = false;

            if (overlappedPortions.IsEmpty())
                return hasOverlappingPortion;

            // Order the overlapped portions in ascending order 
            var oPortions = overlappedPortions.OrderBy(ovp => ovp.OldFromMeasure).ThenBy(ovp => ovp.OldToMeasure).ToList();
            // Sorting by old from and then old to measure, before invalid entries are dropped,
            // makes index 0 the leftmost valid portion and the last index the rightmost. The
            // open-boundary tests below rely on that order.
            oPortions.RemoveAll(ovp => ovp == null || !ovp.IsValid());

            for (int i = 0; i < oPortions.Count; i++)
            {
                OverlappedPortion iPortion = oPortions[i];
                if (IsLineEventInMeasureRange(originalRecord,Edit.RouteId, iPortion.OldFromMeasure, iPortion.OldToMeasure, 
                    selectBeyondLeftBoundary, selectBeyondRightBoundary, FirstM, LastM, 
                    Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                {
                    // segStart and segEnd begin as the retired range mMin..mMax and are opened to
                    // infinity only at the route ends.
                    var segStart = mMin;
                    var segEnd = mMax;

                    // The start opens only when selection may go beyond the left boundary, the
                    // retired range begins at or before FirstM within tolerance, and this is the
                    // first portion.
                    if (!segStart.IsNaNOrInfinity() && selectBeyondLeftBoundary &&
                        !FirstM.IsNaNOrInfinity() && segStart <= FirstM + Context.MTolerance &&
                        // only if this is the first overlapped portion assume we have to retire more
                        i == 0)
                    {
                        segStart = double.NegativeInfinity;
                    }
                    // The end opens in the same way, against LastM and only for the last portion.
                    if (!segEnd.IsNaNOrInfinity() && selectBeyondRightBoundary &&
                        !LastM.IsNaNOrInfinity() && segEnd >= LastM - Context.MTolerance &&
                        // only if this is the last overlapped portion assume we need to retire the remainder
                        i == (oPortions.Count - 1))
                    {
                        segEnd = double.PositiveInfinity;
                    }

                    // Before and after mean the event crosses the portion's start or end; no
                    // crossing is counted at an end opened to infinity, so no leftover piece is
                    // kept there. Overlapped also holds when the event lies inside the portion or
                    // either end is open.
                    bool bHandleBeforeOverlapped = (originalRecord.FromMeasure < iPortion.OldFromMeasure) && (originalRecord.ToMeasure > iPortion.OldFromMeasure) && !double.IsNegativeInfinity(segStart);
                    bool bHandleAfterOverlapped = (originalRecord.ToMeasure > iPortion.OldToMeasure) && (originalRecord.FromMeasure < iPortion.OldToMeasure) && !double.IsPositiveInfinity(segEnd);
                    bool bHandleEventOverlapped = bHandleBeforeOverlapped || bHandleAfterOverlapped ||
                                                  ((originalRecord.FromMeasure >= iPortion.OldFromMeasure) &&
                                                   (originalRecord.ToMeasure <= iPortion.OldToMeasure)) ||
                                                  double.IsNegativeInfinity(segStart) || double.IsPositiveInfinity(segEnd);

                    // bHandleEventOverlapped already includes both crossings, so the else branch
                    // is reached only when the event neither crosses nor lies inside the portion
                    // and neither end is open.
                    if (bHandleBeforeOverlapped || bHandleAfterOverlapped || bHandleEventOverlapped)
                    {
                        // Gaps are the parts of mMin..mMax that this portion does not cover, and
                        // leftover pieces are trimmed so they stop short of them. With a retired
                        // range 20..80 and a portion 40..80, the only gap is 20..40.
                        var gaps = GetGaps(new List<OverlappedPortion> { iPortion }, mMin, mMax);

                        // Handle case where event overlapps original selection on left
                        if (bHandleBeforeOverlapped && !isRealignBehaviorCover)
                        {
                            // With that gap, an event 10..60 gives the left piece 10..40, which
                            // TrimGaps cuts at the gap start to 10..20, the part of the event
                            // before the retired range.
                            var segment = new Segment
                            {
                                FromMeasure = originalRecord.FromMeasure,
                                ToMeasure = iPortion.OldFromMeasure
                            };
                            segment = TrimGaps(gaps, segment, trimLeft: false);
                            // The piece is kept only if it is longer than the tolerance and
                            // NewEvents holds no copy with the same route (case-insensitive),
                            // measures, dates and event id. This stops a piece made for an earlier
                            // portion from being made again.
                            if (segment != null &&
                                !NewEvents.Any(newEvent => newEvent.RouteId.IsEqual(originalRecord.RouteId, StringComparison.OrdinalIgnoreCase) &&
                                                           newEvent.FromMeasure == originalRecord.FromMeasure &&
                                                           newEvent.ToMeasure == segment.ToMeasure &&
                                                           newEvent.FromDate == Edit.RouteEditModel.RouteEditActivity.OperationTime &&
                                                           newEvent.ToDate == originalRecord.ToDate &&
                                                           newEvent.EventId == originalRecord.EventId) &&
                                segment.ToMeasure - originalRecord.FromMeasure > Context.MTolerance)
                            {
                                var evt = Copy(originalRecord);
                                evt.FromDate = GetOperationDate(originalRecord);
                                evt.ToMeasure = segment.ToMeasure;
                                evt.ResetToReferent();
                            }
                        }

                        // Handle case where event overlaps original selection on right
                        if (bHandleAfterOverlapped)
                        {
                            // When calibration retires downstream events, no right-hand piece is
                            // kept; SplitLineEvent skips its right-hand piece under the same
                            // condition.
                            if (CalibrateBehavior != EventBehaviorType.EventRetires ||
                                !Edit.RouteEditModel.RouteEditActivity.IsPerformDownstreamCalibration)
                            {
                                if (!isRealignBehaviorCover)
                                {
                                    var segment = new Segment
                                    {
                                        FromMeasure = iPortion.OldToMeasure,
                                        ToMeasure = originalRecord.ToMeasure
                                    };
                                    // Trimming from the left moves the piece's start to the end of
                                    // the first gap it overlaps, so the piece begins after the
                                    // uncovered part of the retired range.
                                    segment = TrimGaps(gaps, segment, trimLeft: true);
                                    if (segment != null &&
                                        !NewEvents.Any(newEvent => newEvent.RouteId.IsEqual(originalRecord.RouteId, StringComparison.OrdinalIgnoreCase) &&
                                                                   newEvent.FromMeasure == segment.FromMeasure &&
                                                                   newEvent.ToMeasure == originalRecord.ToMeasure &&
                                                                   newEvent.FromDate == Edit.RouteEditModel.RouteEditActivity.OperationTime &&
                                                                   newEvent.ToDate == originalRecord.ToDate &&
                                                                   newEvent.EventId == originalRecord.EventId) &&
                                        originalRecord.ToMeasure - segment.FromMeasure > Context.MTolerance)
                                    {
                                        var evt = Copy(originalRecord);
                                        evt.FromDate = GetOperationDate(originalRecord);
                                        evt.FromMeasure = segment.FromMeasure;
                                        evt.ResetFromReferent();
                                    }
                                }
                            }
                        }

                        // Handle case where event overlaps original selection entirely
                        if (bHandleEventOverlapped)
                        {
                            // Case where the overlapped portion has overwritten the entire remainder of the route
                            // thus don't do anything..
                            if (iPortion.OldToMeasure <= originalRecord.FromMeasure && iPortion.OldToMeasure <= originalRecord.ToMeasure && double.IsPositiveInfinity(segEnd))
                            {
                                // The portion ends at or before the event and the route end is
                                // open, so no copy is made. break ends the portion loop, and the
                                // original is still retired below.
                                hasOverlappingPortion = true;
                                break;
                            }

                            // The part of the event inside the portion moves to the overlapping
                            // route. The copy is clipped to the portion's old bounds whenever the
                            // event crosses them, even at an opened end, and the referent at each
                            // clipped end is reset.
                            var overlappedEvent = Copy(originalRecord);
                            overlappedEvent.RouteId = iPortion.NewRouteId;
                            overlappedEvent.FromDate = GetOperationDate(originalRecord);

                            if (bHandleBeforeOverlapped || originalRecord.FromMeasure < iPortion.OldFromMeasure && originalRecord.ToMeasure > iPortion.OldFromMeasure)
                            {
                                overlappedEvent.FromMeasure = iPortion.OldFromMeasure;
                                overlappedEvent.ResetFromReferent();
                            }

                            if (bHandleAfterOverlapped || originalRecord.ToMeasure > iPortion.OldToMeasure && originalRecord.FromMeasure < iPortion.OldToMeasure)
                            {
                                overlappedEvent.ToMeasure = iPortion.OldToMeasure;
                                overlappedEvent.ResetToReferent();
                            }

                            // Each end is translated by the first measure translation whose old
                            // range contains it. An end matched by no translation falls back to
                            // the portion's own Translate.
                            bool fromMTranslated = false, toMTranslated = false;
                            // Set event overlapped with overlapped route with its new measure values
                            foreach (var iSegment in iPortion.MeasureTranslations)
                            {
                                if (!double.IsNaN(iSegment.OldFromMeasure) && !double.IsNaN(iSegment.OldToMeasure) && !double.IsNaN(iSegment.NewFromMeasure))
                                {
                                    // The flag stops a later translation from moving an end a
                                    // second time when the already translated value falls inside
                                    // another translation's old range.
                                    if (!fromMTranslated &&
                                        overlappedEvent.FromMeasure >= iSegment.OldFromMeasure &&
                                        overlappedEvent.FromMeasure <= iSegment.OldToMeasure)
                                    {
                                        overlappedEvent.FromMeasure = iSegment.Translate(overlappedEvent.FromMeasure, Context.MTolerance);
                                        fromMTranslated = true;
                                    }

                                    if (!toMTranslated &&
                                        overlappedEvent.ToMeasure >= iSegment.OldFromMeasure &&
                                        overlappedEvent.ToMeasure <= iSegment.OldToMeasure)
                                    {
                                        overlappedEvent.ToMeasure = iSegment.Translate(overlappedEvent.ToMeasure, Context.MTolerance);
                                        toMTranslated = true;
                                    }
                                }
                            }

                            if (!fromMTranslated)
                                overlappedEvent.FromMeasure = iPortion.Translate(overlappedEvent.FromMeasure, Context.MTolerance);

                            if (!toMTranslated)
                                overlappedEvent.ToMeasure = iPortion.Translate(overlappedEvent.ToMeasure, Context.MTolerance);
                        } 
                    }
                    else
                    {
                        // The event is logged, and an unchanged copy starting at the operation
                        // date is made so that its location outlives the retire of the original
                        // below.
                        Logger.Info("Unprocessed event: " + RelocationUtils.EventRecordToString(originalRecord));
                        Copy(originalRecord).FromDate = GetOperationDate(originalRecord); //delete original
                    }

                    hasOverlappingPortion = true;
                }
            }

            // Retiring once here, after all portions, covers the original even when several
            // portions each produced a copy.
            if (hasOverlappingPortion)
                originalRecord.SetRetireDate(Edit.FromDate);

            return hasOverlappingPortion;
        }

        /// <summary>
        /// Determines the Operation Date as the greate of the route date and event's original from date
        /// </summary>
        /// <param name="originalRecord"></param>
        /// <returns></returns>
        protected DateTime? GetOperationDate(EventRecord originalRecord)
        {
            // Copies start at the later of the record's FromDate and the edit's operation time, as
            // ranked by CompareFromDates; a tie keeps the record's own date.
            return originalRecord.FromDate.CompareFromDates(Edit.RouteEditModel.RouteEditActivity.OperationTime) >= 0
                       ? originalRecord.FromDate
                       : Edit.RouteEditModel.RouteEditActivity.OperationTime;
        }

        /// <summary>
        /// Shortens a leftover piece so it ends where the first overlapping gap begins (trimLeft
        /// false) or starts where it ends (trimLeft true); a piece lying wholly inside a gap
        /// returns null. The input object itself is changed and returned, and only the first
        /// overlapping gap in list order is applied.
        /// </summary>
        private static Segment TrimGaps(List<Segment> gaps, Segment inputSegment, bool trimLeft)
        {
            var trimmedSegment = inputSegment;
            // No gaps, or an undefined end, leaves the piece exactly as given.
            if (gaps.IsEmpty())
                return trimmedSegment;

            if (double.IsNaN(inputSegment.FromMeasure) || double.IsNaN(inputSegment.ToMeasure))
                return trimmedSegment;

            foreach (var segment in gaps)
            {
                if (inputSegment.FromMeasure >= segment.FromMeasure && inputSegment.ToMeasure <= segment.ToMeasure)
                {
                    return null;
                }
                if (inputSegment.FromMeasure < segment.ToMeasure && inputSegment.ToMeasure > segment.FromMeasure)
                {
                    if (trimLeft)
                    {
                        trimmedSegment.FromMeasure = segment.ToMeasure;
                    }
                    else
                    {
                        trimmedSegment.ToMeasure = segment.FromMeasure;
                    }
                    return trimmedSegment;
                }
            }
            return trimmedSegment;
        }

        /// <summary>
        /// Fills the gaps in the original route that remain after the overlapping has been accounted for
        /// </summary>
        /// <param name="overlappedPortions"></param>
        /// <param name="mMin"></param>
        /// <param name="mMax"></param>
        /// <returns></returns>
        protected static List<Segment> GetGaps(List<OverlappedPortion> overlappedPortions, double mMin, double mMax)
        {
            // Starts from the single gap mMin..mMax and subtracts each portion's old range in
            // turn. An open or undefined bound yields an empty list, and TrimGaps then trims
            // nothing.
            var gaps = new List<Segment>();
            if (mMin.IsNaNOrInfinity() || mMax.IsNaNOrInfinity())
                return gaps;

            gaps.Add(new Segment
            {
                FromMeasure = mMin,
                ToMeasure = mMax
            });

            // test overlap exclusion
            for (int iOverlapped = 0; iOverlapped < overlappedPortions.Count; iOverlapped++)
            {
                var overlappedPortion = overlappedPortions[iOverlapped];
                var overlappedSegment = new Segment
                {
                    FromMeasure = overlappedPortion.OldFromMeasure,
                    ToMeasure = overlappedPortion.OldToMeasure
                };

                var candidateStart = overlappedSegment.FromMeasure;
                var candidateEnd = overlappedSegment.ToMeasure;
                // A portion with an undefined measure stops the subtraction and returns the gaps
                // found so far.
                if (double.IsNaN(candidateStart) || double.IsNaN(candidateEnd))
                    return gaps;

                // Ordering lets a portion stored with its measures reversed be subtracted like any
                // other.
                RelocationUtils.OrderMeasures(ref candidateStart, ref candidateEnd);

                for (int iGap = 0; iGap < gaps.Count; iGap++)
                {
                    var gap = gaps[iGap];
                    var oldStart = gap.FromMeasure;
                    var oldEnd = gap.ToMeasure;

                    // The candidate covers the whole gap, so the gap is dropped and the index
                    // steps back so the next gap is not skipped.
                    if (candidateStart <= oldStart && candidateEnd >= oldEnd) // candidate falls within old, therefore eliminate old
                    {
                        gaps.RemoveAt(iGap);
                        iGap--;
                    }
                    else
                    {
                        // The candidate covers the gap's tail, leaving oldStart..candidateStart:
                        // gap 20..80 minus 60..90 leaves 20..60.
                        if (candidateStart >= oldStart && candidateStart < oldEnd && candidateEnd >= oldEnd) // overlaps end
                        {
                            gap.FromMeasure = Math.Min(candidateStart, oldStart);
                            gap.ToMeasure = Math.Max(candidateStart, oldStart);
                        }
                        // The candidate covers the gap's front, leaving candidateEnd..oldEnd: gap
                        // 20..80 minus 10..40 leaves 40..80. These cases exclude each other, since
                        // a candidate equal to the gap was removed above.
                        if (candidateStart <= oldStart && candidateEnd > oldStart && candidateEnd <= oldEnd) // overlaps front 
                        {
                            gap.FromMeasure = Math.Min(candidateEnd, oldEnd);
                            gap.ToMeasure = Math.Max(candidateEnd, oldEnd);
                        }
                        // A candidate strictly inside splits the gap: 20..80 minus 40..60 gives
                        // 20..40 and 60..80. iGap++ skips the new right piece, which lies past
                        // this candidate. A candidate that only touches a gap at an end changes
                        // nothing.
                        if (candidateStart > oldStart && candidateStart < oldEnd && candidateEnd > oldStart && candidateEnd < oldEnd)// fully contained
                        {
                            // split the old gap into two pieces because the segment falls within
                            gap.FromMeasure = Math.Min(candidateStart, oldStart);
                            gap.ToMeasure = Math.Max(candidateStart, oldStart);
                            gaps.Insert(iGap + 1, new Segment
                            {
                                FromMeasure = Math.Min(candidateEnd, oldEnd),
                                ToMeasure = Math.Max(candidateEnd, oldEnd)
                            });
                            iGap++;
                        }
                    }
                }
            }
            return gaps;
        }

        /// <summary>
        /// Ends the event and keeps copies of its parts outside fromM..toM. An event 10..90 with
        /// the range 40..60 yields copies 10..40 and 60..90, each starting at the operation date,
        /// and the original is retired.
        /// </summary>
        private void SplitLineEvent(EventRecord originalRecord, double fromM, double toM)
        {
            // With selection beyond both boundaries, an event outside the range is left untouched
            // and is not retired.
            if (!IsLineEventInMeasureRange(originalRecord, Edit.RouteId, fromM, toM, true, true, FirstM, LastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                return;

            // A piece is made only when the event crosses the boundary by more than the tolerance
            // on both sides, so an event merely touching fromM gets no sliver.
            if (((!fromM.IsNaNOrInfinity() &&
                  (originalRecord.FromMeasure < (fromM - Context.MTolerance)) &&
                  (originalRecord.ToMeasure > (fromM + Context.MTolerance)))))
            {
                var overlappedEvent = Copy(originalRecord);
                overlappedEvent.FromDate = GetOperationDate(originalRecord);
                overlappedEvent.ToMeasure = fromM;
                overlappedEvent.ResetToReferent();
            }

            // The right-hand piece is skipped when calibration retires downstream events, matching
            // SnapLineEvent.
            if (!(CalibrateBehavior == EventBehaviorType.EventRetires &&
                  Edit.RouteEditModel.RouteEditActivity.IsPerformDownstreamCalibration) &&
                ((!toM.IsNaNOrInfinity() &&
                 (originalRecord.FromMeasure < (toM - Context.MTolerance)) &&
                 (originalRecord.ToMeasure > (toM + Context.MTolerance)))))
            {
                var overlappedEvent = Copy(originalRecord);
                overlappedEvent.FromDate = GetOperationDate(originalRecord);
                overlappedEvent.FromMeasure = toM;
                overlappedEvent.ResetFromReferent();
            }

            originalRecord.SetRetireDate(Edit.FromDate);
        }

        /// <summary>
        /// This is the case of calibration where the relocation behavior is keep their location so an event will always be cut
        /// at the geometry boundary.
        /// </summary>
        /// <param name="originalRecord"></param>
        /// <param name="routeId"></param>
        /// <param name="retiredPortion"></param>
        /// <param name="downstreamPortion"></param>
        /// <param name="routeFirstM"></param>
        /// <param name="routeLastM"></param>
        protected void HandleLineEventInDownstreamCalibratedPortion(EventRecord originalRecord, string routeId, ModifiedSegment retiredPortion, ModifiedSegment downstreamPortion,
                                                                    double routeFirstM, double routeLastM)
        {
            // Check if the current portion has downstream route being calibrated, and it is present in the data.
            if (downstreamPortion == null)
                return;

            // Events on other routes are not calibrated.
            if (originalRecord.RouteId != routeId)
                return;

            switch (CalibrateBehavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    // A featurized event in the downstream portion is time-sliced even though its
                    // measures stay constant.
                    if (Context.IsFeaturizedEvent &&
                        IsLineEventInMeasureRange(originalRecord, routeId, downstreamPortion.OldFromMeasure, downstreamPortion.OldToMeasure, 
                        true, true, routeFirstM, routeLastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                        originalRecord.TimeSlice(Edit);
                    break;

                case EventBehaviorType.EventMeasureChanges:
                case EventBehaviorType.EventIsReassigned:
                    // preserve the location of the entire event on the portion of the route downstream of the edit that now has the calibrated measures
                    List<ModifiedSegment> segmentList = new List<ModifiedSegment> { downstreamPortion };
                    // The original goes in with retireEvent true, so its relocated version is a
                    // new copy and the original is retired. Copies already in NewEvents are
                    // changed in place with retireEvent false. PreserveLocationForLineEvents
                    // copies through EventRecord.Copy rather than this class's Copy, so NewEvents
                    // does not change while it is enumerated.
                    PreserveLocationForLineEvents(originalRecord, routeId, segmentList, retiredPortion.OldFromMeasure, retiredPortion.OldToMeasure,
                                                  true, true, true, true, routeFirstM, routeLastM);

                    // do the same thing for the new events
                    foreach (var iRec in NewEvents)
                    {
                        PreserveLocationForLineEvents(iRec, routeId, segmentList, retiredPortion.OldFromMeasure,
                                                      retiredPortion.OldToMeasure,
                                                      false, true, true, true, routeFirstM, routeLastM);
                    }
                    break;

                case EventBehaviorType.EventRetires:
                    if (IsLineEventInMeasureRange(originalRecord, routeId, downstreamPortion.OldFromMeasure, downstreamPortion.OldToMeasure, 
                        true, true, routeFirstM, routeLastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                        originalRecord.SetRetireDate(Edit.FromDate);
                    break;
            }
        }

        /// <summary>
        /// This function calibrate the event within a certain segment info range. If an event begins or ends during that
        /// range then it will be split into two. For line events, they are adjust to be within the route.
        /// </summary>
        /// <param name="eventRecord"></param>
        /// <param name="routeId"></param>
        /// <param name="oldRouteEditFromMeasure"></param>
        /// <param name="oldRouteEditToMeasure"></param>
        /// <param name="segmentInfos"></param>
        /// <param name="retireEvent">Whether this is being called to handle the original event or a copy of the original event</param>
        /// <param name="isRetireWorkflow"></param>
        protected void PreserveLocationForLineEvents(EventRecord eventRecord, String routeId, List<ModifiedSegment> segmentInfos, double oldRouteEditFromMeasure, double oldRouteEditToMeasure,
            bool retireEvent, bool isRetireWorkflow, bool selectBeyondLeftBoundary, bool selectBeyondRightBoundary,
            double routeFirstM, double routeLastM)
        {
            // Process without valid segments
            if (segmentInfos.IsEmpty())
                return;

            // Each valid segment whose old range contains the event is applied in turn. The range
            // test uses the event's operation date rather than the edit's operation time.
            foreach (var iSegment in segmentInfos)
            {
                // Process only with valid segments.
                if (!double.IsNaN(iSegment.OldFromMeasure) && !double.IsNaN(iSegment.OldToMeasure) && !double.IsNaN(iSegment.NewFromMeasure) &&
                    IsLineEventInMeasureRange(eventRecord, routeId, iSegment.OldFromMeasure, iSegment.OldToMeasure, selectBeyondLeftBoundary, selectBeyondRightBoundary,
                        routeFirstM, routeLastM, GetOperationDate(eventRecord).Value, Context.MTolerance))
                {
                    // Since the route direction is reversed,
                    // change the value: NewFromMeasure to NewToMeaure, NewToMeasure to NewFromMeasure.
                    RelocationUtils.OrderNewFromToMeasures(iSegment);

                    // deltaStart and deltaEnd are the measure shifts at the route start and end.
                    // Each is set only when the segment reaches that route end within tolerance,
                    // and they move event ends lying outside the segment.
                    bool isRouteFromMChanged = false, isRouteToMChanged = false;
                    double deltaStart = 0, deltaEnd = 0;
                    if (!routeFirstM.IsNaNOrInfinity() && !iSegment.OldFromMeasure.IsNaNOrInfinity() && iSegment.OldFromMeasure <= routeFirstM + Context.MTolerance)
                    {
                        deltaStart = iSegment.NewFromMeasure - iSegment.OldFromMeasure;
                        isRouteFromMChanged = true;
                    }

                    if (!routeLastM.IsNaNOrInfinity() && !iSegment.OldToMeasure.IsNaNOrInfinity() && iSegment.OldToMeasure >= routeLastM - Context.MTolerance)
                    {
                        // The shift at the route end uses the to-measure difference. For
                        // example, with OldTo 50 and NewTo 40, every event past the route end
                        // moves back by 10.
                        deltaEnd = iSegment.NewToMeasure - iSegment.OldToMeasure;
                        isRouteToMChanged = true;
                    }

                    bool isFromMChanged = false, isToMChanged = false, fromMIsEditPortionBefore = false, toMIsEditPortionAfter = false;
                    var from = double.NaN; var to = double.NaN;
                    // min and max widen the segment's old range by the tolerance and work
                    // whichever way its old measures run.
                    var min = Math.Min(iSegment.OldFromMeasure, iSegment.OldToMeasure) - Context.MTolerance;
                    var max = Math.Max(iSegment.OldFromMeasure, iSegment.OldToMeasure) + Context.MTolerance;

                    // Account for route m value changing
                    if ((min <= eventRecord.FromMeasure && eventRecord.FromMeasure <= max) || 
                        isRouteFromMChanged && eventRecord.FromMeasure <= routeFirstM)
                    {
                        from = iSegment.Translate(eventRecord.FromMeasure, Context.MTolerance);
                        isFromMChanged = true;
                    }
                    else if (isRetireWorkflow && eventRecord.FromMeasure < min && eventRecord.FromMeasure >= oldRouteEditFromMeasure)
                    {
                        from = iSegment.NewFromMeasure;
                        isFromMChanged = true;
                        fromMIsEditPortionBefore = true;
                    }

                    // The ToMeasure is handled the same way. Inside the segment, or at or past the
                    // route end when that end moved, it is translated; between the segment end and
                    // the edit end it snaps to the new to-measure and its referent is reset.
                    if ((min <= eventRecord.ToMeasure && eventRecord.ToMeasure <= max) ||
                        isRouteToMChanged && eventRecord.ToMeasure >= routeLastM)
                    {
                        to = iSegment.Translate(eventRecord.ToMeasure, Context.MTolerance);
                        isToMChanged = true;
                    }
                    else if (isRetireWorkflow && eventRecord.ToMeasure > max && eventRecord.ToMeasure <= oldRouteEditToMeasure)
                    {
                        to = iSegment.NewToMeasure;
                        isToMChanged = true;
                        toMIsEditPortionAfter = true;
                    }

                    // now preserve the location of the events that already have the edit calibrated
                    if (!isFromMChanged)
                    {
                        if (isRouteFromMChanged && (eventRecord.FromMeasure < routeFirstM - Context.MTolerance))
                        {
                            from = eventRecord.FromMeasure + deltaStart;
                            isFromMChanged = true;
                        }

                        // A FromMeasure past the route end by more than the tolerance moves by
                        // deltaEnd: with OldTo 100 and NewTo 90, a FromMeasure of 120 becomes 110.
                        if (!isFromMChanged && isRouteToMChanged && eventRecord.FromMeasure > routeLastM + Context.MTolerance)
                        {
                            from = eventRecord.FromMeasure + deltaEnd;
                            isFromMChanged = true;
                        }
                    }

                    if (!isToMChanged)
                    {
                        if (isRouteFromMChanged && (eventRecord.ToMeasure < routeFirstM - Context.MTolerance))
                        {
                            to = eventRecord.ToMeasure + deltaStart;
                            isToMChanged = true;
                        }

                        if (!isToMChanged && isRouteToMChanged && eventRecord.ToMeasure > routeLastM + Context.MTolerance)
                        {
                            to = eventRecord.ToMeasure + deltaEnd;
                            isToMChanged = true;
                        }
                    }

                    if (isFromMChanged || isToMChanged)
                    {
                        // For an original, the new measures go on an untracked copy and the
                        // original is retired below; for a copy already in NewEvents, the record
                        // itself changes. In both cases the from date becomes the later of its own
                        // date and the operation time.
                        var toChange = retireEvent ? eventRecord.Copy() : eventRecord;
                        toChange.FromDate = GetOperationDate(eventRecord);
                        if (isFromMChanged)
                        {
                            toChange.FromMeasure = from;
                            if (fromMIsEditPortionBefore)
                            {
                                toChange.ResetFromReferent();
                            }
                        }

                        if (isToMChanged)
                        {
                            toChange.ToMeasure = to;
                            if (toMIsEditPortionAfter)
                            {
                                toChange.ResetToReferent();
                            }
                        }
                    }
                    else
                    {
                        // No end changed, so the event is logged, and an original gets an
                        // unchanged copy at the operation date before it is retired.
                        Logger.Info("Unprocessed event: " + RelocationUtils.EventRecordToString(eventRecord));
                        if (retireEvent)
                        {
                            eventRecord.Copy().FromDate = GetOperationDate(eventRecord); //delete original
                        }
                    }

                    // Only originals are retired; records passed in with retireEvent false keep
                    // their retire state.
                    if (retireEvent)
                    {
                        eventRecord.SetRetireDate(Edit.FromDate);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Used when the retired range ends at the route end. Line events on the edited route lying
        /// wholly at or past LastM, within tolerance, move back by the retired length.
        /// </summary>
        private void HandleLineEventAfterRoute(EventRecord record, ModifiedSegment retiredPortion)
        {
            // Only work for records belong to the same route.
            if (record.RouteId != Edit.RouteId) return;

            // Check if the record is in the required portion.
            if ((record.FromMeasure < LastM - Context.MTolerance) || (record.ToMeasure < LastM - Context.MTolerance)) return;

            switch(CalibrateBehavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    if (Context.IsFeaturizedEvent)
                        record.TimeSlice(Edit);
                    break;

                case EventBehaviorType.EventMeasureChanges:
                case EventBehaviorType.EventIsReassigned:
                    {

                        // Split the original record into two.
                        record.TimeSlice(Edit);

                        // Reduce the FromMeasure and ToMeasure of the record by the length of the retired portion.
                        double delt = retiredPortion.OldToMeasure - retiredPortion.OldFromMeasure;
                        record.FromMeasure = record.FromMeasure - delt;
                        // Both ends shift by the same amount, so the event keeps its length: with
                        // a retired range 80..100, an event 110..130 becomes 90..110.
                        record.ToMeasure = record.ToMeasure - delt;
                        break;
                    }

                case EventBehaviorType.EventRetires:
                    record.SetRetireDate(Edit.FromDate);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Each copy made here is tracked in NewEvents so the calibration pass and the duplicate
        /// checks reach it. Copies made by calling record.Copy() directly are not tracked.
        /// </summary>
        protected EventRecord Copy(EventRecord record)
        {
            var newEvent = record.Copy();
            NewEvents.Add(newEvent);
            return newEvent;
        }
    }
}
