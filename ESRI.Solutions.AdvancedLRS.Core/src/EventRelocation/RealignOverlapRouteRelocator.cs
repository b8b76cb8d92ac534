using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    /// <summary>
    /// Relocation logic specific to a Realign Route where original portion was overlapped with the other routes, or the realigned portion may have overlapped other routes.
    /// </summary>
    internal class RealignOverlapRouteRelocator : RealignRouteRelocator
    {
        private readonly RealignOverlapRouteInfo _realignOverlapRouteInfo;

        /// <summary>
        /// The Downstream portion of the route that needs to be calibrated.
        /// </summary>
		private readonly ModifiedSegment _downstreamPortion;

        #region Properties

        /// <summary>
        /// The behavior to use for events in the realigned portion of the edited route where there is no overlap between segments and a new overlaps is created.
        /// </summary>
        public EventBehaviorType RealignBehavior
        {
            set
            {
                // When the activity says not to apply behaviours, every setter forces
                // EventMeasureConstant, so the value passed in is ignored; RequiresProcessing then
                // depends only on featurized events.
                _realignBehavior = Edit.RouteEditModel.RouteEditActivity.DoNotApplyEventBehaviors ? EventBehaviorType.EventMeasureConstant : value;
            }
            get { return _realignBehavior; }
        }

        private EventBehaviorType _realignBehavior;

        /// <summary>
        /// The behavior to use for events in the realigned portion of the edited route where the original overlap existed.
        /// </summary>
        public EventBehaviorType RealignOverlapBehavior
        {
            set
            {
                _realignOverlapBehavior = Edit.RouteEditModel.RouteEditActivity.DoNotApplyEventBehaviors ? EventBehaviorType.EventMeasureConstant : value;
            }
            get { return _realignOverlapBehavior; }
        }

        private EventBehaviorType _realignOverlapBehavior;

        #endregion Properties

        /// <summary>
        /// Default Constructor.
        /// </summary>
		public RealignOverlapRouteRelocator(EventRelocationContext context, Network network, EditLog edit, 
			EventBehaviorType realignOverlapBehavior, EventBehaviorType realignBehavior, EventBehaviorType calibrateBehavior)
            : base(context, network, edit, realignOverlapBehavior, calibrateBehavior)
        {
            _realignOverlapRouteInfo = edit.RouteEditModel.RouteEditActivity as RealignOverlapRouteInfo;

            RealignOverlapBehavior = realignOverlapBehavior;

            RealignBehavior = realignBehavior;

            // If we are not doing downstream calibration, we gotta calibrate the _downstreamPortion.  
            // Cloning the original segments for potential edit purposes (since calibrating resets the hi/lo measures)
            if (_realignOverlapRouteInfo != null && !_realignOverlapRouteInfo.IsPerformDownstreamCalibration && _realignOverlapRouteInfo.DownStreamPortion != null && _realignOverlapRouteInfo.DownStreamPortion.IsValid())
            {
                // A copy is taken so that moving its From measures does not alter the segment held
                // by the activity info.
                _downstreamPortion = new ModifiedSegment(_realignOverlapRouteInfo.DownStreamPortion);
                //Since downstream portion was shifted, we first need to calibrate it:
                _downstreamPortion.OldFromMeasure = _realignOverlapRouteInfo.RealignedPortion.OldToMeasure;
                // The downstream part now starts where the realigned part ends, old and new. For
                // example, a realigned portion ending at 5 before and 7 after makes the downstream
                // from-measures 5 and 7.
                _downstreamPortion.NewFromMeasure = _realignOverlapRouteInfo.RealignedPortion.NewToMeasure;
                // Don't need to calibrate the OldTo and NewTo measures because it's the end point of the portion.
                // Once the upstream event is shifted by GIS, we are going to apply this ModifiedSegment object
                // to calibrate event's FromMeasure *ONLY*.
            }
            // Otherwise, if true or there is no DownStreamPortion then pass the same segments along to keep behavior consistent.
			else _downstreamPortion = _realignOverlapRouteInfo != null ? _realignOverlapRouteInfo.DownStreamPortion : null;

        	// Under EventCover, events on routes that the realigned part now overlaps must also be
        	// read, so their route ids join the affected set.
        	if (RealignBehavior == EventBehaviorType.EventCover && _realignOverlapRouteInfo != null && _realignOverlapRouteInfo.TargetOverlappedRoutes != null)
        	{
                foreach (var targetRoutes in _realignOverlapRouteInfo.TargetOverlappedRoutes)
        		{
        			foreach (
        				var overlappingSection in
        					targetRoutes.OverlappingRouteSections.Where(overlappingSection => !_affectedRouteIds.Contains(overlappingSection.RouteId)))
        			{
						// The Where filter already skips ids that are present, so each route id is
						// added at most once per target route.
						_affectedRouteIds.Add(overlappingSection.RouteId);
        			}
        		}
        	}

			// Add the current route to the affected list
			_affectedRouteIds.Add(edit.RouteId);
        }

        public override bool RequiresCollectingStatistics()
        {
            // Statistics are only needed for EventCover when there is at least one newly
            // overlapped target route.
            return _realignOverlapRouteInfo.TargetOverlappedRoutes != null
                && _realignOverlapRouteInfo.TargetOverlappedRoutes.Any()
                && (_realignBehavior == EventBehaviorType.EventCover);
        }

        public override IList<string> AffectedRouteIds()
        {
            return _affectedRouteIds.ToList();
        }

        public override bool AppliesTo(EventRecord record)
        {
            // Unlike the base version, any route in the affected set qualifies, not just the
            // edited route.
            return (GenericUtils.TimeSpansOverlap(Edit.FromDate, Edit.ToDate, record.FromDate, record.ToDate))
				&& _affectedRouteIds.Contains(record.RouteId);
        }

        public override void CollectStatistics(EventRecord record)
        {
            EventBehaviorType behavior = _realignBehavior;
            switch (behavior)
            {
                case EventBehaviorType.EventCover:
                    CollectStatisticsForCover(record);
                    break;
            }
        }

        public override bool RequiresProcessing()
        {
            if (_realignOverlapRouteInfo == null)
                return false;

            // Because && binds tighter than ||, the calibrate behaviour only counts when
            // downstream calibration is performed, while the two realign behaviours count on their
            // own.
            return (Context.IsFeaturizedEvent || (RealignOverlapBehavior != EventBehaviorType.EventMeasureConstant) || (RealignBehavior != EventBehaviorType.EventMeasureConstant) || (CalibrateBehavior != EventBehaviorType.EventMeasureConstant) && _realignOverlapRouteInfo.IsPerformDownstreamCalibration);
        }

        public override void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null)
        {
            // NewEvents is shared across calls, so it is emptied before each record to keep merges
            // below from matching records made for a different event.
            NewEvents.Clear();
            //we also need upstream and downstream calibrations to split our candidate "to" calibration lines
            // if a calibration line's measure is outside both of them
            bool pointHandled = false;

            if (record.IsPointEvent)
            {
                // A point at the realigned start that differs from the route's first measure is
                // treated as touching, so it is not excluded there.
                var isFirstPointTouches = _realignOverlapRouteInfo.IsFirstPointTouches || !GenericUtils.IsWithinTolerance(FirstM, _realignOverlapRouteInfo.RealignedPortion.OldFromMeasure, Context.MTolerance);
                var isLastPointTouches = _realignOverlapRouteInfo.IsLastPointTouches || !GenericUtils.IsWithinTolerance(LastM, _realignOverlapRouteInfo.RealignedPortion.OldToMeasure, Context.MTolerance);
                if (IsPointEventInMeasureRange(record, Edit.RouteId, _realignOverlapRouteInfo.RealignedPortion.OldFromMeasure,
                    _realignOverlapRouteInfo.RealignedPortion.OldToMeasure, FirstM, LastM, isFirstPointTouches, isLastPointTouches, false, _realignOverlapRouteInfo.IsPerformDownstreamCalibration, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                {
                    // Overlapped portions are tried first; a point not claimed there falls back to
                    // the non-overlap handling of the realigned part.
                    pointHandled = HandlePointEventInOverlappedRealignedPortions(record);
                    
                    if (!pointHandled)
                    {
                        pointHandled = HandlePointEventInRealignPortionWithNoOverlaps(record, _realignOverlapRouteInfo, RealignBehavior, false,
                            _realignOverlapRouteInfo.IsPerformDownstreamCalibration);
                    }
                }
                // A point that neither handler claimed is passed to both the upstream and
                // downstream calibration, each of which only acts when the point lies in its
                // portion.
                if (!pointHandled)
                {
                    HandlePointEventInCalibratedPortion(record, Edit.RouteId, _realignOverlapRouteInfo.UpStreamPortion, FirstM, LastM, false, _realignOverlapRouteInfo.IsPerformDownstreamCalibration, false, false);
                    HandlePointEventInCalibratedPortion(record, Edit.RouteId, _downstreamPortion, FirstM, LastM, false, _realignOverlapRouteInfo.IsPerformDownstreamCalibration, false, false);
                }
            }
            else
            {
                bool isMovedEventHandled = false, 
                    isLineEventTouchingFromPoint = false;
                // Under EventCover, an event ending exactly at the realigned start (within
                // tolerance) is also handled here, so it can be extended over the new alignment.
                if (IsLineEventInMeasureRange(record, Edit.RouteId, _realignOverlapRouteInfo.RealignedPortion.OldFromMeasure,
                    _realignOverlapRouteInfo.RealignedPortion.OldToMeasure, false, _realignOverlapRouteInfo.IsPerformDownstreamCalibration, FirstM, LastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance, out isLineEventTouchingFromPoint) ||
                    (((RealignBehavior == EventBehaviorType.EventCover) && isLineEventTouchingFromPoint)))
                {
                    if (_realignOverlapRouteInfo.OverlappedPortions.IsEmpty())
                    {
                        pointHandled = HandleLineEventInRealignPortionWithNoOverlaps(record, _realignOverlapRouteInfo, _realignBehavior, CalibrateBehavior);
                    }
                    else
                    {
                        //determine if we need to split events into two (new) based on eventboundary snapping logic
                        //all the split events by calibration lines will be recreated and split at the end of the function
                        if (RealignOverlapBehavior == EventBehaviorType.EventIsReassigned)
                        {
                            bool shouldCloneEvent = _realignBehavior == EventBehaviorType.EventCover;
                            // The clone is only made when the event reaches past the realigned
                            // start; it keeps the original OID so it is handled as the same
                            // event's covering part.
                            if (shouldCloneEvent && record.ToMeasure > _realignOverlapRouteInfo.RealignedPortion.OldFromMeasure)
                            {
                                EventRecord clonedEvent = record.Copy();
                                clonedEvent.OID = record.OID;
                                HandleLineEventInRealignPortionWithNoOverlaps(clonedEvent, _realignOverlapRouteInfo, _realignBehavior, CalibrateBehavior);
                            }
                            isMovedEventHandled = SnapLineEvent(record, _realignOverlapRouteInfo.OverlappedPortions,
                                _realignOverlapRouteInfo.RealignedPortion.OldFromMeasure,
                                _realignOverlapRouteInfo.RealignedPortion.OldToMeasure, false,
                                _realignOverlapRouteInfo.IsPerformDownstreamCalibration, shouldCloneEvent);
                            if (isMovedEventHandled &&
                                _realignBehavior == EventBehaviorType.EventMeasureConstant)
                            {
                                // With measure-constant behaviour for the non-overlapped realigned
                                // parts, each gap between overlapped portions is filled by a
                                // record on the new alignment.
                                foreach (var gap in RetireRouteRelocator.GetGaps(_realignOverlapRouteInfo.OverlappedPortions,
                                    record.FromMeasure, record.ToMeasure))
                                {
	                                double gapFrom = gap.FromMeasure, gapTo = gap.ToMeasure;
	                                // Gap ends that fall outside the old realigned range are
	                                // clamped to the new realigned range, so the filler stays
	                                // within the new alignment.
	                                if (gapFrom < _realignOverlapRouteInfo.RealignedPortion.OldFromMeasure)
		                                gapFrom = _realignOverlapRouteInfo.RealignedPortion.NewFromMeasure;
									if (gapTo > _realignOverlapRouteInfo.RealignedPortion.OldToMeasure)
		                                gapTo = _realignOverlapRouteInfo.RealignedPortion.NewToMeasure;

									bool isHandled = false;
									// A record already created by this operation that touches the
									// gap is stretched over it, rather than adding a second record
									// for the same stretch.
									foreach (var eventRecord in NewEvents.Where(er => er.FromMeasure <= gapTo && er.ToMeasure >= gapFrom && er.RouteId == record.RouteId))
	                                {
		                                if (eventRecord.FromDate == _realignOverlapRouteInfo.OperationTime)
		                                {
                                            if (eventRecord.FromMeasure > gapFrom)
                                            {
                                                eventRecord.FromMeasure = gapFrom;
                                                // Once a measure moves, the referent data for that
                                                // end is reset so it does not describe the old
                                                // location.
                                                RelocationUtils.ResetFromReferent(eventRecord);
                                            }
                                            if (eventRecord.ToMeasure < gapTo)
                                            {
                                                eventRecord.ToMeasure = gapTo;
                                                RelocationUtils.ResetToReferent(eventRecord);
                                            }
											isHandled = true;
											break;
		                                }
	                                }
									if (!isHandled)
									{
										// Copy registers the new record with the context, so it is
										// inserted later without any explicit add here.
										var newRecord = Copy(record);
										newRecord.FromDate = GetOperationDate(record);
										// The filler record runs from the operation date to the
										// event's original end date, not any date the time-slice
										// may have set.
										newRecord.ToDate = record.OriginalToDate;
										newRecord.FromMeasure = gapFrom;
										newRecord.ToMeasure = gapTo;
                                        RelocationUtils.ResetFromReferent(newRecord);
                                        RelocationUtils.ResetToReferent(newRecord);
									}
                                }
                            }
                            else if (!isMovedEventHandled)
                            {
                                pointHandled = HandleLineEventInRealignPortionWithNoOverlaps(record, _realignOverlapRouteInfo,
                                    _realignBehavior, CalibrateBehavior);
                            }
                        }
                        else
                        {
                            //handle left event
                            pointHandled = HandleLineEventInRealignPortionWithNoOverlaps(record, _realignOverlapRouteInfo,
                                Behavior, CalibrateBehavior);
                        }
                    }
                }
                else if (_realignBehavior == EventBehaviorType.EventCover)
                {
                    // If the RealignBehavior is cover, then we also cover cases where the event's FromMeasure and ToMeasure lands outside the upstream and downstream measures
                    HandleLineEventInRealignPortionWithNoOverlaps(record, _realignOverlapRouteInfo, _realignBehavior, CalibrateBehavior);
                }

                // Line events not fully handled by the realigned logic still go through the
                // upstream and downstream calibration, which may split them at the event
                // boundaries.
                if ( !pointHandled)
                {
                    //handle the case where event (either left or right) should be split in new and calibrated according to event boundary rules
                    HandleLineEventInCalibratedPortions(record, _realignOverlapRouteInfo.UpStreamPortion, 
                        _downstreamPortion, false, 
                        _realignOverlapRouteInfo.IsPerformDownstreamCalibration, isMovedEventHandled);
                }
            }
        }

		#region Helper Methods

        /// <summary>
        /// Determines whether or not the provided <see cref="EventRecord"/> falls within a part of the edited route that was overlapped and the event should be repeated within the route with each of the overlapped routes.
        /// </summary>
        private bool HandlePointEventInOverlappedRealignedPortions(EventRecord record)
        {
            bool result = false;

            // Without a valid realigned portion or any overlapped portions there is nothing to
            // repeat, so the point is left to the other handlers.
            if (_realignOverlapRouteInfo.RealignedPortion == null ||
                !_realignOverlapRouteInfo.RealignedPortion.IsValid() ||
                _realignOverlapRouteInfo.OverlappedPortions.IsEmpty())
                return result;

            EventBehaviorType behavior = RealignOverlapBehavior;
            switch (behavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    // Measure-constant points are only time-sliced when events are featurized;
                    // otherwise they are left unhandled here.
                    if (Context.IsFeaturizedEvent)
                    {
                        foreach (OverlappedPortion overlappedPortion in _realignOverlapRouteInfo.OverlappedPortions)
                        {
                            // Both portion ends are excluded, so a point lying exactly on an
                            // overlap boundary is not claimed by this handler.
                            if (overlappedPortion.IsValid() && IsPointEventInMeasureRange(record, Edit.RouteId, overlappedPortion.OldFromMeasure, overlappedPortion.OldToMeasure, FirstM, LastM, true, true, false, _realignOverlapRouteInfo.IsPerformDownstreamCalibration, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                            {
                                RelocationUtils.TimeSlice(record, Edit);
                                result = true;
                                break;
                            }
                        }
                    }
                    break;
                case EventBehaviorType.EventRetires:
                // Retire and change-measure behaviours both retire the point, since its measures
                // on the overlapped stretch cannot be carried over.
                case EventBehaviorType.EventMeasureChanges:
                    foreach (OverlappedPortion overlappedPortion in _realignOverlapRouteInfo.OverlappedPortions)
                    {
                        if (overlappedPortion.IsValid() && IsPointEventInMeasureRange(record, Edit.RouteId, overlappedPortion.OldFromMeasure, overlappedPortion.OldToMeasure, FirstM, LastM, true, true, false, _realignOverlapRouteInfo.IsPerformDownstreamCalibration, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
                        {
                            RelocationUtils.SetRetireDate(record, Edit.FromDate);
                            result = true;
                            // The first matching portion wins; the point is retired once even if
                            // portions touch.
                            break;
                        }
                    }
                    break;
                case EventBehaviorType.EventIsReassigned:
                    result = SnapPointEvent(record, _realignOverlapRouteInfo.OverlappedPortions,
                        _realignOverlapRouteInfo.IsPerformDownstreamCalibration, false);
                    break;
            }
            return result;
        }
		#endregion
    }
}
