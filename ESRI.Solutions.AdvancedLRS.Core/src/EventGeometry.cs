/*
 * Turns linear-referencing events into geometry on a route polyline: a point at one measure, or
 * the piece of the route between two measures. The public entry points take an event row, or a
 * PointEvent or LineEvent, and branch on the event table's reference offset type. Plain measure
 * and station events go straight to the static measure locators. GPS and point-feature-class
 * events first find a point, get its measure on the route and add an offset, while event-offset
 * events read a parent event's measure from OffsetTable. Field positions are looked up once and
 * cached in EventFieldIndices, and OffsetTable is opened while that happens. Every locator reports
 * through out parameters: a shape, left null on failure, and a LocatingError code.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Each instance is tied to one event table, and the offset type, field positions and parent
    /// table it caches all come from that table's settings.
    /// </summary>
    public class EventGeometry
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly EventTable _eventTable;
        private readonly Network _parentNetwork;
        private readonly Lrs _lrs;
        /// <summary>
        /// Only the GPSOffset and OffsetFromPointFC branches of initializeFieldIndices set this.
        /// locateEventRow_GPSOffset gives it to each GPS point before the point is projected into
        /// the route's spatial reference, so the raw X/Y values are read in this system.
        /// </summary>
        private ISpatialReference _refOffsetSpatialReference;
        /// <summary>
        /// Found in the constructor only when the event table names a parent event ID, and null
        /// otherwise. The OffsetFromEvent paths read the parent's measure and date field names from
        /// it and open the parent table through it, so they rely on it having been found.
        /// </summary>
        private readonly EventTable _offsetParentEvent;

        /// <summary>
        /// The concrete type always matches the event table's ReferenceOffsetType, and the locate
        /// methods cast it to that type. It stays null until initializeFieldIndices runs with a
        /// non-null field set.
        /// </summary>
        internal FieldIndices EventFieldIndices { get; private set; }
        /// <summary>
        /// The parent table that offset events are measured from: a point feature class for
        /// OffsetFromPointFC, or the parent event table for OffsetFromEvent. If the caller gives
        /// none, initializeOffsetParentFeatureClass opens it.
        /// </summary>
        internal ITable OffsetTable { get; set; }

        public EventGeometry(Lrs lrs, Network parentNetwork, EventTable eventTable, IFields eventTableFields, ITable offsetTable = null)
        {
            _lrs = lrs;
            _parentNetwork = parentNetwork;
            _eventTable = eventTable;
            OffsetTable = offsetTable;
            // Guid.Empty means no parent event is configured, so _offsetParentEvent stays null.
            if (_eventTable.ReferenceOffsetParentEventId != Guid.Empty)
            {
                _offsetParentEvent = _parentNetwork.EventTables.Find(obj => obj.EventId == _eventTable.ReferenceOffsetParentEventId);
            }

            // Must come after _offsetParentEvent is set, because building the OffsetFromEvent
            // indices reads the parent's measure field name and may open the parent table through
            // it.
            initializeFieldIndices(eventTableFields);
        }

        public void LocateEventRow(IPolyline routePolyline, IRow eventRow, out IGeometry eventShape, out LocatingError locError)
        {
            // These defaults are what the caller gets if no branch below runs, or if an exception
            // is logged before a branch sets its own result.
            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
            eventShape = null;

            if (routePolyline.IsNullOrEmpty())
            {
                locError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                return;
            }

            // initializeFieldIndices returns without building anything when the constructor got
            // null fields. The row's own fields are then used on first use, and the indices are
            // cached for later rows.
            if (EventFieldIndices == null)
            {
                initializeFieldIndices(eventRow.Fields);
            }

            try
            {
                // There is no default branch, so an offset type not listed here keeps
                // LOCATING_E_CANT_FIND_LOCATION.
                switch (_eventTable.ReferenceOffsetType)
                {
                    case EventReferenceOffsetType.NoOffset:
                    case EventReferenceOffsetType.Station: //station is sort of a No Offset event, still line through the (MAware) or (M -> Z -> (M) -> Z) systems
                        locateEventRow_NoOffset(routePolyline, eventRow, out eventShape, out locError);
                        break;

                    case EventReferenceOffsetType.GPSOffset:
                    {
                        // The cast holds because initializeFieldIndices chose the index type by
                        // the same ReferenceOffsetType.
                        var indices = (FieldIndices_GPSOffset) EventFieldIndices;

                        // Copies the row's raw X, Y and offset into a PointEvent, so rows and
                        // callers who already hold a PointEvent share one GPS locating path.
                        PointEvent pe = new PointEvent();
                        pe.XCoordinate = eventRow.get_Value(indices.XFieldIndex).ToNullableDouble();
                        pe.YCoordinate = eventRow.get_Value(indices.YFieldIndex).ToNullableDouble();
                        pe.Offset = eventRow.get_Value(indices.OffsetFieldIndex).ToNullableDouble();

                        locateEventRow_GPSOffset(routePolyline, pe, out eventShape, out locError);
                        break;
                    }

                    case EventReferenceOffsetType.OffsetFromEvent:
                    {
                        var indices = (FieldIndices_OffsetFromEvent) EventFieldIndices;

                        // Point events have one reference event and one offset. Line events also
                        // need an end, taken either from a length or from a second reference
                        // event.
                        if (_eventTable.IsPointEvent)
                        {
                            PointEvent pe = new PointEvent();
                            pe.ReferenceEventId = eventRow.get_Value(indices.FromIdFieldIndex).ToNullableString();
                            pe.Offset = eventRow.get_Value(indices.FromOffsetFieldIndex).ToNullableDouble();
                            pe.FromDate = eventRow.get_Value(indices.FromDateFieldIndex).ToNullableDateTime();
                            pe.ToDate = eventRow.get_Value(indices.ToDateFieldIndex).ToNullableDateTime();

                            locateEventRow_OffsetFromPointEvent(routePolyline, pe, out eventShape, out locError);
                        }
                        else
                        {
                            LineEvent le = new LineEvent();
                            le.ReferenceFromEventId = eventRow.get_Value(indices.FromIdFieldIndex).ToNullableString();
                            le.FromOffset = eventRow.get_Value(indices.FromOffsetFieldIndex).ToNullableDouble();
                            le.FromDate = eventRow.get_Value(indices.FromDateFieldIndex).ToNullableDateTime();
                            le.ToDate = eventRow.get_Value(indices.ToDateFieldIndex).ToNullableDateTime();

                            // When a length field is configured, the end measure is later computed
                            // as the start plus the length. Otherwise the end comes from a second
                            // parent event ID plus its own offset.
                            if (!String.IsNullOrEmpty(_eventTable.ReferenceOffsetEventLengthFieldName))
                            {
                                le.EventLength = eventRow.get_Value(indices.LengthFieldIndex).ToNullableDouble();
                            }
                            else
                            {
                                le.ReferenceToEventId = eventRow.get_Value(indices.ToIdFieldIndex).ToNullableString();
                                le.ToOffset = eventRow.get_Value(indices.ToOffsetFieldIndex).ToNullableDouble();
                            }

                            // Whichever way the end was filled in,
                            // locateEventRow_OffsetFromLineEvent checks the same length-field
                            // setting to decide which of the two it reads.
                            locateEventRow_OffsetFromLineEvent(routePolyline, le, out eventShape, out locError);
                        }

                        break;
                    }

                    case EventReferenceOffsetType.OffsetFromPointFC:
                    {
                        var indices = (FieldIndices_OffsetFromPointFC) EventFieldIndices;

                        PointEvent pe = new PointEvent();
                        pe.ReferenceEventId = eventRow.get_Value(indices.IdFieldIndex).ToNullableString();
                        pe.Offset = eventRow.get_Value(indices.OffsetFieldIndex).ToNullableDouble();

                        locateEventRow_OffsetFromPointFC(routePolyline, pe, out eventShape, out locError);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so callers only see the out values.
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Handles NoOffset, Station and OffsetFromEvent only. GPSOffset and OffsetFromPointFC line
        /// events fall through and keep LOCATING_E_CANT_FIND_LOCATION.
        /// </summary>
        public void LocateLineEvent(IPolyline routePolyline, LineEvent lineEvent, out IGeometry eventShape, out LocatingError locError)
        {
            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
            eventShape = null;

            if (routePolyline.IsNullOrEmpty())
            {
                locError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                return;
            }

            try
            {
                switch (_eventTable.ReferenceOffsetType)
                {
                    case EventReferenceOffsetType.NoOffset:
                    case EventReferenceOffsetType.Station: //station is sort of a No Offset event, still line through the usual (MAware) or (M -> Z -> (M) -> Z) systems
                        // Calls the static two-measure overload. It returns
                        // LOCATING_E_INVALIDMEASURE if either nullable measure has no value.
                        LocateLineEvent(routePolyline, lineEvent.FromMeasure, lineEvent.ToMeasure, out eventShape, out locError);
                        break;

                    case EventReferenceOffsetType.OffsetFromEvent:
                        locateEventRow_OffsetFromLineEvent(routePolyline, lineEvent, out eventShape, out locError);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Unlike LocateEventRow, this never fills EventFieldIndices. It relies on the constructor
        /// having built them for the branches that cast them, the FC and event offset paths.
        /// </summary>
        public void LocatePointEvent(IPolyline routePolyline, PointEvent pointEvent, out IGeometry eventShape, out LocatingError locError)
        {
            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
            eventShape = null;

            if (routePolyline.IsNullOrEmpty())
            {
                locError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                return;
            }

            try
            {
                switch (_eventTable.ReferenceOffsetType)
                {
                    case EventReferenceOffsetType.NoOffset:
                    case EventReferenceOffsetType.Station: //Station is sort of a No Offset event, still locate the usual way through the M or MAware event
                        // If Measure has no value, reading .Value throws. The catch below logs it,
                        // and the call returns with LOCATING_E_CANT_FIND_LOCATION.
                        LocatePointEvent(routePolyline, pointEvent.Measure.Value, out eventShape, out locError);
                        break;

                    case EventReferenceOffsetType.GPSOffset:

                        locateEventRow_GPSOffset(routePolyline, pointEvent, out eventShape, out locError);
                        break;

                    case EventReferenceOffsetType.OffsetFromEvent:

                        locateEventRow_OffsetFromPointEvent(routePolyline, pointEvent, out eventShape, out locError);
                        break;

                    case EventReferenceOffsetType.OffsetFromPointFC:

                        locateEventRow_OffsetFromPointFC(routePolyline, pointEvent, out eventShape, out locError);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Needs no instance state, so the other locators reuse it once they have worked out a
        /// final measure.
        /// </summary>
        public static void LocatePointEvent(IPolyline routePolyline, double measure, out IGeometry eventShape, out LocatingError locatingError)
        {
            eventShape = null;
            if (routePolyline.IsNullOrEmpty())
            {
                locatingError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                return;
            }

            if (double.IsNaN(measure))
            {
                locatingError = LocatingError.LOCATING_E_INVALIDMEASURE;
                return;
            }

            locatingError = LocatingError.LOCATING_OK;
            // GetPointsAtM with a lateral offset of 0 returns the route points at that measure.
            // Only the first is used, so a route that passes the same measure more than once
            // yields its first match.
            IGeometryCollection ptCol = ((IMSegmentation) routePolyline).GetPointsAtM(measure, 0);

            if (ptCol != null && ptCol.GeometryCount > 0)
            {
                eventShape = ptCol.Geometry[0];
            }
            else if (!((IMAware) routePolyline).MSimple)
            {
                locatingError = LocatingError.LOCATING_E_ROUTE_MS_NULL;
            }
            else
            {
                locatingError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
            }
        }

        /// <summary>
        /// Checks run in this order: missing or NaN measures, then from and to too close together,
        /// then an empty route. So bad measures are reported even when the route is also empty.
        /// </summary>
        public static void LocateLineEvent(IPolyline routePolyline, double? fromMeasure, double? toMeasure, out IGeometry eventShape, out LocatingError locatingError)
        {
            eventShape = null;

            if (!fromMeasure.HasValue || !toMeasure.HasValue || double.IsNaN(fromMeasure.Value) || double.IsNaN(toMeasure.Value))
            {
                locatingError = LocatingError.LOCATING_E_INVALIDMEASURE;
                return;
            }

            // The M tolerance comes from the route's spatial reference, with double.Epsilon passed
            // to Select as the fallback value.
            double tolerance = routePolyline.Select(pl => pl.SpatialReference.GetMTolerance(), double.Epsilon);

            // A from and to at the same measure, for example both 12.5, would describe a
            // zero-length line, so it is reported as LOCATING_E_NULL_EXTENT instead.
            if (GenericUtils.IsWithinTolerance(fromMeasure.Value, toMeasure.Value, tolerance))
            {
                locatingError = LocatingError.LOCATING_E_NULL_EXTENT;
                return;
            }

            if (routePolyline.IsNullOrEmpty())
            {
                locatingError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                return;
            }

            // The extension sets locatingError itself, and that code is kept unless the simplify
            // step below empties the shape.
            IPolyline subcurve = routePolyline.GetSubcurveBetweenMsWithLocError(fromMeasure.Value, toMeasure.Value, tolerance, out locatingError);

            // An empty subcurve returns with whatever error GetSubcurveBetweenMsWithLocError
            // reported.
            if (subcurve.IsNullOrEmpty())
            {
                return;
            }

            var part = subcurve as IGeometryCollection;

            // If a line crosses the same points at the same M twice,
            // we get a shape back with two parts.
            // We need to make sure this has been stitched back together if possible. This is what SimplifyNetwork is for.
            if (part != null && part.GeometryCount > 1)
            {
                subcurve.SimplifyNetwork();
            }

            eventShape = subcurve;

            // Simplify can remove degenerate segments. If nothing is left, the event is reported
            // as an empty shape rather than as a line with no length.
            var top = eventShape as ITopologicalOperator;
            if (top != null)
            {
                top.Simplify();

                if (eventShape.IsEmpty)
                {
                    eventShape = null;
                    locatingError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                }
            }
        }

        /// <summary>
        /// Builds the index record for this table's offset type, then fills in the fields every
        /// type shares: route ID, locating error and dates. An early return leaves
        /// EventFieldIndices null, which LocateEventRow retries with a row's fields.
        /// </summary>
        private void initializeFieldIndices(IFields eventTableFields)
        {
            if (_eventTable == null || eventTableFields == null)
            {
                return;
            }

            // Runs first because the parent-table index lookups below need OffsetTable to be open.
            initializeOffsetParentFeatureClass();

            switch (_eventTable.ReferenceOffsetType)
            {
                case EventReferenceOffsetType.NoOffset:
                case EventReferenceOffsetType.Station:
                {
                    EventFieldIndices = new FieldIndices_NoOffset();
                    var field = EventFieldIndices as FieldIndices_NoOffset;
                    
                    field.FromMeasureFieldIndex = eventTableFields.FieldIndex(_eventTable.FromMeasureFieldName);

                    // Point events have only a from-measure, so the to-measure index is left at
                    // its default.
                    if (!_eventTable.IsPointEvent)
                    {
                        field.ToMeasureFieldIndex = eventTableFields.FieldIndex(_eventTable.ToMeasureFieldName);
                    }
                    break;
                }

                case EventReferenceOffsetType.GPSOffset:
                {
                    EventFieldIndices = new FieldIndices_GPSOffset();
                    var field = EventFieldIndices as FieldIndices_GPSOffset;

                    field.XFieldIndex = eventTableFields.FieldIndex(_eventTable.ReferenceOffsetXCoordFieldName);
                    field.YFieldIndex = eventTableFields.FieldIndex(_eventTable.ReferenceOffsetYCoordFieldName);
                    field.OffsetFieldIndex = eventTableFields.FieldIndex(_eventTable.GPSReferenceOffsetFieldName);
                    // The X/Y coordinates are stored in the spatial reference configured on the
                    // event table, and each GPS point is given it before projection.
                    _refOffsetSpatialReference = _eventTable.ReferenceOffsetSpatialReference;

                    break;
                }

                case EventReferenceOffsetType.OffsetFromEvent:
                {
                    EventFieldIndices = new FieldIndices_OffsetFromEvent();
                    var field = EventFieldIndices as FieldIndices_OffsetFromEvent;

                    // The offset column is looked up by the same configured offset field name that
                    // the GPS and point-FC types use.
                    field.FromOffsetFieldIndex = eventTableFields.FieldIndex(_eventTable.GPSReferenceOffsetFieldName);
                    field.FromIdFieldIndex = eventTableFields.FieldIndex(_eventTable.ReferenceOffsetEventIdFieldName);

                    field.FromDateFieldIndex = eventTableFields.FieldIndex(_eventTable.FromDateFieldName);
                    field.ToDateFieldIndex = eventTableFields.FieldIndex(_eventTable.ToDateFieldName);

                    // Parent-table positions can only be read when the table opened. If it didn't,
                    // the locate methods stop on the null OffsetTable before these indices are
                    // used.
                    if (this.OffsetTable != null)
                    {
                        field.ParentIdFieldIndex = this.OffsetTable.Fields.FieldIndex(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
                        // The parent's measure is read from the parent event's from-measure
                        // column, so a point is located relative to the parent's start.
                        field.ParentMeasureFieldIndex = this.OffsetTable.Fields.FieldIndex(_offsetParentEvent.FromMeasureFieldName);
                        // The where clauses use this to decide how to write the parent ID value.
                        field.IsParentIdFieldStringFieldType = this.OffsetTable.Fields.IsStringFieldType(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
                    }

                    // Same length-or-end-event choice as LocateEventRow: exactly one of the two
                    // sets of indices is filled in.
                    if (!_eventTable.IsPointEvent)
                    {
                        if (!String.IsNullOrEmpty(_eventTable.ReferenceOffsetEventLengthFieldName))
                        {
                            field.LengthFieldIndex = eventTableFields.FieldIndex(_eventTable.ReferenceOffsetEventLengthFieldName);
                        }
                        else
                        {
                            field.ToIdFieldIndex = eventTableFields.FieldIndex(_eventTable.ReferenceOffsetEndEventIdFieldName);
                            field.ToOffsetFieldIndex = eventTableFields.FieldIndex(_eventTable.ReferenceOffsetEndOffsetFieldName);
                        }
                    }

                    break;
                }

                case EventReferenceOffsetType.OffsetFromPointFC:
                {
                    EventFieldIndices = new FieldIndices_OffsetFromPointFC();
                    var field = EventFieldIndices as FieldIndices_OffsetFromPointFC;

                    field.IdFieldIndex = eventTableFields.FieldIndex(_eventTable.ReferenceOffsetEventIdFieldName);
                    field.OffsetFieldIndex = eventTableFields.FieldIndex(_eventTable.GPSReferenceOffsetFieldName);

                    if (this.OffsetTable != null)
                    {
                        field.ParentIdFieldIndex = this.OffsetTable.Fields.FieldIndex(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
                        field.IsParentIdFieldStringFieldType = this.OffsetTable.Fields.IsStringFieldType(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
                    }

                    _refOffsetSpatialReference = _eventTable.ReferenceOffsetSpatialReference;

                    break;
                }
            }

            // Shared fields go on the base record after the switch. For OffsetFromEvent this sets
            // the date indices again with the same values.
            EventFieldIndices.RouteIdFieldIndex = eventTableFields.FieldIndex(_eventTable.RouteIdFieldName);
            EventFieldIndices.LocErrorFieldIndex = eventTableFields.FieldIndex(_eventTable.LocErrorFieldName);
            EventFieldIndices.FromDateFieldIndex = eventTableFields.FieldIndex(_eventTable.FromDateFieldName);
            EventFieldIndices.ToDateFieldIndex = eventTableFields.FieldIndex(_eventTable.ToDateFieldName);

            EventFieldIndices.IsRouteIdStringFieldType = eventTableFields.IsStringFieldType(_eventTable.RouteIdFieldName);
            // Reads nullability through the index just found, so both date field names must
            // resolve to real fields.
            EventFieldIndices.IsFromDateFieldNullable = eventTableFields.Field[EventFieldIndices.FromDateFieldIndex].IsNullable;
            EventFieldIndices.IsToDateFieldNullable = eventTableFields.Field[EventFieldIndices.ToDateFieldIndex].IsNullable;
        }

        /// <summary>
        /// Keeps an existing OffsetTable if a cheap property read on it succeeds. Any exception
        /// there is swallowed, and the table is opened again by offset type.
        /// </summary>
        private void initializeOffsetParentFeatureClass()
        {
            try
            {
                if (this.OffsetTable != null)
                {
                    // Touch the table to make sure it is still reachable
                    bool hasOid = this.OffsetTable.HasOID;
                    return;
                }
            }
            catch
            {
            }

            try
            {
                switch (_eventTable.ReferenceOffsetType)
                {
                    case EventReferenceOffsetType.OffsetFromEvent:
                        // The parent event table is opened as an external table through the LRS
                        // workspace, with the user schema prefix.
                        this.OffsetTable = _offsetParentEvent.GetExternalTable(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);
                        break;

                    case EventReferenceOffsetType.OffsetFromPointFC:
                    {
                        // A local parent feature class is opened by name in the LRS workspace,
                        // with the schema prefix added in front. Otherwise the stored name object
                        // opens it wherever it lives.
                        if (_eventTable.IsReferenceOffsetParentFeatureClassLocal)
                        {
                            string localTableName = _eventTable.ReferenceOffsetParentFeatureClassStringName.GetLocalTableName(true);
                            if (!String.IsNullOrEmpty(localTableName))
                            {
                                this.OffsetTable = _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + localTableName) as ITable;
                            }
                        }
                        else
                        {
                            this.OffsetTable = _eventTable.ReferenceOffsetParentFeatureClassName.Open() as ITable; //null if can't be reached
                        }
                        break;
                    }
                    case EventReferenceOffsetType.NoOffset: break;
                    case EventReferenceOffsetType.GPSOffset: break;
                    case EventReferenceOffsetType.Station: break;
                }
            }
            catch (Exception e)
            {
                // A failure here is logged and leaves OffsetTable as it was, and the locate
                // methods then report a missing parent.
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Reads measures straight from the row. A null from-measure returns
        /// LOCATING_E_CANT_FIND_LOCATION before the route is touched.
        /// </summary>
        private void locateEventRow_NoOffset(IPolyline routePolyline, IRow eventRow, out IGeometry eventShape, out LocatingError locError)
        {
            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
            eventShape = null;
            var indices = (FieldIndices_NoOffset) EventFieldIndices;

            double? fromMeasure = eventRow.get_Value(indices.FromMeasureFieldIndex).ToNullableDouble();
            if (fromMeasure == null)
            {
                return;
            }

            if (_eventTable.IsPointEvent)
            {
                LocatePointEvent(routePolyline, fromMeasure.Value, out eventShape, out locError);
            }
            else
            {
                // The to-measure may be null. LocateLineEvent turns that into
                // LOCATING_E_INVALIDMEASURE.
                double? toMeasure = eventRow.get_Value(indices.ToMeasureFieldIndex).ToNullableDouble();
                LocateLineEvent(routePolyline, fromMeasure, toMeasure, out eventShape, out locError);
            }
        }

        private void locateEventRow_GPSOffset(IPolyline routePolyline, PointEvent pointEvent, out IGeometry eventShape, out LocatingError locError)
        {
            // Missing or NaN coordinates return LOCATING_E_INVALID_XY_LOCATION, the only error
            // specific to this path.
            locError = LocatingError.LOCATING_E_INVALID_XY_LOCATION;

            eventShape = null;

            if (pointEvent.XCoordinate == null || pointEvent.YCoordinate == null || double.IsNaN(pointEvent.XCoordinate.Value) || double.IsNaN(pointEvent.YCoordinate.Value))
            {
                return;
            }

            double? offset = pointEvent.Offset;
            IPoint point = new PointClass();
            point.PutCoords(pointEvent.XCoordinate.Value, pointEvent.YCoordinate.Value);
            point.SpatialReference = _refOffsetSpatialReference;

            if (offset != null && !double.IsNaN(offset.Value))
            {
                // The offset is converted from the event's offset units to the network's units, so
                // it can be added straight to a route measure. A null or NaN offset is passed on
                // as is and means no offset.
                offset = offset.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure, (esriUnits) _parentNetwork.UnitsOfMeasure);
            }

            locateEventRow_PointOffset(routePolyline, point, offset, out eventShape, out locError);
        }

        /// <summary>
        /// Shared by the GPS and point-feature-class paths. It gets the route measure nearest the
        /// input point and moves along the route by the offset.
        /// </summary>
        private static void locateEventRow_PointOffset(IPolyline routePolyline, IPoint point, double? offset, out IGeometry eventShape, out LocatingError locError)
        {
            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;

            eventShape = null;

            if (point == null)
            {
                return;
            }

            // Project changes the point in place, so the caller's point ends up in the route's
            // spatial reference.
            point.Project(routePolyline.SpatialReference);

            double measure = new MeasureIdentifier(null, 9, false).GetMAtPoint(routePolyline, point);
            // A NaN measure means the point could not be matched to the route, and the result
            // stays LOCATING_E_CANT_FIND_LOCATION.
            if (double.IsNaN(measure))
            {
                return;
            }

            // With no usable offset, the projected input point itself is returned with
            // LOCATING_OK. It is not snapped onto the route.
            if (offset == null || double.IsNaN(offset.Value))
            {
                eventShape = point;
                locError = LocatingError.LOCATING_OK;
                return;
            }

            // For example, a point that matches measure 120 with a converted offset of 5 is
            // located at measure 125 on the route.
            measure += offset.Value;

            LocatePointEvent(routePolyline, measure, out eventShape, out locError);
        }

        /// <summary>
        /// Finds the reference point by ID in a point feature class, then hands it to
        /// locateEventRow_PointOffset with the converted offset.
        /// </summary>
        private void locateEventRow_OffsetFromPointFC(IPolyline routePolyline, PointEvent pointEvent, out IGeometry eventShape, out LocatingError locError)
        {
            eventShape = null;
            var indices = (FieldIndices_OffsetFromPointFC) EventFieldIndices;

            string eventId = pointEvent.ReferenceEventId;
            double? offset = pointEvent.Offset;

            // The parent must be a feature class, because its features' shapes supply the
            // reference point.
            if (this.OffsetTable == null || !(this.OffsetTable is IFeatureClass))
            {
                locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                return;
            }

            IPoint point = null;

            // ComReleaser frees the filter and cursor when the using block ends, including on the
            // early return below.
            using (var releaser = new ComReleaser())
            {
                // Set a query filter to get all features on the parent table with the event ID
                IQueryFilter filter = new QueryFilterClass();
                if (eventId.IsNullOrWhiteSpace())
                {
                    // A blank reference ID matches parent features whose ID is null, rather than
                    // building an empty comparison.
                    filter.WhereClause = (_eventTable.ReferenceOffsetParentTableEventIdFieldName) + " is null";
                }
                else
                {
                    // Enquote is given whether the parent ID field is a string type, so the
                    // literal is written to suit the column.
                    filter.WhereClause = (_eventTable.ReferenceOffsetParentTableEventIdFieldName) + "=" + eventId.Enquote(indices.IsParentIdFieldStringFieldType);
                }
                releaser.ManageLifetime(filter);

                // Search the table for features with the ID
                IFeatureCursor cursor = ((IFeatureClass) this.OffsetTable).Search(filter, true);
                releaser.ManageLifetime(cursor);

                IFeature feature;
                while ((feature = cursor.NextFeature()) != null)
                {
                    // Because we are only using a point feature class we can be sure the geometry will be point
                    if (feature.Shape != null && !feature.Shape.IsEmpty)
                    {
                        // ShapeCopy gives an independent geometry, so the point stays valid after
                        // the cursor moves on and is released. The first feature with a non-empty
                        // shape wins.
                        point = feature.ShapeCopy as IPoint;
                        break;
                    }
                }

                // If no features were found set the locating error and return
                if (point == null)
                {
                    locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                    return;
                }
            }

            // Set the spatial reference if not already set
            if (point.SpatialReference == null && this.OffsetTable != null)
            {
                point.SpatialReference = (this.OffsetTable as IGeoDataset).SpatialReference;
            }

            if (offset != null && !double.IsNaN(offset.Value))
            {
                offset = offset.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure, (esriUnits) _parentNetwork.UnitsOfMeasure);
            }

            locateEventRow_PointOffset(routePolyline, point, offset, out eventShape, out locError);
        }

        /// <summary>
        /// Finds the parent point event's measure, valid at the event's date, adds the converted
        /// offset, and locates the result with the static measure locator.
        /// </summary>
        private void locateEventRow_OffsetFromPointEvent(IPolyline routePolyline, PointEvent pointEvent, out IGeometry eventShape, out LocatingError locError)
        {
            eventShape = null;

            // Check the parent table
            if (this.OffsetTable == null)
            {
                locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                return;
            }

            var indices = (FieldIndices_OffsetFromEvent) EventFieldIndices;

            string eventId = pointEvent.ReferenceEventId;
            double? offset = pointEvent.Offset;

            DateTime? fromDate = pointEvent.FromDate;
            DateTime? toDate = pointEvent.ToDate;

            using (var releaser = new ComReleaser())
            {
                // Set a query filter to get all features on the parent table with the event ID
                IQueryFilter filter = new QueryFilterClass();
                if (eventId.IsNullOrWhiteSpace())
                {
                    filter.WhereClause = (_eventTable.ReferenceOffsetParentTableEventIdFieldName + " is null");
                }
                else
                {
                    filter.WhereClause = (_eventTable.ReferenceOffsetParentTableEventIdFieldName + "=" + eventId.Enquote(indices.IsParentIdFieldStringFieldType));
                }

                // The parent is looked up at the event's from-date. If that is missing, ten
                // minutes before the to-date is used; for example, a to-date of 12:00 queries the
                // parent as of 11:50.
                DateTime? parentTableDate = fromDate ?? toDate?.AddMinutes(-10);
                var temporalViewAdder = new TemporalViewDateImplementation(_offsetParentEvent.FromDateFieldName, _offsetParentEvent.ToDateFieldName, parentTableDate, _lrs.FeatureWorkspace as IWorkspace);
                // Adds a date condition on the parent's from and to date fields, so only the
                // parent version valid at parentTableDate is returned.
                temporalViewAdder.AddTemporalFilter(filter, false);

                releaser.ManageLifetime(filter);

                // Search the table for features with the event ID
                ICursor cursor = this.OffsetTable.Search(filter, true);
                releaser.ManageLifetime(cursor);

                double measure = double.NaN;
                bool found = false;

                // Take the measure of the matching parent event row
                IRow row;
                // The loop doesn't stop at the first match, so if several rows match, the last one
                // read supplies the measure.
                while ((row = cursor.NextRow()) != null)
                {
                    string parentId = row.get_Value(indices.ParentIdFieldIndex).ToNullableString();
                    double? parentMeasure = row.get_Value(indices.ParentMeasureFieldIndex).ToNullableDouble();

                    // The ID is checked again here, ignoring case, and rows with a null or NaN
                    // measure are skipped, so found means a usable measure was read.
                    if (parentMeasure != null && !double.IsNaN(parentMeasure.Value) && parentId.IsEqual(eventId, StringComparison.OrdinalIgnoreCase))
                    {
                        measure = parentMeasure.Value;
                        found = true;
                    }
                }

                // If no rows found process
                if (!found)
                {
                    locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                    return;
                }

                if (double.IsNaN(measure))
                {
                    locError = LocatingError.LOCATING_E_PARENT_EVENT_INVALID_MEASURE;
                    return;
                }

                if (offset != null && !double.IsNaN(offset.Value))
                {
                    // Example: parent measure 100, offset 10 in the event's units, converting to
                    // 10 network units, gives measure 110.
                    measure += offset.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure, (esriUnits) _parentNetwork.UnitsOfMeasure);
                }

                LocatePointEvent(routePolyline, measure, out eventShape, out locError);
            }
        }

        /// <summary>
        /// Line version of the parent-event offset. The start comes from one parent event plus an
        /// offset. The end comes either from the start plus a length, or from a second parent event
        /// plus its own offset.
        /// </summary>
        private void locateEventRow_OffsetFromLineEvent(IPolyline routePolyline, LineEvent lineEvent, out IGeometry eventShape, out LocatingError locError)
        {
            eventShape = null;

            // Check the parent table
            if (this.OffsetTable == null)
            {
                locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                return;
            }

            var indices = (FieldIndices_OffsetFromEvent) EventFieldIndices;

            string eventFromId = lineEvent.ReferenceFromEventId;
            double? offsetFrom = lineEvent.FromOffset;
            DateTime? fromDate = lineEvent.FromDate;
            DateTime? toDate = lineEvent.ToDate;

            double? length = null;
            double? offsetTo = null;
            string eventToId = null;

            // Must agree with the choice made in initializeFieldIndices and LocateEventRow,
            // because only the matching end inputs were filled in.
            bool lengthUsed = !String.IsNullOrEmpty(_eventTable.ReferenceOffsetEventLengthFieldName);

            if (lengthUsed)
            {
                length = lineEvent.EventLength;
            }
            else
            {
                eventToId = lineEvent.ReferenceToEventId;
                offsetTo = lineEvent.ToOffset;
            }

            using (var releaser = new ComReleaser())
            {
                // Set a query filter to get all features on the parent table with the event ID
                IQueryFilter filter = new QueryFilterClass();
                if (eventFromId.IsNullOrWhiteSpace())
                {
                    filter.WhereClause = (_eventTable.ReferenceOffsetParentTableEventIdFieldName + " is null");
                }
                else
                {
                    filter.WhereClause = (_eventTable.ReferenceOffsetParentTableEventIdFieldName + "=" + eventFromId.Enquote(indices.IsParentIdFieldStringFieldType));
                }

                // For line layers we need to add the ID for the end point to the where clause
                if (!_eventTable.IsPointEvent && !lengthUsed)
                {
                    if (eventToId.IsNullOrWhiteSpace())
                    {
                        filter.WhereClause = filter.WhereClause + " or " + _eventTable.ReferenceOffsetParentTableEventIdFieldName + " is null";
                    }
                    else
                    {
                        filter.WhereClause = filter.WhereClause + " or " + _eventTable.ReferenceOffsetParentTableEventIdFieldName + "=" + eventToId.Enquote(indices.IsParentIdFieldStringFieldType);
                    }
                }


                // Same date rule as the point case: the from-date, or ten minutes before the
                // to-date when the from-date is missing.
                DateTime? parentTableDate = fromDate ?? toDate?.AddMinutes(-10);
                var temporalViewAdder = new TemporalViewDateImplementation(_offsetParentEvent.FromDateFieldName, _offsetParentEvent.ToDateFieldName, parentTableDate, _lrs.FeatureWorkspace as IWorkspace);
                temporalViewAdder.AddTemporalFilter(filter, false);

                releaser.ManageLifetime(filter);

                // Search the table for features with the event ID
                ICursor cursor = this.OffsetTable.Search(filter, true);
                releaser.ManageLifetime(cursor);

                double fromMeasure = double.NaN;
                double toMeasure = double.NaN;
                bool fromFound = false;
                bool toFound = false;

                IRow row;
                // One row can set both ends when the two IDs are the same, and later matches
                // overwrite earlier ones.
                while ((row = cursor.NextRow()) != null)
                {
                    string parentId = row.get_Value(indices.ParentIdFieldIndex).ToNullableString();
                    double? parentMeasure = row.get_Value(indices.ParentMeasureFieldIndex).ToNullableDouble();

                    if (parentMeasure != null && !double.IsNaN(parentMeasure.Value))
                    {
                        if (parentId.IsEqual(eventFromId, StringComparison.OrdinalIgnoreCase))
                        {
                            fromMeasure = parentMeasure.Value;
                            fromFound = true;
                        }

                        if (!_eventTable.IsPointEvent && !lengthUsed && parentId.IsEqual(eventToId, StringComparison.OrdinalIgnoreCase))
                        {
                            toMeasure = parentMeasure.Value;
                            toFound = true;
                        }
                    }
                }

                // If no rows found process
                if (!fromFound || (!lengthUsed && !toFound))
                {
                    locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                    return;
                }

                if (double.IsNaN(fromMeasure) || (!lengthUsed && double.IsNaN(toMeasure)))
                {
                    locError = LocatingError.LOCATING_E_PARENT_EVENT_INVALID_MEASURE;
                    return;
                }

                if (offsetFrom != null && !double.IsNaN(offsetFrom.Value))
                {
                    // The start offset is added before the length below, so a length is measured
                    // from the shifted start, not from the parent.
                    fromMeasure += offsetFrom.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure, (esriUnits) _parentNetwork.UnitsOfMeasure);
                }

                if (lengthUsed)
                {
                    if (length == null || double.IsNaN(length.Value))
                    {
                        locError = LocatingError.LOCATING_E_PARENT_EVENT_INVALID_LENGTH;
                        return;
                    }

                    // Example: parent measure 100, from-offset 10 and length 50 (in network units
                    // after conversion) give measures 110 to 160.
                    toMeasure = fromMeasure + length.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure, (esriUnits) _parentNetwork.UnitsOfMeasure);
                }
                else if (offsetTo != null && !double.IsNaN(offsetTo.Value))
                {
                    // In end-event mode the end is the second parent's measure plus its own
                    // offset, for example 200 with an offset of -5 giving 195.
                    toMeasure += offsetTo.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure, (esriUnits) _parentNetwork.UnitsOfMeasure);
                }

                // LocateLineEvent then checks that the two measures differ by more than the M
                // tolerance and cuts the subcurve.
                LocateLineEvent(routePolyline, fromMeasure, toMeasure, out eventShape, out locError);
            }
        }
    }
}
