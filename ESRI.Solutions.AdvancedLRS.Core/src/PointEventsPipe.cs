/*
 * Moves and rescales point events on a route when its measures change, keeping the events'
 * locations. PreserveLocation handles a single modified segment. SnapToRoute handles a list of
 * overlapped portions, each carrying its own measure translations, and can move events to another
 * route. Both take matching events out of OriginalEvents and NewEvents through SelectEvents, and
 * add rescaled copies dated OperationTime to NewEvents. They then pass the taken originals to
 * RetireOriginalEvents. SelectEvents applies the pipe's Tolerance, FirstM and LastM to the
 * interval bounds before matching measures, and only matches events whose RouteId equals the
 * pipe's RouteId.
 */
using System;
using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Point Events pipe
    /// </summary>
    public class PointEventsPipe : EventsPipe<PointEvent>
    {

        /// <summary>
        /// Constructor for PointEventsPipe
        /// </summary>
        /// <param name="operationTime"></param>
        /// <param name="routeId"></param>
        /// <param name="tolerance"></param>
        /// <param name="firstM"></param>
        /// <param name="lastM"></param>
        /// <param name="snapEnds"></param>
        public PointEventsPipe(DateTime operationTime, string routeId, double tolerance, double firstM, double lastM, bool snapEnds = false) : 
            base(operationTime, routeId, tolerance, firstM, lastM, snapEnds)
        {
        }

        /// <summary>
        /// Preserve the locations of the events for the same position after the measure modification
        /// </summary>
        /// <param name="fromM"></param>
        /// <param name="toM"></param>
        /// <param name="segmentInfo"></param>
        internal void PreserveLocation(double fromM, double toM, ModifiedSegment segmentInfo)
        {
            // A null or invalid segment leaves both event lists untouched.
            if (segmentInfo == null || !segmentInfo.IsValid())
                return;

            List<PointEvent> eventsToPreserve = new List<PointEvent>();
            // This overload is exclusive at both ends and pulls each bound inward by Tolerance,
            // unless the bound lies within Tolerance of FirstM or LastM. SelectEvents also removes
            // the matched events from OriginalEvents.
            List<PointEvent> selectedOriginalEvents = SelectEvents(OriginalEvents, fromM, toM);
            if (selectedOriginalEvents != null && selectedOriginalEvents.Count > 0)
                eventsToPreserve.AddRange(selectedOriginalEvents);

            // Matched new events are removed from NewEvents here and come back below only as
            // rescaled copies, so none is listed twice.
            List<PointEvent> selectedNewEvents = SelectEvents(NewEvents, fromM, toM);
            if (selectedNewEvents != null && selectedNewEvents.Count > 0)
                eventsToPreserve.AddRange(selectedNewEvents);

            double factor = segmentInfo.GetFactor();
            foreach (PointEvent pointEvent in eventsToPreserve)
            {
                PointEvent event2Create = new PointEvent(pointEvent);
                // Shifts the event relative to the segment's old start, scales it and rebases it
                // on the new start. Example: OldFromMeasure=10, NewFromMeasure=12, factor=2 and
                // measure 15 give (15-10)*2+12 = 22.
                event2Create.Measure = ((event2Create.Measure.Value - segmentInfo.OldFromMeasure) * factor) + segmentInfo.NewFromMeasure;
                event2Create.FromDate = OperationTime;

                NewEvents.Add(event2Create);
            }

            // Only originals are retired; the new events taken above were already replaced by
            // their copies.
            RetireOriginalEvents(selectedOriginalEvents);
        }

        /// <summary>
        /// Snapping events to the new position
        /// </summary>
        /// <param name="overlapPortions"></param>
        /// <param name="fromM"></param>
        /// <param name="toM"></param>
        public override void SnapToRoute(List<OverlappedPortion> overlapPortions, double fromM, double toM)
        {
            if (overlapPortions == null || overlapPortions.Count == 0)
                return;

            foreach (OverlappedPortion overlapPortion in overlapPortions)
            {
                if (overlapPortion == null || !overlapPortion.IsValid() || overlapPortion.MeasureTranslations == null)
                    continue;

                // Exact double equality: the portion touches the requested range end only when the
                // measures match bit for bit.
                bool includeOverlapFrom = overlapPortion.OldFromMeasure == fromM;
                bool includeOverlapTo = overlapPortion.OldToMeasure == toM;
                // True when another portion ends exactly where this one starts, so the two share a
                // boundary.
                bool overlapExtendsLeft = overlapPortions.Exists(op => op.OldToMeasure == overlapPortion.OldFromMeasure);
                bool overlapExtendsRight = overlapPortions.Exists(op => op.OldFromMeasure == overlapPortion.OldToMeasure);

                // The left boundary is inclusive only for a portion that neither starts at fromM
                // nor adjoins another portion on its left.
                bool strictLeft = (includeOverlapFrom || overlapExtendsLeft) ? false : true;

                List<PointEvent> snappedEvents = new List<PointEvent>();
                // Arguments map as includeLeft=strictLeft, includeRight=!includeOverlapTo,
                // strictLeft=overlapExtendsLeft, strictRight=overlapExtendsRight. Where a
                // neighbouring portion adjoins, that bound is not pulled in by Tolerance.
                List<PointEvent> selectedOriginalEvents = SelectEvents(OriginalEvents, overlapPortion.OldFromMeasure, overlapPortion.OldToMeasure, strictLeft, !includeOverlapTo, overlapExtendsLeft, overlapExtendsRight);
                if (selectedOriginalEvents != null && selectedOriginalEvents.Count > 0) 
                    snappedEvents.AddRange(selectedOriginalEvents);

                List<PointEvent> selectedNewEvents = SelectEvents(NewEvents, overlapPortion.OldFromMeasure, overlapPortion.OldToMeasure, strictLeft, !includeOverlapTo, overlapExtendsLeft, overlapExtendsRight);
                if (selectedNewEvents != null && selectedNewEvents.Count > 0)
                    snappedEvents.AddRange(selectedNewEvents);

                foreach (ModifiedSegment measureTranslation in overlapPortion.MeasureTranslations)
                {
                    if (measureTranslation == null || !measureTranslation.IsValid())
                        continue;

                    // True when another translation ends exactly where this one begins. Such a
                    // translation then excludes its left bound, so an event on the shared measure
                    // goes to the translation ending there, whose right bound is inclusive.
                    bool strictRight = overlapPortion.MeasureTranslations.Exists(ms => ms.OldToMeasure == measureTranslation.OldFromMeasure);

                    List<PointEvent> snappedSegmentEvents = new List<PointEvent>();
                    // Both strict flags are set, so these bounds are not pulled in by Tolerance.
                    // Bounds within Tolerance of FirstM or LastM still become open-ended.
                    // Selection removes the events from snappedEvents, so each event is translated
                    // at most once.
                    snappedSegmentEvents = SelectEvents(snappedEvents, measureTranslation.OldFromMeasure, measureTranslation.OldToMeasure, !strictRight, true, true, true);
                    // SelectEvents returns null when snappedEvents is already empty.
                    if (snappedSegmentEvents == null)
                        continue;
                    double factor = measureTranslation.GetFactor();
                    foreach (PointEvent pointEvent in snappedSegmentEvents)
                    {
                        try
                        {
                            PointEvent event2Create = new PointEvent(pointEvent);
                            // The offset is taken from the current translation's old and new start,
                            // and the scale comes from the same translation. Example: OldFromMeasure=0,
                            // NewFromMeasure=50, factor=1 and measure 7 give 57 on NewRouteId.
                            event2Create.Measure = ((event2Create.Measure.Value - measureTranslation.OldFromMeasure) * factor) + measureTranslation.NewFromMeasure;
                            // Unlike PreserveLocation, the copy is moved to the portion's new
                            // route.
                            event2Create.RouteId = overlapPortion.NewRouteId;
                            event2Create.FromDate = OperationTime;

                            NewEvents.Add(event2Create);
                        }
                        catch (Exception e)
                        {
                            // A failure on one event is logged and skipped, so the remaining
                            // events and translations are still processed.
                            _logger.ErrorException(e.Message, e);
                        }
                    }
                }

                // Every original selected for the portion is retired, including those that no
                // translation matched.
                RetireOriginalEvents(selectedOriginalEvents);                
            }
        }

        /// <summary>
        /// Returns a string taht consiste the point event's OID, Route ID and Measure
        /// </summary>
        /// <param name="pointEvent"></param>
        /// <returns></returns>
        protected override string EventToString(PointEvent pointEvent)
        {
            // Null gives the marker text instead of throwing.
            if (pointEvent == null)
                return "empty";

            return String.Format("OID={0}, RouteId={1}, M[{2}]", pointEvent.ObjectId, pointEvent.RouteId, pointEvent.Measure.ToString());
        }

        /// <summary>
        /// Selects point events that are located int the input interval
        /// </summary>
        /// <param name="pointEvents"></param>
        /// <param name="minM"></param>
        /// <param name="maxM"></param>
        /// <param name="isInclusiveInterval">If true, the input interval is inclusive, otherwise - exclusive</param>
        /// <returns></returns>
        protected override List<PointEvent> SelectEvents(List<PointEvent> pointEvents, double minM, double maxM, bool isInclusiveInterval = false)
        {
            // The single flag sets both ends. The strict flags are false, so each bound is pulled
            // inward by Tolerance unless it lies near FirstM or LastM.
            return SelectEvents(pointEvents, minM, maxM, isInclusiveInterval, isInclusiveInterval, false, false);
        }

        /// <summary>
        /// Selects point events that are located int the input interval
        /// </summary>
        /// <param name="pointEvents"></param>
        /// <param name="minM"></param>
        /// <param name="maxM"></param>
        /// <param name="includeLeft">If true, the min(from) boundary of the interval is inclusive</param>
        /// <param name="includeRight">If true, the max(to) boundary of the interval is inclusive</param>
        /// <param name="strictLeft"></param>
        /// <param name="strictRight"></param>
        /// <returns></returns>
        protected List<PointEvent> SelectEvents(List<PointEvent> pointEvents, double minM, double maxM, bool includeLeft = false, bool includeRight = false, bool strictLeft = false, bool strictRight = false)
        {
            // Null rather than an empty list is returned for no input; callers check for null.
            if (pointEvents == null || pointEvents.Count == 0)
                return null;

            // Reversed bounds are swapped, so 20..10 is treated as 10..20. Nothing is swapped when
            // either bound is NaN.
            if (!double.IsNaN(maxM) && !double.IsNaN(minM) && minM > maxM)
            {
                double tmp = minM;
                minM = maxM;
                maxM = tmp;
            }

            if (!minM.IsNaNOrInfinity())
            {
                // A lower bound within Tolerance of FirstM becomes open-ended. Otherwise, unless
                // strict, it moves inward by Tolerance. Example: Tolerance=0.001 and FirstM=0 turn
                // minM 0.0005 into negative infinity, but minM 10 into 10.001.
                if (!FirstM.IsNaNOrInfinity() && Math.Abs(minM - FirstM) <= Tolerance)
                    minM = double.NegativeInfinity;
                else if (!strictLeft)
                    minM += Tolerance;
            }

            if (!maxM.IsNaNOrInfinity())
            {
                // The upper bound mirrors the lower one. Near LastM it becomes positive infinity,
                // otherwise it shrinks by Tolerance unless strict. Example: LastM=100 and
                // Tolerance=0.001 turn maxM 20 into 19.999.
                if (!LastM.IsNaNOrInfinity() && Math.Abs(maxM - LastM) <= Tolerance)
                    maxM = double.PositiveInfinity;
                else if (maxM.IsNaNOrInfinity() || strictRight == false)
                    maxM -= Tolerance;
            }

            // From here every branch both returns the matches and removes them from the input
            // list, so callers own the removed events.
            List<PointEvent> selectedEvents = null;
            if (minM.IsNaNOrInfinity() && maxM.IsNaNOrInfinity())
            {
                // With both bounds unbounded, every event on this route matches, including events
                // whose Measure is null.
                selectedEvents = pointEvents.FindAll(ev => ev.RouteId == RouteId);
                pointEvents.RemoveAll(ev => ev.RouteId == RouteId);
            }
            else if (minM.IsNaNOrInfinity())
            {
                if (includeRight)
                {
                    // With only an upper bound, comparisons against a null Measure are false, so
                    // such events are never selected.
                    selectedEvents = pointEvents.FindAll(ev => ev.Measure <= maxM && ev.RouteId == RouteId);
                    pointEvents.RemoveAll(ev => ev.Measure <= maxM && ev.RouteId == RouteId);
                }
                else
                {
                    selectedEvents = pointEvents.FindAll(ev => ev.Measure < maxM && ev.RouteId == RouteId);
                    pointEvents.RemoveAll(ev => ev.Measure < maxM && ev.RouteId == RouteId);
                }
            }
            else if (maxM.IsNaNOrInfinity())
            {
                if (includeLeft)
                {
                    // With only a lower bound, the same pattern applies, with includeLeft choosing
                    // between >= and >.
                    selectedEvents = pointEvents.FindAll(ev => ev.Measure >= minM && ev.RouteId == RouteId);
                    pointEvents.RemoveAll(ev => ev.Measure >= minM && ev.RouteId == RouteId);
                }
                else
                {
                    selectedEvents = pointEvents.FindAll(ev => ev.Measure > minM && ev.RouteId == RouteId);
                    pointEvents.RemoveAll(ev => ev.Measure > minM && ev.RouteId == RouteId);
                }
            }
            else
            {
                if (includeLeft)
                {
                    if (includeRight)
                    {
                        // With both bounds finite, includeLeft and includeRight choose the
                        // comparison at each end independently.
                        selectedEvents = pointEvents.FindAll(ev => minM <= ev.Measure && ev.Measure <= maxM && ev.RouteId == RouteId);
                        pointEvents.RemoveAll(ev => minM <= ev.Measure && ev.Measure <= maxM && ev.RouteId == RouteId);
                    }
                    else
                    {
                        selectedEvents = pointEvents.FindAll(ev => minM <= ev.Measure && ev.Measure < maxM && ev.RouteId == RouteId);
                        pointEvents.RemoveAll(ev => minM <= ev.Measure && ev.Measure < maxM && ev.RouteId == RouteId);
                    }
                }
                else if (includeRight)
                {
                    selectedEvents = pointEvents.FindAll(ev => minM < ev.Measure && ev.Measure <= maxM && ev.RouteId == RouteId);
                    pointEvents.RemoveAll(ev => minM < ev.Measure && ev.Measure <= maxM && ev.RouteId == RouteId);
                }
                else
                {
                    selectedEvents = pointEvents.FindAll(ev => minM < ev.Measure && ev.Measure < maxM && ev.RouteId == RouteId);
                    pointEvents.RemoveAll(ev => minM < ev.Measure && ev.Measure < maxM && ev.RouteId == RouteId);
                }
            }

            // The result can be empty but not null once the input list was non-empty.
            return selectedEvents;
        }

        /// <summary>
        /// One logger is shared by all instances and used for the per-event failures in
        /// SnapToRoute.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
