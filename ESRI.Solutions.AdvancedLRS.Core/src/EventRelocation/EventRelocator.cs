using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
	/// <summary>
	/// An object that contains the logic for relocating an event, based on the type of edit that was performed along a route where the event falls.
	/// </summary>
	/// <remarks>
	/// An <see cref="EventRelocator"/> must be a member of an <see cref="EventRecord"/>'s route (<see cref="EventRecord.RouteId"/>), of an <see cref="EditLog"/>'s route (<see cref="EditLog.RouteId"/>), 
	/// and must fall within the <see cref="EditLog"/>'s time extents 
	/// (<see cref="EditLog.FromDate"/> defines when the edit began, and <see cref="EditLog.ToDate"/> defines when the edit ended - an end date indicating the edit was "deleted").
	/// </remarks>
	internal abstract class EventRelocator : IEventRelocator
	{
		protected EventRelocationContext Context { get; private set; }
		protected EditLog Edit { get; private set; }
		protected EventBehaviorType Behavior { get; set; }
		protected EventBehaviorType CalibrateBehavior { get; set; }

		/// <summary>
		/// Quick reference to the first measurement on the edited route.
		/// </summary>
		protected double FirstM { get { return Edit.RouteEditModel.RouteEditActivity.FirstM; } }

		/// <summary>
		/// Quick reference to the last measurement on the edited route.
		/// </summary>
		protected double LastM { get { return Edit.RouteEditModel.RouteEditActivity.LastM; } }

		/// <summary>
		/// Default Contructor.
		/// </summary>
		/// <param name="context"><see cref="EventRelocationContext"/> with static contextual information concerning the edit being performed.</param>
		/// <param name="edit"><see cref="EditLog"/> instance containing information about the route of the event.</param>
		/// <param name="behavior">The <see cref="EventBehaviorType"/> to use when relocating the event.</param>
		/// <param name="calibrateBehavior">The type of <see cref="EventBehaviorType"/> to use when calibrating events that fall on segments within the upstream and downstream side of a route after it was realigned.</param>
		public EventRelocator(EventRelocationContext context, EditLog edit, EventBehaviorType behavior, EventBehaviorType calibrateBehavior)
		{
			if (context == null)
				throw new ArgumentException(String.Format(Resources.ValueParameterNull, "EventRelocationContext"));
			if (edit == null)
				throw new ArgumentException(String.Format(Resources.ValueParameterNull, "EditLog"));
			if (edit.RouteEditModel == null)
				throw new ArgumentException(String.Format(Resources.ValueNull, "EditLog.RouteEditModel"));
			if (edit.RouteEditModel.RouteEditActivity == null)
				throw new ArgumentException(String.Format(Resources.ValueNull, "EditLog.RouteEditModel.RouteEditActivityInfo"));
			Context = context;
			Edit = edit;
			Behavior = behavior;
			CalibrateBehavior = calibrateBehavior;
			// When the activity says not to apply behaviours, both behaviours are forced to
			// measure-constant, so every subclass sees events kept at their measures.
			if (edit.RouteEditModel.RouteEditActivity.DoNotApplyEventBehaviors)
			{
				Behavior = EventBehaviorType.EventMeasureConstant;
				CalibrateBehavior = EventBehaviorType.EventMeasureConstant;
			}
		}

		// Overrideable Methods

		/// <summary>
		/// Override to skip the relocation entirely.
		/// </summary>
		public virtual bool RequiresProcessing() { return true; }

		/// <summary>
		/// Allows the <see cref="EventRelocator"/> to collect statistics, before relocation.
		/// </summary>
		public virtual bool RequiresCollectingStatistics() { return false; }

		/// <summary>
		/// Returns the route Ids associated with the route features where an edit is taking place.
		/// </summary>
		public virtual IList<string> AffectedRouteIds()
		{
			// Override to cross-check events where the from or to Measure
			// may have been GIS edited because an event crossed several routes
			var list = new List<string> {Edit.RouteId};
			// A route renamed by the edit also contributes its new id, so events already moved to
			// it are read too; an empty or unchanged id adds nothing.
			var newRouteId = Edit.RouteEditModel.RouteEditActivity.NewRouteId;
			if (!(string.IsNullOrEmpty(newRouteId)) && (Edit.RouteId != newRouteId))
				list.Add(newRouteId);
			return list;
		}

		/// <summary>
		/// Determines whether the relocation applies to the event.
		/// </summary>
		public virtual bool AppliesTo(EventRecord record)
		{
			// The edit and event must share the route and overlap in time; subclasses widen the
			// route test.
			return (record.RouteId == Edit.RouteId)
				&& GenericUtils.TimeSpansOverlap(Edit.FromDate, Edit.ToDate, record.FromDate, record.ToDate);
		}

		/// <summary>
		/// Apply event relocation logic to the the featurized event records
		/// </summary>
		public abstract void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null);

		/// <summary>
		/// Collects statistical portions of the route about the event.
		/// Used to determine if the edit splits the event, the referent method changes, or the event falls outside the measure extents.
		/// </summary>
		public abstract void CollectStatistics(EventRecord record);

		#region Utility Functions with Lots of Overloads

		/// <summary>
		/// Determines if a point event falls within a specific measure.
		/// </summary>
		/// <param name="record"><see cref="EventRecord"/> of a point event for route events.</param>
		/// <param name="routeId">Id of the netowrk route we're checking points events against.</param>
		/// <param name="minM">Minimum, starting measure to check</param>
		/// <param name="maxM">Maximum, ending measure to check</param>
		/// <param name="routeMinM">Minimum measure of the route where the event falls.  Necessary for checking whether or not an event was at the end of the route and intersecting with <paramref name="minM"/> or <paramref name="maxM"/></param>
		/// <param name="routeMaxM">Maximum measure of the route where the event falls.  Necessary for checking whether or not an event was at the end of the route and intersecting with <paramref name="minM"/> or <paramref name="maxM"/></param>
		/// <param name="ignoreLeftEndPoint">Determines if we should ignore a point event which falls on <paramref name="minM"/>.</param>
		/// <param name="ignoreRightEndPoint">Determines if we should ignore a point event which falls on <paramref name="maxM"/>.</param>
		/// <param name="selectBeyondRouteLeftBoundary">If true, and <paramref name="minM"/> is the same as <paramref name="routeMinM"/> - select any point event falling before <paramref name="minM"/>.  Used for determining if the event falls between a non-dominant portion at the beginning or end of a route.</param>
		/// <param name="selectBeyondRouteRightBoundary">If true, and <paramref name="maxM"/> is the same as <paramref name="routeMaxM"/> - select any point event falling before <paramref name="maxM"/>.  Used for determining if the event falls between a non-dominant portion at the beginning or end of a route.</param>
		/// <param name="operationTime">The start date/time of the operation being performed.</param>
		/// <param name="mTolerance">Measure tolerance</param>
		/// <returns></returns>
		/// <remarks>
		/// <para>
		/// <paramref name="minM"/> and <paramref name="maxM"/> don't necessarily refer to FromMeasure and ToMeasure of the <see cref="Edit"/>.
		/// This logic is used internally to check the district parts of gaps and overlapping stretches along the route.
		/// </para>
		/// </remarks>
		public static bool IsPointEventInMeasureRange(EventRecord record, string routeId, double minM, double maxM, double routeMinM, double routeMaxM, bool ignoreLeftEndPoint, bool ignoreRightEndPoint, bool selectBeyondRouteLeftBoundary, bool selectBeyondRouteRightBoundary, DateTime operationTime, double mTolerance)
		{
			// Check Route
			if (record.RouteId != routeId) return false;

			// Check valid-time overlap (if the event has already ended, don't re-process)
			if (record.ToDate.HasValue && record.ToDate.Value <= operationTime) return false;
			
			// Bounds may be given in either order; they are ordered first so the tests below work
			// for reversed ranges.
			RelocationUtils.OrderMeasures(ref minM, ref maxM);
			// At the route start the lower bound is dropped, so points before the route's first
			// measure still count as inside.
			if (selectBeyondRouteLeftBoundary && !minM.IsNaNOrInfinity() && !routeMinM.IsNaNOrInfinity() && minM <= routeMinM + mTolerance)
				minM = Double.NegativeInfinity;

			// Likewise at the route end the upper bound is dropped, catching points past the last
			// measure.
			if (selectBeyondRouteRightBoundary && !maxM.IsNaNOrInfinity() && !routeMaxM.IsNaNOrInfinity() && maxM >= routeMaxM - mTolerance)
				maxM = Double.PositiveInfinity;

			bool res = true;
			if (!minM.IsNaNOrInfinity())
			{
				if (ignoreLeftEndPoint)
					res = res && record.FromMeasure > minM + mTolerance;
				else
					res = res && record.FromMeasure >= minM - mTolerance;
			}
			if (!maxM.IsNaNOrInfinity())
			{
				if (ignoreRightEndPoint)
					res = res && record.FromMeasure < maxM - mTolerance;
				else
					res = res && record.FromMeasure <= maxM + mTolerance;
			}
			
			// With both bounds dropped or NaN, every point on the route that has not ended counts
			// as inside.
			return res;
		}

		/// <summary>
		/// Determines if a line event falls within a specific measure.
		/// </summary>
		/// <param name="record"><see cref="EventRecord"/> of a line event for route events.</param>
		/// <param name="routeId">Id of the netowrk route we're checking points events against.</param>
		/// <param name="minM">Minimum, starting measure to check</param>
		/// <param name="maxM">Maximum, ending measure to check</param>
		/// <param name="selectBeyondRouteLeftBoundary">If true, and <paramref name="minM"/> is the same as <paramref name="routeFirstM"/> - select any point event falling before <paramref name="minM"/>.  Used for determining if the event falls between a non-dominant portion at the beginning or end of a route.</param>
		/// <param name="selectBeyondRouteRightBoundary">If true, and <paramref name="maxM"/> is the same as <paramref name="routeLastM"/> - select any point event falling before <paramref name="maxM"/>.  Used for determining if the event falls between a non-dominant portion at the beginning or end of a route.</param>
		/// <param name="routeFirstM">Minimum measure of the route where the event falls.  Necessary for checking whether or not an event was at the end of the route and intersecting with <paramref name="minM"/> or <paramref name="maxM"/></param>
		/// <param name="routeLastM">Maximum measure of the route where the event falls.  Necessary for checking whether or not an event was at the end of the route and intersecting with <paramref name="minM"/> or <paramref name="maxM"/></param>
		/// <param name="operationTime">The start date/time of the operation being performed.</param>
		/// <param name="mTolerance">Measure tolerance</param>
		public static bool IsLineEventInMeasureRange(EventRecord record, string routeId, double minM, double maxM, bool selectBeyondRouteLeftBoundary, bool selectBeyondRouteRightBoundary, double routeFirstM, double routeLastM, DateTime operationTime, double mTolerance)
		{
			// Check Route
			if (record.RouteId != routeId) return false;

			// Check valid-time overlap (if the event has already ended, don't re-process)
			if (record.ToDate.HasValue && record.ToDate.Value <= operationTime) return false;

			RelocationUtils.OrderMeasures(ref minM, ref maxM);
			if (selectBeyondRouteLeftBoundary && !minM.IsNaNOrInfinity() && !routeFirstM.IsNaNOrInfinity() && minM <= routeFirstM + mTolerance)
				minM = Double.NegativeInfinity;

			if (selectBeyondRouteRightBoundary && !maxM.IsNaNOrInfinity() && !routeLastM.IsNaNOrInfinity() && maxM >= routeLastM - mTolerance)
				maxM = Double.PositiveInfinity;

			bool res = true;
			if (!minM.IsNaNOrInfinity() && !maxM.IsNaNOrInfinity())
				res = record.ToMeasure > minM + mTolerance && record.FromMeasure < maxM - mTolerance;
			else if (!minM.IsNaNOrInfinity())
				res = record.ToMeasure > minM + mTolerance;
			else if (!maxM.IsNaNOrInfinity())
				res = record.FromMeasure < maxM - mTolerance;

			// With both bounds infinite or NaN the result stays true for any live event on the
			// route.
			return res;
		}

		/// <summary>
		/// Determines if a line event falls within a specific measure.
		/// </summary>
		/// <param name="record"><see cref="EventRecord"/> of a line event for route events.</param>
		/// <param name="routeId">Id of the netowrk route we're checking points events against.</param>
		/// <param name="minM">Minimum, starting measure to check</param>
		/// <param name="maxM">Maximum, ending measure to check</param>
		/// <param name="selectBeyondRouteLeftBoundary">If true, and <paramref name="minM"/> is the same as <paramref name="routeFirstM"/> - select any point event falling before <paramref name="minM"/>.  Used for determining if the event falls between a non-dominant portion at the beginning or end of a route.</param>
		/// <param name="selectBeyondRouteRightBoundary">If true, and <paramref name="maxM"/> is the same as <paramref name="routeLastM"/> - select any point event falling before <paramref name="maxM"/>.  Used for determining if the event falls between a non-dominant portion at the beginning or end of a route.</param>
		/// <param name="routeFirstM">Minimum measure of the route where the event falls.  Necessary for checking whether or not an event was at the end of the route and intersecting with <paramref name="minM"/> or <paramref name="maxM"/></param>
		/// <param name="routeLastM">Maximum measure of the route where the event falls.  Necessary for checking whether or not an event was at the end of the route and intersecting with <paramref name="minM"/> or <paramref name="maxM"/></param>
		/// <param name="operationTime">The start date/time of the operation being performed.</param>
		/// <param name="mTolerance">Measure tolerance</param>
		/// <param name="doesEventTouchFromMeasure">Determines if any measures with the range touches the FromMeasure of the event</param>
		public static bool IsLineEventInMeasureRange(EventRecord record, string routeId, double minM, double maxM, bool selectBeyondRouteLeftBoundary, bool selectBeyondRouteRightBoundary, double routeFirstM, double routeLastM, DateTime operationTime, double mTolerance, out bool doesEventTouchFromMeasure)
		{
			// The touch flag is set from the unordered minM, and only when both bounds are finite;
			// it is computed even when the event is on another route or has ended.
			doesEventTouchFromMeasure = false;
			if (!minM.IsNaNOrInfinity() && !maxM.IsNaNOrInfinity())
			{
				// True when the event ends at minM within tolerance, for example an event from 2
				// to 5 against a range starting at 5.
				doesEventTouchFromMeasure = Math.Abs(record.ToMeasure - minM) <= mTolerance;
			}

			return IsLineEventInMeasureRange(record, routeId, minM, maxM, selectBeyondRouteLeftBoundary, selectBeyondRouteRightBoundary, routeFirstM, routeLastM, operationTime, mTolerance);
		}
		#endregion
	}
}
