/*
 * Keeps a linear-referencing event row consistent after a user edits it, for event layers whose
 * location is not offset from another event. HandleFeatureChanged first asks ShouldEventBeModified
 * whether the route id, measures or dates changed. If none did, it only pushes the parent's
 * current state to dependent events. Otherwise it validates the inputs, and when the dates or
 * route changed it slices the event's date range against the route's temporal ranges. It then
 * rewrites this row with one slice and creates extra events for the remaining slices. Finally it
 * calls propogateFeatureChanges so events with a special offset relationship to this one follow
 * the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ExtensionMethods = ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.UI.FeatureChangedHandlers
{
    class NoOffsetFeatureChanged : AbstractFeatureChanged
    {

        private readonly IAdvancedLrsExtension _advancedLrsExtension;
        private readonly LrsFeatureLayer _lrsFeatureLayer;
        private readonly IRow _row;
        private readonly IRowChanges _rowChanges;
        private readonly int _ixRouteId;
        private readonly int _ixFromMeasure;
        private readonly int _ixToMeasure;
        private readonly int _ixFromDate;
        private readonly int _ixToDate;
        private readonly int _ixLocError;


        /// <summary>
        /// The six indexes are looked up once from the layer's feature class; the checks below
        /// treat -1 as a field the table does not have. The date indexes, their nullability and the
        /// locating-error index are also passed to the inherited Initialize.
        /// </summary>
        public NoOffsetFeatureChanged(IAdvancedLrsExtension advancedLrsExtension, LrsFeatureLayer lrsFeatureLayer, IRow row)
        {
            _advancedLrsExtension = advancedLrsExtension;
            _lrsFeatureLayer = lrsFeatureLayer;
            _row = row;
            _rowChanges = _row as IRowChanges;

            IFeatureClass tableClass = lrsFeatureLayer.FeatureLayer.FeatureClass;
            _ixRouteId = tableClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.RouteIdFieldName);
            _ixFromMeasure = tableClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.FromMeasureFieldName);
            _ixToMeasure = tableClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ToMeasureFieldName);
            _ixFromDate = tableClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.FromDateFieldName);
            _ixToDate = tableClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ToDateFieldName);
            _ixLocError = tableClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.LocErrorFieldName);

            bool fromDateIsNullable = tableClass.Fields.get_Field(_ixFromDate).IsNullable;
            bool toDateIsNullable = tableClass.Fields.get_Field(_ixToDate).IsNullable;
            Initialize(row as IFeature, lrsFeatureLayer, _ixFromDate, _ixToDate, _ixLocError, fromDateIsNullable,
                toDateIsNullable);
        }

        /// <summary>
        /// Only attribute edits count here: a change to the route id, from/to measure or from/to
        /// date returns true, while a change to the shape alone returns false. A field whose index
        /// is -1 counts as unchanged.
        /// </summary>
        protected override bool ShouldEventBeModified()
        {
            bool routeIdChanged = _ixRouteId > -1 && _rowChanges.get_ValueChanged(_ixRouteId);
            bool fromChanged = _ixFromMeasure > -1 && _rowChanges.get_ValueChanged(_ixFromMeasure);
            bool toChanged = _ixToMeasure > -1 && _rowChanges.get_ValueChanged(_ixToMeasure);
            bool fromDateChanged = _ixFromDate > -1 && _rowChanges.get_ValueChanged(_ixFromDate);
            bool toDateChanged = _ixToDate > -1 && _rowChanges.get_ValueChanged(_ixToDate);

            return routeIdChanged || fromChanged || toChanged || fromDateChanged || toDateChanged;
        }

        public override void HandleFeatureChanged()
        {
            IFeature feature = _row as IFeature;
            // With no relevant attribute change, the row is left as it is and dependents are told
            // the parent shape was not updated.
            if (!ShouldEventBeModified())
            {
                // Need to check for Parent Event and see if shape or temporal range has changed so that child
                // events can be updated.
                propogateFeatureChanges(false);
                return;
            }

            string routeId = _row.Value[_ixRouteId].ToNullableString();
            double? fromMeasure = _row.Value[_ixFromMeasure].ToNullableDouble();
            double? toMeasure = null;
            if (!_lrsFeatureLayer.EventTable.IsPointEvent)
            {
                toMeasure = _row.Value[_ixToMeasure].ToNullableDouble();
            }

            // Any missing required input (empty route id, no from measure, or no to measure on a
            // line event) leaves the event unlocatable. The shape is cleared and the method
            // returns before any propagation to dependent events.
            if (!fromMeasure.HasValue || string.IsNullOrEmpty(routeId) ||
                (!_lrsFeatureLayer.EventTable.IsPointEvent && !toMeasure.HasValue))
            {
                feature.Shape = null;
                if (_ixLocError > -1)
                {
                    // A blank route id or a missing measure records MissingInput; any other case
                    // reaching here records RouteNotFound.
                    LocatingError locError = routeId.IsNullOrWhiteSpace() || !fromMeasure.HasValue ||
                                             (!_lrsFeatureLayer.EventTable.IsPointEvent && !toMeasure.HasValue)
                        ? LocatingError.MissingInput
                        : LocatingError.RouteNotFound;

                    _row.set_Value(_ixLocError, Core.Properties.Resources.ResourceManager.GetString(locError.ToString()));
                }

                return;
            }
            DateTime? fromDateField = _row.Value[_ixFromDate].ToNullableDateTime();
            DateTime? toDateField = _row.Value[_ixToDate].ToNullableDateTime();
            // These flags are computed again here to decide between the temporal path below and
            // the plain update in the else branch.
            var fromDateChanged = _ixFromDate > -1 && _rowChanges.get_ValueChanged(_ixFromDate);
            var toDateChanged = _ixToDate > -1 && _rowChanges.get_ValueChanged(_ixToDate);
            var routeIdChanged = _ixRouteId > -1 && _rowChanges.get_ValueChanged(_ixRouteId);

            // Check Route temporality
            if (fromDateChanged || toDateChanged || routeIdChanged)
            {
                // Looks for a routes layer loaded in the document that belongs to the same
                // workspace, LRS id and network and has a usable feature class.
                int indexForTemporalCheck = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(lrsLayer => lrsLayer.EntityType == LrsEntityType.RtLrsType && lrsLayer.Lrs.FeatureWorkspace == _lrsFeatureLayer.Lrs.FeatureWorkspace && lrsLayer.Lrs.LrsId == _lrsFeatureLayer.Lrs.LrsId && lrsLayer.Network.NetworkId == _lrsFeatureLayer.Network.NetworkId && lrsLayer.FeatureLayer != null && lrsLayer.FeatureLayer.FeatureClass != null);

                //If there is no RoutesLayer in the TOC, need to retrieve standalone table of routes
                IFeatureClass routesFeatureClass;
                if (indexForTemporalCheck >= 0)
                {
                    routesFeatureClass = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[indexForTemporalCheck].FeatureLayer.FeatureClass;
                }
                else
                {
                    routesFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network);
                }
                // Gets the route's temporal ranges keyed by route id; a route id absent from the
                // result sends the event to the NoMeasureForDateRange branch.
                RouteManager routeMgr = new RouteManager(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network, routeId);
                Dictionary<string, List<TemporalRange>> temporalRangesForRouteId =
                    routeMgr.GetTemporalRanges(routesFeatureClass, new List<string> { routeId });


                List<TemporalRange> ranges;
                if (temporalRangesForRouteId.TryGetValue(routeId, out ranges))
                {
                    // Partition the event
                    var targetRange = new TemporalRange(fromDateField, toDateField);
                    // Splits the event's own from/to dates against the route's ranges; each
                    // returned slice becomes one event row, so a single edit can produce several
                    // rows.
                    var rangesForEvent =
                        EventPersistenceManager.TimeSliceTemporalRangesWithRoute(ranges, targetRange);

                    // Find which TemporalRange to use for this event
                    int rangeIndex = 0;
                    if (rangesForEvent.Count > 1)
                    {

                        if (fromDateChanged)
                        {
                            if (!toDateChanged)
                            {
                                rangeIndex = rangesForEvent.Count - 1;
                            }
                            else
                            {
                                DateTime? layerTVD = _lrsFeatureLayer.TemporalDate ?? DateTime.Now;
                                // A slice matches when its from date is on or before the reference
                                // date and its to date is after it.
                                rangeIndex = rangesForEvent.FindIndex(dtRange => dtRange.FromDate <= layerTVD && dtRange.ToDate > layerTVD);
                                if (rangeIndex < 0)
                                {
                                    rangeIndex = 0;
                                }
                            }
                        }
                    }

                    TemporalRange rangeUsedForEvent = rangesForEvent[rangeIndex];
                    BaseGdbObject eventObj;
                    if (_lrsFeatureLayer.EventTable.IsPointEvent)
                    {
                        eventObj = new PointEvent
                        {
                            RouteId = routeId,
                            Measure = fromMeasure.Value,
                            FromDate = rangeUsedForEvent.FromDate,
                            ToDate = rangeUsedForEvent.ToDate
                        };

                        // Ensure the "null" values for fromDate & toDate are Nullable for storing in the FGDB 
                        if (((PointEvent)eventObj).FromDate == DateTime.MinValue)
                        {
                            ((PointEvent)eventObj).FromDate = null;
                        }
                        if (((PointEvent)eventObj).ToDate == DateTime.MaxValue)
                        {
                            ((PointEvent)eventObj).ToDate = null;
                        }

                    }
                    else
                    {
                        eventObj = new LineEvent
                        {
                            RouteId = routeId,
                            FromMeasure = fromMeasure.Value,
                            ToMeasure = toMeasure.Value,
                            FromDate = rangeUsedForEvent.FromDate,
                            ToDate = rangeUsedForEvent.ToDate
                        };

                        // Ensure the "null" values for fromDate & toDate are Nullable for storing in the FGDB 
                        if (((LineEvent)eventObj).FromDate == DateTime.MinValue)
                        {
                            ((LineEvent)eventObj).FromDate = null;
                        }
                        if (((LineEvent)eventObj).ToDate == DateTime.MaxValue)
                        {
                            ((LineEvent)eventObj).ToDate = null;
                        }

                    }

                    // The edited row takes the chosen slice's dates, so its stored dates can
                    // differ from what the user typed.
                    UpdateExistingRow(_row, eventObj);

                    if (rangesForEvent.Count > 1)
                    {
                        // Remove the TemporalRange that corresponds to the event being updated
                        // We've already updated ranges.
                        rangesForEvent.RemoveAt(rangeIndex);

                        // If the event produced multiple TemporalRanges, create additional features/events
                        // in other partitions. The other events will have the same TransId value which ties
                        // them together.
                        CreateEventFeaturesForOtherTemporalRanges(rangesForEvent, eventObj, routesFeatureClass);
                        // The attribute table is refreshed only here, because only this path adds
                        // new rows to the layer.
                        HelperMethods.RefreshAttributeTableView(_lrsFeatureLayer.FeatureLayer);
                    }
                }
                else
                {
                    // The route has no temporal ranges for this id, so the event is unlocatable.
                    // As with missing input, no propagation happens on this return.
                    feature.Shape = null;
                    if (_ixLocError > -1)
                    {
                        _row.set_Value(_ixLocError, Core.Properties.Resources.ResourceManager.GetString(LocatingError.NoMeasureForDateRange.ToString()));
                    }
                    return;
                }
            }
            else
            {

                // Only measures changed here, so the row is rewritten with its own dates as read.
                // The MinValue/MaxValue normalization of the temporal path is not applied.
                BaseGdbObject eventObj;
                if (_lrsFeatureLayer.EventTable.IsPointEvent)
                {
                    eventObj = new PointEvent
                    {
                        RouteId = routeId,
                        Measure = fromMeasure.Value,
                        FromDate = fromDateField,
                        ToDate = toDateField
                    };
                }
                else
                {
                    eventObj = new LineEvent
                    {
                        RouteId = routeId,
                        FromMeasure = fromMeasure.Value,
                        ToMeasure = toMeasure.Value,
                        FromDate = fromDateField,
                        ToDate = toDateField
                    };
                }
                UpdateExistingRow(_row, eventObj);
            }

            // Reached after either update path, so dependents are told the parent shape was
            // updated.
            propogateFeatureChanges(true);
        }

        /// <summary>
        /// Selects the network's featurized event tables whose reference offset type is Special and
        /// whose parent event id is this layer's event. For each one it uses a document layer with
        /// that event id when one exists. Otherwise it wraps the table, opened from the LRS
        /// workspace, in a new feature layer built only for this call. An
        /// OffsetFromEventFeatureChanged helper is built without a row, with this layer's feature
        /// class as its parent table. It then receives this row and the flag.
        /// </summary>
        private void propogateFeatureChanges(bool parentEventShapeUpdated)
        {
            // If we have non-offset events, update any events with a special
            // offset relationship to this event
            IEnumerable<EventTable> specialEventTables =
                _lrsFeatureLayer.Network.EventTables.Where(
                    evt =>
                        evt.ReferenceOffsetType == EventReferenceOffsetType.Special &&
                        evt.ReferenceOffsetParentEventId == _lrsFeatureLayer.EventTable.EventId && evt.IsFeaturized);
            foreach (EventTable eventTable in specialEventTables)
            {
                // The match here checks only entity type, offset type and event id.
                int layerIndex =
                    _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(
                        layer =>
                            layer.EntityType == LrsEntityType.EventType &&
                            layer.EventTable.ReferenceOffsetType == EventReferenceOffsetType.Special &&
                            layer.EventTable.EventId == eventTable.EventId);
                LrsFeatureLayer lrsSpecialLayer;
                if (layerIndex > -1)
                {
                    lrsSpecialLayer = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[layerIndex];
                }
                else
                {
                    IFeatureLayer featLayer = new FeatureLayerClass();
                    featLayer.FeatureClass = eventTable.GetExternalTable(_lrsFeatureLayer.Lrs.FeatureWorkspace, _lrsFeatureLayer.Lrs.UserSchemaPrefix) as IFeatureClass;
                    featLayer.Name = eventTable.Name;

                    lrsSpecialLayer = new LrsFeatureLayer
                    {
                        EntityType = LrsEntityType.EventType,
                        EventTable = eventTable,
                        Lrs = _lrsFeatureLayer.Lrs,
                        Network = _lrsFeatureLayer.Network,
                        FeatureLayer = featLayer
                    };
                }
                var helper = new OffsetFromEventFeatureChanged(_advancedLrsExtension,
                    lrsSpecialLayer,
                    null,
                    _lrsFeatureLayer.FeatureLayer.FeatureClass as ITable);
                helper.PropogateParentEventChanges(_row, parentEventShapeUpdated);
            }
        }
    }
}
