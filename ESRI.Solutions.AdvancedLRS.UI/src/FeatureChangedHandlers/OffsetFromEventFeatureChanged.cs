/*
 * Keeps the shape and attributes of an event row that is located by a reference offset from a
 * parent event in step with edits to that row or to its parent. The constructor first resolves the
 * parent event and its table through initializeOffsetTable, then finds field indices on the edited
 * feature class, then passes the date and location-error indices to the base Initialize.
 * HandleFeatureChanged acts only when ShouldEventBeModified finds a relevant field change. It then
 * calls the private handleFeatureChanged, which builds a PointEvent or LineEvent from _row and
 * hands it to UpdateExistingRow, splitting it across route time slices when dates or the route
 * changed. PropogateParentEventChanges selects the rows that reference a changed parent, points
 * _row at each in turn and reruns the same logic.
 */
#region

using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using NLog;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

#endregion

namespace ESRI.Solutions.AdvancedLRS.UI.FeatureChangedHandlers
{
    internal class OffsetFromEventFeatureChanged : AbstractFeatureChanged
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAdvancedLrsExtension _advancedLrsExtension;
        private readonly LrsFeatureLayer _lrsFeatureLayer;
        /// <summary>
        /// Not readonly because PropogateParentEventChanges points it at each selected row before
        /// calling handleFeatureChanged, which reads all values from this field.
        /// </summary>
        private IRow _row;
        /// <summary>
        /// Change-tracking view of the row passed to the constructor, or null if that row is not an
        /// IRowChanges, because the cast uses as.
        /// </summary>
        private readonly IRowChanges _rowChanges;

        /// <summary>
        /// RouteId
        /// </summary>
        private readonly int _ixRouteId = -1;
        /// <summary>
        /// FromReferenceEventId
        /// </summary>
        private readonly int _ixFromIdField = -1;
        /// <summary>
        /// ToReferenceEventId
        /// </summary>
        private readonly int _ixToIdField = -1;
        /// <summary>
        /// EventLength
        /// </summary>
        private readonly int _ixLengthField = -1;
        /// <summary>
        /// Offset
        /// </summary>
        private readonly int _ixFromOffset = -1;
        /// <summary>
        /// ToOffset
        /// </summary>
        private readonly int _ixToOffset = -1;
        /// <summary>
        /// is the Editor.FromReferenceEventId field a string field type
        /// </summary>
        private readonly bool _isFromIdFieldStringFieldType = true;
        /// <summary>
        /// is editor.ToReferenceEventId field a string field type
        /// </summary>
        private readonly bool _isToIdFieldStringFieldType = true;

        /// <summary>
        /// Index into the parent offset table, not the edited feature class; it stays -1 unless
        /// both the offset table and the parent event were resolved.
        /// </summary>
        private readonly int _ixParentId = -1;
        /// <summary>
        /// Index of the parent event's from-measure field within the offset table, resolved under
        /// the same condition as _ixParentId.
        /// </summary>
        private int _ixParentMeasureField = -1;
        private bool _isParentIdFieldStringFieldType = true;
        private readonly int _ixFromDate = -1;
        private readonly int _ixToDate = -1;
        private readonly int _ixLocError = -1;

        /// <summary>
        /// Table of the parent event. It is either passed in by the caller or resolved in
        /// initializeOffsetTable, and it is null when it cannot be reached.
        /// </summary>
        private ITable _offsetTable;
        /// <summary>
        /// Event table definition of the parent event, found by the ReferenceOffsetParentEventId
        /// Guid of this layer's event table.
        /// </summary>
        private EventTable _offsetParentEvent;

        #region constructors

