/*
 * Locates reference-offset events. Each event row stores the ID of a parent event, and
 * QueryLocation adds that parent's from measure to the location's measure, filling in the route ID
 * when it is missing. Identity properties are set directly or restored by Load, which reads them
 * in the order Save writes them after a version number. On the first QueryLocation, Initialize
 * opens the workspace and resolves the network, the event tables and the parent field indexes.
 * loadEvents then fills a cache of parent rows keyed by event ID, per route, and clears it after
 * 15 minutes; getRow reads from that cache.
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
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// GetClassID returns this fixed Guid, which identifies the class in saved streams.
    /// </summary>
    [Guid("0D0713E9-4C9E-44DA-9547-EB4CFFC4220A")]
    [ComVisible(true)]
    public class ReferenceOffsetPointEventTableProperties : IReferenceOffsetEventProperties, IPersistStream, IPersist, ISupportErrorInfo
    {
        /// <summary>
        /// -1 means not resolved. Initialize sets every index except the offset-table one, which
        /// QueryLocation finds from the first event row.
        /// </summary>
        private int _routeIdFieldIndex = -1;
        private int _measureFieldIndex = -1;
        private int _idFieldIndex = -1;
        private int _offsetTableEventIdFieldIndex = -1;
        private int _fromDateFieldIndex = -1;
        private int _toDateFieldIndex = -1;
        /// <summary>
        /// Set only when Initialize completes without an exception; after a failure, the next
        /// QueryLocation tries again.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Written first by Save; Load accepts only a stream whose first value equals this.
        /// </summary>
        private const int _currentVersion = 1;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private Lrs _lrs;
        private Network _network;
        private EventTable _eventTable;
        private EventTable _parentEvent;
        private ITable _parentEventTable;
        /// <summary>
        /// Parent rows keyed by parent event ID text and holding RouteEventRow values, shared by
        /// every route loaded since the last clear.
        /// </summary>
        private Hashtable _eventRows;
        /// <summary>
        /// Route IDs already queried since the last clear; a null route is stored as an empty
        /// string.
        /// </summary>
        private HashSet<string> _cachedRouteIds;
        private bool _routeIdFieldTypeIsString;
        private IFeatureWorkspace _featureWorkspace;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first loadEvents call counts as expired and clears
        /// the still-empty caches.
        /// </summary>
        private DateTime _lastCacheTime;

        public Guid LrsId { get; set; }
        public int NetworkId { get; set; }
        public Guid EventId { get; set; }
        public esriUnits OffsetMeasureUnit { get; set; }
        public IName LrsWorkspaceName { get; set; }
        /// <summary>
        /// Not copied by Clone, not compared by Equals and not saved; it filters parent rows only
        /// in loadEvents.
        /// </summary>
        public DateTime? TemporalViewDate { get; set; }


        /// <summary>
        /// Copies only the identity properties, so the clone runs Initialize and builds its own
        /// cache on first use.
        /// </summary>
        public IReferenceOffsetEventProperties Clone()
        {
            return new ReferenceOffsetPointEventTableProperties
            {
                LrsId = this.LrsId,
                NetworkId = this.NetworkId,
                OffsetMeasureUnit = this.OffsetMeasureUnit,
                EventId = this.EventId,
                LrsWorkspaceName = this.LrsWorkspaceName
            };
        }

        /// <summary>
        /// Only another instance of this class can be equal; LrsWorkspaceName is compared with ==,
        /// which is reference equality on the interface.
        /// </summary>
        public bool Equals(IReferenceOffsetEventProperties other)
        {
            var pPOffProps = other as ReferenceOffsetPointEventTableProperties;
            if (pPOffProps == null)
                return false;

            if (this.EventId.Equals(pPOffProps.EventId) &&
                this.LrsId.Equals(other.LrsId) &&
                this.NetworkId == pPOffProps.NetworkId &&
                this.OffsetMeasureUnit == pPOffProps.OffsetMeasureUnit &&
                this.LrsWorkspaceName == other.LrsWorkspaceName)
                return true;

            return false;
        }

        /// <summary>
        /// Resolves workspace, then Lrs, network, this event table, its reference-offset parent
        /// event and that parent's external table. It then caches the parent field indexes; any
        /// exception is logged and leaves _initialized false.
        /// </summary>
        private void Initialize()
        {
            if (_initialized)
                return;

            try
            {
                _featureWorkspace = this.LrsWorkspaceName.Open() as IFeatureWorkspace;
                _lrs = LrsRepository.GetSingleByObjectId(_featureWorkspace, this.LrsId);

                _network = _lrs.Networks.Find(obj => obj.NetworkId == this.NetworkId);

                _eventTable = _network.EventTables.Find(obj => obj.EventId == this.EventId);
                _parentEvent = _network.EventTables.Find(obj => obj.EventId == _eventTable.ReferenceOffsetParentEventId);

                _parentEventTable = _parentEvent.GetExternalTable(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);

                // All indexes refer to the parent table, including the ID field named on this
                // event table; FieldIndex gives -1 for absent fields, which later code checks.
                _routeIdFieldIndex = _parentEventTable.Fields.FieldIndex(_parentEvent.RouteIdFieldName);
                _measureFieldIndex = _parentEventTable.Fields.FieldIndex(_parentEvent.FromMeasureFieldName);
                _idFieldIndex = _parentEventTable.Fields.FieldIndex(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
                _fromDateFieldIndex = _parentEventTable.Fields.FieldIndex(_parentEvent.FromDateFieldName);
                _toDateFieldIndex = _parentEventTable.Fields.FieldIndex(_parentEvent.ToDateFieldName);
                _routeIdFieldTypeIsString = _parentEventTable.Fields.IsStringFieldType(_parentEvent.RouteIdFieldName);
                _cachedRouteIds = new HashSet<string>();
                _lastCacheTime = DateTime.MinValue;


                _initialized = true;

            }
	        catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns false only when initialization succeeded yet the parent ID field index or a
        /// resolved object is missing; before Initialize runs or after it fails, it returns true.
        /// </summary>
        public bool GetSettingError()
        {
            if (_initialized)
            {
                if (_idFieldIndex < 0 || _lrs == null || _network == null || _eventTable == null || _parentEvent == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The location's measure is treated as an offset from the parent event. For example, a
        /// parent at 12.5 and a location measure of 0.3 give 12.8.
        /// </summary>
        public esriLocatingError QueryLocation(IRow eventRow, IRouteLocation2 location)
        {
            if (!_initialized)
                Initialize();
            if (!_initialized)
                return esriLocatingError.esriLocatingCantFindLocation;

            // Loads parent rows for the route ID as it arrives; when that is null, the rows loaded
            // are those whose route ID is null, or empty for string fields.
            loadEvents(location.RouteID);


            // Found once from the first event row and reused for every later row.
            if (_offsetTableEventIdFieldIndex < 0)
                _offsetTableEventIdFieldIndex = eventRow.Fields.FieldIndex(_eventTable.ReferenceOffsetEventIdFieldName);

            if (_offsetTableEventIdFieldIndex < 0)
                return esriLocatingError.esriLocatingCantFindLocation;


            if (eventRow.Value[_offsetTableEventIdFieldIndex].IsNullOrDBNull())
                return esriLocatingError.esriLocatingCantFindLocation;
            var eventId = eventRow.Value[_offsetTableEventIdFieldIndex].ToString();
            var eventLookup = this.getRow(eventId);

            if (eventLookup != null)
            {
                // A route ID already set on the location is kept; the parent's route fills it only
                // when it is null.
                if (eventLookup.RouteId != null && location.RouteID == null)
                {
                    location.RouteID = eventLookup.RouteId;
                }

                if (location.RouteID.IsNullOrDBNull())
                    return esriLocatingError.esriLocatingCantFindRoute;

                // A NaN parent measure cannot be added, so the location is reported as not found.
                if (Double.IsNaN(eventLookup.FromMeasure))
                    return esriLocatingError.esriLocatingCantFindLocation;

                ((IRouteMeasurePointLocation)location).Measure += eventLookup.FromMeasure;

                return esriLocatingError.esriLocatingOK;
            }

            return esriLocatingError.esriLocatingCantFindLocation;
        }

        #region IPersist

        // We need a persist method to save and recover our COM object. Necessary for map caching.
        public void GetClassID(out Guid pClassID)
        {
            // Return the class id of this object.
            pClassID = this.GetType().GUID;
        }

        #endregion

        #region IPersistStream

        /// <summary>
        /// Reports a fixed 1000-byte size estimate.
        /// </summary>
        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            pcbSize.QuadPart = 1000;
        }

        public void IsDirty()
        {
        }

        /// <summary>
        /// After the version, it reads the workspace name object, LRS ID, network ID, offset unit
        /// and event ID. A version mismatch or read error is logged and surfaces as a COMException.
        /// </summary>
        public void Load(IStream pstm)
        {
            try
            {
                var stream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;

                object obj = null;
                obj = PersistStream.Load(stream);

                if (obj == null)
                    return;

                var value = 0;
                // Non-numeric text leaves value at 0, which fails the version check.
                int.TryParse(obj.ToString(), out value);

                if (value.Equals(_currentVersion))
                {
                    var os = new ObjectStreamClass();
                    os.Stream = pstm;
                    object obj2 = null;
                    // This is the IID of IUnknown, so the name object is loaded through its base
                    // COM interface.
                    var guid = new Guid("{00000000-0000-0000-C000-000000000046}");
                    obj2 = os.LoadObject(ref guid, null);

                    this.LrsWorkspaceName = obj2 as IName;

                    obj = PersistStream.Load(stream);
                    this.LrsId = obj.ToGuid();

                    obj = PersistStream.Load(stream);
                    this.NetworkId = obj.ToInt();

                    obj = PersistStream.Load(stream);
                    this.OffsetMeasureUnit = (esriUnits)obj;

                    obj = PersistStream.Load(stream);
                    this.EventId = obj.ToGuid();
                }
                else
                {
                    throw new COMException("", 1);
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }

        /// <summary>
        /// The write order must match Load: version, workspace name object, LRS ID, network ID,
        /// offset unit, event ID.
        /// </summary>
        public void Save(IStream pstm, int fClearDirty)
        {
            try
            {
                var stream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;

                PersistStream.Save(stream, _currentVersion);

                var os = new ObjectStreamClass();
                os.Stream = pstm;
                object unk = this.LrsWorkspaceName;
                // The workspace name is written as a COM object through ObjectStream, not as a
                // plain value.
                os.SaveObject(unk);

                PersistStream.Save(stream, this.LrsId);
                PersistStream.Save(stream, this.NetworkId);
                PersistStream.Save(stream, this.OffsetMeasureUnit);
                PersistStream.Save(stream, this.EventId);
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }
        #endregion

        #region ISupportErrorInfo Members

        public void InterfaceSupportsErrorInfo(ref Guid riid)
        {

        }

        #endregion


        public void EmptyCache()
        {
            
        }

        /// <summary>
        /// Fills the parent-row cache for one route unless that route was already loaded since the
        /// last 15-minute clear.
        /// </summary>
        private void loadEvents(object routeId)
        {
            try
            {
                // Reading HasOID tests whether the held table reference still works; if it throws,
                // the table is reopened from the workspace.
                bool hasOID = _parentEventTable.HasOID;
            }
            catch
            {
                _parentEventTable = _parentEvent.GetExternalTable(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);
            }


            // After 15 minutes both caches are cleared together, so every route is queried again.
            if ((DateTime.Now - _lastCacheTime).TotalMinutes > 15)
            {
                if (_eventRows != null)
                    _eventRows.Clear();
                if (_cachedRouteIds != null)
                    _cachedRouteIds.Clear();
            }

            var snappingRouteId = "";

            if (routeId != null)
                snappingRouteId = routeId.ToString();

            // A cached route returns here without updating _lastCacheTime.
            if (_cachedRouteIds.Contains(snappingRouteId))
                return;

            if (_eventRows == null)
                _eventRows = new Hashtable();

            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();

                if (string.IsNullOrEmpty(snappingRouteId))
                {
                    queryFilter.WhereClause = _parentEvent.RouteIdFieldName + " is null";

                    if (_routeIdFieldTypeIsString)
                        queryFilter.WhereClause += " OR " + _parentEvent.RouteIdFieldName + " = ''";
                }
                else
                {
                    queryFilter.WhereClause = _parentEvent.RouteIdFieldName + " = " + Utils.ExtensionMethods.EscapeSingleQuotes(snappingRouteId).Enquote(_routeIdFieldTypeIsString);
                }

                // Starts with only the OID field, and AddLocationFields appends the fields this
                // loop reads.
                queryFilter.SubFields = _parentEventTable.OIDFieldName;
                this.AddLocationFields(queryFilter);

                // The date filter applies only to a local parent event that names both date
                // fields.
                if (_parentEvent.IsLocal)
                    if (!(string.IsNullOrEmpty(_parentEvent.FromDateFieldName) || string.IsNullOrEmpty(_parentEvent.ToDateFieldName)))
                    {
                        var dateImplementation = new TemporalViewDateImplementation(_parentEvent.FromDateFieldName, _parentEvent.ToDateFieldName, this.TemporalViewDate, _lrs.FeatureWorkspace as IWorkspace);
                        dateImplementation.AddTemporalFilter(queryFilter, false);
                    }


                comReleaser.ManageLifetime(queryFilter);

                var eventCursor = _parentEventTable.Search(queryFilter, true);
                comReleaser.ManageLifetime(eventCursor);

                IRow row;
                while ((row = eventCursor.Next()) != null)
                {
                    var routeEvent = new RouteEventRow();
                    if (row.HasOID)
                        routeEvent.OID = row.OID;

                    var id = row.Value[_idFieldIndex].ToString();
                    routeEvent.EventId = id;

                    if (_routeIdFieldIndex > -1)
                        routeEvent.RouteId = row.Value[_routeIdFieldIndex].ToString();

                    if (_measureFieldIndex > -1)
                        routeEvent.FromMeasure = row.Value[_measureFieldIndex].ToDouble();

                    if (_fromDateFieldIndex > -1)
                        routeEvent.FromDate = row.Value[_fromDateFieldIndex].ToNullableDateTime();

                    if (_toDateFieldIndex > -1)
                        routeEvent.ToDate = row.Value[_toDateFieldIndex].ToNullableDateTime();

                    // The first row for a parent event ID is kept, and later rows with the same ID
                    // are ignored.
                    if (!_eventRows.ContainsKey(id))
                    {
                        _eventRows.Add(id, routeEvent);
                    }

                    // The route is marked as cached only inside the loop, so a route with no
                    // parent rows is queried again on every call.
                    _cachedRouteIds.Add(snappingRouteId);
                }
            }

            _lastCacheTime = DateTime.Now;
        }

        /// <summary>
        /// Appends each resolved field that is not already listed. An empty SubFields or "*" leaves
        /// the filter unchanged, since all fields are returned then.
        /// </summary>
        private void AddLocationFields(IQueryFilter pEvtFilter)
        {
            var subfields = pEvtFilter.SubFields;

            if (string.IsNullOrEmpty(subfields))
            {
                subfields = "*";
                return;
            }

            if (subfields.Equals("*", StringComparison.InvariantCultureIgnoreCase))
                return;

            // Names are compared as exact strings against the comma-split list.
            var fields = new List<string>(subfields.Split(','));

            if ((_idFieldIndex >= 0) && (!fields.Contains(_eventTable.ReferenceOffsetParentTableEventIdFieldName)))
                pEvtFilter.AddField(_eventTable.ReferenceOffsetParentTableEventIdFieldName);

            if ((_routeIdFieldIndex >= 0) && !fields.Contains(_parentEvent.RouteIdFieldName))
                pEvtFilter.AddField(_parentEvent.RouteIdFieldName);

            if ((_measureFieldIndex >= 0) && !fields.Contains(_parentEvent.FromMeasureFieldName))
                pEvtFilter.AddField(_parentEvent.FromMeasureFieldName);

            if ((_fromDateFieldIndex >= 0) && !fields.Contains(_parentEvent.FromDateFieldName))
                pEvtFilter.AddField(_parentEvent.FromDateFieldName);

            if ((_toDateFieldIndex >= 0) && !fields.Contains(_parentEvent.ToDateFieldName))
                pEvtFilter.AddField(_parentEvent.ToDateFieldName);
        }


        /// <summary>
        /// Null when the ID was not loaded for a queried route, or when the cache was cleared and
        /// not yet refilled.
        /// </summary>
        private RouteEventRow getRow(string eventId)
        {
            if (_eventRows.ContainsKey(eventId.ToString()))
                return _eventRows[eventId] as RouteEventRow;

            return null;
        }
    }
}
