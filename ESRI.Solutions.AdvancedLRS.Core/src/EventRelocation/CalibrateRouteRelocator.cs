/*
 * Moves, time-slices or retires event records on routes whose measures were recalibrated, driven
 * by calibrate-route edits grouped by route id. The constructor seeds the edit map with one edit,
 * TryMerge folds in edits from other instances that share its transaction, and AppliesTo selects
 * events whose route and date span match a stored edit. Apply dispatches on the event behavior,
 * and the maintain and change handlers time-slice the event around a matched edit's dates and send
 * the slices back through Apply. RelocateMeasure maps one old measure to a new one and returns NaN
 * when the measure falls in no handled zone or does not move.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    internal class CalibrateRouteRelocator : IEventRelocator, IMergableRelocator
    {
        private readonly EventRelocationContext _context;
        /// <summary>
        /// Not readonly in effect for callers: the constructor may replace the passed behavior with
        /// EventMeasureConstant, so Apply dispatches on this value rather than the argument.
        /// </summary>
        private readonly EventBehaviorType _behavior;
        /// <summary>
        /// The edit given to the constructor; RequiresProcessing, the transaction comparison in
        /// TryMerge and IsCartoRealignTransaction read only this edit, even after merges add more
        /// edits.
        /// </summary>
        private readonly EditLog _firstEdit;
        /// <summary>
        /// Edits keyed by route id; a route may collect several edits through TryMerge, and
        /// FindMatchingEdits reads the list for the event's route.
        /// </summary>
        private readonly Dictionary<string, List<EditLog>> _editMap = new Dictionary<string, List<EditLog>>();

        public CalibrateRouteRelocator(EventRelocationContext context, EditLog edit, EventBehaviorType behavior)
        {
            // Each null check throws ArgumentException rather than ArgumentNullException, with a
            // formatted message naming the missing piece.
            if (context == null)
            {
                throw new ArgumentException(string.Format(Resources.ValueParameterNull, "EventRelocationContext"));
            }

            if (edit == null)
            {
                throw new ArgumentException(string.Format(Resources.ValueParameterNull, "EditLog"));
            }

            if (edit.RouteEditModel == null)
            {
                throw new ArgumentException(string.Format(Resources.ValueParameterNull, "EditLog.RouteEditModel"));
            }

            if (edit.RouteEditModel.RouteEditActivity == null)
            {
                throw new ArgumentException(string.Format(Resources.ValueParameterNull, "EditLog.RouteEditModel.RouteEditActivityInfo"));
            }

            _context = context;
            _behavior = behavior;
            _firstEdit = edit;
            // Seeds the map so a relocator built from a single edit already covers that edit's
            // route.
            _editMap[edit.RouteId] = new List<EditLog> { edit };

            // If DoNotApplyEventBehaviors is true in the RouteEditActivityInfo class, the behavior gets
            // overridden to EventMeasureConstant.
            if (edit.RouteEditModel.RouteEditActivity.DoNotApplyEventBehaviors)
            {
                _behavior = EventBehaviorType.EventMeasureConstant;
            }
        }

        public bool RequiresProcessing()
        {
            // Only the first edit is examined; if its activity is not a CalibrateRouteInfo the
            // cast yields null and nothing is processed.
            var calibrateInfo = GetCalibrateInfo(_firstEdit);
            if (calibrateInfo == null)
            {
                return false;
            }

            var calibratedPortion = calibrateInfo.CalibratedPortion;
            if (calibratedPortion == null || !calibratedPortion.IsValid())
            {
                return false;
            }

            // Don't need to process if behavior is EventMeasureConstant and non-featurized event.
            if (!_context.IsFeaturizedEvent && _behavior == EventBehaviorType.EventMeasureConstant)
            {
                return false;
            }

            return true;
        }

        public bool RequiresCollectingStatistics()
        {
            return false;
        }

        public bool TryMerge(IMergableRelocator other)
        {

            // Only another CalibrateRouteRelocator can merge; any other relocator type returns
            // false.
            var otherCalibrate = other as CalibrateRouteRelocator;
            if (otherCalibrate != null)
            {
                // If they are in the same transaction, merge them.
                var transactionId = _firstEdit.TransactionId;
                var otherTransactionid = otherCalibrate._firstEdit.TransactionId;
                // An empty transaction id never merges, even when both ids are empty, so edits
                // without a transaction stay in separate relocators.
                if (transactionId == otherTransactionid && transactionId != Guid.Empty)
                {
                    foreach (var keyValue in otherCalibrate._editMap)
                    {
                        var routeId = keyValue.Key;
                        List<EditLog> thisEditList;
                        if (_editMap.TryGetValue(routeId, out thisEditList))
                        {
                            thisEditList.AddRange(keyValue.Value);
                        }
                        else
                        {
                            // The other relocator's list object is stored as is, not copied, so
                            // later AddRange calls on this route change the list both instances
                            // hold.
                            _editMap[routeId] = keyValue.Value;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        public IList<string> AffectedRouteIds()
        {
            return _editMap.Keys.ToList();
        }

        public bool AppliesTo(EventRecord record)
        {
            // True when the event's route has at least one stored edit whose date span overlaps
            // the event's date span.
            return (FindMatchingEdits(record).Any());
        }

        private bool IsCartoRealignTransaction
        {
            get
            {
                // Reads the flag that SetCartoRealignEditFlag may set; it gates the downstream
                // handling in DoesEventLieInDownstreamPortion and RelocateMeasure.
                return (_firstEdit.RouteEditModel.RouteEditActivity as CalibrateRouteInfo).IsCartoRealignRoute;
            }
        }

        public void CollectStatistics(EventRecord evt)
        {
            // do nothing
        }

        public void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null)
        {
            // Any behavior not listed in the cases leaves the event unchanged apart from the flag
            // resets below.
            switch (_behavior)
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
            }

            // The relocated flags are cleared after handling, so they only carry meaning during
            // one Apply call, including the nested calls made for time slices.
            if (record.FromMeasureRelocated)
            {
                record.FromMeasureRelocated = false;
            }

            if (record.ToMeasureRelocated)
            {
                record.ToMeasureRelocated = false;
            }
        }

        private static CalibrateRouteInfo GetCalibrateInfo(EditLog edit)
        {
            return edit.RouteEditModel.RouteEditActivity as CalibrateRouteInfo;
        }

        private IEnumerable<EditLog> FindMatchingEdits(EventRecord evt)
        {
            List<EditLog> edits;
            if (_editMap.TryGetValue(evt.RouteId, out edits))
            {
                // Filtering is deferred; callers that need ordering or two passes call ToList
                // first.
                return edits.Where(edit => GenericUtils.TimeSpansOverlap(edit.FromDate, edit.ToDate, evt.FromDate, evt.ToDate));
            }
            // An event on a route with no stored edit matches nothing.
            return Enumerable.Empty<EditLog>();
        }

        private void HandleEventRetire(EventRecord evt)
        {
            foreach (var edit in FindMatchingEdits(evt))
            {
                var calibrateInfo = GetCalibrateInfo(edit);
                var segment = calibrateInfo.CalibratedPortion;
                bool isMatch;

                if (evt.IsPointEvent)
                {
                    // Matches when the point lies in the old calibrated portion, using the route's
                    // first and last measures and the edit's operation time.
                    isMatch = EventRelocator.IsPointEventInMeasureRange(evt, edit.RouteId, segment.OldFromMeasure, segment.OldToMeasure, calibrateInfo.FirstM, calibrateInfo.LastM, false, false, true, true, edit.RouteEditModel.RouteEditActivity.OperationTime, mTolerance: _context.MTolerance);
                }
                else
                {
                    isMatch = EventRelocator.IsLineEventInMeasureRange(evt, edit.RouteId, segment.OldFromMeasure, segment.OldToMeasure, true, true, calibrateInfo.FirstM, calibrateInfo.LastM, edit.RouteEditModel.RouteEditActivity.OperationTime, _context.MTolerance);
                }
                // The downstream check runs only when the in-portion check fails, extending the
                // match past the portion's old end.
                isMatch = isMatch || DoesEventLieInDownstreamPortion(evt, edit, calibrateInfo, segment);

                if (isMatch)
                {
                    // The retire date is the edit's FromDate, so the event ends when the
                    // calibration took effect.
                    RelocationUtils.SetRetireDate(evt, edit.FromDate);
                    break; // break because we only care about the first matched edit.
                }
            }
        }
        private void HandleEventMaintainMeasures(EventRecord evt)
        {
            foreach (var edit in FindMatchingEdits(evt))
            {
                var calibrateInfo = GetCalibrateInfo(edit);
                var segment = calibrateInfo.CalibratedPortion;
                bool isMatch;

                if (evt.IsPointEvent)
                {
                    isMatch = EventRelocator.IsPointEventInMeasureRange(evt, edit.RouteId, segment.OldFromMeasure, segment.OldToMeasure, calibrateInfo.FirstM, calibrateInfo.LastM, false, false, true, true, edit.RouteEditModel.RouteEditActivity.OperationTime, mTolerance: _context.MTolerance);
                }
                else
                {
                    isMatch = EventRelocator.IsLineEventInMeasureRange(evt, edit.RouteId, segment.OldFromMeasure, segment.OldToMeasure, true, true, calibrateInfo.FirstM, calibrateInfo.LastM, edit.RouteEditModel.RouteEditActivity.OperationTime, _context.MTolerance);
                }
                isMatch = isMatch || DoesEventLieInDownstreamPortion(evt, edit, calibrateInfo, segment);
                if (isMatch)
                {
                    EventRecord before;
                    EventRecord after;
                    // The measures are not touched here; the event is only split at the edit's
                    // date boundaries and each slice goes back through Apply.
                    RelocationUtils.TimeSlice(evt, edit, out before, out after);
                    ApplyTimeSlices(before, after);
                    break; // break because we only care about the first matched edit.
                }
            }
        }
        private bool DoesEventLieInDownstreamPortion(EventRecord evt, EditLog edit, CalibrateRouteInfo calibrateInfo, ModifiedSegment segment)
        {
            // Downstream matching needs both the downstream-calibration option and the carto
            // realign flag; otherwise only the calibrated portion itself counts.
            if (!calibrateInfo.IsPerformDownstreamCalibration || !IsCartoRealignTransaction)
            {
                return false;
            }
            if (evt.IsPointEvent)
            {
                // The range runs from the old end of the portion to positive infinity, so any
                // measure after the portion matches.
                return EventRelocator.IsPointEventInMeasureRange(evt, edit.RouteId, segment.OldToMeasure, Double.PositiveInfinity, calibrateInfo.FirstM, calibrateInfo.LastM, false, false, true, true, edit.RouteEditModel.RouteEditActivity.OperationTime, mTolerance: _context.MTolerance);
            }
            return EventRelocator.IsLineEventInMeasureRange(evt, edit.RouteId, segment.OldToMeasure, Double.PositiveInfinity, true, true, calibrateInfo.FirstM, calibrateInfo.LastM, edit.RouteEditModel.RouteEditActivity.OperationTime, _context.MTolerance);
        }
        private void HandleEventChangeMeasures(EventRecord evt)
        {
            if (evt.IsPointEvent)
            {
                HandlePointEventChangeMeasures(evt);
            }
            else
            {
                HandleLineEventChangeMeasures(evt);
            }
        }

        private void HandlePointEventChangeMeasures(EventRecord evt)
        {
            // Edits are sorted by old from-measure ascending, so the edit whose portion starts
            // lowest on the route is tried first.
            foreach (var edit in FindMatchingEdits(evt).ToList().OrderBy(edit => (edit.RouteEditModel.RouteEditActivity as CalibrateRouteInfo).CalibratedPortion.OldFromMeasure).ToList())
            {
                var newMeasure = RelocateMeasure(GetCalibrateInfo(edit), evt.FromMeasure);
                // A NaN or infinite result means this edit does not move the point, so the next
                // edit is tried.
                if (!newMeasure.IsNaNOrInfinity())
                {
                    EventRecord before;
                    EventRecord after;
                    RelocationUtils.TimeSlice(evt, edit, out before, out after);
                    ApplyTimeSlices(before, after);
                    // If the flag is already set after the slices are applied, the measure already
                    // held is kept and newMeasure is discarded.
                    if (evt.FromMeasureRelocated)
                    {
                        // We've gone through at least one time slice, so new measures are already determined, so we're done.
                        break;
                    }
                    evt.FromMeasure = newMeasure;
                    break; // break because we only care about the first matched edit.
                }
            }
        }

        private void HandleLineEventChangeMeasures(EventRecord evt)
        {
            // Materialized and sorted once because both loops below walk the same ordered list.
            IList<EditLog> matches = FindMatchingEdits(evt).ToList();
            matches = matches.OrderBy(edit => (edit.RouteEditModel.RouteEditActivity as CalibrateRouteInfo).CalibratedPortion.OldFromMeasure).ToList();
            bool isStartMeasureRelocated = false;
            bool isEndMeasureRelocated = false;
            double newStartMeasure = double.NaN;
            double newEndMeasure = double.NaN;
            EditLog matchedStartEdit = null;
            EditLog matchedEndEdit = null;
            foreach (var edit in matches)
            {
                // The from-measure takes the first edit, in this order, that actually moves it.
                newStartMeasure = RelocateMeasure(GetCalibrateInfo(edit), evt.FromMeasure);
                if (!newStartMeasure.IsNaNOrInfinity())
                {
                    isStartMeasureRelocated = true;
                    matchedStartEdit = edit;
                    break;
                }
            }
            foreach (var edit in matches)
            {
                // The to-measure may use a different edit, but only one whose date span overlaps
                // the start edit's, so both ends are taken from calibrations that hold at the same
                // time.
                if (matchedStartEdit == null || GenericUtils.TimeSpansOverlap(edit.FromDate, edit.ToDate, matchedStartEdit.FromDate, matchedStartEdit.ToDate))
                {
                    newEndMeasure = RelocateMeasure(GetCalibrateInfo(edit), evt.ToMeasure);
                    if (!newEndMeasure.IsNaNOrInfinity())
                    {
                        isEndMeasureRelocated = true;
                        matchedEndEdit = edit;
                        break;
                    }
                }
            }
            if (isStartMeasureRelocated || isEndMeasureRelocated)
            {
                DateTime? fromDate;
                DateTime? toDate;
                // When both ends moved, the slice window is the intersection of the two edits'
                // spans: spans A..B and C..D give a window from the later of A and C to the
                // earlier of B and D.
                if (isStartMeasureRelocated && isEndMeasureRelocated)
                {
                    fromDate = TimeUtils.MaxFromDate(new List<DateTime?>() { matchedStartEdit.FromDate, matchedEndEdit.FromDate });
                    toDate = TimeUtils.MinToDate(new List<DateTime?>() { matchedStartEdit.ToDate, matchedEndEdit.ToDate });
                }
                else if (isStartMeasureRelocated)
                {
                    fromDate = matchedStartEdit.FromDate;
                    toDate = matchedStartEdit.ToDate;
                }
                else
                {
                    fromDate = matchedEndEdit.FromDate;
                    toDate = matchedEndEdit.ToDate;
                }

                EventRecord before;
                EventRecord after;
                // Slices the event to the chosen window; parts outside it are run through Apply as
                // separate records.
                RelocationUtils.TimeSlice(evt, fromDate, toDate, out before, out after);
                ApplyTimeSlices(before, after);

                // Update event's measures with the new portion's measures
                if (isStartMeasureRelocated && !evt.FromMeasureRelocated)
                {
                    evt.FromMeasure = newStartMeasure;
                }
                if (isEndMeasureRelocated && !evt.ToMeasureRelocated)
                {
                    evt.ToMeasure = newEndMeasure;
                }

                // Called after both ends are written, since each end was relocated on its own and
                // by possibly different edits.
                RelocationUtils.OrderMeasures(evt);
                return;
            }

            // Neither end moved; a non-featurized event is left as is.
            if (_context.IsFeaturizedEvent)
            {
                // Loop through all matches again to check if the event exactly matches the pre-calibrated portion. If so, then
                // we want to slice the event at the feature stops or else it's left unchanged.
                foreach (var edit in matches)
                {
                    var calibrateInfo = GetCalibrateInfo(edit);
                    var segment = calibrateInfo.CalibratedPortion;
                    // Only an event lying in an edit's old portion is sliced, and only at the
                    // first such edit.
                    if (EventRelocator.IsLineEventInMeasureRange(evt, edit.RouteId, segment.OldFromMeasure, segment.OldToMeasure, true, true, calibrateInfo.FirstM, calibrateInfo.LastM, edit.RouteEditModel.RouteEditActivity.OperationTime, _context.MTolerance))
                    {
                        EventRecord before;
                        EventRecord after;
                        RelocationUtils.TimeSlice(evt, edit, out before, out after);
                        ApplyTimeSlices(before, after);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Either slice may be null; each one present goes through Apply again, with the same
        /// behavior and edit set.
        /// </summary>
        private void ApplyTimeSlices(EventRecord beforeSlice, EventRecord afterSlice)
        {
            if (beforeSlice != null)
            {
                this.Apply(beforeSlice);
            }
            if (afterSlice != null)
            {
                this.Apply(afterSlice);
            }
        }

        private double RelocateMeasure(CalibrateRouteInfo calibrateInfo, double measure)
        {
            var segment = calibrateInfo.CalibratedPortion;
            // The old portion is widened by the tolerance on both sides, and Min and Max allow
            // portions stored with from and to reversed. For example, a portion 20..10 with
            // tolerance 0.001 accepts 9.999 through 20.001.
            var segMeasureMin = Math.Min(segment.OldFromMeasure, segment.OldToMeasure) - _context.MTolerance;
            var segMeasureMax = Math.Max(segment.OldFromMeasure, segment.OldToMeasure) + _context.MTolerance;
            var newMeasure = Double.NaN;

            if (segMeasureMin <= measure && measure <= segMeasureMax)
            {
                //calibrated portion, tolerance is optional. it does not matter closed endpoints or open endpoints since tolerance is small
                newMeasure = segment.Translate(measure, _context.MTolerance);
            }
            else if (GenericUtils.IsWithinTolerance(segment.OldFromMeasure, calibrateInfo.FirstM, _context.MTolerance) && measure < calibrateInfo.FirstM - _context.MTolerance)
            {
                newMeasure = measure + segment.FromMeasureShift;    // Outside upstream calibrated portion, so shift by FromMeasureShift.
            }
            else if (GenericUtils.IsWithinTolerance(segment.OldToMeasure, calibrateInfo.LastM, _context.MTolerance) && measure > calibrateInfo.LastM + _context.MTolerance)
            {
                newMeasure = measure + segment.ToMeasureShift;      // Outside downstream calibrated portion, so shift by ToMeasureShift.
            }
            else if (calibrateInfo.IsPerformDownstreamCalibration && IsCartoRealignTransaction && measure > segMeasureMax)
            {
                newMeasure = measure + segment.ToMeasureShift;      // Downstream calibrated portion, so shift by ToMeasureShift value.
            }

            // A move within tolerance counts as no move; a shift of 0 turns 25 into 25, which
            // returns NaN so callers try other edits. A NaN newMeasure also passes through to the
            // return.
            if (GenericUtils.IsWithinTolerance(measure, newMeasure, _context.MTolerance))
            {
                newMeasure = Double.NaN;
            }

            return newMeasure;
        }

        /// <summary>
        /// A feature may be both edited by a Carto realign and a calibrate route.  If so, then
        /// we need to look for a CartoRealignRouteRelocator that occurred on the same operation (transaction).
        /// If so, then upstream and/or downstream portion of the route needs to be re-calibrated.
        /// </summary>
        /// <param name="otherReloc">IEventRelocator presumably for a CartoRealignRouteRelocator</param>
        internal void SetCartoRealignEditFlag(IEventRelocator otherReloc)
        {
            var cartoRelocator = otherReloc as CartoRealignRouteRelocator;
            if (cartoRelocator != null)
            {
                // Once set to true the flag is never cleared here; only a false flag is replaced,
                // with the result of the transaction comparison on the first edit's id.
                if (!(this._firstEdit.RouteEditModel.RouteEditActivity as CalibrateRouteInfo).IsCartoRealignRoute)
                {
                    (this._firstEdit.RouteEditModel.RouteEditActivity as CalibrateRouteInfo).IsCartoRealignRoute = 
                        cartoRelocator.IsSameTransaction(_firstEdit.TransactionId);
                }
            }
        }
    }

}