        /// <summary>
        /// offsetTable is optional; when it is null, or its COM object is no longer usable, the
        /// table is looked up from the map layers or the workspace instead.
        /// </summary>
        public OffsetFromEventFeatureChanged(IAdvancedLrsExtension advancedLrsExtension, LrsFeatureLayer lrsFeatureLayer, IRow row, ITable offsetTable = null)
        {
            _advancedLrsExtension = advancedLrsExtension;
            _lrsFeatureLayer = lrsFeatureLayer;
            _row = row;
            _rowChanges = row as IRowChanges;
            var editFeatureClass = lrsFeatureLayer.FeatureLayer.FeatureClass;

            _offsetTable = offsetTable;
            // Must run before the _offsetTable and _offsetParentEvent check below, because it is
            // what sets both fields.
            initializeOffsetTable();

            // set up indices specific to this implementation of GPS provider event editor
            _ixRouteId = editFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.RouteIdFieldName);
            _ixFromIdField = editFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName);
            _ixFromOffset = editFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.GPSReferenceOffsetFieldName);
            _ixFromDate = editFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.FromDateFieldName);
            _ixToDate = editFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ToDateFieldName);
            _ixLocError = editFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.LocErrorFieldName);

            // Only the IsNullable flags of the two date fields are used; they are forwarded to
            // Initialize together with the indices.
            var ixFromDate = editFeatureClass.Fields.get_Field(_ixFromDate);
            var ixToDate = editFeatureClass.Fields.get_Field(_ixToDate);
            var isFromDateNullable = ixFromDate.IsNullable;
            var isToDateNullable = ixToDate.IsNullable;
            _isFromIdFieldStringFieldType = editFeatureClass.Fields.IsStringFieldType(_lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName);

            // Both the parent table and the parent event are needed to resolve the parent id and
            // measure indices; otherwise those indices keep their -1 defaults.
            if (_offsetTable != null && _offsetParentEvent != null)
            {
                _ixParentId = _offsetTable.Fields.FieldIndex(_lrsFeatureLayer.EventTable.ReferenceOffsetParentTableEventIdFieldName);
                _ixParentMeasureField = _offsetTable.Fields.FieldIndex(_offsetParentEvent.FromMeasureFieldName);
                _isParentIdFieldStringFieldType = _offsetTable.Fields.IsStringFieldType(_lrsFeatureLayer.EventTable.ReferenceOffsetParentTableEventIdFieldName);
            }

            // determine settings for the line or point specific implementations
            if (!lrsFeatureLayer.EventTable.IsPointEvent)
            {
                // Line events use one of two layouts. If a length field is configured, the event
                // runs from the reference id plus the length. Otherwise it needs an end reference
                // id and an end offset. Point events leave all three line indices at -1.
                if (!string.IsNullOrEmpty(_lrsFeatureLayer.EventTable.ReferenceOffsetEventLengthFieldName))
                    _ixLengthField = editFeatureClass.Fields.FieldIndex(_lrsFeatureLayer.EventTable.ReferenceOffsetEventLengthFieldName);
                else
                {
                    _ixToIdField = editFeatureClass.Fields.FieldIndex(_lrsFeatureLayer.EventTable.ReferenceOffsetEndEventIdFieldName);
                    _ixToOffset = editFeatureClass.Fields.FieldIndex(_lrsFeatureLayer.EventTable.ReferenceOffsetEndOffsetFieldName);
                    _isToIdFieldStringFieldType = editFeatureClass.Fields.IsStringFieldType(_lrsFeatureLayer.EventTable.ReferenceOffsetEndEventIdFieldName);
                }
            }

            // initialize overall settings for this generation run
            Initialize(row as IFeature, lrsFeatureLayer, _ixFromDate, _ixToDate, _ixLocError, isFromDateNullable, isToDateNullable, _offsetTable);
        }

        /// <summary>
        /// Each test is guarded by its index, so a field missing from the layer counts as
        /// unchanged. Changes to the location-error field or the shape alone return false.
        /// </summary>
        protected override bool ShouldEventBeModified()
        {
            var routeIdValueChanged = _ixRouteId > -1 && _rowChanges.get_ValueChanged(_ixRouteId);
            var idValueChanged = _ixFromIdField > -1 && _rowChanges.get_ValueChanged(_ixFromIdField);
            var offsetValueChanged = _ixFromOffset > -1 && _rowChanges.get_ValueChanged(_ixFromOffset);
            var endIdValueChanged = _ixToIdField > -1 && _rowChanges.get_ValueChanged(_ixToIdField);
            var endOffsetValueChanged = _ixToOffset > -1 && _rowChanges.get_ValueChanged(_ixToOffset);
            var lengthValueChanged = _ixLengthField > -1 && _rowChanges.get_ValueChanged(_ixLengthField);
            var fromDateValueChanged = _ixFromDate > -1 && _rowChanges.get_ValueChanged(_ixFromDate);
            var todateValueChanged = _ixToDate > -1 && _rowChanges.get_ValueChanged(_ixToDate);
            return routeIdValueChanged || idValueChanged || offsetValueChanged || fromDateValueChanged || todateValueChanged || endIdValueChanged || endOffsetValueChanged || lengthValueChanged;
        }

        #endregion

        #region IFeatureClassChanged impl

        /// <summary>
        /// Gate used for direct edits; PropogateParentEventChanges bypasses it and calls
        /// handleFeatureChanged directly.
        /// </summary>
        public override void HandleFeatureChanged()
        {
            // check to see if this really needs to be run
            if (!ShouldEventBeModified())
                return;

            handleFeatureChanged();
        }

        /// <summary>
        /// Contains the logic for changing the edit feature
        /// Caller is responsible for determining if the Edit feature should actually change
        /// </summary>
        private void handleFeatureChanged()
        {
            // get the geometry for the event based on the parent event
            var routeId = _row.get_Value(_ixRouteId).ToNullableString();
            // Values are read as nullable types, so an empty field gives null rather than throwing
            // an exception.
            var refId = _row.get_Value(_ixFromIdField).ToNullableString();
            var fromOffsetVal = _row.get_Value(_ixFromOffset).ToNullableDouble();
            var fromDateVal = _row.get_Value(_ixFromDate).ToNullableDateTime();
            var toDateVal = _row.get_Value(_ixToDate).ToNullableDateTime();
            // The end-reference, end-offset and length values are read only when their field
            // exists, and are null otherwise.
            var toRefId = _ixToIdField > -1 ? _row.get_Value(_ixToIdField).ToNullableString() : null;
            var toOffsetVal = _ixToOffset > -1 ? _row.get_Value(_ixToOffset).ToNullableDouble() : null;
            var lengthVal = _ixLengthField > -1 ? _row.get_Value(_ixLengthField).ToNullableDouble() : null;

            // Starts as true so that point events pass. For a line event with a length field, a
            // length of 12.5 passes while null or NaN fails. Without a length field, both a
            // non-blank end reference id and a non-NaN end offset are needed.
            var isLineEventWithValidOffsetAndLength = true;
            if (!_lrsFeatureLayer.EventTable.IsPointEvent)
            {
                if (!string.IsNullOrEmpty(_lrsFeatureLayer.EventTable.ReferenceOffsetEventLengthFieldName))
                    isLineEventWithValidOffsetAndLength = lengthVal.HasValue && !Double.IsNaN(lengthVal.Value);
                else
                    isLineEventWithValidOffsetAndLength = !string.IsNullOrWhiteSpace(toRefId) && toOffsetVal.HasValue && !Double.IsNaN(toOffsetVal.Value);
            }

            // check all required input
            if (string.IsNullOrWhiteSpace(refId) ||
                string.IsNullOrWhiteSpace(routeId) ||
                _offsetParentEvent == null ||
                _offsetTable == null ||
                !isLineEventWithValidOffsetAndLength)
            {
                ((IFeature)_row).Shape = null;
                // The shape has already been cleared, so the row is marked unlocated. A blank
                // route id gives GpsNoRouteId. Any other failure (blank reference id, missing
                // parent event or table, incomplete line end) gives GpsMissingRequiredOffset. The
                // message text is looked up in the resources by the enum member name.
                if (_ixLocError > -1)
                {
                    var locError = (string.IsNullOrWhiteSpace(routeId)) ? LocatingError.GpsNoRouteId : LocatingError.GpsMissingRequiredOffset;
                    _row.set_Value(_ixLocError, Resources.ResourceManager.GetString(locError.ToString()));
                }
                return;
            }

            // check to see if route/event re-location is required by checking the FromDate/ToDate of existing row vs. FromDate/ToDate of feature layer temporal slider
            bool currentRowFromDateChangedWhichMayTriggerResplit = _ixFromDate > -1 && _rowChanges != null && _rowChanges.get_ValueChanged(_ixFromDate);
            bool currentRowToDateChangedWhichMayTriggerResplit = _ixToDate > -1 && _rowChanges != null && _rowChanges.get_ValueChanged(_ixToDate);
            bool currentRowRouteIdChangedWhichMayTriggerResplit = _ixRouteId > -1 && _rowChanges != null && _rowChanges.get_ValueChanged(_ixRouteId);
            bool currentRowMayHaveChangedTemporalValues = currentRowFromDateChangedWhichMayTriggerResplit || currentRowToDateChangedWhichMayTriggerResplit || currentRowRouteIdChangedWhichMayTriggerResplit;
            if (currentRowMayHaveChangedTemporalValues)
            {
                // Looks for a line layer in the map on the same workspace, LRS id and network id
                // that has a feature class. If none is found, the network feature class is built
                // through DynamicFeatureClass.
                var ixLine = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(
                    lrsLayer => lrsLayer.EntityType == LrsEntityType.Line && (lrsLayer.Lrs.FeatureWorkspace == _lrsFeatureLayer.Lrs.FeatureWorkspace) && (lrsLayer.Lrs.LrsId == _lrsFeatureLayer.Lrs.LrsId) && (lrsLayer.Network.NetworkId == _lrsFeatureLayer.Network.NetworkId) && lrsLayer.FeatureLayer != null && lrsLayer.FeatureLayer.FeatureClass != null);
                IFeatureClass lineFeatureClass = (ixLine >= 0) ? _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[ixLine].FeatureLayer.FeatureClass :
                                                                 DynamicFeatureClass.GetNetworkFeatureClass(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network);

                // Temporal ranges are requested for this single route id, so the dictionary holds
                // at most that key.
                var temporalRangesDictionary = new RouteManager(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network, routeId).GetTemporalRanges(lineFeatureClass, new List<string> { routeId });
                // If the route has no temporal ranges in the line feature class, the else branch
                // clears the shape and records FromEventRouteNotFound.
                if (temporalRangesDictionary.TryGetValue(routeId, out List<TemporalRange> temporalRanges))
                {
                    var currentRowTemporalRange = new TemporalRange(fromDateVal, toDateVal);
                    // Cuts the row's date range at the route's range boundaries, so one edited row
                    // can map to several slices.
                    var timeSlicedRouteTemporalRanges = EventPersistenceManager.TimeSliceTemporalRangesWithRoute(temporalRanges, currentRowTemporalRange);
                    var ixTempRangeOfTemporalSliderDate = 0;
                    // Chooses the slice kept on the edited row, with a default of index 0. If only
                    // the from date changed, the last slice is kept. For example, with slices A, B
                    // and C, C stays on the row and A and B become new features. If both dates
                    // changed, the slice containing the layer's temporal date (or now) is kept,
                    // falling back to 0 when none does.
                    if (timeSlicedRouteTemporalRanges.Count > 1)
                    {
                        if (currentRowFromDateChangedWhichMayTriggerResplit && !currentRowToDateChangedWhichMayTriggerResplit)
                        {
                            // special case where start date changed, make synthetic row to add the closed end date, with a sequence +1
                            ixTempRangeOfTemporalSliderDate = timeSlicedRouteTemporalRanges.Count - 1;
                        }
                        else if (currentRowFromDateChangedWhichMayTriggerResplit && currentRowToDateChangedWhichMayTriggerResplit)
                        {
                            // both fromdate and todate changed, split the synthetic row that contains TVD
                            var layerTVD = _lrsFeatureLayer.TemporalDate ?? DateTime.Now;
                            // The slice range is half open: it includes FromDate and excludes
                            // ToDate.
                            ixTempRangeOfTemporalSliderDate = timeSlicedRouteTemporalRanges.FindIndex((TemporalRange dtRange) =>
                            {
                                return dtRange.FromDate <= layerTVD && dtRange.ToDate > layerTVD;
                            });

                            if (ixTempRangeOfTemporalSliderDate < 0)
                                ixTempRangeOfTemporalSliderDate = 0;
                        }
                    }
                    // With a single slice, the index is always 0 here, so the row simply takes
                    // that slice's dates.
                    var editingTemporalRange = timeSlicedRouteTemporalRanges[ixTempRangeOfTemporalSliderDate];
                    BaseGdbObject latestEvent;
                    if (_lrsFeatureLayer.EventTable.IsPointEvent)
                    {
                        latestEvent = new PointEvent
                        {
                            RouteId = routeId,
                            Offset = fromOffsetVal,
                            ReferenceEventId = refId,
                            FromDate = editingTemporalRange.FromDate,
                            ToDate = editingTemporalRange.ToDate
                        };
                        // DateTime.MinValue and DateTime.MaxValue mark open-ended slice bounds;
                        // they are stored back as null dates.
                        if (((PointEvent)latestEvent).FromDate == DateTime.MinValue)
                            ((PointEvent)latestEvent).FromDate = null;
                        if (((PointEvent)latestEvent).ToDate == DateTime.MaxValue)
                            ((PointEvent)latestEvent).ToDate = null;
                    }
                    else
                    {
                        latestEvent = new LineEvent
                        {
                            RouteId = routeId,
                            FromOffset = fromOffsetVal,
                            ReferenceFromEventId = refId,
                            ToOffset = toOffsetVal,
                            ReferenceToEventId = toRefId,
                            EventLength = lengthVal,
                            FromDate = editingTemporalRange.FromDate,
                            ToDate = editingTemporalRange.ToDate
                        };
                        // Same mapping of open-ended bounds to null as in the point branch.
                        if (((LineEvent)latestEvent).FromDate == DateTime.MinValue)
                            ((LineEvent)latestEvent).FromDate = null;
                        if (((LineEvent)latestEvent).ToDate == DateTime.MaxValue)
                            ((LineEvent)latestEvent).ToDate = null;
                    }
                    // The edited row receives the chosen slice; every other slice is handled
                    // below.
                    UpdateExistingRow(_row, latestEvent);

                    // The kept slice is removed first so that
                    // CreateEventFeaturesForOtherTemporalRanges creates features only for the
                    // remaining slices. The attribute table is then refreshed so those new rows
                    // show up.
                    if (timeSlicedRouteTemporalRanges.Count > 1)
                    {
                        timeSlicedRouteTemporalRanges.RemoveAt(ixTempRangeOfTemporalSliderDate);
                        CreateEventFeaturesForOtherTemporalRanges(timeSlicedRouteTemporalRanges, latestEvent, lineFeatureClass);
                        HelperMethods.RefreshAttributeTableView(_lrsFeatureLayer.FeatureLayer);
                    }
                }
                else
                {
                    ((IFeature)_row).Shape = null;
                    if (_ixLocError > -1)
                        _row.set_Value(_ixLocError, Resources.ResourceManager.GetString(LocatingError.FromEventRouteNotFound.ToString()));
                    return;
                }
            }
            else
            {
                // Without a date or route change, no slicing is done and the row's own dates are
                // written. For a point event, EventId is set to the reference id as well.
                Core.BaseGdbObject latestEvent;
                if (_lrsFeatureLayer.EventTable.IsPointEvent)
                    latestEvent = new PointEvent
                    {
                        RouteId = routeId,
                        ReferenceEventId = refId,
                        Offset = fromOffsetVal,
                        EventId = refId,
                        FromDate = fromDateVal,
                        ToDate = toDateVal,
                    };
                else
                    latestEvent = new LineEvent
                    {
                        RouteId = routeId,
                        FromOffset = fromOffsetVal,
                        ReferenceFromEventId = refId,
                        ToOffset = toOffsetVal,
                        ReferenceToEventId = toRefId,
                        EventLength = lengthVal,
                        FromDate = fromDateVal,
                        ToDate = toDateVal
                    };
                UpdateExistingRow(_row, latestEvent);
            }
        }

        /// <summary>
        /// Resolves _offsetParentEvent and _offsetTable. Any failure leaves the table null, which
        /// handleFeatureChanged later reports as a missing required offset.
        /// </summary>
        private void initializeOffsetTable()
        {
            try
            {
                // check that the _offsetTable is still valid
                if (_offsetTable != null)
                {
                    // Reading HasOID only probes the COM object; if it has been released the call
                    // throws, and the catch drops the table so that it is resolved again below.
                    var hasOid = _offsetTable.HasOID;
                }
            }
            catch
            {
                // Return value not important, just used to catch COM exception if object is no longer valid.
                _offsetTable = null;
            }

            // A Guid.Empty parent id means no parent event is configured, so _offsetParentEvent
            // stays null and no table is looked up.
            try
            {
                // get the parent event so can find the fromMeasureFieldName
                if (_lrsFeatureLayer.EventTable.ReferenceOffsetParentEventId != Guid.Empty)
                    _offsetParentEvent = _lrsFeatureLayer.Network.EventTables.Find(obj => { return obj.EventId == _lrsFeatureLayer.EventTable.ReferenceOffsetParentEventId; });

                // get offset table
                if (_offsetParentEvent != null && _offsetTable == null)
                {
                    // A map layer of the parent event is preferred. Otherwise the table is opened
                    // from the LRS workspace using the user schema prefix.
                    var ixTable = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(lyr => { return lyr.EntityType == LrsEntityType.Event && lyr.EventTable.EventId == _offsetParentEvent.EventId; });
                    if (ixTable > -1)
                        _offsetTable = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[ixTable].FeatureLayer.FeatureClass as ITable;
                    else
                        _offsetTable = _offsetParentEvent.GetExternalTable(_lrsFeatureLayer.Lrs.FeatureWorkspace, _lrsFeatureLayer.Lrs.UserSchemaPrefix);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so constructing the handler does not fail when
                // the parent cannot be reached.
                _offsetTable = null;
                Logger.ErrorException(ex.Message, ex);
            }
        }
        #endregion

        /// <summary>
        /// Called with a parent row that was edited. Its id is read through _ixParentId, so that
        /// index must have been resolved. Work is done only if the parent's shape was updated or
        /// its id changed.
        /// </summary>
        internal void PropogateParentEventChanges(IRow parentRow, bool parentEventShapeUpdated)
        {
            try
            {
                var parentIdVal = parentRow.get_Value(_ixParentId).ToNullableString();
                var parentIdRowChanges = parentRow as IRowChanges;
                var parentOriginalIdVal = parentIdVal;

                bool parentIdWasChanged = false;
                // When the id changed, the original id is also kept, so that rows still pointing
                // at the old id can be found and relocated.
                if (parentIdRowChanges.get_ValueChanged(_ixParentId))
                {
                    parentIdWasChanged = true;
                    parentOriginalIdVal = parentIdRowChanges.get_OriginalValue(_ixParentId).ToNullableString();
                }
                if (!parentEventShapeUpdated && !parentIdWasChanged)
                    return;

                using (var comReleaser = new ComReleaser())
                {
                    IQueryFilter qf = new QueryFilterClass();
                    // A null or empty parent id matches rows whose reference id is null. Otherwise
                    // rows match on the from reference id, or on the end reference id when that
                    // field exists. Enquote receives whether each field is a string type.
                    if (string.IsNullOrEmpty(parentIdVal))
                        qf.WhereClause = _lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName + " is null";
                    else
                    {
                        qf.WhereClause = _lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName + " = " +
                                         parentIdVal.Enquote(_isFromIdFieldStringFieldType);

                        if (_ixToIdField > -1)
                        {
                            qf.WhereClause += " or " + _lrsFeatureLayer.EventTable.ReferenceOffsetEndEventIdFieldName + " = " +
                                              parentIdVal.Enquote(_isToIdFieldStringFieldType);
                        }
                    }

                    // The old-id conditions are joined with or, so one query returns rows
                    // referencing either the new id or the original id.
                    if (parentIdWasChanged)
                    {
                        qf.WhereClause += " or ";
                        if (string.IsNullOrEmpty(parentOriginalIdVal))
                            qf.WhereClause += _lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName + " is null";
                        else
                        {
                            qf.WhereClause += _lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName + " = " +
                                              parentOriginalIdVal.Enquote(_isFromIdFieldStringFieldType);

                            if (_ixToIdField > -1)
                            {
                                qf.WhereClause += " or " + _lrsFeatureLayer.EventTable.ReferenceOffsetEndEventIdFieldName + " = " +
                                                  parentOriginalIdVal.Enquote(_isToIdFieldStringFieldType);
                            }
                        }
                    }

                    // The query filter, the cursor and each fetched row are registered with the
                    // releaser and are freed when the using block ends.
                    comReleaser.ManageLifetime(qf);
                    // Recycling is false, so each NextFeature call returns a separate object that
                    // can be stored and then released.
                    var originalEventFeatureCursor = _lrsFeatureLayer.FeatureLayer.FeatureClass.Search(qf, false);
                    comReleaser.ManageLifetime(originalEventFeatureCursor);
                    IFeature row;
                    while ((row = originalEventFeatureCursor.NextFeature()) != null)
                    {
                        // handleFeatureChanged reads from _row, so it is reassigned before each
                        // call. Store then writes the recalculated shape and attributes, or the
                        // location error.
                        _row = row;
                        handleFeatureChanged();
                        row.Store();
                        comReleaser.ManageLifetime(row);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. Rows already stored before a failure keep their
                // updates.
                Logger.ErrorException(ex.Message, ex);
            }
        }
    }
}
