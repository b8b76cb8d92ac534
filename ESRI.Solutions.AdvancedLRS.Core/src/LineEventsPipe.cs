/*
 * Moves, splits and re-measures line events (events with a from and a to measure on one route)
 * after a route edit, building the pipe's NewEvents out of OriginalEvents and earlier results.
 * Each editing method first calls SelectEvents on both OriginalEvents and NewEvents for a measure
 * interval. SelectEvents removes what it returns from those lists, so each matched event is taken
 * out and only re-dated copies are added back to NewEvents. The original selection is then passed
 * to RetireOriginalEvents. Because NewEvents is both input and output, the order in which
 * PreserveLocation, Split and SnapToRoute run on one pipe changes which events later calls see.
 */
using System;
using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Line events pipe
    /// </summary>
    public class LineEventsPipe : EventsPipe<LineEvent>
    {
        /// <summary>
        /// Shared by every instance; used for the debug messages about unprocessed events and for
        /// errors caught in SnapToRoute.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Create events pipe
        /// </summary>
        /// <param name="operationTime">Time of operation</param>
        public LineEventsPipe(DateTime operationTime, string routeId, double tolerance, double firstM, double lastM, bool snapEnds = false) : 
            base(operationTime, routeId, tolerance, firstM, lastM, snapEnds)
        {
        }

        /// <summary>
        /// Preserve location on route segment
        /// </summary>
        /// <param name="fromM">From measure of route segment</param>
        /// <param name="toM">To measure of route segment</param>
        /// <param name="segmentInfos">
        /// List of route segments after editing
        /// </param>
        internal void PreserveLocation(double fromM, double toM, List<ModifiedSegment> segmentInfos)
        {
            // A null list means there is nothing to translate, so neither event list is touched.
            if (null == segmentInfos)
            {
                return;
            }

            // Walking backwards lets RemoveAt drop entries without skipping the one after. This
            // prunes the caller's list in place, so segments with a NaN old from, old to or new
            // from measure are gone for the caller too.
            for (int i = segmentInfos.Count - 1; i >= 0; i--)
            {
                ModifiedSegment modifiedSegment = segmentInfos[i];
                if (double.IsNaN(modifiedSegment.OldFromMeasure) ||
                    double.IsNaN(modifiedSegment.OldToMeasure) ||
                    double.IsNaN(modifiedSegment.NewFromMeasure))
                {
                    segmentInfos.RemoveAt(i);
                }
            }
            // If every segment was dropped, nothing is selected and no event is moved or re-dated.
            if (segmentInfos.Count == 0)
            {
                return;
            }

            // These record whether some edited segment began at the route's FirstM or ended at its
            // LastM, within Tolerance. The shifts are later applied to event ends lying beyond
            // those route ends.
            bool isFirstMeasurePreserved = false;
            bool isLastMeasurePreserved = false;
            double fShift = 0;
            double lShift = 0;

            foreach (ModifiedSegment info in segmentInfos)
            {
                // Example: with FirstM 0, Tolerance 0.001 and a segment whose old from is 0 and
                // new from is 5, fShift becomes 5, so an event end at -2 later maps to 3. When
                // several segments match, the last one in the list sets the shift.
                if (info != null &&
                    !FirstM.IsNaNOrInfinity() &&
                    !info.OldFromMeasure.IsNaNOrInfinity() &&
                    Math.Abs(info.OldFromMeasure - FirstM) <= Tolerance)
                {
                    fShift = info.NewFromMeasure - info.OldFromMeasure;

                    isFirstMeasurePreserved = true;
                }

                if (info != null &&
                    !LastM.IsNaNOrInfinity() &&
                    !info.OldToMeasure.IsNaNOrInfinity() &&
                    Math.Abs(info.OldToMeasure - LastM) <= Tolerance)
                {
                    // This uses the shift of the segment's to end, which the route end moves by.
                    lShift = info.NewToMeasure - info.OldToMeasure;

                    isLastMeasurePreserved = true;
                }
            }

            // Select events touching processing segment from both existing and new events
            List<LineEvent> eventsToProcess = new List<LineEvent>();

            // These events are removed from OriginalEvents here; the only copies that come back go
            // into NewEvents below.
            List<LineEvent> origSelection = SelectEvents(OriginalEvents, fromM, toM);
            if (origSelection != null && origSelection.Count > 0)
            {
                eventsToProcess.AddRange(origSelection);
            }

            List<LineEvent> newSelection = SelectEvents(NewEvents, fromM, toM);
            if (newSelection != null && newSelection.Count > 0)
            {
                eventsToProcess.AddRange(newSelection);
            }

            foreach (LineEvent lineEvent in eventsToProcess)
            {
                bool isFromMeasurePosShifted = false;
                bool isToMeasurePosShifted = false;
                double positionOnNew1 = double.NaN;
                double positionOnNew2 = double.NaN;

                // Segments are tried in list order, and for each event end the first segment whose
                // widened old range contains it decides its new position.
                foreach (ModifiedSegment info in segmentInfos)
                {
                    // Min From measure on route for this portion
                    var fromMTolerance = Math.Min(info.OldFromMeasure, info.OldToMeasure) - Tolerance;
                    // Taking min and max makes the window work for reversed segments. Example: old
                    // from 20, old to 10 and Tolerance 0.5 give the window [9.5, 20.5].
                    var toMTolerance = Math.Max(info.OldFromMeasure, info.OldToMeasure) + Tolerance;

                    if (!isFromMeasurePosShifted && fromMTolerance <= lineEvent.FromMeasure.Value && lineEvent.FromMeasure.Value <= toMTolerance)
                    {
                        // From measure is inside this portion
                        var factor = info.GetFactor();
                        // Linear map from the segment's old start to its new start. Example: old
                        // from 10, new from 15 and an event from-measure of 12 give (12 - 10) *
                        // factor + 15, which is 17 when GetFactor returns 1.
                        positionOnNew1 = (lineEvent.FromMeasure.Value - info.OldFromMeasure) * factor + info.NewFromMeasure;
                        isFromMeasurePosShifted = true;
                    }

                    if (!isToMeasurePosShifted && fromMTolerance <= lineEvent.ToMeasure.Value && lineEvent.ToMeasure.Value <= toMTolerance)
                    {
                        // To measure is inside this portion
                        var factor = info.GetFactor();
                        positionOnNew2 = (lineEvent.ToMeasure.Value - info.OldFromMeasure) * factor + info.NewFromMeasure;
                        isToMeasurePosShifted = true;
                    }

                    if (isFromMeasurePosShifted && isToMeasurePosShifted)
                    {
                        break;
                    }
                }

                // Ends inside no segment fall back to the route-end shifts. An end below FirstM -
                // Tolerance uses fShift, and one above LastM + Tolerance uses lShift. Any other
                // end keeps its old value.
                if (!isFromMeasurePosShifted)
                {
                    if (isFirstMeasurePreserved && lineEvent.FromMeasure.Value < FirstM - Tolerance)
                    {
                        // From measure is before interval will be shifted using fShift
                        positionOnNew1 = lineEvent.FromMeasure.Value + fShift;
                        isFromMeasurePosShifted = true;
                    }

                    // The !isFromMeasurePosShifted guard makes the FirstM rule win when both rules
                    // could apply.
                    if (!isFromMeasurePosShifted && isLastMeasurePreserved && lineEvent.FromMeasure.Value > LastM + Tolerance)
                    {
                        // From measure is after interval will be shifted using lShift
                        positionOnNew1 = lineEvent.FromMeasure.Value + lShift;
                        isFromMeasurePosShifted = true;
                    }
                }

                if (!isToMeasurePosShifted)
                {
                    // To measure is outside
                    if (isFirstMeasurePreserved && lineEvent.ToMeasure.Value < FirstM - Tolerance)
                    {
                        // To measure is before interval will be shifted using fShift
                        positionOnNew2 = lineEvent.ToMeasure.Value + fShift;
                        isToMeasurePosShifted = true;
                    }

                    if (!isToMeasurePosShifted && isLastMeasurePreserved && lineEvent.ToMeasure.Value > LastM + Tolerance)
                    {
                        // To measure is after interval will be shifted using lShift
                        positionOnNew2 = lineEvent.ToMeasure.Value + lShift;
                        isToMeasurePosShifted = true;
                    }
                }

                // Clone event and set new measurements
                LineEvent newEv = new LineEvent(lineEvent);
                // The copy gets OperationTime as its FromDate whichever branch follows.
                newEv.FromDate = OperationTime;
                // When neither end moved, the event is added once, in the branch below, and the
                // shared Add is skipped.
                if (isFromMeasurePosShifted || isToMeasurePosShifted)
                {
                    // Only ends that were mapped are overwritten. An event whose from lies in a
                    // segment but whose to falls between segments keeps its old to measure.
                    if (isFromMeasurePosShifted)
                    {
                        newEv.FromMeasure = positionOnNew1;
                    }

                    if (isToMeasurePosShifted)
                    {
                        newEv.ToMeasure = positionOnNew2;
                    }
                }
                else
                {
                    _logger.Debug("Unprocessed event: " + EventToString(lineEvent));

                    // no new measures, just accept based on current dates
                    LineEvent ev = new LineEvent(lineEvent);
                    ev.FromDate = OperationTime;
                    NewEvents.Add(ev);
                    continue;
                }

                NewEvents.Add(newEv);
            }

            // Only the OriginalEvents selection is retired. Events taken from NewEvents were
            // removed by SelectEvents and are replaced by the copies added above.
            RetireOriginalEvents(origSelection);
        }

        /// <summary>
        /// Split original route events at interval
        /// </summary>
        /// <param name="fromM">From measure</param>
        /// <param name="toM">To measure</param>
        /// <param name="isRetireMiddlePart">If true removed events middle part between fromM and toM</param>
        internal void Split(double fromM, double toM, bool isRetireMiddlePart)
        {
            // Events from both lists are handled alike, so pieces produced by earlier operations
            // can be split again.
            List<LineEvent> eventsToProcess = new List<LineEvent>();

            List<LineEvent> origSelection = SelectEvents(OriginalEvents, fromM, toM);
            if (origSelection != null && origSelection.Count > 0)
            {
                eventsToProcess.AddRange(origSelection);
            }

            List<LineEvent> newSelection = SelectEvents(NewEvents, fromM, toM);
            if (newSelection != null && newSelection.Count > 0)
            {
                eventsToProcess.AddRange(newSelection);
            }

            foreach (LineEvent lineEvent in eventsToProcess)
            {
                // An event is cut at fromM only when fromM is finite, is not within Tolerance of
                // FirstM, and lies strictly inside the event. Example: with FirstM 0 and LastM
                // 100, the event [0, 100] split at [30, 60] is cut at both ends.
                bool isFromMeasureShifted = !(!FirstM.IsNaNOrInfinity() && Math.Abs(fromM - FirstM) <= Tolerance)
                                            && !fromM.IsNaNOrInfinity() && lineEvent.FromMeasure.Value < fromM && lineEvent.ToMeasure.Value > fromM;
                bool isToMeasureShifted = !(!LastM.IsNaNOrInfinity() && Math.Abs(toM - LastM) <= Tolerance)
                                          && !toM.IsNaNOrInfinity() && lineEvent.ToMeasure.Value > toM && lineEvent.FromMeasure.Value < toM;
                if (isFromMeasureShifted)
                {
                    // Retire part of event
                    LineEvent retiredNewEv = new LineEvent(lineEvent);
                    // The left piece keeps the event's original from measure and ends at fromM; in
                    // the example it is [0, 30].
                    retiredNewEv.ToMeasure = fromM;
                    retiredNewEv.FromDate = OperationTime;
                    NewEvents.Add(retiredNewEv);
                }

                if (isToMeasureShifted)
                {
                    // Retire part of event
                    LineEvent retiredNewEv = new LineEvent(lineEvent);
                    // The right piece starts at toM and keeps the original to measure; in the
                    // example it is [60, 100].
                    retiredNewEv.FromMeasure = toM;
                    retiredNewEv.FromDate = OperationTime;
                    NewEvents.Add(retiredNewEv);
                }
                // When the middle is kept, the event is clipped to [fromM, toM], giving [30, 60]
                // in the example. Ends that were not cut keep their values. When the middle is
                // retired, only the outer pieces, if any, remain.
                if (!isRetireMiddlePart)
                {
                    // Create event from fromM to toM
                    LineEvent newEv = new LineEvent(lineEvent);
                    if (isFromMeasureShifted)
                    {
                        newEv.FromMeasure = fromM;
                    }

                    if (isToMeasureShifted)
                    {
                        newEv.ToMeasure = toM;
                    }

                    newEv.FromDate = OperationTime;
                    NewEvents.Add(newEv);
                }
            }

            // The selection is retired even when no cut applied, and each selected event is
            // re-added only as a re-dated copy.
            RetireOriginalEvents(origSelection);
        }

        /// <summary>
        /// Update measures fro overlapped protions
        /// </summary>
        /// <param name="overlapPortions">List overlapped portions</param>
        public override void SnapToRoute(List<OverlappedPortion> overlapPortions, double fromM, double toM)
        {
            // A null or empty portion list leaves both event lists untouched.
            if (null == overlapPortions || overlapPortions.Count == 0)
            {
                return;
            }
            foreach (OverlappedPortion portion in overlapPortions)
            {
                // Portions that are null or fail IsValid are skipped without selecting anything.
                if (portion == null || !portion.IsValid())
                {
                    continue;
                }

                // The portion-wide factor is the fallback for ends that no valid measure
                // translation covers.
                var factor = portion.GetFactor();

                List<LineEvent> eventsToProcess = new List<LineEvent>();

                // Selection uses the portion's old measures, since event measures still refer to
                // the route before the edit.
                List<LineEvent> origSelection = SelectEvents(OriginalEvents, portion.OldFromMeasure, portion.OldToMeasure);
                if (origSelection != null && origSelection.Count > 0)
                {
                    eventsToProcess.AddRange(origSelection);
                }

                List<LineEvent> newSelection = SelectEvents(NewEvents, portion.OldFromMeasure, portion.OldToMeasure);
                if (newSelection != null && newSelection.Count > 0)
                {
                    eventsToProcess.AddRange(newSelection);
                }

                foreach (LineEvent lineEvent in eventsToProcess)
                {
                    try
                    {
                        // An event crosses a bound only when that bound lies strictly between its
                        // from and to measures.
                        bool isCrossingFromMeasure = lineEvent.FromMeasure.Value < portion.OldFromMeasure && lineEvent.ToMeasure.Value > portion.OldFromMeasure;
                        bool isCrossingToMeasure = lineEvent.ToMeasure.Value > portion.OldToMeasure && lineEvent.FromMeasure.Value < portion.OldToMeasure;
                        // isInsideEvent includes both crossing cases. The else branch is therefore
                        // reached only for matched events that neither cross nor lie within the
                        // old interval, such as those taken in by tolerance or by an infinite
                        // bound.
                        bool isInsideEvent = isCrossingFromMeasure || isCrossingToMeasure ||
                                             lineEvent.FromMeasure.Value >= portion.OldFromMeasure && lineEvent.ToMeasure.Value <= portion.OldToMeasure;

                        if (isCrossingFromMeasure || isCrossingToMeasure || isInsideEvent)
                        {
                            if (isCrossingFromMeasure || isCrossingToMeasure)
                            {
                                if (isCrossingFromMeasure)
                                {
                                    // Retire part of event
                                    LineEvent retiredNewEv = new LineEvent(lineEvent);
                                    // The part before the portion stays on the original route and
                                    // measures and ends at the portion's old from measure.
                                    retiredNewEv.ToMeasure = portion.OldFromMeasure;
                                    retiredNewEv.FromDate = OperationTime;
                                    NewEvents.Add(retiredNewEv);
                                }

                                if (isCrossingToMeasure)
                                {
                                    // Retire part of event
                                    LineEvent retiredNewEv = new LineEvent(lineEvent);
                                    // The part after the portion starts at the portion's old to
                                    // measure.
                                    retiredNewEv.FromMeasure = portion.OldToMeasure;
                                    retiredNewEv.FromDate = OperationTime;
                                    NewEvents.Add(retiredNewEv);
                                }
                            }

                            if (isInsideEvent)
                            {
                                LineEvent newEv = new LineEvent(lineEvent);
                                bool bFoundFrom = false;
                                bool bFoundTo = false;

                                if (isCrossingFromMeasure)
                                {
                                    // new event from measure at old from measure of portion instead of shifting based on factor
                                    newEv.FromMeasure = portion.OldFromMeasure;
                                }
                                else
                                {
                                    // List.Find returns the first valid translation whose old
                                    // range contains the from measure, or null. This bounds check
                                    // is inclusive and has no tolerance.
                                    ModifiedSegment fromTranslation = portion.MeasureTranslations.Find(mt =>
                                        mt.IsValid() && mt.OldFromMeasure <= lineEvent.FromMeasure.Value &&
                                        lineEvent.FromMeasure.Value <= mt.OldToMeasure);
                                    if (fromTranslation != null)
                                    {
                                        var measureFactor = fromTranslation.GetFactor();
                                        newEv.FromMeasure = (newEv.FromMeasure - fromTranslation.OldFromMeasure) * measureFactor + fromTranslation.NewFromMeasure;
                                        bFoundFrom = true;
                                    }
                                }

                                if (!bFoundFrom)
                                {
                                    // Example: portion old [0, 100] and new from 200, event from
                                    // 40 with no covering translation gives (40 - 0) * factor +
                                    // 200, which is 240 when the factor is 1.
                                    newEv.FromMeasure = (newEv.FromMeasure - portion.OldFromMeasure) * factor + portion.NewFromMeasure;
                                }

                                if (isCrossingToMeasure)
                                {
                                    // new event to measure at old to measure of portion instead of shifting based on factor
                                    newEv.ToMeasure = portion.OldToMeasure;
                                }
                                else
                                {
                                    // Same lookup for the to measure, done on its own, so the two
                                    // ends may use different translations.
                                    ModifiedSegment toTranslation = portion.MeasureTranslations.Find(mt =>
                                        mt.IsValid() && mt.OldFromMeasure <= lineEvent.ToMeasure.Value &&
                                        lineEvent.ToMeasure.Value <= mt.OldToMeasure);
                                    if (toTranslation != null)
                                    {
                                        var measureFactor = toTranslation.GetFactor();
                                        newEv.ToMeasure = (newEv.ToMeasure - toTranslation.OldFromMeasure) * measureFactor + toTranslation.NewFromMeasure;
                                        bFoundTo = true;
                                    }
                                }

                                if (!bFoundTo)
                                {
                                    // Like the from side: a clamped crossing end maps to
                                    // NewFromMeasure + (OldToMeasure - OldFromMeasure) * factor.
                                    newEv.ToMeasure = (newEv.ToMeasure - portion.OldFromMeasure) * factor + portion.NewFromMeasure;
                                }

                                // The translated part moves to the portion's new route, while the
                                // clipped outer parts keep the original RouteId.
                                newEv.RouteId = portion.NewRouteId;
                                newEv.FromDate = OperationTime;
                                NewEvents.Add(newEv);
                            }
                        }
                        else
                        {
                            _logger.Debug("Unprocessed event: " + EventToString(lineEvent));

                            // no new measures, just accept based on current dates
                            LineEvent ev = new LineEvent(lineEvent);
                            ev.FromDate = OperationTime;
                            NewEvents.Add(ev);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one event is logged and the loop moves on to the next
                        // event. An event that failed is already out of its source list, so
                        // nothing is added back for it.
                        _logger.ErrorException(ex.Message, ex);
                    }
                }

                // Retirement runs once per portion, for that portion's original selection only.
                RetireOriginalEvents(origSelection);
            }
        }

        /// <summary>
        /// Event to string
        /// </summary>
        /// <param name="lineEvent">Line event</param>
        /// <returns>String presentation of event</returns>
        protected override string EventToString(LineEvent lineEvent)
        {
            // Lets the debug messages print a null event without throwing.
            if (lineEvent == null)
            {
                return "empty";
            }
            return "OID=" + lineEvent.ObjectId
                   + ", RouteId=" + lineEvent.RouteId + ", M[" + lineEvent.FromMeasure + ", " +
                   lineEvent.ToMeasure + "]";
        }

        /// <summary>
        /// This function selects all events matched for this route and overlapped between minM and maxM
        /// </summary>
        /// <param name="lineEvents">List of events where to select</param>
        /// <param name="minM">Start of measure interval</param>
        /// <param name="maxM">End of measure interval</param>
        /// <param name="isInclusiveInterval">Is interval measurements will be included. </param>
        /// <returns>Matched events</returns>
        /// <remarks>
        /// Selected events will be removed from lineEvents
        /// </remarks>
        protected override List<LineEvent> SelectEvents(List<LineEvent> lineEvents, double minM, double maxM,
            bool isInclusiveInterval = false)
        {
            // Returns null rather than an empty list; every caller here checks for null before
            // using the result.
            if (lineEvents == null || lineEvents.Count == 0)
            {
                return null;
            }

            // swap fromM and toM if needed
            if (!double.IsNaN(maxM) && !double.IsNaN(minM) && minM > maxM)
            {
                double vTmp = minM;
                minM = maxM;
                maxM = vTmp;
            }

            // An interval bound within Tolerance of the route's first or last measure becomes
            // infinite, so events hanging past the route ends are included.
            if (!minM.IsNaNOrInfinity() && !FirstM.IsNaNOrInfinity() && Math.Abs(minM - FirstM) <= Tolerance)
            {
                minM = double.NegativeInfinity;
            }

            if (!maxM.IsNaNOrInfinity() && !LastM.IsNaNOrInfinity() && Math.Abs(maxM - LastM) <= Tolerance)
            {
                maxM = double.PositiveInfinity;
            }

            List<LineEvent> res = null;
            // Four cases follow, by which bounds count as NaN or infinite under IsNaNOrInfinity.
            // Each case requires the event's RouteId to equal the pipe's RouteId.
            if (minM.IsNaNOrInfinity())
            {
                if (maxM.IsNaNOrInfinity())
                {
                    // select whole L interval
                    res = lineEvents.FindAll(ev => ev.RouteId == RouteId);
                    // The same predicate is used for FindAll and RemoveAll, so exactly the
                    // returned events leave the source list.
                    lineEvents.RemoveAll(ev => ev.RouteId == RouteId);
                }
                else
                {
                    // (-Infinity; maxM)
                    maxM = maxM - Tolerance;
                    // Upper bound only: the event must start before maxM - Tolerance. An event
                    // just touching maxM within tolerance is not taken.
                    res = lineEvents.FindAll(ev => ev.FromMeasure < maxM && ev.RouteId == RouteId);
                    lineEvents.RemoveAll(ev => ev.FromMeasure < maxM && ev.RouteId == RouteId);
                }
            }
            else
            {
                if (maxM.IsNaNOrInfinity())
                {
                    // (minM; +Infinity)
                    minM = minM + Tolerance;
                    // Lower bound only: the event must end after minM + Tolerance.
                    res = lineEvents.FindAll(ev => ev.ToMeasure > minM && ev.RouteId == RouteId);
                    lineEvents.RemoveAll(ev => ev.ToMeasure > minM && ev.RouteId == RouteId);
                }
                else
                {
                    // (minM; maxM)
                    maxM = maxM - Tolerance;
                    // Example: minM 10, maxM 20 and Tolerance 0.5 select events that start in
                    // [9.5, 19.5), or that start at or before 9.5 and end after 10.5. So [5, 12]
                    // is taken, while [5, 10.2] and [19.6, 25] are not. A null measure compares
                    // false under C# lifted operators, so such an event is not taken here.
                    var minMPlusTolerance = minM + Tolerance;
                    minM = minM - Tolerance;
                    res = lineEvents.FindAll(ev => ((ev.FromMeasure >= minM && ev.FromMeasure < maxM) 
                        || (ev.FromMeasure <= minM && ev.ToMeasure > minMPlusTolerance)) && ev.RouteId == RouteId);
                    lineEvents.RemoveAll(ev => ((ev.FromMeasure >= minM && ev.FromMeasure < maxM) 
                        || (ev.FromMeasure <= minM && ev.ToMeasure > minMPlusTolerance)) && ev.RouteId == RouteId);
                }
            }
            // Null is returned only for a null or empty input list. Otherwise the result may be an
            // empty list.
            return res;
        }
    }
}
