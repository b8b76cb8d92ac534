using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
	/// <summary>
	/// Relocation logic specifically for reverse route edits.
	/// </summary>
	/// <remarks>
	/// When a route is reversed new events are created stretching the length of the route.
	/// In order for the events to be applied properly the measures of the original event (stored in the ArcSDE)
	/// must be updated to conform with the new geometry direction.  
	/// </remarks>
	/// <example>
	///A route is is 10 miles long and has one event with 
	///FromMeasure = 0 and ToMeasure = 2 miles.  The route is reversed, where the new direction of the route will be 
	///from 10 to 0 miles.  The event's measures must be updated to from 8 to 10 miles: FromMeasure = 8 and ToMeasure = 10.
	///</example>
	internal class ReverseRouteRelocator : EventRelocator
	{
		/// <summary>
		/// Null when the edit activity is not a reverse, which makes RequiresProcessing return
		/// false before any other member touches it.
		/// </summary>
		private ReverseRouteInfo _reverseRouteInfo;

		/// <summary>
		/// Default Constructor that sets up the basic components for relocating events in a reverse route edit
		/// </summary>
		public ReverseRouteRelocator(EventRelocationContext context, EditLog edit, EventBehaviorType behavior, EventBehaviorType calibrateBehavior)
			: base(context, edit, behavior, calibrateBehavior)
		{
			_reverseRouteInfo = edit.RouteEditModel.RouteEditActivity as ReverseRouteInfo;
		}

		/// <summary>
		/// Performs pre-checks to see if the relocation should be skipped entirely.
		/// </summary>
		public override bool RequiresProcessing()
		{
			// Don't even run, if not a Reverse Route activity
			if (_reverseRouteInfo == null)
				return false;

			// If featurizing events, must always apply the reverse
			if (Context.IsFeaturizedEvent) return true;

			// If not reversing events, skip this logic entirely
			if (Behavior == EventBehaviorType.EventMeasureConstant) return false;

			return true;
		}

		/// <summary>
		/// Override of <see cref="EventRelocator"/>.
		/// </summary>
		/// <remarks>
		/// Used to collect statistics about events, prior to relocating them.
		/// </remarks>
		public override void CollectStatistics(EventRecord evt)
		{
			// No need to collect statistics on a reverse route.
			// The route is exact and collecting stats was introduced to deal with overlap status.  The case doesn't exist in a reverse route situation.
		}

		/// <summary>
		/// Relocates an <see cref="EventRecord"/> based on an edit that performs a reverse on a route.
		/// </summary>
		public override void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null)
		{
			// Behaviours not listed here, such as EventCover, fall through and leave the record
			// unchanged.
			switch (Behavior)
			{
				case EventBehaviorType.EventMeasureConstant:
					// Measures should not be altered for a reverse route (events simply "flip").
					HandleEventMaintainMeasures(record);
					break;
				case EventBehaviorType.EventMeasureChanges:
				case EventBehaviorType.EventIsReassigned:
					// Measures cannot be maintained from old route to new when a route's direction is changed.
					// This means that for EventIsReassigned, the measures must change to ensure events stay along the route.  
					// The reassignment over a Reverse Route is no different than an EventMeasureChanges with the exception that it will set the EventDate to FromDate of the edit
					HandleEventChangeMeasures(record);
					break;
				case EventBehaviorType.EventRetires:
					// Event behavior is set to retire.
					// If the edit has a To Date - set all event's affected to the edited time's To Date
					HandleEventRetire(record);
					break;
			}
		}

		/// <summary>
		/// Handles the case where the <see cref="EventRecord"/> should be retired (i.e. replaced with new <see cref="EventRecord"/> without any measures)
		/// </summary>
		/// <param name="evt"></param>
		private void HandleEventRetire(EventRecord evt)
		{
			// Set retire date, if the event hasn't already ended.
			RelocationUtils.SetRetireDate(evt, Edit.FromDate);
		}

		/// <summary>
		/// Handles the case where the <see cref="EventRecord"/> should remain "put" with its original measures.
		/// </summary>
		/// <param name="evt"></param>
		private void HandleEventMaintainMeasures(EventRecord evt)
		{
			// Time-slice, if the edit has a To Date
			RelocationUtils.TimeSlice(evt, Edit);
		}

		/// <summary>
		/// Handles EventRecords when the behavior is to change the measures or reassign the measures on a reversed route.  
		/// Both behaviors act the same for reversed routed.
		/// </summary>
		/// <param name="evt"></param>
		private void HandleEventChangeMeasures(EventRecord evt)
		{
			var reversedPortion = _reverseRouteInfo.ReversedPortion;
			// A missing or invalid reversed portion leaves the event untouched, including no
			// time-slice, so the record stays unmodified.
			if (reversedPortion == null || !reversedPortion.IsValid())
				return;

			// Time-slice, if the edit has a To Date
			RelocationUtils.TimeSlice(evt, Edit);

			// Reverse the Measures
			evt.FromMeasure = reversedPortion.Translate(evt.FromMeasure, Context.MTolerance);
			// Only the sign of the referent offset flips; the referent location is kept, since the
			// direction of travel from it is what reverses.
			evt.FromReferentOffset = RelocationUtils.NegateReferentOffset(evt.FromReferentOffset);
			if (!evt.IsPointEvent)
			{
				// Point events carry a single measure, so their ToMeasure and ToReferentOffset are
				// left alone.
				evt.ToMeasure = reversedPortion.Translate(evt.ToMeasure, Context.MTolerance);
				evt.ToReferentOffset = RelocationUtils.NegateReferentOffset(evt.ToReferentOffset);

				// Swap because XY gets flipped
				RelocationUtils.OrderMeasures(evt);
			}
		}
	}
}
