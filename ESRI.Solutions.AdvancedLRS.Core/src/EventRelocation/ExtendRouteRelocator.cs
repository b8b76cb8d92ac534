/*
 * Moves, splits or retires linear-referencing events after a route is extended, choosing the
 * treatment from the configured EventBehaviorType. The constructor fixes the set of route ids this
 * relocator handles; AppliesTo filters records by that set and by overlapping time spans, and
 * RequiresProcessing gates the whole pass. For cover behavior with overlapped routes,
 * CollectStatistics can run over the records first, storing one EventStats per OID; Apply then
 * reads them back by OID. Without collected statistics, cover events take a simpler path with no
 * overlap data. Cover results are built as UpdatedEventRecord pieces in ProcessCoverEvent, written
 * as copies dated at the operation time, and the original is retired.
 */
namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Each instance is bound to one edit and keeps two pieces of state across calls: the affected
    /// route ids set in the constructor, and the cover statistics list filled between
    /// CollectStatistics and Apply.
    /// </summary>
    internal class ExtendRouteRelocator : EventRelocator, IEventRelocator
    {
        #region Nested Types

        /// <summary>
        /// One proposed output piece for cover handling: the source record plus the measure range a
        /// copy of it should take. Every piece ProcessCoverEvent builds for one call carries the
        /// same OriginalRecord, so one event can yield several pieces when it is cut around gap
        /// groups.
        /// </summary>
        internal struct UpdatedEventRecord
        {
            public EventRecord OriginalRecord;
            public double NewFromMeasure;
            public double NewToMeasure;
        }

        #endregion

        #region Private members

        /// <summary>
        /// Route ids whose events this relocator handles; AppliesTo tests membership and
        /// AffectedRouteIds exposes it. Because it is a HashSet, adding an id twice is a no-op, so
        /// the Contains check in the constructor only skips a redundant add.
        /// </summary>
        private HashSet<string> _affectedRouteIds = new HashSet<string>();
        /// <summary>
        /// Null when the edit's activity is not an ExtendRouteInfo, because of the as-cast in the
        /// constructor; RequiresProcessing then reports false.
        /// </summary>
        private readonly ExtendRouteInfo _extendRouteInfo;
        /// <summary>
        /// Only its RoutePriorityRules count is read here; an empty rule list switches cover
        /// handling from priority-based cutting to plain slicing and shifting.
        /// </summary>
        private readonly Network _network;
        /// <summary>
        /// Stays null until CollectStatisticsForCover runs with at least one overlapped route;
        /// HandleEventCover picks its whole path on whether this list is null. Entries are matched
        /// back to records by OID.
        /// </summary>
        private List<Core.EventRelocation.EventStats> _eventStatsList;

        #endregion

        public ExtendRouteRelocator(Core.EventRelocation.EventRelocationContext context, Core.Network network, Core.EditLog edit, EventBehaviorType behavior, EventBehaviorType calibrateBehavior)
            : base(context, edit, behavior, calibrateBehavior)
        {
            // The as-cast yields null for any other activity type instead of throwing.
            _extendRouteInfo = edit.RouteEditModel.RouteEditActivity as ExtendRouteInfo;
            _network = network;

            // Route ids of overlapping sections are added only for cover behavior, so under every
            // other behavior events on concurrent routes fail AppliesTo.
            if(behavior == EventBehaviorType.EventCover && _extendRouteInfo.OverlappedRoutes != null)
            {
                foreach (OverlappingRoutes overlappingRoute in _extendRouteInfo.OverlappedRoutes)
                {
                    foreach (OverlappingSection overlap in overlappingRoute.OverlappingRouteSections)
                    {
                        if(!_affectedRouteIds.Contains(overlap.RouteId))
                            _affectedRouteIds.Add(overlap.RouteId);
                    }
                }
            }

            // The edited route is added for every behavior; if an overlap already contributed it,
            // the set keeps a single entry.
            _affectedRouteIds.Add(edit.RouteId);
        }

        #region Public Members

        /// <summary>
        /// Returns false when there is no extend info or the calibrated portion is missing or
        /// invalid. With both present, only non-featurized events under EventMeasureConstant are
        /// skipped; every other combination needs processing.
        /// </summary>
        public override bool RequiresProcessing()
        {
            if (_extendRouteInfo == null)
                return false;
            
            var segment = _extendRouteInfo.CalibratedPortion;
            if (segment == null || !(segment.IsValid()))
                return false;

            return Context.IsFeaturizedEvent || Behavior != EventBehaviorType.EventMeasureConstant;
        }

        public override bool RequiresCollectingStatistics()
        {
            // A null overlapped-route list counts the same as an empty one: no statistics pass is
            // needed.
            if (_extendRouteInfo.OverlappedRoutes == null)
                return false;

            // Both conditions must hold: at least one overlapped route and cover behavior.
            return _extendRouteInfo.OverlappedRoutes.Any() && Behavior == EventBehaviorType.EventCover;
        }

        public override void CollectStatistics(Core.EventRelocation.EventRecord record)
        {
            // Only cover behavior gathers statistics; for any other behavior this call does
            // nothing.
            switch (Behavior)
            {
                case EventBehaviorType.EventCover:
                    CollectStatisticsForCover(record);
                    break;
            }
        }

        public override void Apply(Core.EventRelocation.EventRecord record, IEnumerable<Core.NetworkRoute> routeFeatures = null)
        {
            // The two Honor behaviors, and any behavior value without a case, leave the record
            // unchanged.
            switch (Behavior)
            {
                case EventBehaviorType.EventMeasureConstant:
                    HandleEventMaintainMeasures(record);
                    break;
                case EventBehaviorType.EventMeasureChanges:
                case EventBehaviorType.EventIsReassigned:
                    HandleEventChangeMeasures(record);
                    break;
                case EventBehaviorType.EventRetires:
                    HandleEventRetire(record);
                    break;
                case EventBehaviorType.EventCover:
                    HandleEventCover(record);
                    break;
                case EventBehaviorType.HonorReferentLocation:
                case EventBehaviorType.HonorRouteMeasure:
                    break;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Retires events on the edited route that the extension reaches, dating the retirement
        /// with the edit's FromDate.
        /// </summary>
        private void HandleEventRetire(Core.EventRelocation.EventRecord evt)
        {
            // Events on other routes, including overlapping routes in the affected set, are not
            // retired here.
            if (evt.RouteId != Edit.RouteId)
                return;

            bool handle;
            // A beginning extension with downstream calibration retires every event on the edited
            // route, whatever its measures.
            if (_extendRouteInfo.IsExtendAtBeginning && _extendRouteInfo.IsPerformDownstreamCalibration)
                handle = true;
            else
            {
                var segment = _extendRouteInfo.CalibratedPortion;
                double from = segment.OldFromMeasure;
                    double to = segment.OldToMeasure;

                // If the extend FROM measure matches the route's measures, 
                // offset it back by the tolerance so that it will hit the first 
                // if statement in SetEventMeasures()
                if (GenericUtils.IsWithinTolerance(from, LastM, Context.MTolerance))
                    from = LastM + Context.MTolerance;

                // Mirror of the adjustment above for a beginning extension: an old to at FirstM
                // moves just below it, so a line event starting exactly at FirstM fails
                // FromMeasure < to and is kept.
                if (GenericUtils.IsWithinTolerance(to, FirstM, Context.MTolerance))
                    to = FirstM - Context.MTolerance;

                // Worked case with tolerance 0.001, LastM 100 and an old extent 100–120: from
                // becomes 100.001, so a line event 90–100 fails ToMeasure > from and is kept,
                // while 95–105 overlaps and is retired. Point events must lie strictly between the
                // two bounds.
                if (evt.IsPointEvent) //point Event
                    handle = evt.FromMeasure > from && evt.FromMeasure < to;
                else
                    handle = evt.FromMeasure < to && evt.ToMeasure > from;
            }
            
            if (handle)
                RelocationUtils.SetRetireDate(evt, Edit.FromDate);
        }

        /// <summary>
        /// Builds one EventStats per record and appends it; the statistics pass and the apply pass
        /// meet through _eventStatsList and the record's OID.
        /// </summary>
        private void CollectStatisticsForCover(Core.EventRelocation.EventRecord evt)
        {
            // Records are ignored when there are no overlapped routes, and the list is then never
            // created, which sends HandleEventCover down its non-statistics path.
            if (_extendRouteInfo.OverlappedRoutes != null && _extendRouteInfo.OverlappedRoutes.Count > 0)
            {
                if (_eventStatsList == null)
                    _eventStatsList = new List<Core.EventRelocation.EventStats>();

                var eventStats = new EventStats();
                eventStats.OID = evt.OID;

                // Origin is judged only against the first overlapped route's OriginatingRouteId;
                // any other route id marks the record as coming from an overlapped route.
                if (_extendRouteInfo.OverlappedRoutes[0].OriginatingRouteId != evt.RouteId)
                    eventStats.IsFromOverlappedRoute = true;
                else
                    eventStats.IsFromOverlappedRoute = false;

                // With calculatingStatistics true, HandleOverlappingEvent fills section lists and
                // flags on eventStats and leaves the record's measures alone.
                HandleOverlappingEvent(evt, eventStats, true);
                _eventStatsList.Add(eventStats);
            }
        }

        private void HandleEventCover(Core.EventRelocation.EventRecord evt)
        {
            ModifiedSegment segment = _extendRouteInfo.CalibratedPortion;
            bool extendToBeginning = _extendRouteInfo.IsExtendAtBeginning;

            // A non-null list means statistics were collected with overlapped routes present, so
            // per-OID stats are available for this record.
            if (_eventStatsList != null)
            {
                //If no route priority rule is set the the events needs to be sliced and moved along.
                if (_network.RoutePriorityRules.Count == 0)
                {
                    RelocationUtils.TimeSlice(evt, Edit);
                    // Both ends take ToMeasureShift after the time slice; for example a 10–20
                    // event with a shift of 5 becomes 15–25.
                    evt.FromMeasure = evt.FromMeasure + segment.ToMeasureShift;
                    evt.ToMeasure = evt.ToMeasure + segment.ToMeasureShift;
                    return;
                }

                // A record with no matching OID entry is left unchanged on this path, since
                // nothing below the loop handles it.
                foreach (var eventStats in _eventStatsList)
                {
                    if (eventStats.OID == evt.OID)
                    {
                        if (eventStats.IsFromOverlappedRoute)
                        {
                            // Concurrent-route records are split in UpdateOverlappingEvent; the
                            // break stops at the first matching entry.
                            HandleOverlappingEvent(evt, eventStats);
                            break;
                        }

                        // ShouldStayPut decides whether the extended route's non-dominant sections
                        // are applied; when it is set, the pieces are written whole.
                        if (!eventStats.ShouldStayPut)
                        {
                            // NonDominantSectionsOrigRoute holds the sections
                            // CalculateNonDominantSectionsExtendedRoute found during the
                            // statistics pass, one list per overlapped route.
                            List<UpdatedEventRecord> eventRecords = ProcessCoverEvent(evt, segment);
                            UpdateEventsWithNonDominantSections(eventRecords, eventStats.NonDominantSectionsOrigRoute);
                        }
                        else
                        {
                            List<UpdatedEventRecord> eventRecords = ProcessCoverEvent(evt, segment);
                            UpdateEventsWithNonDominantSections(eventRecords, null);
                        }
                    }
                }
            }
            else
            {
                //If the extension is at the end, and the event is before the segment's end 
                //or the extension is at the beginning, and the event is after the segment's start then it is a regular event.. 
                if (!extendToBeginning && (((evt.ToMeasure + Context.MTolerance) < LastM) ) || (extendToBeginning && ((evt.FromMeasure - Context.MTolerance) > FirstM)))
                {
                    // Such events only move along the route: they are sliced and shifted by
                    // ToMeasureShift, like the no-priority-rule case above.
                    RelocationUtils.TimeSlice(evt, Edit);
                    evt.FromMeasure = evt.FromMeasure + segment.ToMeasureShift;
                    evt.ToMeasure = evt.ToMeasure + segment.ToMeasureShift;
                    return;
                }

                // Events touching the extension are cut against the gap groups; with no sections
                // passed, every piece becomes a copy and the original is retired.
                List<UpdatedEventRecord> eventRecords = ProcessCoverEvent(evt, segment);
                UpdateEventsWithNonDominantSections(eventRecords, null);
            }
        }

        /// <summary>
        /// Turns proposed pieces into new records: each piece is trimmed around the non-dominant
        /// [from, to] sections, and a piece wholly inside one section produces no copy.
        /// </summary>
        private void UpdateEventsWithNonDominantSections(List<UpdatedEventRecord> eventRecords, List<List<double>> nonDominantSections)
        {
            bool timeSliceSplitEvent = false;
            Core.EventRelocation.EventRecord OriginalEvt = null;
            // Sorting by new start fixes the order in which pieces are written; OriginalEvt is
            // then taken from the first piece, which is the same record for all of them.
            eventRecords.Sort(delegate (UpdatedEventRecord a, UpdatedEventRecord b)
            {
                return a.NewFromMeasure.CompareTo(b.NewFromMeasure);
            });

            // Distinct uses the struct's default field-by-field equality, so identical pieces
            // produced for several gap groups yield one copy.
            foreach (UpdatedEventRecord item in eventRecords.Distinct().ToList())
            {
                if (OriginalEvt == null)
                    OriginalEvt = item.OriginalRecord;

                double eventFrom = item.NewFromMeasure;
                double eventTo = item.NewToMeasure;
                bool eventSliced = false;

                // With no sections, every piece is written as a copy that starts at the edit's
                // operation time with the piece's measures.
                if (nonDominantSections == null || nonDominantSections.Count == 0)
                {
                    var eventTemp = item.OriginalRecord.Copy();
                    eventTemp.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                    eventTemp.FromMeasure = eventFrom;
                    eventTemp.ToMeasure = eventTo;
                    timeSliceSplitEvent = true;
                    eventSliced = true;
                }
                else
                {
                    // Worked case with one section [120, 130]: a piece 100–115 hits the first test
                    // and is copied whole; 110–140 hits the spanning case and yields 110–120 and
                    // 130–140; 122–128 lies inside and yields nothing.
                    for (int i = 0; i < nonDominantSections.Count; i++)
                    {
                        // Some cuts are made only at the last section, so that the tail of a piece
                        // is written once and not once per section.
                        bool IsLastSection = i == nonDominantSections.Count - 1;
                        double nonDominantFrom = nonDominantSections[i][0];
                        double nonDominantTo = nonDominantSections[i][1];

                        // The piece ends at or before this section's start: it is copied whole and
                        // the scan stops.
                        if (eventFrom <= nonDominantFrom && eventTo <= nonDominantFrom)
                        {
                            var eventTemp = item.OriginalRecord.Copy();
                            eventTemp.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                            eventTemp.FromMeasure = eventFrom;
                            eventTemp.ToMeasure = eventTo;
                            timeSliceSplitEvent = true;
                            eventSliced = true;
                            break;
                        }
                        else if (eventFrom < nonDominantFrom && eventTo >= nonDominantFrom && eventTo <= nonDominantTo && !eventSliced)
                        {
                            // Across several sections, the part before the last section is cut
                            // only when the record starts after the section before it. With a
                            // single section, that section is also the last, so the Count == 1
                            // test lets it be cut.
                            if (!IsLastSection || nonDominantSections.Count == 1 || eventFrom >= nonDominantSections[i - 1][1])
                            {
                                var eventTemp = item.OriginalRecord.Copy();
                                eventTemp.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                                eventTemp.FromMeasure = eventFrom;
                                eventTemp.ToMeasure = nonDominantFrom;
                                timeSliceSplitEvent = true;
                                eventSliced = true;
                                break;
                            }
                        }
                        else if (eventFrom >= nonDominantFrom && eventTo <= nonDominantTo)
                        {
                            // The piece lies wholly inside a non-dominant section: no copy is
                            // made, but the flag still causes the original to be retired.
                            timeSliceSplitEvent = true;
                            eventSliced = true;
                            break;
                        }
                        else if (eventFrom >= nonDominantFrom && eventFrom <= nonDominantTo && eventTo >= nonDominantTo)
                        {
                            // Starts inside and runs past the section: only the last section cuts
                            // it, keeping [section end, piece end]; at earlier sections the scan
                            // moves on.
                            if (IsLastSection)
                            {
                                var eventTemp = item.OriginalRecord.Copy();
                                eventTemp.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                                eventTemp.FromMeasure = nonDominantTo;
                                eventTemp.ToMeasure = eventTo;
                                timeSliceSplitEvent = true;
                                eventSliced = true;
                                break;
                            }
                        }
                        else if (eventFrom < nonDominantFrom && eventTo > nonDominantTo)
                        {
                            // The head before the section is cut once, guarded by eventSliced, and
                            // only at a non-last section or when there is a single section.
                            if (!eventSliced)
                            {
                                if (!IsLastSection || nonDominantSections.Count == 1)
                                {
                                    var eventTemp = item.OriginalRecord.Copy();
                                    eventTemp.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                                    eventTemp.FromMeasure = eventFrom;
                                    eventTemp.ToMeasure = nonDominantFrom;
                                    timeSliceSplitEvent = true;
                                    eventSliced = true;
                                }
                            }
                            // The tail after the section is written only at the last section, so a
                            // piece spanning several sections gets one tail.
                            if (IsLastSection)
                            {
                                var eventTemp = item.OriginalRecord.Copy();
                                eventTemp.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                                eventTemp.FromMeasure = nonDominantTo;
                                eventTemp.ToMeasure = eventTo;
                                timeSliceSplitEvent = true;
                                eventSliced = true;
                            }
                        }
                        else if (eventFrom >= nonDominantTo)
                        {
                            // A piece starting at or beyond this section's end is copied whole
                            // only when this is the last section.
                            if (IsLastSection)
                            {

                                var eventTemp = item.OriginalRecord.Copy();
                                eventTemp.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                                eventTemp.FromMeasure = eventFrom;
                                eventTemp.ToMeasure = eventTo;
                                timeSliceSplitEvent = true;
                                eventSliced = true;
                            }
                        }
                    }

                    // A piece that matched no cutting branch still marks the original for
                    // retirement.
                    if (!eventSliced)
                    {
                        timeSliceSplitEvent = true;
                    }
                }
            }

            // Every path for a piece sets timeSliceSplitEvent, so the original is retired whenever
            // at least one piece arrived; an empty list leaves OriginalEvt null and nothing
            // happens.
            if (OriginalEvt != null)
            {
                if (timeSliceSplitEvent)
                    RelocationUtils.SetRetireDate(OriginalEvt, Edit.FromDate);

                // Set for the original whenever any piece was processed, whether or not copies
                // were made.
                OriginalEvt.NeedsShapeUpdate = true;
            }
        }

        /// <summary>
        /// Shared by both passes: calculatingStatistics chooses between filling eventStats and
        /// rewriting the record.
        /// </summary>
        private void HandleOverlappingEvent(Core.EventRelocation.EventRecord evt, EventStats eventStats, bool calculatingStatistics = false)
        {
            // The extended route is taken to be the first overlapped route's originating route.
            bool extendedRoute = _extendRouteInfo.OverlappedRoutes[0].OriginatingRouteId == evt.RouteId;
            // ShouldStayPut is set for an event lying beyond LastM on an end extension, or before
            // FirstM on a beginning extension, and not within tolerance of that measure. It is
            // only ever set to true here, never cleared.
            if ((!_extendRouteInfo.IsExtendAtBeginning && (evt.FromMeasure + Context.MTolerance > LastM && !GenericUtils.IsWithinTolerance(evt.FromMeasure, LastM, Context.MTolerance))) || //extended to the end with a normal Extend
                (_extendRouteInfo.IsExtendAtBeginning && (evt.ToMeasure - Context.MTolerance < FirstM && !GenericUtils.IsWithinTolerance(evt.ToMeasure, FirstM, Context.MTolerance))))//extended to upstream with a calibrated extend
            {
                eventStats.ShouldStayPut = true;
            }

            // Concurrent-route events get their non-dominant sections in the statistics pass, and
            // are cut around them in the apply pass.
            if (!extendedRoute)
            {
                if (calculatingStatistics)
                    SetStatisticssOnOverlappingEvent(evt, eventStats);
                else
                    UpdateOverlappingEvent(evt, eventStats);
            }
            else
            {
                //Calculates non dominant sections for EXTENDED ROUTE ONLY
                if (extendedRoute && calculatingStatistics && !eventStats.ShouldStayPut)
                {
                    // One list per overlapped route is added. The callee returns null after
                    // marking the event retired, and an empty list means no section applies; both
                    // are skipped.
                    foreach (OverlappingRoutes overlappingRoute in _extendRouteInfo.OverlappedRoutes)
                    {
                        List<double> nonDominantSections = CalculateNonDominantSectionsExtendedRoute(evt, eventStats, overlappingRoute);
                        if (nonDominantSections != null && nonDominantSections.Count > 0)
                        {
                            eventStats.NonDominantSectionsOrigRoute.Add(nonDominantSections);
                        }
                    }
                }
            }
        }

        //NOTE: This is not used for the extended route. Only for overlapping ones.
        private List<double> CalculateNonDominantSectionsNonExtendingRoute(Core.EventRelocation.EventRecord evt, EventStats eventStats, OverlappingRoutes overlappingRoute, out bool eventOnDominantRoute)
        {
            // Collects the parts of the event that lie on sections of its own route whose priority
            // goes to the extended route, appended as from, to pairs. An event on a dominant route
            // gets an empty list.
            var nonDominantSections = new List<double>();

            // Assigned before any return, as an out parameter must be.
            eventOnDominantRoute = false;

            // An event whose original route holds priority over some section of this overlap is
            // flagged as on the dominant route. Events originally on the extended route skip this
            // check.
            if (evt.OriginalRouteId != overlappingRoute.OriginatingRouteId)
            {
                foreach (var overlap in overlappingRoute.OverlappingRouteSections)
                {
                    if (evt.OriginalRouteId == overlap.RouteId && overlap.PriorityId != overlappingRoute.OriginatingRouteId)
                    {
                        eventOnDominantRoute = true;
                        break;
                    }
                }
            }
            
            if (eventOnDominantRoute)
                return nonDominantSections;

            //Calculates non dominant sections for CONCURRENT ROUTES ONLY.
            foreach (var overlap in overlappingRoute.OverlappingRouteSections)
            {
                // Only sections on the event's current route are examined.
                if (overlap.RouteId != evt.RouteId)
                    continue;

                // A section counts as non-dominant only when the extended route holds its priority
                // and the section does not belong to the extended route itself.
                if (overlap.PriorityId == overlappingRoute.OriginatingRouteId && overlap.RouteId != overlappingRoute.OriginatingRouteId)
                {
                    double overlapFrom = overlap.FromValue;
                    double overlapTo = overlap.ToValue;
                    // Section values can run in either direction, so they are put in ascending
                    // order first. Example: FromValue 150 and ToValue 120 become 120–150, and an
                    // event 110–140 then matches the second case below and adds 120 and 140.
                    if (overlap.FromValue > overlap.ToValue)
                    {
                        overlapFrom = overlap.ToValue;
                        overlapTo = overlap.FromValue;
                    }

                    if (evt.FromMeasure <= overlapFrom && evt.ToMeasure >= overlapTo)
                    {
                        // In each case a zero-length result is not added.
                        if (overlapFrom != overlapTo)
                        {
                            nonDominantSections.Add(overlapFrom);
                            nonDominantSections.Add(overlapTo);
                        }
                    }
                    else if (evt.FromMeasure < overlapFrom && evt.ToMeasure > overlapFrom && evt.ToMeasure <= overlapTo)
                    {
                        if (overlapFrom != evt.ToMeasure)
                        {
                            nonDominantSections.Add(overlapFrom);
                            nonDominantSections.Add(evt.ToMeasure);
                        }
                    }
                    else if (evt.FromMeasure >= overlapFrom && evt.FromMeasure <= overlapTo && evt.ToMeasure >= overlapTo)
                    {
                        if (evt.FromMeasure != overlapTo)
                        {
                            nonDominantSections.Add(evt.FromMeasure);
                            nonDominantSections.Add(overlapTo);
                        }
                    }
                    else if (evt.FromMeasure > overlapFrom && evt.ToMeasure > overlapFrom && evt.ToMeasure < overlapTo)
                    {
                        // The event lies strictly inside the section, so the event's own range is
                        // the non-dominant part.
                        if (evt.FromMeasure != evt.ToMeasure)
                        {
                            nonDominantSections.Add(evt.FromMeasure);
                            nonDominantSections.Add(evt.ToMeasure);
                        }
                    }
                }
            }

            return nonDominantSections;
        }

        //This function calculates the non dominat sections on the extended route.
        private List<double> CalculateNonDominantSectionsExtendedRoute(Core.EventRelocation.EventRecord evt, EventStats eventStats, OverlappingRoutes overlappingRoute)
        {
            // Compares the event, shifted by ToMeasureShift, with the overlapped route's
            // FromMeasure–ToMeasure range for each section that belongs to another route.
            double routeFrom = overlappingRoute.FromMeasure;
            double routeTo = overlappingRoute.ToMeasure;

            var segment = _extendRouteInfo.CalibratedPortion;
            var nonDominantSections = new List<double>();

            foreach (var overlap in overlappingRoute.OverlappingRouteSections)
            {
                // Sections on the event's own route are skipped.
                if (overlap.RouteId == evt.RouteId)
                    continue;

                // Sections whose priority is held by the event's route are skipped when rules
                // exist; with no priority rules at all, the event is marked to stay put on the
                // first foreign section.
                if (overlap.PriorityId != evt.RouteId || _network.RoutePriorityRules.Count == 0)
                {
                    if (_network.RoutePriorityRules.Count == 0)
                    {
                        eventStats.ShouldStayPut = true;
                        return nonDominantSections;
                    }

                    //[---------]
                    // [--------]
                    if (evt.FromMeasure + segment.ToMeasureShift <= routeFrom && evt.ToMeasure + segment.ToMeasureShift >= routeTo)//extends across
                    {
                        // Covers the whole overlapping range, no non dominant section is added
                    }
                    else if (evt.FromMeasure + segment.ToMeasureShift <= routeFrom && (evt.ToMeasure + segment.ToMeasureShift) >= routeFrom && evt.ToMeasure + segment.ToMeasureShift <= routeTo)
                    {
                        // Worked case with ToMeasureShift 10 and range 120–150: event 90–120
                        // shifts to 100–130 and adds 130 and 150, the part of the range past the
                        // shifted end. A shifted end equal to routeTo adds nothing.
                        if (evt.ToMeasure + segment.ToMeasureShift != routeTo)
                        {
                            nonDominantSections.Add(evt.ToMeasure + segment.ToMeasureShift);
                            nonDominantSections.Add(routeTo);
                        }
                    }
                    else if (evt.FromMeasure + segment.ToMeasureShift >= routeFrom && evt.FromMeasure + segment.ToMeasureShift <= routeTo && evt.ToMeasure + segment.ToMeasureShift >= routeTo)
                    {
                        // Mirror case: the part of the range before the shifted start is added,
                        // unless the shifted start equals routeFrom.
                        if (evt.FromMeasure + segment.ToMeasureShift != routeFrom)
                        {
                            nonDominantSections.Add(routeFrom);
                            nonDominantSections.Add(evt.FromMeasure + segment.ToMeasureShift);
                        }
                    }

                    else
                    { 
                        // A shifted event lying within the range is marked retired and null is
                        // returned, which HandleOverlappingEvent skips.
                        if ((evt.FromMeasure + segment.ToMeasureShift >= routeFrom) && (evt.ToMeasure + segment.ToMeasureShift <= routeTo))
                        {
                            eventStats.IsRetired = true;
                            return null;
                        }
                        else if (evt.FromMeasure + segment.ToMeasureShift >= routeTo || evt.ToMeasure + segment.ToMeasureShift <= routeFrom)
                        {
                            // A shifted event wholly clear of the range adds the whole range.
                            nonDominantSections.Add(routeFrom);
                            nonDominantSections.Add(routeTo);
                        }
                    }
                }
            }

            return nonDominantSections;
        }

        /// <summary>
        /// Splits a concurrent-route event into copies covering the parts between its non-dominant
        /// sections, then retires the original. A retired flag from the statistics pass, or a
        /// section equal to the event, only retires it.
        /// </summary>
        private void UpdateOverlappingEvent(Core.EventRelocation.EventRecord evt, EventStats eventStats)
        {
            if (eventStats.IsRetired)
            {
                RelocationUtils.SetRetireDate(evt, Edit.FromDate);
                return;
            }
            
            // Sections are ordered by start so the in-between parts are built from left to right.
            eventStats.NonDominantSectionsConcurrentRoute.Sort(delegate(List<double> a, List<double> b)
            {
                return a[0].CompareTo(b[0]);
            });
            
            // goNext is true only on the first pass, which builds the leading part; later passes
            // build the part after the previous section.
            bool goNext = true;
            bool evtOverlapsWithNonDominantSection = false; 
            bool activeNonDominantSection = true;
            List<List<double>> newStartEndValues = new List<List<double>>();
            for (int i = 0; i < eventStats.NonDominantSectionsConcurrentRoute.Count; i++)
            {
                double nonDominantFrom = eventStats.NonDominantSectionsConcurrentRoute[i][0];
                double nonDominantTo = eventStats.NonDominantSectionsConcurrentRoute[i][1];
                // The event's measures are re-read on each pass, so trimming of evtFrom or evtTo
                // applies only to that pass.
                double evtFrom = evt.FromMeasure;
                double evtTo = evt.ToMeasure;
                // Exact equality is used here, not the measure tolerance.
                if (nonDominantFrom == evtFrom && nonDominantTo == evtTo)
                {
                    evtOverlapsWithNonDominantSection = true;
                    break;
                }

                // A section sharing the event's start or end trims that end; with a single section
                // this also turns off the two-part split below.
                if (nonDominantFrom.Equals(evtFrom))
                {
                    evtFrom = nonDominantTo;
                    if (eventStats.NonDominantSectionsConcurrentRoute.Count == 1)
                    {
                        activeNonDominantSection = false;
                    }
                }
                else if (nonDominantTo.Equals(evtTo))
                {
                    evtTo = nonDominantFrom;
                    if (eventStats.NonDominantSectionsConcurrentRoute.Count == 1)
                    {
                        activeNonDominantSection = false;
                    }
                }

                if (goNext)
                {
                    if (eventStats.NonDominantSectionsConcurrentRoute.Count == 1)
                    {
                        // Worked case, one section 120–150 on an event 100–200: parts 100–120 and
                        // 150–200. If the section were 100–150, evtFrom would become 150 and the
                        // single part would be 150–200.
                        if (activeNonDominantSection)
                        {
                            List<double> dominantSegment = new List<double>();
                            dominantSegment.Add(evtFrom);
                            if (nonDominantFrom > evtFrom)
                                dominantSegment.Add(nonDominantFrom);
                            else
                                dominantSegment.Add(nonDominantTo);

                            newStartEndValues.Add(dominantSegment);
                            
                            List<double> nonDominantSegment = new List<double>();
                            nonDominantSegment.Add(nonDominantTo);
                            nonDominantSegment.Add(evtTo);
                            newStartEndValues.Add(nonDominantSegment);
                        }
                        else
                        {
                            List<double> dominantSegment = new List<double>();
                            dominantSegment.Add(evtFrom);
                            dominantSegment.Add(evtTo);                       
                            newStartEndValues.Add(dominantSegment);
                        }
                        
                    }
                    else if (nonDominantFrom > evtFrom)
                    {
                        List<double> leadingSegment = new List<double>();
                        leadingSegment.Add(evtFrom);
                        leadingSegment.Add(nonDominantFrom);
                        newStartEndValues.Add(leadingSegment);
                    }
                }
                else
                {
                    // The part between the previous section's end and this section's start.
                    List<double> dominantSegment = new List<double>();
                    dominantSegment.Add(eventStats.NonDominantSectionsConcurrentRoute[i - 1][1]);
                    dominantSegment.Add(nonDominantFrom);
                    newStartEndValues.Add(dominantSegment);
                }

                // After the last of several sections, a trailing part runs to the event's end.
                // Worked case, sections 120–130 and 160–170 on event 100–200: parts 100–120,
                // 130–160 and 170–200.
                if (i == eventStats.NonDominantSectionsConcurrentRoute.Count - 1 && i != 0)
                {
                    List<double> dominantSegment = new List<double>();
                    if (nonDominantTo > evtTo)
                        dominantSegment.Add(eventStats.NonDominantSectionsConcurrentRoute[i - 1][1]);
                    else
                        dominantSegment.Add(nonDominantTo);

                    dominantSegment.Add(evtTo);
                    newStartEndValues.Add(dominantSegment);
                }

                goNext = false;
            }

            // The event equals one of its non-dominant sections, so it is retired and no copies
            // are made.
            if (evtOverlapsWithNonDominantSection)
            {
                RelocationUtils.SetRetireDate(evt, Edit.FromDate);
                return;
            }

            // Each part becomes a copy of the event that starts at the edit's operation time.
            foreach(List<double> measures in newStartEndValues)
            {
                Core.EventRelocation.EventRecord newEvent = evt.Copy();
                newEvent.FromDate = Edit.RouteEditModel.RouteEditActivity.OperationTime;
                newEvent.FromMeasure = measures[0];
                newEvent.ToMeasure = measures[1];
            }

            // The original is retired only when at least one copy was made; an empty section list
            // leaves the event as it is.
            if (newStartEndValues.Count > 0)
            {
                RelocationUtils.SetRetireDate(evt, Edit.FromDate);
            }
        }

        /// <summary>
        /// Gathers one section list per overlapped route for a concurrent-route event.
        /// </summary>
        private void SetStatisticssOnOverlappingEvent(Core.EventRelocation.EventRecord evt, EventStats eventStats)
        {
            bool eventOnTheDominantRoute;
            foreach (OverlappingRoutes overlappingRoute in _extendRouteInfo.OverlappedRoutes)
            {
                List<double> nonDominantSections = CalculateNonDominantSectionsNonExtendingRoute(evt, eventStats, overlappingRoute, out eventOnTheDominantRoute);

                // Finding the event on a dominant route clears everything gathered so far and
                // stops, which leaves UpdateOverlappingEvent with no sections and the event
                // unchanged.
                if (eventOnTheDominantRoute)
                {
                    eventStats.NonDominantSectionsConcurrentRoute.Clear();
                    return;
                }

                if (nonDominantSections.Count > 0)
                    eventStats.NonDominantSectionsConcurrentRoute.Add(nonDominantSections);
            }
        }

        //NOTE: This process Cover events for the extened route only. Overlapping events are Processed else where.
        private List<UpdatedEventRecord> ProcessCoverEvent
            (Core.EventRelocation.EventRecord evt,
            ModifiedSegment segment)
        {
            // These flags test whether the old extent starts at the route's first measure, or ends
            // at its last, within tolerance.
            bool extentFromAtRouteFromM =
                GenericUtils.IsWithinTolerance(
                    segment.OldFromMeasure, FirstM, Context.MTolerance);
            bool extentToAtRouteToM =
                GenericUtils.IsWithinTolerance(
                    segment.OldToMeasure, LastM, Context.MTolerance);

            bool extendToBeginning = _extendRouteInfo.IsExtendAtBeginning;

            bool isEventToAssigned = false, isEventFromAssigned = false;

            double evtNewFrom = evt.FromMeasure;
            double evtNewTo = evt.ToMeasure;
            double routeNewFromM = _extendRouteInfo.RouteNewFirstMeasure;
            double routeNewToM = _extendRouteInfo.RouteNewLastMeasure;
            // The old extent range is widened by the tolerance on both sides, whichever direction
            // its measures run.
            double segmentMinMeasure =
               Math.Min(segment.OldFromMeasure, segment.OldToMeasure)
               - Context.MTolerance;
            double segmentMaxMeasure =
                   Math.Max(segment.OldFromMeasure, segment.OldToMeasure)
                   + Context.MTolerance;

            var extentLength = segment.OldToMeasure - segment.OldFromMeasure;
            bool processToBeDone = true;
            // A sorted copy of the gap groups is used, so the list held by _extendRouteInfo keeps
            // its own order.
            List<List<double>> newGappedGroupsMeasures = new List<List<double>>();
            newGappedGroupsMeasures.AddRange(_extendRouteInfo.NewGappedGroupsMeasures);
            newGappedGroupsMeasures = newGappedGroupsMeasures.OrderBy(i => i[0]).ToList();

            List<UpdatedEventRecord> eventRecords = new List<UpdatedEventRecord>();
            // The same clear-of-extension test as HandleEventCover: the event moves whole by
            // ToMeasureShift as a single piece.
            if ((!extendToBeginning && ((evt.ToMeasure + Context.MTolerance) < LastM)) ||
                    (extendToBeginning && ((evt.FromMeasure - Context.MTolerance) > FirstM)))
            {                
                eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure + segment.ToMeasureShift, NewToMeasure = evt.ToMeasure + segment.ToMeasureShift });

                return eventRecords;
            }

            // Process event initially, only updating start and end measure points as needed
            if ((evt.FromMeasure < (routeNewFromM - segment.FromMeasureShift - Context.MTolerance)
                && _extendRouteInfo.IsPerformDownstreamCalibration) ||
                (evt.FromMeasure < (routeNewFromM - extentLength - Context.MTolerance)
                && !_extendRouteInfo.IsPerformDownstreamCalibration || 
                (evt.FromMeasure > FirstM + Context.MTolerance ||
                (evt.FromMeasure < FirstM + Context.MTolerance && evt.ToMeasure < FirstM - Context.MTolerance))))
            {
                // In these cases the start keeps its old measure. The else-if below, read with
                // operator precedence, is (beginning extension and start in the padded extent) or
                // (extent starting at FirstM and start before it); it moves the start to the new
                // first measure.
                evtNewFrom = evt.FromMeasure;
                isEventFromAssigned = true;
            }
            else if (extendToBeginning &&
                (segmentMinMeasure <= evt.FromMeasure && evt.FromMeasure <= segmentMaxMeasure) ||
                (extentFromAtRouteFromM && evt.FromMeasure < FirstM - Context.MTolerance))
            {
                //Case for calibrated extends. Moving the start point of the 
                //event to the start of the extension
                evtNewFrom = routeNewFromM;
                isEventFromAssigned = true;
            }
            // The end is reassigned only for events that do not start past FirstM on a beginning
            // extension, or past LastM on an end extension, beyond tolerance.
            if (!(extendToBeginning && ((evt.FromMeasure - Context.MTolerance) > FirstM)) &&
                !(!extendToBeginning && ((evt.FromMeasure - Context.MTolerance) > LastM)))
            {
                if (extendToBeginning && evt.ToMeasure < FirstM - Context.MTolerance)
                {
                    evtNewTo = evt.ToMeasure;
                    isEventToAssigned = true;
                }
                else if (extendToBeginning
                && GenericUtils.IsWithinTolerance(
                    evt.ToMeasure, FirstM, Context.MTolerance)
                    && !_extendRouteInfo.IsPerformDownstreamCalibration)
                {
                    // An end at FirstM, without downstream calibration, moves to the calibrated
                    // portion's new to measure.
                    evtNewTo = segment.NewToMeasure;
                    isEventToAssigned = true;
                }
                else if (extendToBeginning &&
                    segmentMinMeasure <= evt.ToMeasure
                    && evt.ToMeasure <= segmentMaxMeasure)
                {
                    // An end inside the padded old extent is mapped through the segment's
                    // Translate.
                    evtNewTo = segment.Translate(evt.ToMeasure, Context.MTolerance);
                    isEventToAssigned = true;
                }
                else if (!extendToBeginning && (evt.ToMeasure > LastM - Context.MTolerance) &&
                    evt.ToMeasure - Context.MTolerance
                    < LastM + (routeNewToM - LastM))
                {
                    // LastM + (routeNewToM - LastM) equals routeNewToM, so ends from just under
                    // LastM up to just under the new last measure are set to the new last measure.
                    evtNewTo = routeNewToM;
                    isEventToAssigned = true;
                }
                else
                {
                if (!extendToBeginning &&
                    ((((segmentMinMeasure <= evt.ToMeasure) && (evt.FromMeasure > segment.OldFromMeasure)) &&
                        evt.ToMeasure <= segmentMaxMeasure) || evt.ToMeasure - Context.MTolerance > LastM))
                    {
                        // Ends in the old extent, for events starting after its old from, and ends
                        // past LastM take ToMeasureShift.
                        evtNewTo = evt.ToMeasure + segment.ToMeasureShift;
                        isEventToAssigned = true;
                    }
                    else if (!extendToBeginning &&
                        segmentMinMeasure <= evt.ToMeasure
                        && evt.ToMeasure <= segmentMaxMeasure)
                    {
                        evtNewTo = routeNewToM;
                        isEventToAssigned = true;
                    }
                    else if (extentToAtRouteToM &&
                        evt.ToMeasure > LastM + Context.MTolerance)
                    {
                        evtNewTo = evt.ToMeasure + segment.ToMeasureShift;
                        isEventToAssigned = true;
                    }
                }
            }

            // When neither end was assigned, no pieces are built and the list stays empty, so the
            // caller writes nothing and retires nothing.
            if (isEventFromAssigned || isEventToAssigned)
            {
                // Tracks whether the part of the event on the old route has already been emitted,
                // so it is added at most once across groups.
                bool layerRouteMeasureSplitIsCovered = false;
                bool FirstOverlap = true;
                // Holds only the last gap group, or nothing when there are none; isLastSection
                // compares group starts against it.
                List<List<double>> gapCoveredBreaks = 
                    newGappedGroupsMeasures.Skip(Math.Max(0, newGappedGroupsMeasures.Count() - 1)).ToList();

                foreach (List<double> item in newGappedGroupsMeasures)
                {
                    double nonDominantFrom = item[0];
                    double nonDominantTo = item[1];
                    bool isLastSection = nonDominantFrom == gapCoveredBreaks[0][0];

                    // evtNewFromM holds the event's end shifted by ToMeasureShift.
                    double evtNewFromM = evt.ToMeasure + segment.ToMeasureShift;
                    bool gapCalibrationIsAddingIncrement = _extendRouteInfo.GapCalibrationType == GapCalibrationType.AddingIncrement;
                    bool gapCalibrationIsEuclidean = _extendRouteInfo.GapCalibrationType == GapCalibrationType.AddingEuclideanDistance;               
                    // With AddingIncrement the offset is removed here, so segmentExtentLength plus
                    // GapCalibrationOffset equals ToMeasureShift again; several tests below rely
                    // on that sum.
                    double segmentExtentLength = segment.ToMeasureShift;
                    if (gapCalibrationIsAddingIncrement)
                        segmentExtentLength -= _extendRouteInfo.GapCalibrationOffset;

                    // Reset for each group; the beginning and end branches clear it once they have
                    // handled the event, which leaves the straddling cases to the block below.
                    processToBeDone = true;
                    if (extendToBeginning)
                    {                       
                        // Completely before the new break?  If so add the event uncut.
                        if ((evt.FromMeasure - Context.MTolerance > FirstM) || (evt.ToMeasure < FirstM - Context.MTolerance))
                        {
                            // For an event clear of the new break, the pieces depend on where its
                            // start plus segmentExtentLength, and its shifted end, fall relative
                            // to this group.
                            if (FirstOverlap && (evt.FromMeasure + segmentExtentLength < nonDominantFrom) && evtNewFromM <= nonDominantTo)
                            {
                                eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure, NewToMeasure = evt.ToMeasure });
                            }
                            else if (FirstOverlap && (evt.FromMeasure + segmentExtentLength < nonDominantFrom))
                            {
                                double rightEdge = nonDominantTo;

                                if (evt.ToMeasure < nonDominantTo)
                                    rightEdge = evt.ToMeasure;

                                eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure, NewToMeasure = rightEdge });
                            }
                            else if ((evt.FromMeasure + segmentExtentLength) >= nonDominantFrom && (evt.FromMeasure + segmentExtentLength) <= nonDominantTo && evtNewFromM > nonDominantTo)
                            {
                                //Create an event from the start to nonDominantTo
                                eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure + segmentExtentLength, NewToMeasure = nonDominantTo });
                            }
                            else if ((evt.FromMeasure + segmentExtentLength) >= nonDominantFrom && evtNewFromM <= nonDominantTo)
                            {
                                eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure, NewToMeasure = evt.ToMeasure });
                            }
                            else if ((evt.FromMeasure + segmentExtentLength) < nonDominantFrom && evtNewFromM < nonDominantTo && evtNewFromM > nonDominantFrom)
                            {
                                eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = nonDominantFrom, NewToMeasure = evtNewFromM });
                            }
                            processToBeDone = false;
                        }
                    }

                    // Operator precedence reads this as (end extension and event before LastM) or
                    // (event starting past LastM).
                    if (!extendToBeginning && ((evt.FromMeasure - Context.MTolerance) < LastM &&
                        (evt.ToMeasure + Context.MTolerance) < LastM)
                        || (evt.FromMeasure - Context.MTolerance) > LastM)
                    {
                        double gapCalibrationOffset = gapCalibrationIsAddingIncrement ?
                            _extendRouteInfo.GapCalibrationOffset : 0.0;

                        // The total shift for end extensions is ToMeasureShift, plus the offset
                        // for AddingIncrement, plus this group's distance from LastM for
                        // AddingEuclideanDistance.
                        double eucDistFromLastM =
                            gapCalibrationIsEuclidean ? (nonDominantFrom - LastM) : 0.0;
                        
                        
                        // Worked case with LastM 100, ToMeasureShift 10, neither gap calibration
                        // type, and group 130–150: event 105–110 shifts to 115–120, lands before
                        // the group on the first pass, and is kept as 115–120.
                        if ((evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM < nonDominantFrom) && FirstOverlap)
                        {
                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM, NewToMeasure = evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM });
                            // continue skips the FirstOverlap reset at the end of the loop, so the
                            // next group is still treated as the first overlap.
                            continue;
                        }
                        else if ((evt.FromMeasure + segmentExtentLength + gapCalibrationOffset + eucDistFromLastM) > routeNewToM && FirstOverlap)
                        {
                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM, NewToMeasure = evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM });
                            continue;
                        }
                        else if ((evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) > nonDominantTo)
                        {
                            // A shifted start past this group's end moves on to the next group.
                            continue;
                        }
                        else if ((evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) >= nonDominantFrom
                            && (evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset) <= nonDominantTo)
                        {
                            // The piece fits in the group: it is kept as shifted and scanning
                            // stops.
                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM, NewToMeasure = evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM });
                            break;
                        }
                        else if ((evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) < nonDominantFrom && (evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) <= nonDominantTo)
                        {
                            // Starts before the group and ends inside it: the piece is clipped to
                            // the group's start and scanning stops.
                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = nonDominantFrom, NewToMeasure = evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM });
                            break;
                        }
                        else if ((evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) >= nonDominantFrom
                            && (evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) <= nonDominantTo
                                && (evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset) > nonDominantTo
                                && (evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset) <= routeNewToM)
                        {
                            // Starts inside the group and ends past it but within the new last
                            // measure: the piece is clipped to the group's end.
                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM, NewToMeasure = nonDominantTo });
                        }
                        else if ((evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) < nonDominantFrom && (evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) > nonDominantTo)
                        {
                            // Spans the group: the piece is clipped to the group, except that the
                            // last group keeps the shifted end.
                            var toMeasure = nonDominantTo;
                            var lastMeasures = newGappedGroupsMeasures.Skip(Math.Max(0, newGappedGroupsMeasures.Count() - 1)).ToList();
                            var lastFromMeasure = lastMeasures[0][0];
                            var lastToMeasure = lastMeasures[0][1];

                            if (lastFromMeasure == nonDominantFrom && lastToMeasure == nonDominantTo)
                                toMeasure = evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM;

                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = nonDominantFrom, NewToMeasure = toMeasure });
                        }
                        else if ((evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) >= nonDominantFrom
                            && (evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) <= nonDominantTo
                                && (evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) > nonDominantTo
                                && (evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) > routeNewToM)
                        {
                            // When the end shifted without the Euclidean term lands exactly on the
                            // group's end, no piece is added for this group.
                            if (evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset == nonDominantTo)
                                continue;

                            var toMeasure = nonDominantTo;
                            var lastMeasures = newGappedGroupsMeasures.Skip(Math.Max(0, newGappedGroupsMeasures.Count() - 1)).ToList();
                            var lastFromMeasure = lastMeasures[0][0];
                            var lastToMeasure = lastMeasures[0][1];

                            if (lastFromMeasure == nonDominantFrom && lastToMeasure == nonDominantTo)
                                toMeasure = evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM;

                            eventRecords.Add(new UpdatedEventRecord
                            {
                                OriginalRecord = evt,
                                NewFromMeasure = evt.FromMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM,
                                NewToMeasure = toMeasure
                            });
                        }

                        processToBeDone = false;
                    }
                    // The remaining cases are events that straddle the old end or start. Each
                    // group contributes its own piece.
                    if (processToBeDone)
                    {
                        // Starts at LastM: one piece per group from the group's start. Its end is
                        // the group's end, or, for the last group when the shifted end passes the
                        // new last measure, the shifted end.
                        if (!extendToBeginning && GenericUtils.IsWithinTolerance(evt.FromMeasure, LastM, Context.MTolerance))
                        {
                            double gapCalibrationOffset = gapCalibrationIsAddingIncrement ? _extendRouteInfo.GapCalibrationOffset : 0.0;
                            double eucDistFromLastM = gapCalibrationIsEuclidean ? (nonDominantFrom - LastM) : 0.0;
                            double toMeasure = nonDominantTo;
                            if ((evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset + eucDistFromLastM) <= routeNewToM)
                            {
                                toMeasure = nonDominantTo;
                            }
                            else
                            {
                                var lastMeasures = newGappedGroupsMeasures.Skip(Math.Max(0, newGappedGroupsMeasures.Count() - 1)).ToList();
                                var lastFromMeasure = lastMeasures[0][0];
                                var lastToMeasure = lastMeasures[0][1];

                                if (lastFromMeasure == nonDominantFrom && lastToMeasure == nonDominantTo)
                                {
                                    toMeasure = evt.ToMeasure + segment.ToMeasureShift + gapCalibrationOffset;
                                    // For AddingEuclideanDistance the end is the shifted event end
                                    // plus this group's distance from LastM.
                                    if (gapCalibrationIsEuclidean)
                                        toMeasure = evtNewFromM + (nonDominantFrom - LastM);
                                }
                            }
                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = nonDominantFrom, NewToMeasure = toMeasure });
                        }

                        else if (!extendToBeginning && GenericUtils.IsWithinTolerance(evt.ToMeasure, LastM, Context.MTolerance))
                        {
                            // Ends at LastM: the part on the old route, evtNewFrom to LastM, is
                            // added once, on the first group that starts after the event's end.
                            double fmMeasure;
                            if (nonDominantFrom > evt.ToMeasure)
                            {
                                fmMeasure = nonDominantFrom;

                                if (!layerRouteMeasureSplitIsCovered)
                                {
                                    eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evtNewFrom, NewToMeasure = LastM });
                                }
                            }
                            else
                            {
                                // A group at or before the event's end starts its piece at the
                                // event start plus FromMeasureShift.
                                fmMeasure = evt.FromMeasure + segment.FromMeasureShift;
                            }

                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = fmMeasure, NewToMeasure = nonDominantTo });

                            layerRouteMeasureSplitIsCovered = true;
                        }
                        else if (!extendToBeginning && (evt.ToMeasure > LastM - Context.MTolerance))
                        {
                            // Straddles LastM: the end depends on the gap calibration type. With
                            // neither type it is the group's end, or the shifted end on the last
                            // group once that passes the new last measure plus tolerance.
                            double toMeasure = nonDominantTo;
                            if (gapCalibrationIsAddingIncrement)
                            {
                                if (evtNewFromM < (nonDominantTo - _extendRouteInfo.GapCalibrationOffset) + Context.MTolerance)
                                {
                                    toMeasure = nonDominantTo;
                                }
                                else
                                {
                                    toMeasure = evtNewFromM + _extendRouteInfo.GapCalibrationOffset;
                                }
                            }
                            else if (_extendRouteInfo.GapCalibrationType == GapCalibrationType.AddingEuclideanDistance)
                            {
                                toMeasure = evtNewFromM + (nonDominantFrom - LastM);
                            }
                            else
                            if (evtNewFromM <= (routeNewToM + Context.MTolerance))
                                toMeasure = nonDominantTo;
                            else if (evtNewFromM > (routeNewToM + Context.MTolerance))
                            {
                                var lastMeasures = newGappedGroupsMeasures.Skip(Math.Max(0, newGappedGroupsMeasures.Count() - 1)).ToList();
                                var lastFromMeasure = lastMeasures[0][0];
                                var lastToMeasure = lastMeasures[0][1];

                                if (lastFromMeasure == nonDominantFrom && lastToMeasure == nonDominantTo)
                                    toMeasure = evtNewFromM;
                                else
                                    toMeasure = nonDominantTo;
                            }

                            double fromMeasure = nonDominantFrom;


                            // The first group starting at or before LastM takes the event's old
                            // start, absorbing the old-route part; otherwise that part is added
                            // separately just below.
                            if (!layerRouteMeasureSplitIsCovered && nonDominantFrom <= LastM)                            
                            {
                                //Measure checks were added to supress a second record that gets added to 
                                fromMeasure = evt.FromMeasure;
                                layerRouteMeasureSplitIsCovered = true;
                            }
                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = fromMeasure, NewToMeasure = toMeasure });
                            if (!layerRouteMeasureSplitIsCovered)
                            {
                                eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evtNewFrom, NewToMeasure = LastM });
                                layerRouteMeasureSplitIsCovered = true;
                            }
                        }
                        else if (extendToBeginning
                                    && GenericUtils.IsWithinTolerance(evt.FromMeasure, FirstM, Context.MTolerance))
                        {
                            // Starts at FirstM: the piece runs from the group's start to its end,
                            // or to the event end plus ToMeasureShift for a short event, a single
                            // group or the last group; both arms of the conditional reduce to that
                            // sum.
                            double evtNewToM = nonDominantTo;
                            layerRouteMeasureSplitIsCovered = true;
                            if ((evt.ToMeasure < (nonDominantTo - segmentExtentLength ) || newGappedGroupsMeasures.Count == 1) || isLastSection)
                            {
                                evtNewToM = gapCalibrationIsAddingIncrement ?
                                    evt.ToMeasure + segmentExtentLength + _extendRouteInfo.GapCalibrationOffset :
                                    evt.ToMeasure + segmentExtentLength;

                                // When the calibrated portion's new from lies past the last group,
                                // that group is cut at its end and the old-route part is added
                                // separately below.
                                if (isLastSection && _extendRouteInfo.CalibratedPortion.NewFromMeasure > nonDominantTo)
                                {
                                    evtNewToM = nonDominantTo;
                                    layerRouteMeasureSplitIsCovered = false;
                                }
                            }

                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = nonDominantFrom, NewToMeasure = evtNewToM });

                            if (!layerRouteMeasureSplitIsCovered)
                            {
                                // The separate old-route piece runs from FirstM plus
                                // FromMeasureShift to the event end plus ToMeasureShift.
                                eventRecords.Add(new UpdatedEventRecord {OriginalRecord = evt, NewFromMeasure = FirstM + segment.FromMeasureShift, NewToMeasure = gapCalibrationIsAddingIncrement ? evt.ToMeasure + segmentExtentLength +
                                _extendRouteInfo.GapCalibrationOffset : evt.ToMeasure + segmentExtentLength });
                                layerRouteMeasureSplitIsCovered = true;
                            }
                        }
                        else if (extendToBeginning &&
                            GenericUtils.IsWithinTolerance(evt.ToMeasure,
                                FirstM, Context.MTolerance))
                        {
                            // Ends at FirstM: as above, but on the first group the piece may keep
                            // the event's old start, and no separate old-route piece is added.
                            double newFromM = nonDominantFrom;
                            double evtNewToM = nonDominantTo;
                            if ((evt.ToMeasure < (nonDominantTo - segmentExtentLength) || newGappedGroupsMeasures.Count == 1) || isLastSection)
                            {
                                evtNewToM = gapCalibrationIsAddingIncrement ? evt.ToMeasure + segmentExtentLength + _extendRouteInfo.GapCalibrationOffset : evt.ToMeasure + segmentExtentLength;
                                if (isLastSection && _extendRouteInfo.CalibratedPortion.NewFromMeasure > nonDominantTo)
                                {
                                    evtNewToM = nonDominantTo;
                                }
                            }

                            if ((evt.FromMeasure + segmentExtentLength) < nonDominantFrom && FirstOverlap)
                            {
                                newFromM = evt.FromMeasure;
                            }
                            eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = newFromM, NewToMeasure = evtNewToM });
                        }
                        else if (extendToBeginning && (evt.FromMeasure < FirstM - Context.MTolerance))
                        {
                            // Starts before FirstM: like the previous case, with an extra start
                            // test for AddingIncrement and a separate piece from the calibrated
                            // portion's new from to the shifted end.
                            double newFromM = nonDominantFrom;
                            double evtNewToM = nonDominantTo;
                            layerRouteMeasureSplitIsCovered = true;
                            if ((evt.ToMeasure < (nonDominantTo - segmentExtentLength) || newGappedGroupsMeasures.Count == 1) || isLastSection)
                            {
                                evtNewToM = gapCalibrationIsAddingIncrement ? evt.ToMeasure + segmentExtentLength + _extendRouteInfo.GapCalibrationOffset : evt.ToMeasure + segmentExtentLength;
                                if (isLastSection && _extendRouteInfo.CalibratedPortion.NewFromMeasure > nonDominantTo)
                                {
                                    evtNewToM = nonDominantTo;
                                    layerRouteMeasureSplitIsCovered = false;
                                }
                            }

                            if ((evt.FromMeasure + segmentExtentLength) <= nonDominantFrom && FirstOverlap)
                            {
                                newFromM = evt.FromMeasure;
                            }
                            // ToMeasureShift minus the offset equals segmentExtentLength here, so
                            // this tests the start plus segmentExtentLength plus tolerance against
                            // the group's start.
                            if (gapCalibrationIsAddingIncrement && evt.FromMeasure < (nonDominantFrom - (segment.ToMeasureShift - _extendRouteInfo.GapCalibrationOffset + Context.MTolerance)) && FirstOverlap)
                                newFromM = evt.FromMeasure;

                            eventRecords.Add(new UpdatedEventRecord
                            {
                                OriginalRecord = evt,
                                NewFromMeasure = newFromM,
                                NewToMeasure = evtNewToM
                            });

                            if (!layerRouteMeasureSplitIsCovered)
                            {
                                eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure =  segment.NewFromMeasure, NewToMeasure = evtNewFromM });
                                layerRouteMeasureSplitIsCovered = true;
                            }
                        }
                    }
                    // Reached only by groups that did not continue; from here on, groups are no
                    // longer the first overlap.
                    FirstOverlap = false;
                }
                //If there are no gaps then it should be added as such using the 
                //new measures
                if(newGappedGroupsMeasures.Count == 0)
                    eventRecords.Add(new UpdatedEventRecord { OriginalRecord = evt, NewFromMeasure = evtNewFrom, NewToMeasure = evtNewTo });
            }

            return eventRecords;
}
        
        /// <summary>
        /// Time-slices events on the edited route that the extension reaches, leaving their
        /// measures unchanged; the range tests come from the base class.
        /// </summary>
        private void HandleEventMaintainMeasures(Core.EventRelocation.EventRecord evt)
        {
            if (evt.RouteId != Edit.RouteId)
                return;

            bool handle;
            // A beginning extension with downstream calibration slices every event on the edited
            // route.
            if (_extendRouteInfo.IsExtendAtBeginning && _extendRouteInfo.IsPerformDownstreamCalibration)
                handle = true;
            else
            {
                var segment = _extendRouteInfo.CalibratedPortion;
                if (evt.IsPointEvent)
                    handle = IsPointEventInMeasureRange(
                        evt, Edit.RouteId, segment.OldFromMeasure, segment.OldToMeasure,
                        FirstM, LastM, false,
                        false, true,
                        true,
                        Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance);
                else
                    handle = IsLineEventInMeasureRange(
                        evt, Edit.RouteId, segment.OldFromMeasure, segment.OldToMeasure,
                        true, true,
                        FirstM, LastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance);
            }

            if (handle)
                RelocationUtils.TimeSlice(evt, Edit);
        }

        private void HandleEventChangeMeasures(Core.EventRelocation.EventRecord evt)
        {
            if (evt.RouteId != Edit.RouteId)
                return;

            // Non-featurized events change measures only for a beginning extension with downstream
            // calibration; featurized events on the edited route always continue.
            if (!Context.IsFeaturizedEvent && (!_extendRouteInfo.IsExtendAtBeginning || !_extendRouteInfo.IsPerformDownstreamCalibration))
                return;

            var segment = _extendRouteInfo.CalibratedPortion;

            bool extentFromAtRouteFromM =
                GenericUtils.IsWithinTolerance(segment.OldFromMeasure, FirstM, Context.MTolerance);
            bool extentToAtRouteToM =
               GenericUtils.IsWithinTolerance(segment.OldToMeasure, LastM, Context.MTolerance);

            bool handle = false;
            bool assignedFrom = false;
            bool assignedTo = false;

            // NaN marks an unassigned end. It is never written, because the assigned flags guard
            // both writes below.
            double evtNewFrom = Double.NaN;
            double evtNewTo = Double.NaN;
            double segmentMinMeasure =
                Math.Min(segment.OldFromMeasure, segment.OldToMeasure)
                - Context.MTolerance;
            double segmentMaxMeasure =
                   Math.Max(segment.OldFromMeasure, segment.OldToMeasure)
                   + Context.MTolerance;
            // Worked case with FirstM 0, LastM 100, tolerance 0.001, an old extent 90–100 and
            // ToMeasureShift 10: a start of 95 is mapped by Translate, while a start of 105 lies
            // past the padded extent, which ends at LastM, and becomes 115.
            if (segmentMinMeasure <= evt.FromMeasure &&
                    evt.FromMeasure <= segmentMaxMeasure)
            {
                evtNewFrom = segment.Translate(evt.FromMeasure,
                    Context.MTolerance);
                assignedFrom = true;
            }
            else if (extentFromAtRouteFromM &&
                evt.FromMeasure < FirstM - Context.MTolerance)
            {
                //Event starts before the new measure, but doesn't need any special
                //treatment, just needs to take the offset for consistency
                evtNewFrom = evt.FromMeasure + segment.FromMeasureShift;
                assignedFrom = true;
            }
            else if (extentToAtRouteToM &&
                evt.FromMeasure > LastM + Context.MTolerance)
            {                
                //Event start and possibly end after the last measure, but doesn't need any
                //special treatment, just needs to take the offset due to the extension
                evtNewFrom = evt.FromMeasure + segment.ToMeasureShift;
                assignedFrom = true;
            }

            // Only line events have their end measure examined; a point event's end is never
            // reassigned.
            if (!evt.IsPointEvent)
            {
                if (segmentMinMeasure <= evt.ToMeasure &&
                    evt.ToMeasure <= segmentMaxMeasure)
                {
                    evtNewTo = segment.Translate(evt.ToMeasure,
                        Context.MTolerance);
                    assignedTo = true;
                }
                else if (extentFromAtRouteFromM &&
                    evt.ToMeasure < FirstM - Context.MTolerance)
                {
                    evtNewTo = evt.ToMeasure + segment.FromMeasureShift;
                    assignedTo = true;
                }
                else if (extentToAtRouteToM &&
                    evt.ToMeasure > LastM + Context.MTolerance)
                {
                    evtNewTo = evt.ToMeasure + segment.ToMeasureShift;
                    assignedTo = true;
                }
                else if (IsLineEventInMeasureRange(
                        evt, Edit.RouteId, segment.OldFromMeasure, segment.OldToMeasure,
                        true, true,
                        FirstM, LastM, Edit.RouteEditModel.RouteEditActivity.OperationTime, 
                        Context.MTolerance))
                {
                    handle = true;
                }
            }
            if (handle || assignedFrom || assignedTo)
            {
                // TimeSlice runs before the new measures are written, so it sees the event's
                // pre-edit measures.
                RelocationUtils.TimeSlice(evt, Edit);
                if (assignedFrom)
                    evt.FromMeasure = evtNewFrom;

                if (assignedTo)
                    evt.ToMeasure = evtNewTo;
            }
        }

        #endregion

        public override IList<string> AffectedRouteIds()
        {
            // Returns a new list on each call, so changes to it do not reach the set.
            return _affectedRouteIds.ToList();
        }

        public override bool AppliesTo(Core.EventRelocation.EventRecord record)
        {
            // Both the time spans and the route must match; under non-cover behaviors, concurrent
            // routes are not in the set and their records are excluded.
            return GenericUtils.TimeSpansOverlap(Edit.FromDate, Edit.ToDate, record.FromDate, record.ToDate) && _affectedRouteIds.Contains(record.RouteId);
        }
    }
}
