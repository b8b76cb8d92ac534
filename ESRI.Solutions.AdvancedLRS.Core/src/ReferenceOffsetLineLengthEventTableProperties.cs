/*
 * Places offset events on a route by resolving each event row to a parent event and adding the
 * row's length to the parent's from-measure. On the first location request it opens the workspace,
 * finds the LRS, the network, this event table and its parent event table, and caches the parent
 * table's field indexes. Parent events are read one route at a time into a hashtable keyed by
 * parent event id, and the route ids already read are recorded. The cache is cleared once 15
 * minutes have passed since the last read. The settings are written to a COM stream and read back
 * in the same order: version, workspace name, LrsId, NetworkId, OffsetMeasureUnit, EventId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core {
    [Guid("9905E7B6-91E8-4123-A822-E43A1F91EA4B")]
    [ComVisible(true)]
    public class ReferenceOffsetLineLengthEventTableProperties : IReferenceOffsetEventProperties, IPersistStream, IPersist, ISupportErrorInfo {
        /// <summary>
        /// Written first to the stream; Load rejects any stream whose leading value does not equal
        /// this.
        /// </summary>
        private static int _currentVersion = 1;
        /// <summary>
        /// Set only when Initialize finishes without an exception, so a failed initialization is
        /// retried on the next QueryLocation.
        /// </summary>
        private bool _initialized;
        private int _fromDateFieldIndex = -1;
        private int _toDateFieldIndex = -1;
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private Lrs _lrs;
        private Network _network;
        private EventTable _eventTable;
        private EventTable _parentEvent;
        private ITable _parentEventTable;
        private IFeatureWorkspace _featureWorkspace;
        private int _routeIdFieldIndex = -1;
        private int _measureFieldIndex = -1;
        private int _idFieldIndex = -1;
        private int _offsetTableEventIdFieldIndex = -1;
        private int _offsetTableLengthFieldIndex = -1;
        /// <summary>
        /// Maps a parent event id string to its RouteEventRow, filled across every route read since
        /// the last clear.
        /// </summary>
        private Hashtable _eventRows;
        /// <summary>
        /// Route ids whose parent events are already in _eventRows; an empty string stands for a
        /// null route id.
        /// </summary>
        private HashSet<string> _cachedRouteIds;
        private bool _routeIdFieldTypeIsString;
        /// <summary>
        /// Time of the last database read; loadEvents clears both caches once more than 15 minutes
        /// have passed since then.
        /// </summary>
        private DateTime _lastCacheTime;

        public Guid LrsId { get; set; }
        public int NetworkId { get; set; }
        public esriUnits OffsetMeasureUnit { get; set; }
        public Guid EventId { get; set; }
        public IName LrsWorkspaceName { get; set; }
        public DateTime? TemporalViewDate { get; set; }

        /// <summary>
        /// Copies the five persisted settings only; the clone has its own empty caches and
        /// initializes itself on first use.
        /// </summary>
        public IReferenceOffsetEventProperties Clone() {
            return new ReferenceOffsetLineLengthEventTableProperties() {
                LrsId = LrsId,
                NetworkId = NetworkId,
                OffsetMeasureUnit = OffsetMeasureUnit,
                EventId = EventId,
                LrsWorkspaceName = LrsWorkspaceName
            };
        }

        /// <summary>
        /// LrsWorkspaceName is compared with ==, which is reference equality on the interface, so
        /// two separate IName objects for the same workspace do not match.
        /// </summary>
        public bool Equals(IReferenceOffsetEventProperties other) {
            if (EventId.Equals(other.EventId)) {
                if (LrsId.Equals(other.LrsId) &&
                    NetworkId == other.NetworkId &&
                    OffsetMeasureUnit == other.OffsetMeasureUnit &&
                    LrsWorkspaceName == other.LrsWorkspaceName) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parent-table field indexes are -1 when FieldIndex does not find the name, and later code
        /// skips those fields. Any exception is logged and swallowed, leaving _initialized false.
        /// </summary>
        private void Initialize() {
            if (!_initialized) {
                try {
                    //instatiate the lrs.
                    _featureWorkspace = LrsWorkspaceName.Open() as IFeatureWorkspace;
                    _lrs = LrsRepository.GetSingleByObjectId(_featureWorkspace, LrsId);
                    _network = _lrs.Networks.Find(obj => obj.NetworkId == NetworkId);
                    _eventTable = _network.EventTables.Find(obj => obj.EventId == EventId);
                    _parentEvent =
                        _network.EventTables.Find(obj => obj.EventId == _eventTable.ReferenceOffsetParentEventId);
                    _parentEventTable = _parentEvent.GetExternalTable(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);
                    _routeIdFieldIndex = _parentEventTable.Fields.FieldIndex(_parentEvent.RouteIdFieldName);
                    _measureFieldIndex =
                        _parentEventTable.Fields.FieldIndex(_parentEvent.FromMeasureFieldName);
                    _idFieldIndex =
                        _parentEventTable.Fields.FieldIndex(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
                    _fromDateFieldIndex =
                        _parentEventTable.Fields.FieldIndex(_parentEvent.FromDateFieldName);
                    _toDateFieldIndex =
                        _parentEventTable.Fields.FieldIndex(_parentEvent.ToDateFieldName);
                    _routeIdFieldTypeIsString = _parentEventTable.Fields.IsStringFieldType(_parentEvent.RouteIdFieldName);
                    _cachedRouteIds = new HashSet<string>();
                    // With MinValue the first loadEvents call sees an age above 15 minutes, but
                    // both caches are still empty at that point.
                    _lastCacheTime = DateTime.MinValue;
                    _initialized = true;
                } catch (Exception ex) {
                    _logger.ErrorException(ex.Message, ex);
                }
            }
        }

        public bool GetSettingError() {
            return true;
        }

        public esriLocatingError QueryLocation(IRow eventRow, IRouteLocation2 location) {
            if (!_initialized) {
                Initialize();
            }
            if (!_initialized) {
                return esriLocatingError.esriLocatingErrorTableReference;
            }
            // Runs before the route id can be copied from the parent event below, so a location
            // with no route id loads the parent events whose route id is null or empty.
            loadEvents(location.RouteID);
            // Offset-table indexes are taken from the first event row seen and reused for all
            // later rows, so every row passed in must come from the same table.
            if (_offsetTableEventIdFieldIndex < 0) {
                _offsetTableEventIdFieldIndex = eventRow.Fields.FieldIndex(_eventTable.ReferenceOffsetEventIdFieldName);
            }
            if (_offsetTableLengthFieldIndex < 0) {
                _offsetTableLengthFieldIndex = eventRow.Fields.FieldIndex(_eventTable.ReferenceOffsetEventLengthFieldName);
            }
            if (_offsetTableEventIdFieldIndex < 0 || _offsetTableLengthFieldIndex < 0) {
                return esriLocatingError.esriLocatingErrorTableReference;
            }
            if (eventRow.Value[_offsetTableEventIdFieldIndex].IsNullOrDBNull()) {
                return esriLocatingError.esriLocatingErrorTableReference;
            }
            var eventId = eventRow.Value[_offsetTableEventIdFieldIndex].ToString();
            var length = eventRow.Value[_offsetTableLengthFieldIndex].ToDouble();

            // Only parent events on routes read since the last cache clear can be found here.
            var currentEvent = getRow(eventId);

            if (currentEvent != null && !double.IsNaN(length)) {
                // A location without a route id takes the parent event's route id, which is stored
                // as a string.
                if (currentEvent.RouteId != null && location.RouteID == null) {
                    //the location is not getting the route id set
                    location.RouteID = currentEvent.RouteId;
                }
                if (location.RouteID.IsNullOrDBNull()) {
                    return esriLocatingError.esriLocatingErrorInvalidRouteID;
                }
                // From here the location's FromMeasure is treated as an offset from the parent.
                // Example: parent from-measure 100, location FromMeasure 5 and a length of 2
                // already in the location's unit give FromMeasure 105 and ToMeasure 107.
                if (double.IsNaN(currentEvent.FromMeasure)) {
                    return esriLocatingError.esriLocatingErrorTableReference;
                }
                ((IRouteMeasureLineLocation)location).FromMeasure += currentEvent.FromMeasure;
                //convert offset to network measures
                ((IRouteMeasureLineLocation)location).ToMeasure = ((IRouteMeasureLineLocation)location).FromMeasure +
                                                                  length.ConvertUnits(OffsetMeasureUnit,
                                                                                      location.MeasureUnit);
                return esriLocatingError.esriLocatingErrorInvalidNone;
            }

            return esriLocatingError.esriLocatingErrorTableReference;
        }

        /// <summary>
        /// Returns the Guid attribute declared on this class.
        /// </summary>
        public void GetClassID(out Guid pClassID) {
            pClassID = GetType().GUID;
        }

        /// <summary>
        /// Reports a fixed upper bound of 1000 bytes for the saved data.
        /// </summary>
        public void GetSizeMax(out _ULARGE_INTEGER pcbSize) {
            pcbSize = new _ULARGE_INTEGER();
            pcbSize.QuadPart = 1000;
        }

        public void IsDirty() {
        }

        /// <summary>
        /// A null leading value returns without changing any property. An unparsable version
        /// becomes 0 and fails the version check. Every failure is logged and surfaces as a
        /// COMException.
        /// </summary>
        public void Load(IStream pstm) {
            try {
                System.Runtime.InteropServices.ComTypes.IStream pStmCom = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                object o = null;
                o = PersistStream.Load(pStmCom);
                if (o == null) { return; }
                int version;
                int.TryParse(o.ToString(), out version);
                if (version.Equals(_currentVersion)) {
                    //read workspace name
                    ObjectStreamClass objStreamClass = new ObjectStreamClass();
                    objStreamClass.Stream = pstm;
                    object obj = null;
                    // The IUnknown interface id, used to ask the object stream for the stored
                    // workspace name.
                    var iid = new Guid("00000000-0000-0000-C000-000000000046");
                    obj = objStreamClass.LoadObject(ref iid, null);
                    LrsWorkspaceName = obj as IName;

                    // Each remaining value must be read in exactly the order Save writes it.
                    o = PersistStream.Load(pStmCom);
                    LrsId = o.ToGuid();

                    o = PersistStream.Load(pStmCom);
                    NetworkId = o.ToInt();

                    o = PersistStream.Load(pStmCom);
                    OffsetMeasureUnit = (esriUnits)o;

                    o = PersistStream.Load(pStmCom);
                    EventId = o.ToGuid();
                } else {
                    throw new COMException("", 1);
                }
            } catch (Exception ex) {
                _logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }

        /// <summary>
        /// Writes the version, then the workspace name through an object stream, then the four
        /// plain values in the order Load reads them.
        /// </summary>
        public void Save(IStream pstm, int fClearDirty) {
            try {
                System.Runtime.InteropServices.ComTypes.IStream pStmCom = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                PersistStream.Save(pStmCom, _currentVersion);

                //save GDB workspace name
                ObjectStreamClass objStreamClass = new ObjectStreamClass();
                objStreamClass.Stream = pstm;
                objStreamClass.SaveObject(LrsWorkspaceName);

                PersistStream.Save(pStmCom, LrsId);
                PersistStream.Save(pStmCom, NetworkId);
                PersistStream.Save(pStmCom, OffsetMeasureUnit);
                PersistStream.Save(pStmCom, EventId);
            } catch (Exception ex) {
                _logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }

        public void InterfaceSupportsErrorInfo(ref Guid riid) {
        }

        public void EmptyCache() {

        }

        /// <summary>
        /// Reading HasOID tests whether the cached table object still works; if that access throws,
        /// the parent table is reopened before it is queried.
        /// </summary>
        private void loadEvents(object routeId) {
            try {
                //refresh events if necessary
                var hasOid = _parentEventTable.HasOID;
            } catch {
                _parentEventTable = _parentEvent.GetExternalTable(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);
            }
            if ((DateTime.Now - _lastCacheTime).TotalMinutes > 15) {
                if (_eventRows != null) { _eventRows.Clear(); }
                if (_cachedRouteIds != null) { _cachedRouteIds.Clear(); }
            }

            var routeIdString = "";
            if (routeId != null) { routeIdString = routeId.ToString(); }
            // A route already read returns at once, so each route is queried at most once per
            // 15-minute window.
            if (_cachedRouteIds.Contains(routeIdString)) {
                return;
            }

            if (_eventRows == null) {
                _eventRows = new Hashtable();
            }

            using (ComReleaser comReleaser = new ComReleaser()) {
                IQueryFilter filter = new QueryFilterClass();
                // A missing or empty route id matches rows whose route id is null and, for string
                // route id fields, rows with an empty string as well.
                if (string.IsNullOrEmpty(routeIdString)) {
                    filter.WhereClause = _parentEvent.RouteIdFieldName + " is null";
                    if (_routeIdFieldTypeIsString) {
                        filter.WhereClause = filter.WhereClause + " OR " + _parentEvent.RouteIdFieldName + " = " + "''";                        
                    }

                } else {
                    // Any other route id is compared for equality after Enquote, which receives
                    // the string-type flag of the route id field.
                    filter.WhereClause = _parentEvent.RouteIdFieldName + " = " + routeIdString.Enquote(_routeIdFieldTypeIsString); 
                }
                // Starts from the OID field; AddLocationFields then appends the id, route, measure
                // and date fields that were found.
                filter.SubFields = _parentEventTable.OIDFieldName;
                AddLocationFields(filter);
                // The temporal filter is added only for local parent events that name both a
                // from-date and a to-date field.
                if (_parentEvent.IsLocal && !string.IsNullOrEmpty(_parentEvent.FromDateFieldName) &&
                                   !string.IsNullOrEmpty(_parentEvent.ToDateFieldName)) {
                    new TemporalViewDateImplementation(_parentEvent.FromDateFieldName, _parentEvent.ToDateFieldName, TemporalViewDate, _lrs.FeatureWorkspace as IWorkspace) { }.AddTemporalFilter(filter, false);
                }

                comReleaser.ManageLifetime(filter);
                // A recycling cursor reuses its row object, so each row's values are copied into a
                // new RouteEventRow before the next call to Next.
                ICursor cursor = _parentEventTable.Search(filter, true);
                comReleaser.ManageLifetime(cursor);


                IRow row;
                while ((row = Utils.ExtensionMethods.Next(cursor)) != null) {
                    var currentEvent = new RouteEventRow();
                    if (row.HasOID) { currentEvent.OID = row.OID; }
                    string parentEventId = row.Value[_idFieldIndex].ToString();
                    currentEvent.EventId = parentEventId;
                    if (_routeIdFieldIndex > -1) {
                        currentEvent.RouteId = row.Value[_routeIdFieldIndex].ToString();
                    }
                    if (_measureFieldIndex > -1) {
                        currentEvent.FromMeasure = row.Value[_measureFieldIndex].ToDouble();
                    }
                    if (_fromDateFieldIndex > -1) {
                        currentEvent.FromDate = row.Value[_fromDateFieldIndex].ToNullableDateTime();
                    }
                    if (_toDateFieldIndex > -1) {
                        currentEvent.ToDate = row.Value[_toDateFieldIndex].ToNullableDateTime();
                    }
                    // When several parent rows share an event id, the first one read is kept and
                    // the rest are ignored.
                    if (!_eventRows.ContainsKey(parentEventId)) {
                        _eventRows.Add(parentEventId, currentEvent);
                    }
                    // The route id is recorded only once a row is returned, so a route with no
                    // parent events is queried again on every call.
                    _cachedRouteIds.Add(routeIdString);
                }
            }

            // Updated after every database read, so the 15-minute age counts from the most recent
            // read, not from the first.
            _lastCacheTime = DateTime.Now;
        }

        /// <summary>
        /// A filter with no subfields or "*" already returns every field and is left as it is.
        /// Otherwise each found field missing from the comma-separated list is added, matched by
        /// exact, case-sensitive name.
        /// </summary>
        private void AddLocationFields(IQueryFilter pEvtFilter) {
            var subFields = pEvtFilter.SubFields;

            if (string.IsNullOrEmpty(subFields)) {
                subFields = "*";
            }
            if (subFields.Equals("*", StringComparison.InvariantCultureIgnoreCase)) {
                return;
            }
            var fieldList = new List<string>(subFields.Split(','));

            //route id
            if (_idFieldIndex >= 0 && !fieldList.Contains(_eventTable.ReferenceOffsetParentTableEventIdFieldName)) {
                pEvtFilter.AddField(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
            }
            if (_routeIdFieldIndex >= 0 && !fieldList.Contains(_parentEvent.RouteIdFieldName)) {
                pEvtFilter.AddField(_parentEvent.RouteIdFieldName);
            }
            //measure
            if (_measureFieldIndex >= 0 && !fieldList.Contains(_parentEvent.FromMeasureFieldName)) {
                pEvtFilter.AddField(_parentEvent.FromMeasureFieldName);
            }

            if (_fromDateFieldIndex >= 0 && !fieldList.Contains(_parentEvent.FromDateFieldName)) {
                pEvtFilter.AddField(_parentEvent.FromDateFieldName);
            }

            if (_toDateFieldIndex >= 0 && !fieldList.Contains(_parentEvent.ToDateFieldName)) {
                pEvtFilter.AddField(_parentEvent.ToDateFieldName);
            }
        }

        /// <summary>
        /// Returns null when the event id is not in the cache, for example when its route has not
        /// been read or its row was filtered out.
        /// </summary>
        private RouteEventRow getRow(string eventId) {
            if (_eventRows.ContainsKey(eventId.ToString())) {
                return _eventRows[eventId] as RouteEventRow;
            }

            return null;
        }
    }
}
