/*
 * Applies event behaviors to one event table when part of a route is realigned so that stretches
 * of it overlap other routes, with upstream and downstream calibrated portions around the
 * realigned one. ApplyBehavior resolves the overlap, realign and calibrate behaviors, stores the
 * LRS, network and network feature class in fields that later route-shape queries read, and sends
 * point or line events to per-portion handlers. For line events that cross the realigned portion,
 * pieces on overlapped portions are mapped onto the other routes, the rest is covered by gap or
 * carried events, and the old row is retired and replaced by copies. Handled row ids go into
 * ProcessedEvents when it is non-null, and the handlers that check it skip those rows.
 */
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using System;
using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Route edit info for a realignment with overlaps, where OverlappedPortions adds to the
    /// realigned, upstream and downstream portions of the base class.
    /// </summary>
    public class RealignOverlapRouteInfo : RealignRouteInfo
    {
        /// <summary>
        /// Used to log exceptions caught while handling one overlapped portion, so the loop can go
        /// on with the next portion.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A line event produced from an old event, which also keeps the measure range on the old
        /// route that it came from. That old range orders the new events and finds the gaps between
        /// them.
        /// </summary>
        private class NewLineEvent : LineEvent
        {
            public double OldFromMeasure { get; private set; }
            public double OldToMeasure { get; private set; }
            /// <summary>
            /// The old measures are fixed at construction. The new FromMeasure and ToMeasure, route
            /// and dates are set afterwards by the caller.
            /// </summary>
            public NewLineEvent(double oldFromMeasure, double oldToMeasure)
            {
                OldFromMeasure = oldFromMeasure;
                OldToMeasure = oldToMeasure;
            }
        }
        /// <summary>
        /// Pairs one existing line event with the new events that will replace it. NewEvents is
        /// kept ordered by OldFromMeasure so GenerateGapEvents can walk it from start to end.
        /// </summary>
        private class LineEventTransformer
        {
            public LineEvent OldEvent { get; private set; }
            public List<NewLineEvent> NewEvents { get; private set; }
            public LineEventTransformer(LineEvent oldEvent)
            {
                OldEvent = oldEvent;
                NewEvents = new List<NewLineEvent>();
            }
            /// <summary>
            /// Inserts the event so NewEvents stays sorted by OldFromMeasure, and ignores null.
            /// </summary>
            public void AddNewLineEventSorted(NewLineEvent newLineEvent)
            {
                if (newLineEvent == null)
                {
                    return;
                }
                // Counts the events with a strictly smaller OldFromMeasure, which gives the insert
                // index. For old starts 2, 5 and 8, a new start of 5 stops at index 1, so ties go
                // before the existing equal entry.
                int count = 0;
                foreach (var event_ in NewEvents)
                {
                    if (newLineEvent.OldFromMeasure <= event_.OldFromMeasure)
                    {
                        break;
                    }
                    count++;
                }
                NewEvents.Insert(count, newLineEvent);
            }
            /// <summary>
            /// Returns the parts of the old event's measure range that no new event covers, using
            /// old measures. For an old event 0–10 with new events covering 2–4 and 6–8, the gaps
            /// are 0–2, 4–6 and 8–10. NewEvents must already be sorted.
            /// </summary>
            public List<NewLineEvent> GenerateGapEvents()
            {
                List<NewLineEvent> gapEvents = new List<NewLineEvent>();
                // Reading .Value means the old event must have both measures set.
                double currentFromMeasure = OldEvent.FromMeasure.Value;
                foreach (var event_ in NewEvents)
                {
                    // A gap exists only when the next new event starts after the point reached so
                    // far. Touching ranges such as 2–4 followed by 4–6 give no gap.
                    if (event_.OldFromMeasure > currentFromMeasure)
                    {
                        gapEvents.Add(new NewLineEvent(currentFromMeasure, event_.OldFromMeasure));
                    }
                    // The point reached moves to the end of this event. The next gap, if any,
                    // starts there.
                    currentFromMeasure = event_.OldToMeasure;
                }
                // Covers any tail from the end of the last new event to the old event's end. With
                // no new events, this yields one gap spanning the whole old event.
                if (currentFromMeasure < OldEvent.ToMeasure.Value)
                {
                    gapEvents.Add(new NewLineEvent(currentFromMeasure, OldEvent.ToMeasure.Value));
                }
                return gapEvents;
            }
        }
        /// <summary>
        /// These three fields are set by ApplyBehavior. The helpers that query route shapes read
        /// them, so they must run after it.
        /// </summary>
        private Lrs _lrs;
        private Network _network;
        private IFeatureClass _networkFeatureClass;
        /// <summary>
        /// Each entry gives an old measure range on this route and the route (NewRouteId) and new
        /// from-measure it maps onto. The factor from GetFactor scales the mapping.
        /// </summary>
        public List<OverlappedPortion> OverlappedPortions = new List<OverlappedPortion>();
        /// <summary>
        /// Builds the activity text from a resource format string. Missing portions show the null
        /// resource text, and each overlapped portion appears on its own line after its new route
        /// id.
        /// </summary>
        public override string ToString()
        {
            string overlappedPortionString = "";
            foreach (ModifiedRouteSegment overlappedPortion in OverlappedPortions)
            {
                overlappedPortionString += overlappedPortion.NewRouteId + " " + overlappedPortion.ToString() + Environment.NewLine;
            }
            return string.Format(Resources.RealignOverlapRouteInfo_Activity, Environment.NewLine, RealignedPortion == null ? Resources.Null : RealignedPortion.ToString(),
                DownStreamPortion == null ? Resources.Null : DownStreamPortion.ToString(), UpStreamPortion == null ? Resources.Null : UpStreamPortion.ToString(), overlappedPortionString);
        }

        /// <summary>
        /// True when the table must be visited: it is featurized, so shapes need regenerating, or
        /// any of the overlap, calibrate or realign behaviors changes measures.
        /// </summary>
        public override bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
        {
            EventBehaviorType ovelapRoute = RouteEditActivityInfo.FindEventBehaviorType(lrsEvent, eventBehaviors,
                ActivityTypes.RealignOverlap);
            EventBehaviorType calibrateRoute = RouteEditActivityInfo.FindEventBehaviorType(lrsEvent, eventBehaviors,
                ActivityTypes.CalibrateRoute);
            EventBehaviorType realignRoute = RouteEditActivityInfo.FindEventBehaviorType(lrsEvent, eventBehaviors,
                ActivityTypes.RealignRoute);
            // With behaviors disabled, all three count as constant, so only featurized tables are
            // modified.
            if (DoNotApplyEventBehaviors)
            {
                ovelapRoute = EventBehaviorType.EventMeasureConstant;
                calibrateRoute = EventBehaviorType.EventMeasureConstant;
                realignRoute = EventBehaviorType.EventMeasureConstant;
            }
            return lrsEvent.IsFeaturized ||
                   ovelapRoute != EventBehaviorType.EventMeasureConstant ||
                   calibrateRoute != EventBehaviorType.EventMeasureConstant ||
                   realignRoute != EventBehaviorType.EventMeasureConstant;
        }

        /// <summary>
        /// Entry point for one event table. Nothing happens unless the realigned portion exists and
        /// is valid. Point and line events are handled separately, and events with other reference
        /// offset types are reshaped per portion instead.
        /// </summary>
        public override void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent,
            ITable eventTable, Lrs lrs, Network network, IFeatureClass networkFeatureClass, IProgressDialogObjects progressDialogObjects)
        {
            if (RealignedPortion == null || !RealignedPortion.IsValid())
            {
                return;
            }
            // Stored for the helpers, which query the shapes of overlapped routes through these
            // fields.
            _lrs = lrs;
            _network = network;
            _networkFeatureClass = networkFeatureClass;
            // The M tolerance of the network feature class widens the measure queries that fetch
            // events.
            double mTolerance = networkFeatureClass.GetMTolerance();

            EventBehaviorType ovelapRoute = RouteEditActivityInfo.FindEventBehaviorType(lrsEvent, eventBehaviors,
                ActivityTypes.RealignOverlap);
            EventBehaviorType calibrateRoute = RouteEditActivityInfo.FindEventBehaviorType(lrsEvent, eventBehaviors,
                ActivityTypes.CalibrateRoute);
            EventBehaviorType realignRoute = RouteEditActivityInfo.FindEventBehaviorType(lrsEvent, eventBehaviors,
                               ActivityTypes.RealignRoute);
            if (DoNotApplyEventBehaviors)
            {
                calibrateRoute = EventBehaviorType.EventMeasureConstant;
                ovelapRoute = EventBehaviorType.EventMeasureConstant;
                realignRoute = EventBehaviorType.EventMeasureConstant;
            }
            // A non-featurized table is skipped only when all three behaviours are constant,
            // matching ShouldEventsBeModifed.
            if (ovelapRoute == EventBehaviorType.EventMeasureConstant
                && realignRoute == EventBehaviorType.EventMeasureConstant
                && calibrateRoute == EventBehaviorType.EventMeasureConstant
                && !lrsEvent.IsFeaturized)
            {
                return;
            }
            // When the realigned portion's measures change, the calibrated portions next to it are
            // also treated as changing, whatever the calibrate behavior was.
            if (realignRoute == EventBehaviorType.EventMeasureChanges)
            {
                calibrateRoute = EventBehaviorType.EventMeasureChanges;
            }
            IPolyline routePolyline = null;
            // The shape of the edited route at OperationTime is needed only to locate shapes for
            // featurized tables, so it stays null otherwise.
            if (lrsEvent.IsFeaturized)
            {
                routePolyline = RouteGeometry.QueryRouteShape(_lrs, _network, RouteId, OperationTime, _networkFeatureClass);
            }
            if (lrsEvent.IsPointEvent)
            {
                PointEventRepository pointEventRepository = new PointEventRepository(eventTable, lrsEvent, OperationTime, false);
                
                // Events without a reference offset, or with station offsets, are handled by
                // measure. All other offset types regenerate their shapes per portion.
                if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.None || 
                    lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
                {                    
                    // Point events are fetched only within the realigned portion's old measure
                    // range. The same list feeds both realigned-portion handlers.
                    List<PointEvent> pointEvents = GetPointEvents(RouteId, lrsEvent, pointEventRepository, RealignedPortion.OldFromMeasure, RealignedPortion.OldToMeasure, mTolerance);
                    // Returning here also skips the upstream and downstream calibrated portions
                    // for point events.
                    if (pointEvents == null || pointEvents.Count == 0)
                    {
                        return;
                    }
                    // The overlap handler runs first, and it records the points it reassigns or
                    // retires in ProcessedEvents.
                    HandlePointEventsInOverlappedRealignedPortions(ovelapRoute, lrsEvent, pointEventRepository, pointEvents, routePolyline, progressDialogObjects);
                    HandlePointEventsInRealignedPortionWithNoOverlaps(realignRoute, lrsEvent, pointEventRepository, pointEvents, routePolyline, progressDialogObjects);
                    // Each calibrated portion is handled on its own, with the possibly promoted
                    // calibrate behavior.
                    HandlePointEventsInCalibratedPortion(calibrateRoute, lrsEvent, pointEventRepository, UpStreamPortion, routePolyline, progressDialogObjects, mTolerance);
                    HandlePointEventsInCalibratedPortion(calibrateRoute, lrsEvent, pointEventRepository, DownStreamPortion, routePolyline, progressDialogObjects, mTolerance);
                }
                else
                {
                    // The realigned, upstream and downstream portions are reshaped in turn.
                    // eventTable is passed as a feature class, which is null for a non-featurized
                    // table.
                    PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, RealignedPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
                    PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, UpStreamPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
                    PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, DownStreamPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
                }
            }
            else // this is a line event
            {
                LineEventRepository lineEventRepository = new LineEventRepository(eventTable, lrsEvent, OperationTime, false);
                if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.None || 
                    lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
                {
                    // When overlap events are reassigned, line events are split onto the
                    // overlapping routes and the realign behavior decides what happens to the
                    // uncovered remainder. Otherwise the realigned portion is handled with the
                    // overlap behavior.
                    if (ovelapRoute == EventBehaviorType.EventIsReassigned)
                    {
                        HandleLineEventsInOverlappingRealignedPortion(realignRoute, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects, mTolerance);
                    }
                    else
                    {
                        HandleLineEventsInRealignedPortion(ovelapRoute, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects, mTolerance);
                    }
                    // Calibrated portions run after the realigned portion for both branches.
                    HandleLineEventsInCalibratedPortions(calibrateRoute, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects, mTolerance);
                }
                else
                {
                    LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, RealignedPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
                    LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, UpStreamPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
                    LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, DownStreamPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
                }
            }
        }

        /// <summary>
        /// Splits each line event that crosses the realigned portion into pieces on the overlapped
        /// routes plus the pieces chosen by the realign behavior. It then writes these as copies of
        /// the old row and retires the old row at OperationTime.
        /// </summary>
        private void HandleLineEventsInOverlappingRealignedPortion(EventBehaviorType realignNoOverlapsBehaviorType, EventTable lrsEvent, LineEventRepository lineEventRepository,
                                                  IPolyline routePolyline, IProgressDialogObjects progressDialogObjects, double mTolerance)
        {
            // Only measure-based events (no offset, or station offset) are split here.
            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.None && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
            {
                return;
            }
            // for the lineEvent in the Overlapped Realigned portion, we actually start with
            // all lineEvents from the realignment area rather than each overlapped area separately
            // because we want to get all new events and for them to have gaps in between if 
            // some areas are not covered by other events.
            double minMeasure, maxMeasure;
            // The fetch spans the realigned and both calibrated portions, so events that start or
            // end beyond the realigned portion are found too.
            GetMinAndMaxAffectedMeasures(out minMeasure, out maxMeasure);
            List<LineEvent> lineEvents = GetLineEvents(RouteId, lrsEvent, lineEventRepository, minMeasure, maxMeasure, mTolerance);
            if (lineEvents == null || lineEvents.Count == 0)
            {
                return;
            }
            List<LineEventTransformer> lineEventTransformers = new List<LineEventTransformer>();
            // Min and max make the test below work even if the portion's old measures are given in
            // descending order.
            double realignMinMeasure = Math.Min(RealignedPortion.OldFromMeasure, RealignedPortion.OldToMeasure);
            double realignMaxMeasure = Math.Max(RealignedPortion.OldFromMeasure, RealignedPortion.OldToMeasure);
            // The strict comparisons leave out events that only touch an end of the realigned
            // portion. For a realigned range 10–20, an event 20–25 is not taken.
            foreach (LineEvent lineEvent in lineEvents)
            {
                // Events lying wholly in a calibrated portion are left to the calibrated handler.
                if (!IsInProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId)
                    && lineEvent.FromMeasure.Value < realignMaxMeasure
                    && lineEvent.ToMeasure.Value > realignMinMeasure)
                {
                    lineEventTransformers.Add(new LineEventTransformer(lineEvent));
                }
            }
            // Order matters. Snapping fills NewEvents with the overlapped pieces first, and gap
            // generation then measures what those pieces leave uncovered.
            SnapLineEventsInOverlappedRealignedPortions(lineEventTransformers, lrsEvent);
            GenerateGapEventsWithinRealignedPortion(realignNoOverlapsBehaviorType, lineEventTransformers, lrsEvent, routePolyline);
            // The progress dialog counts one step per transformed old event.
            progressDialogObjects.Reset(0, lineEventTransformers.Count, 0);
            foreach (LineEventTransformer lineEventTransformer in lineEventTransformers)
            {
                progressDialogObjects.Step();
                // One true flag per new event asks the repository for that many copies of the old
                // row, and addedRow receives them in the same order.
                bool[] addNewRows = new bool[lineEventTransformer.NewEvents.Count];
                LineEvent[] addedRow = new LineEvent[lineEventTransformer.NewEvents.Count];
                for (int i = 0; i < lineEventTransformer.NewEvents.Count; i++)
                {
                    addNewRows[i] = true;
                }
                // When NewEvents is empty, no copies are made, but the old event is still retired
                // below and nothing replaces it.
                lineEventRepository.AddMultipleCopies(lineEventTransformer.OldEvent.ObjectId, addNewRows, addedRow);

                // don't worry that the behavior may not be "retired", since the lineEvents only
                // exist in the Overlapped Realigned area, we need to update as retired here.
                lineEventTransformer.OldEvent.ToDate = OperationTime;
                lineEventRepository.Update(lineEventTransformer.OldEvent);
                if (ProcessedEvents != null)
                {
                    ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, lineEventTransformer.OldEvent.ObjectId));
                }
                // The i-th new event takes the ObjectId of the i-th copy, so Update writes its
                // route, measures, dates and shape over that copy.
                for (int i = 0; i < lineEventTransformer.NewEvents.Count; i++)
                {
                    lineEventTransformer.NewEvents[i].ObjectId = addedRow[i].ObjectId;
                    lineEventRepository.Update(lineEventTransformer.NewEvents[i]);
                    if (ProcessedEvents != null)
                    {
                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, addedRow[i].ObjectId));
                    }
                }
            }
        }

        /// <summary>
        /// Computes the smallest old from-measure and largest old to-measure over the realigned,
        /// downstream and upstream portions, skipping missing portions and NaN or infinite
        /// measures.
        /// </summary>
        private void GetMinAndMaxAffectedMeasures(out double minMeasure, out double maxMeasure)
        {
            // If no portion gives a usable measure, the result is the empty range +∞ to −∞.
            minMeasure = Double.PositiveInfinity;
            maxMeasure = Double.NegativeInfinity;

            if (RealignedPortion != null)
            {
                // The realigned portion sets the bounds directly. The calibrated portions can then
                // only widen them.
                if (!RealignedPortion.OldFromMeasure.IsNaNOrInfinity())
                {
                    minMeasure = RealignedPortion.OldFromMeasure;
                }
                if (!RealignedPortion.OldToMeasure.IsNaNOrInfinity())
                {
                    maxMeasure = RealignedPortion.OldToMeasure;
                }
            }
            if (DownStreamPortion != null)
            {
                if (!DownStreamPortion.OldFromMeasure.IsNaNOrInfinity())
                {
                    minMeasure = Math.Min(minMeasure, DownStreamPortion.OldFromMeasure);
                }
                if (!DownStreamPortion.OldToMeasure.IsNaNOrInfinity())
                {
                    maxMeasure = Math.Max(maxMeasure, DownStreamPortion.OldToMeasure);
                }
            }
            if (UpStreamPortion != null)
            {
                if (!UpStreamPortion.OldFromMeasure.IsNaNOrInfinity())
                {
                    minMeasure = Math.Min(minMeasure, UpStreamPortion.OldFromMeasure);
                }
                if (!UpStreamPortion.OldToMeasure.IsNaNOrInfinity())
                {
                    maxMeasure = Math.Max(maxMeasure, UpStreamPortion.OldToMeasure);
                }
            }
        }

        /// <summary>
        /// Adds to each transformer the events that cover what the overlapped pieces leave out,
        /// according to the realign behavior. Retires adds nothing, so uncovered parts vanish with
        /// the retired old event.
        /// </summary>
        private void GenerateGapEventsWithinRealignedPortion(EventBehaviorType realignNoOverlapsBehaviorType, List<LineEventTransformer> lineEventTransformers, EventTable lrsEvent,
                                                  IPolyline routePolyline)
        {
            if (realignNoOverlapsBehaviorType == EventBehaviorType.EventRetires)
            {
                return;
            }
            double factor = RealignedPortion.GetFactor();
            double upStreamFactor = 1;
            if (UpStreamPortion != null)
            {
                upStreamFactor = UpStreamPortion.GetFactor();
            }
            double downStreamFactor = 1;
            if (DownStreamPortion != null)
            {
                downStreamFactor = DownStreamPortion.GetFactor();
            }
            // Normalised bounds of the realigned portion's old range, used to see whether an event
            // reaches past either end.
            double realignMinMeasure = Math.Min(RealignedPortion.OldFromMeasure, RealignedPortion.OldToMeasure);
            double realignMaxMeasure = Math.Max(RealignedPortion.OldFromMeasure, RealignedPortion.OldToMeasure);
            foreach (var lineEventTransformer in lineEventTransformers)
            {
                List<NewLineEvent> gapEvents;
                LineEvent oldLineEvent;
                bool hasDownStreamOverlap;
                bool hasUpStreamOverlap;
                switch (realignNoOverlapsBehaviorType)
                {
                    // Uncovered parts stay on the original route with their old measures
                    // unchanged, and only the dates, and the shape for featurized tables, are new.
                    case EventBehaviorType.EventMeasureConstant:
                        gapEvents = lineEventTransformer.GenerateGapEvents();
                        foreach (var gapEvent in gapEvents)
                        {
                            // The new event starts at OperationTime and keeps the old end date
                            // only if that date is later. Otherwise ToDate is left as the new
                            // event has it.
                            gapEvent.EventId = lineEventTransformer.OldEvent.EventId;
                            gapEvent.FromDate = OperationTime;
                            if (lineEventTransformer.OldEvent.ToDate.HasValue)
                            {
                                if (lineEventTransformer.OldEvent.ToDate.Value > OperationTime)
                                {
                                    gapEvent.ToDate = lineEventTransformer.OldEvent.ToDate.Value;
                                }
                            }
                            gapEvent.RouteId = lineEventTransformer.OldEvent.RouteId;
                            gapEvent.FromMeasure = gapEvent.OldFromMeasure;
                            gapEvent.ToMeasure = gapEvent.OldToMeasure;
                            if (lrsEvent.IsFeaturized)
                            {
                                ESRI.ArcGIS.Geometry.IGeometry shape;
                                LocatingError locError;
                                EventGeometry.LocateLineEvent(routePolyline, gapEvent.FromMeasure,
                                                    gapEvent.ToMeasure, out shape, out locError);
                                gapEvent.Shape = shape as IPolyline;
                                gapEvent.LocError = locError.ToString();
                            }
                        }
                        // Zero-length gaps are dropped. Gaps are appended after the sorted snapped
                        // events, so NewEvents is no longer in old-measure order.
                        gapEvents.RemoveAll(
                            incorrectEvent => incorrectEvent.FromMeasure == incorrectEvent.ToMeasure);
                        lineEventTransformer.NewEvents.AddRange(gapEvents);
                        break;
                    // Only the parts of the old event that extend past the realigned portion are
                    // kept, on the original route with recalculated measures. The uncovered parts
                    // inside the realigned portion are not kept.
                    case EventBehaviorType.EventMeasureChanges:
                    case EventBehaviorType.EventIsReassigned:
                        oldLineEvent = lineEventTransformer.OldEvent;
                        // True when the event starts before the realigned portion's lower old
                        // bound and ends after it.
                        hasDownStreamOverlap =
                            oldLineEvent.FromMeasure < realignMinMeasure &&
                            oldLineEvent.ToMeasure > realignMinMeasure;
                        hasUpStreamOverlap =
                            oldLineEvent.FromMeasure < realignMaxMeasure &&
                            oldLineEvent.ToMeasure > realignMaxMeasure;

                        // The kept piece is mapped through UpStreamPortion when there is one. Its
                        // end is that portion's new to-measure.
                        if (hasDownStreamOverlap)
                        {
                            double downStreamFromMeasure = oldLineEvent.FromMeasure.Value;
                            double downStreamToMeasure = oldLineEvent.ToMeasure.Value;

                            NewLineEvent downstreamEvent = new NewLineEvent(downStreamFromMeasure, downStreamToMeasure);
                            downstreamEvent.EventId = oldLineEvent.EventId;
                            downstreamEvent.FromDate = OperationTime;
                            if (oldLineEvent.ToDate.HasValue)
                            {
                                if (oldLineEvent.ToDate.Value > OperationTime)
                                {
                                    downstreamEvent.ToDate = oldLineEvent.ToDate.Value;
                                }
                            }
                            downstreamEvent.RouteId = oldLineEvent.RouteId;
                            if (UpStreamPortion != null)
                            {
                                // Linear mapping: with factor 2, UpStreamPortion old from 10 and
                                // new from 100, an old from-measure of 13 becomes (13 − 10) × 2 +
                                // 100 = 106.
                                downstreamEvent.FromMeasure =
                                    (oldLineEvent.FromMeasure - UpStreamPortion.OldFromMeasure) * upStreamFactor +
                                    UpStreamPortion.NewFromMeasure;
                                downstreamEvent.ToMeasure = UpStreamPortion.NewToMeasure;
                            }
                            else
                            {
                                // Without an upstream portion, the piece is shifted by the
                                // realigned portion's from-measure change. For old from 10, new
                                // from 15 and an event from 5, the piece becomes 10–15.
                                downstreamEvent.FromMeasure = oldLineEvent.FromMeasure + RealignedPortion.NewFromMeasure -
                                RealignedPortion.OldFromMeasure;
                                downstreamEvent.ToMeasure = RealignedPortion.NewFromMeasure;
                            }
                            // A piece whose mapped ends coincide has no length and is not added.
                            if (downstreamEvent.FromMeasure != downstreamEvent.ToMeasure)
                            {
                                if (lrsEvent.IsFeaturized)
                                {
                                    ESRI.ArcGIS.Geometry.IGeometry shape;
                                    LocatingError locError;
                                    EventGeometry.LocateLineEvent(routePolyline, downstreamEvent.FromMeasure,
                                                        downstreamEvent.ToMeasure, out shape, out locError);
                                    downstreamEvent.Shape = shape as IPolyline;
                                    downstreamEvent.LocError = locError.ToString();
                                }
                                lineEventTransformer.NewEvents.Add(downstreamEvent);
                            }

                        }
                        // Mirror case for an event that runs past the realigned portion's upper
                        // old bound. This piece is mapped through DownStreamPortion, or shifted by
                        // the realigned portion's to-measure change.
                        if (hasUpStreamOverlap)
                        {
                            double upStreamFromMeasure = oldLineEvent.FromMeasure.Value;
                            double upStreamToMeasure = oldLineEvent.ToMeasure.Value;
                            NewLineEvent upstreamEvent = new NewLineEvent(upStreamFromMeasure, upStreamToMeasure);
                            upstreamEvent.EventId = oldLineEvent.EventId;
                            upstreamEvent.FromDate = OperationTime;
                            if (oldLineEvent.ToDate.HasValue)
                            {
                                if (oldLineEvent.ToDate.Value > OperationTime)
                                {
                                    upstreamEvent.ToDate = oldLineEvent.ToDate.Value;
                                }
                            }
                            upstreamEvent.RouteId = oldLineEvent.RouteId;
                            if (DownStreamPortion != null)
                            {
                                upstreamEvent.FromMeasure = DownStreamPortion.NewFromMeasure;
                                // The old to-measure is mapped relative to DownStreamPortion's old
                                // from-measure, and the piece starts at that portion's new
                                // from-measure.
                                upstreamEvent.ToMeasure =
                                    (oldLineEvent.ToMeasure - DownStreamPortion.OldFromMeasure) * downStreamFactor +
                                    DownStreamPortion.NewFromMeasure;
                            }
                            else
                            {
                                upstreamEvent.FromMeasure = RealignedPortion.NewToMeasure;
                                upstreamEvent.ToMeasure = oldLineEvent.ToMeasure + RealignedPortion.NewToMeasure -
                                RealignedPortion.OldToMeasure;
                            }
                            if (upstreamEvent.FromMeasure != upstreamEvent.ToMeasure)
                            {
                                if (lrsEvent.IsFeaturized)
                                {
                                    ESRI.ArcGIS.Geometry.IGeometry shape;
                                    LocatingError locError;
                                    EventGeometry.LocateLineEvent(routePolyline, upstreamEvent.FromMeasure,
                                                        upstreamEvent.ToMeasure, out shape, out locError);
                                    upstreamEvent.Shape = shape as IPolyline;
                                    upstreamEvent.LocError = locError.ToString();
                                }
                                lineEventTransformer.NewEvents.Add(upstreamEvent);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// For each overlapped portion, applies the overlap behavior to points of the realigned
        /// portion whose old measure lies in that portion's old range. Reassigned points move to
        /// the other route, changing or retiring points are retired, and constant points are passed
        /// on to the constant-measure helper.
        /// </summary>
        private void HandlePointEventsInOverlappedRealignedPortions(EventBehaviorType behaviorType, EventTable lrsEvent, PointEventRepository pointEventRepository,
                                                  List<PointEvent> pointEvents, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects)
        {
            // A constant behavior on a non-featurized table needs no work. Neither do missing
            // portions, a missing repository or an empty point list.
            if (
 (
                  behaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized
                 )
                ||
                OverlappedPortions == null
                || OverlappedPortions.Count == 0
                || RealignedPortion == null
                || !RealignedPortion.IsValid()
                || pointEventRepository == null
                || pointEvents == null
                || pointEvents.Count == 0)
            {
                return;
            }
            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.None && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
            {
                return;
            }
            foreach (var overlappedPortion in OverlappedPortions)
            {
                // The target route's shape at OperationTime is fetched per overlapped portion so
                // reassigned points can be located on it.
                IPolyline routeLineGeometry = null;
                if (lrsEvent.IsFeaturized)
                {
                    routeLineGeometry = RouteGeometry.QueryRouteShape(_lrs, _network, overlappedPortion.NewRouteId,
                                                OperationTime, _networkFeatureClass);
                }
                if (overlappedPortion != null)
                {
                    double factor = overlappedPortion.GetFactor();
                    try
                    {
                        // Progress restarts for each overlapped portion and runs over the full
                        // point list.
                        progressDialogObjects.Reset(0, pointEvents.Count, 0);
                        foreach (var pointEvent in pointEvents)
                        {
                            progressDialogObjects.Step();
                            // Skipping processed points keeps a point on the shared end of two
                            // overlapped portions from being moved twice, because both range
                            // checks below are inclusive.
                            if (IsInProcessedEvents(lrsEvent.EventId, pointEvent.ObjectId))
                            {
                                continue;
                            }
                            if (pointEvent.Measure.Value < overlappedPortion.OldFromMeasure)
                            {
                                continue;
                            }
                            if (pointEvent.Measure.Value > overlappedPortion.OldToMeasure)
                            {
                                continue;
                            }
                            switch (behaviorType)
                            {
                                case EventBehaviorType.EventMeasureConstant:
                                    PointEventMeasureConstant(pointEvents, lrsEvent.EventId, pointEventRepository,
                                                          routePolyline);
                                    break;
                                case EventBehaviorType.EventIsReassigned:
                                    // The old point is closed at OperationTime before the copy is
                                    // made. The copy then gets the new route, measure and start
                                    // date.
                                    pointEvent.ToDate = OperationTime;
                                    PointEvent updatedEvent = pointEventRepository.AddCopyAndUpdateBase(pointEvent,
                                                                               true);
                                    // Maps the measure into the overlapped route. With factor 1,
                                    // old from 40 and new from 0, a point at 45 lands at 5.
                                    updatedEvent.Measure = (updatedEvent.Measure.Value - overlappedPortion.OldFromMeasure) * factor +
                                        overlappedPortion.NewFromMeasure;
                                    updatedEvent.RouteId = overlappedPortion.NewRouteId;
                                    updatedEvent.FromDate = OperationTime;
                                    if (lrsEvent.IsFeaturized)
                                    {
                                        ESRI.ArcGIS.Geometry.IGeometry shape;
                                        LocatingError locError;
                                        EventGeometry.LocatePointEvent(routeLineGeometry, updatedEvent.Measure.Value, out shape, out locError);
                                        updatedEvent.Shape = shape as IPoint;
                                        updatedEvent.LocError = locError.ToString();
                                    }
                                    pointEventRepository.Update(updatedEvent);
                                    if (ProcessedEvents != null)
                                    {
                                        // Both the retired original and its copy are recorded so
                                        // no later handler touches either.
                                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, pointEvent.ObjectId));
                                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, updatedEvent.ObjectId));
                                    }
                                    break;
                                case EventBehaviorType.EventMeasureChanges:
                                case EventBehaviorType.EventRetires:
                                    pointEvent.ToDate = OperationTime;
                                    // don't worry that the behavior may not be "retired", since the pointEvents only
                                    // exist in the Overlapped Realigned area, we need to update as retired here.
                                    pointEventRepository.Update(pointEvent);
                                    if (ProcessedEvents != null)
                                    {
                                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, pointEvent.ObjectId));
                                    }
                                    break;
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        _logger.ErrorException(e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Splits line events in the realigned portion directly in the repository. For each
        /// overlapped portion, the part of an event inside it is moved to that portion's route, and
        /// the parts before and after stay on the original route.
        /// </summary>
        private void SnapLineEventsInRealignedPortion(EventTable lrsEvent, LineEventRepository lineEventRepository, double mTolerance)
        {
            if (OverlappedPortions == null || OverlappedPortions.Count == 0)
            {
                return;
            }
            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.None && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
            {
                return;
            }
            if (RealignedPortion == null || !RealignedPortion.IsValid() || lineEventRepository == null)
            {
                return;
            }
            List<LineEvent> lineEvents = GetLineEvents(RouteId, lrsEvent, lineEventRepository, RealignedPortion.OldFromMeasure,
                RealignedPortion.OldToMeasure, mTolerance);
            if (lineEvents == null || lineEvents.Count == 0)
            {
                return;
            }
            foreach (ModifiedRouteSegment modifiedRouteSegment in OverlappedPortions)
            {
                if (modifiedRouteSegment != null && modifiedRouteSegment.IsValid())
                {
                    double factor = modifiedRouteSegment.GetFactor();
                    // The overlapped portion's old range is clipped to the realigned portion's old
                    // range. An empty result skips the portion.
                    double minMeasure = modifiedRouteSegment.OldFromMeasure;
                    if (minMeasure < RealignedPortion.OldFromMeasure)
                    {
                        minMeasure = RealignedPortion.OldFromMeasure;
                    }
                    double maxMeasure = modifiedRouteSegment.OldToMeasure;
                    if (maxMeasure > RealignedPortion.OldToMeasure)
                    {
                        maxMeasure = RealignedPortion.OldToMeasure;
                    }
                    if (minMeasure >= maxMeasure)
                    {
                        continue;
                    }
                    try
                    {
                        foreach (var lineEvent in lineEvents)
                        {
                            if (IsInProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId))
                            {
                                continue;
                            }
                            // before means the event crosses the lower clipped bound, and after
                            // means it crosses the upper one. overlaps is also true for events
                            // lying wholly inside.
                            bool before = lineEvent.FromMeasure.Value < minMeasure && lineEvent.ToMeasure.Value > minMeasure;
                            bool after = lineEvent.ToMeasure.Value > maxMeasure && lineEvent.FromMeasure.Value < maxMeasure;
                            bool overlaps = before || after ||
                                            (lineEvent.FromMeasure.Value >= minMeasure && lineEvent.ToMeasure.Value <= maxMeasure);
                            // The in-memory event gets ToDate = OperationTime before the copies
                            // are made from it.
                            lineEvent.ToDate = OperationTime;
                            if (!before && !after && !overlaps)
                            {
                                continue;
                            }
                            LineEvent newBeforeEvent = null;
                            LineEvent newAfterEvent = null;
                            LineEvent overlappedEvent = null;
                            // One copy per piece: three when the event spans both bounds, two when
                            // it crosses one bound, one when it lies inside.
                            if (before && after)
                            {
                                lineEventRepository.Add3CopiesAndUpdateBase(lineEvent, out newBeforeEvent, out newAfterEvent, out overlappedEvent, true);
                            }
                            else if (before)
                            {
                                lineEventRepository.Add2CopiesAndUpdateBase(lineEvent, out newBeforeEvent, out overlappedEvent, true);
                            }
                            else if (after)
                            {
                                lineEventRepository.Add2CopiesAndUpdateBase(lineEvent, out newAfterEvent, out overlappedEvent, true);
                            }
                            else
                            {
                                overlappedEvent = lineEventRepository.AddCopyAndUpdateBase(lineEvent, true);
                            }
                            // The part before the overlap stays on the original route from the
                            // event's start to the lower bound.
                            if (before)
                            {
                                if (newBeforeEvent != null)
                                {
                                    newBeforeEvent.FromMeasure = lineEvent.FromMeasure.Value;
                                    newBeforeEvent.ToMeasure = minMeasure;
                                    newBeforeEvent.RouteId = lineEvent.RouteId;
                                    newBeforeEvent.FromDate = OperationTime;
                                    lineEventRepository.Update(newBeforeEvent);
                                    if (ProcessedEvents != null)
                                    {
                                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, newBeforeEvent.ObjectId));
                                    }
                                }
                            }
                            // The part after the overlap stays on the original route from the
                            // upper bound to the event's end.
                            if (after)
                            {
                                if (newAfterEvent != null)
                                {
                                    newAfterEvent.FromMeasure = maxMeasure;
                                    newAfterEvent.ToMeasure = lineEvent.ToMeasure.Value;
                                    newAfterEvent.RouteId = lineEvent.RouteId;
                                    newAfterEvent.FromDate = OperationTime;
                                    lineEventRepository.Update(newAfterEvent);
                                    if (ProcessedEvents != null)
                                    {
                                        ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, newAfterEvent.ObjectId));
                                    }
                                }
                            }
                            // The overlapped piece is clipped to the bounds and then mapped. For
                            // segment old 20–30, new from 100, factor 1 and an event 15–35, the
                            // pieces are 15–20, 30–35 and 100–110 on the new route.
                            if (overlaps && overlappedEvent != null)
                            {
                                if (before)
                                {
                                    overlappedEvent.FromMeasure = minMeasure;
                                }
                                else
                                {
                                    overlappedEvent.FromMeasure = lineEvent.FromMeasure.Value;
                                }
                                if (after)
                                {
                                    overlappedEvent.ToMeasure = maxMeasure;
                                }
                                else
                                {
                                    overlappedEvent.ToMeasure = lineEvent.ToMeasure.Value;
                                }
                                overlappedEvent.FromMeasure = (overlappedEvent.FromMeasure - modifiedRouteSegment.OldFromMeasure) * factor +
                                        modifiedRouteSegment.NewFromMeasure;
                                overlappedEvent.ToMeasure = (overlappedEvent.ToMeasure - modifiedRouteSegment.OldFromMeasure) * factor +
                                    modifiedRouteSegment.NewFromMeasure;
                                overlappedEvent.RouteId = modifiedRouteSegment.NewRouteId;
                                overlappedEvent.FromDate = OperationTime;
                                lineEventRepository.Update(overlappedEvent);
                                if (ProcessedEvents != null)
                                {
                                    ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, overlappedEvent.ObjectId));
                                    ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, lineEvent.ObjectId));
                                }
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        _logger.ErrorException(ee.Message, ee);
                    }
                }
            }
        }

        /// <summary>
        /// In-memory counterpart of the method above: for each transformer, builds one new event
        /// per overlapped portion that it meets, mapped onto that portion's route and inserted in
        /// old-measure order. Nothing is written to the repository here.
        /// </summary>
        private void SnapLineEventsInOverlappedRealignedPortions(List<LineEventTransformer> lineEventTransformers, EventTable lrsEvent)
        {
            if (OverlappedPortions == null || OverlappedPortions.Count == 0
                || RealignedPortion == null
                || !RealignedPortion.IsValid()
                || lineEventTransformers == null
                || lineEventTransformers.Count == 0)
            {
                return;
            }
            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.None && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
            {
                return;
            }
            foreach (ModifiedRouteSegment modifiedRouteSegment in OverlappedPortions)
            {
                // The shape of the overlapped route at OperationTime is queried once per portion
                // and used to locate every piece mapped onto it.
                IPolyline modifiedRouteSegmentLineGeometry = null;
                if (lrsEvent.IsFeaturized)
                {
                    modifiedRouteSegmentLineGeometry = RouteGeometry.QueryRouteShape(_lrs, _network, modifiedRouteSegment.NewRouteId,
                                                                OperationTime, _networkFeatureClass);
                }
                if (modifiedRouteSegment != null && modifiedRouteSegment.IsValid())
                {
                    double factor = modifiedRouteSegment.GetFactor();
                    // The portion's old range is clipped to the realigned portion's old range. A
                    // portion lying outside it is skipped.
                    double minMeasure = modifiedRouteSegment.OldFromMeasure;
                    if (minMeasure < RealignedPortion.OldFromMeasure)
                    {
                        minMeasure = RealignedPortion.OldFromMeasure;
                    }
                    double maxMeasure = modifiedRouteSegment.OldToMeasure;
                    if (maxMeasure > RealignedPortion.OldToMeasure)
                    {
                        maxMeasure = RealignedPortion.OldToMeasure;
                    }
                    if (minMeasure >= maxMeasure)
                    {
                        continue;
                    }
                    try
                    {
                        foreach (var lineEventTransformer in lineEventTransformers)
                        {
                            LineEvent oldLineEvent = lineEventTransformer.OldEvent;
                            double oldLineEventFromMeasure = oldLineEvent.FromMeasure.Value;
                            double oldLineEventToMeasure = oldLineEvent.ToMeasure.Value;
                            // Unlike the repository version, overlaps here means wholly inside.
                            // Events crossing a bound still pass the check below through before or
                            // after.
                            bool before = oldLineEventFromMeasure < minMeasure && oldLineEventToMeasure > minMeasure;
                            bool after = oldLineEventToMeasure > maxMeasure && oldLineEventFromMeasure < maxMeasure;
                            bool overlaps = oldLineEventFromMeasure >= minMeasure && oldLineEventToMeasure <= maxMeasure;

                            if (!before && !after && !overlaps)
                            {
                                continue;
                            }
                            // The old range is cut to the clipped bounds. For bounds 10–40 and an
                            // event 5–20, the piece's old range becomes 10–20.
                            if (before)
                            {
                                oldLineEventFromMeasure = minMeasure;
                            }
                            if (after)
                            {
                                oldLineEventToMeasure = maxMeasure;
                            }

                            // The clipped old range is stored so the gaps around this piece can be
                            // found later.
                            NewLineEvent overlappedEvent = new NewLineEvent(oldLineEventFromMeasure, oldLineEventToMeasure);
                            overlappedEvent.EventId = oldLineEvent.EventId;
                            overlappedEvent.FromDate = OperationTime;
                            if (oldLineEvent.ToDate.HasValue)
                            {
                                if (oldLineEvent.ToDate.Value > OperationTime)
                                {
                                    overlappedEvent.ToDate = oldLineEvent.ToDate.Value;
                                }
                            }
                            overlappedEvent.RouteId = modifiedRouteSegment.NewRouteId;
                            // Mapping is relative to the portion's own old from-measure, not the
                            // clipped one. With portion old from 0, new from 200 and factor 1, the
                            // old range 10–20 becomes 210–220.
                            overlappedEvent.FromMeasure = (overlappedEvent.OldFromMeasure - modifiedRouteSegment.OldFromMeasure) * factor +
                                    modifiedRouteSegment.NewFromMeasure;
                            overlappedEvent.ToMeasure = (overlappedEvent.OldToMeasure - modifiedRouteSegment.OldFromMeasure) * factor +
                                modifiedRouteSegment.NewFromMeasure;
                            if (lrsEvent.IsFeaturized)
                            {
                                ESRI.ArcGIS.Geometry.IGeometry shape;
                                LocatingError locError;
                                EventGeometry.LocateLineEvent(modifiedRouteSegmentLineGeometry, overlappedEvent.FromMeasure,
                                                    overlappedEvent.ToMeasure, out shape, out locError);
                                overlappedEvent.Shape = shape as IPolyline;
                                overlappedEvent.LocError = locError.ToString();
                            }
                            // The sorted insert keeps NewEvents ordered as GenerateGapEvents
                            // needs.
                            lineEventTransformer.AddNewLineEventSorted(overlappedEvent);
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception stops the rest of this portion's transformers and is
                        // logged. Later portions still run.
                        _logger.ErrorException(e.Message, e);
                    }
                }
            }
        }
    }
}
