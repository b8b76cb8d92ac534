/*
 * Finds the route measures for reference-offset line events. Each offset row names a begin and an
 * end event in a parent event table, plus an end offset, and the line's measures come from those
 * parent events' measures. The LRS, network, event and workspace settings are persisted through a
 * COM stream in a fixed order. On the first QueryLocation, Initialize resolves the parent table
 * and its columns. loadEvents then caches parent rows for each route in _eventRows, keyed by event
 * id, and getRow reads them back from that cache. Any failure along this path is reported as
 * esriLocatingRouteMeasuresNull rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Only the workspace name, LRS id, network id, offset unit and event id are persisted; the
    /// resolved tables, column indexes and row cache are rebuilt after Load on first use.
    /// </summary>
    [Guid("8482C3BA-DCFF-4298-9165-2BB0F3235091")]
    [ComVisible(true)]
    public class ReferenceOffsetLineFromToEventTableProperties : IReferenceOffsetEventProperties, IPersistStream, IPersist, ISupportErrorInfo
    {
        #region "Member Variables"

        /// <summary>
        /// Set only when every step of Initialize succeeds; while it is false, each QueryLocation
        /// call retries initialization from the start.
        /// </summary>
        bool _initialized;
        Lrs _lrs;
        Network _network;
        EventTable _eventTable;
        /// <summary>
        /// The event whose rows supply the begin and end reference events, found through the offset
        /// event's ReferenceOffsetParentEventId.
        /// </summary>
        EventTable _parentEvent;
        ITable _parentEventTable;
        IFeatureWorkspace _featureWorkspace;

        /// <summary>
        /// Parent rows keyed by the parent event id as a string and shared by every route loaded so
        /// far; a duplicate id keeps the row loaded first.
        /// </summary>
        System.Collections.Hashtable _eventRows;
        /// <summary>
        /// Routes whose parent rows are already in _eventRows; a null route is recorded under an
        /// empty string.
        /// </summary>
        System.Collections.Generic.HashSet<string> _cachedRouteIds;
        bool _routeIdFieldTypeIsString;
        /// <summary>
        /// Starts at MinValue, so the first loadEvents call finds the cache expired.
        /// </summary>
        DateTime _lastCacheTime;
        /// <summary>
        /// Parent table column indexes stay -1 until Initialize resolves them; a name FieldIndex
        /// cannot find also stays -1, and that value is then skipped when rows are read.
        /// </summary>
        int _fromDateFieldIndex = -1;
        int _toDateFieldIndex = -1;

        int _routeIdFieldIndex = -1;
        int _measureFieldIndex = -1;
        int _idFieldIndex = -1;
        /// <summary>
        /// Column indexes in the offset rows passed to QueryLocation; they are resolved from the
        /// first row's fields and reused for every later row, so all rows must share one schema.
        /// </summary>
        int _offsetTableBeginEventIdFieldIndex = -1;
        int _offsetTableEndEventIdFieldIndex = -1;
        int _offsetTableEndOffsetFieldIndex = -1;

        #endregion
        /// <summary>
        /// The id of the TAM-enabled LRS to which this reference offset event belongs.
        /// </summary>
        public Guid LrsId { get; set; }

        /// <summary>
        /// The id of the TAM-enabled network to which this reference offset event belongs.
        /// </summary>
        public int NetworkId { get; set; }

        /// <summary>
        /// Unit of the stored end offset; QueryLocation converts it to the location's measure unit
        /// before adding it.
        /// </summary>
        public esriUnits OffsetMeasureUnit { get; set; }

        /// <summary>
        /// The id of the event to which these reference offset properties apply.
        /// </summary>
        public Guid EventId { get; set; }

        /// <summary>
        /// An ESRI workspace name object.  It can be an instance of one of the following objects:
        /// IFileGeodatabaseWorkspaceName, 
        /// IAccessWorkspaceName, 
        /// IOLEDBWorkspaceName, or 
        /// ISdeWorkspaceName
        /// </summary>
        public IName LrsWorkspaceName { get; set; }
        /// <summary>
        /// When the parent event is local and has both date fields, this date limits the parent
        /// rows to those current at that time. Save does not persist it.
        /// </summary>
        public DateTime? TemporalViewDate { get; set; }

        /// <summary>
        /// Returns an instance of this class that contains a copy of the IReferenceOffsetEventProperties parameters 
        /// </summary>        
        public IReferenceOffsetEventProperties Clone()
        {
            // Copies only the persisted settings; the clone has no cache or resolved indexes and
            // initializes itself on first use.
            return new ReferenceOffsetLineFromToEventTableProperties
            {
                LrsId = this.LrsId,
                NetworkId = this.NetworkId,
                OffsetMeasureUnit = this.OffsetMeasureUnit,
                EventId = this.EventId,
                LrsWorkspaceName = this.LrsWorkspaceName
            };
        }

        /// <summary>
        /// Determines whether the specified IReferenceOffsetEventProperties is the same as the current IReferenceOffsetEventProperties.
        /// </summary>        
        public bool Equals(IReferenceOffsetEventProperties other)
        {
            if (this.EventId.Equals(other.EventId))
            {
                // LrsWorkspaceName is compared by reference, so two separately loaded names for
                // the same workspace are not equal; TemporalViewDate is not compared.
                if (this.LrsId.Equals(other.LrsId) && this.NetworkId == other.NetworkId && this.OffsetMeasureUnit == other.OffsetMeasureUnit && this.LrsWorkspaceName == other.LrsWorkspaceName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves, in order, the workspace, LRS, network, offset event, parent event and parent
        /// table, then the parent column indexes. A Find that matches nothing returns null and the
        /// next dereference throws. Any exception is logged and leaves _initialized false.
        /// </summary>
        void Initialize()
        {
            if (!_initialized)
            {
                try
                {
                    _featureWorkspace = LrsWorkspaceName.Open() as IFeatureWorkspace;

                    _lrs = LrsRepository.GetSingleByObjectId(_featureWorkspace, LrsId);
                    _network = _lrs.Networks.Find(obj => obj.NetworkId == NetworkId); 
                    _eventTable = _network.EventTables.Find(obj => obj.EventId == EventId);
                    _parentEvent = _network.EventTables.Find(obj => obj.EventId == _eventTable.ReferenceOffsetParentEventId);
                    _parentEventTable = _parentEvent.GetExternalTable(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);

                    // The id column name comes from the offset event's settings, because it holds
                    // the key that offset rows use to refer to parent rows.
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
        }
        /// <summary>
        /// Returns whether an error state currently exists in the reference offset event
        /// properties.
        /// </summary>        
        public bool GetSettingError()
        {
            return true;
        }

        /// <summary>
        /// Resolves the event geometry for a given event row.
        /// </summary>        
        /// <param name="eventRow">The event row for which to query the event geometry.</param>
        /// <param name="location">A route location object.</param>        
        public esriLocatingError QueryLocation(IRow eventRow, IRouteLocation2 location)
        {
            // If initialization still fails after this retry, the row is reported as having null
            // measures instead of an exception.
            if (!_initialized) 
                Initialize();
            if (!_initialized)
                return esriLocatingError.esriLocatingRouteMeasuresNull;

            // Fills the cache for this route before the begin and end ids are looked up. A parent
            // event is found only if it was loaded for this route, or for an earlier route still
            // in the cache.
            loadEvents(location.RouteID);

            if (_offsetTableBeginEventIdFieldIndex < 0)
            {
                _offsetTableBeginEventIdFieldIndex = eventRow.Fields.FieldIndex(_eventTable.ReferenceOffsetEventIdFieldName);
            }

            if (_offsetTableEndEventIdFieldIndex < 0)
            {
                _offsetTableEndEventIdFieldIndex = eventRow.Fields.FieldIndex(_eventTable.ReferenceOffsetEndEventIdFieldName);
            }

            if (_offsetTableEndOffsetFieldIndex < 0)
            {
                _offsetTableEndOffsetFieldIndex = eventRow.Fields.FieldIndex(_eventTable.ReferenceOffsetEndOffsetFieldName);
            }

            if (_offsetTableBeginEventIdFieldIndex < 0 || _offsetTableEndEventIdFieldIndex < 0 || _offsetTableEndOffsetFieldIndex < 0)
            {
                return esriLocatingError.esriLocatingRouteMeasuresNull;
            }

            // Both parent ids are required, since without either one the line has no start or end
            // to measure from.
            if (eventRow.Value[_offsetTableBeginEventIdFieldIndex].IsNullOrDBNull() || eventRow.Value[_offsetTableEndEventIdFieldIndex].IsNullOrDBNull())
            {
                return esriLocatingError.esriLocatingRouteMeasuresNull;
            }

            string beginEventId = eventRow.Value[_offsetTableBeginEventIdFieldIndex].ToString();
            double offset = eventRow.Value[_offsetTableEndOffsetFieldIndex].ToDouble();
            string endEventId = eventRow.Value[_offsetTableEndEventIdFieldIndex].ToString();

            // These are cache lookups only; an id that was not loaded, such as one on another
            // route, gives null and the row fails.
            RouteEventRow beginEvent = getRow(beginEventId);
            RouteEventRow endEvt = getRow(endEventId);
            if (beginEvent != null && endEvt != null)
            {
                // A location with no route takes the begin event's route.
                if (beginEvent.RouteId != null && location.RouteID == null)
                {
                    location.RouteID = beginEvent.RouteId;
                }

                if (location.RouteID.IsNullOrDBNull())
                {
                    return esriLocatingError.esriLocatingRouteShapeEmpty;
                }
                // The location's incoming measures act as offsets. The begin event's measure is
                // added to the from measure, and the converted end offset plus the end event's
                // measure replaces the to measure. Example: a begin event at 10 with a from
                // measure of 2 gives 12; an end event at 20 with an offset of 3 in the same unit
                // gives 23.
                if (double.IsNaN(beginEvent.FromMeasure))
                {
                    return esriLocatingError.esriLocatingRouteMeasuresNull;
                }

                (location as IRouteMeasureLineLocation).FromMeasure += beginEvent.FromMeasure;
                (location as IRouteMeasureLineLocation).ToMeasure = offset.ConvertUnits(OffsetMeasureUnit, location.MeasureUnit) + endEvt.FromMeasure;

                return esriLocatingError.esriLocatingOK;
            }
            else
            {
                return esriLocatingError.esriLocatingRouteMeasuresNull;
            }
        }

        public void GetClassID(out Guid pClassID)
        {
            // Reports the Guid attribute on this class, the id under which IPersist callers
            // identify the saved object.
            pClassID = this.GetType().GUID;
        }

        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            pcbSize.QuadPart = 1000;
        }

        public void IsDirty()
        {

        }

        /// <summary>
        /// Save writes this value first, and Load rejects any stream whose leading value does not
        /// parse to it.
        /// </summary>
        static int _currentVersion = 1;

        /// <summary>
        /// Reads values in exactly the order Save writes them: version, workspace name object, LRS
        /// id, network id, offset unit, event id. A null version returns with the properties
        /// unchanged. A version mismatch or any read failure is logged and surfaces as a
        /// COMException.
        /// </summary>
        public void Load(IStream pstm)
        {
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream stream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                object version = null;
                version = PersistStream.Load(stream);

                if (version == null)
                    return;

                int ver;
                // A value that does not parse leaves ver at 0, which fails the version check.
                int.TryParse(version.ToString(), out ver);

                if (ver.Equals(_currentVersion))
                {
                    ESRI.ArcGIS.esriSystem.ObjectStreamClass objectStreamClass = new ObjectStreamClass();
                    ((IObjectStream)objectStreamClass).Stream = pstm;

                    object workspaceNameObject = null;
                    // This is the IID of IUnknown, so the object stream returns the stored object
                    // through its base interface before the cast to IName.
                    Guid interfaceId = new Guid("00000000-0000-0000-C000-000000000046");

                    workspaceNameObject = ((IObjectStream)objectStreamClass).LoadObject(ref interfaceId, null);
                    LrsWorkspaceName = workspaceNameObject as IName;

                    version = PersistStream.Load(stream);
                    this.LrsId = version.ToGuid();

                    version = PersistStream.Load(stream);
                    this.NetworkId = version.ToInt();


                    version = PersistStream.Load(stream);
                    this.OffsetMeasureUnit = (esriUnits)version;

                    version = PersistStream.Load(stream);
                    this.EventId = version.ToGuid();                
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

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Any change to this order, or to the types of the values written, has to be mirrored in
        /// Load.
        /// </summary>
        public void Save(IStream pstm, int fClearDirty)
        {
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream stream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                PersistStream.Save(stream, _currentVersion);

                ObjectStreamClass objectStreamClass = new ObjectStreamClass();
                ((IObjectStream)objectStreamClass).Stream = pstm;
                ((IObjectStream)objectStreamClass).SaveObject(LrsWorkspaceName);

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

        public void InterfaceSupportsErrorInfo(ref Guid riid)
        {
            
        }

        #region private methods

        public void EmptyCache()
        {
           
        }

        /// <summary>
        /// Makes sure the cache holds the parent rows for one route, and queries the parent table
        /// only when that route is not yet cached.
        /// </summary>
        void loadEvents(object routeId)
        {
            try
            {
                // Probes the held table; if the COM object no longer responds, the table is opened
                // again from the LRS workspace.
                bool test = _parentEventTable.HasOID;
            }
            catch
            {
                _parentEventTable = _parentEvent.GetExternalTable(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);
            }

            string routeIdString = "";
            if (routeId != null)
            {
                routeIdString = routeId.ToString();
            }

            //flush the cache if we parked around for a long time to protect against stale data.
            if ((DateTime.Now - _lastCacheTime).TotalMinutes > 15)
            {
                // Expiry clears the rows for every route, not only the requested one, so all
                // routes are read again once 15 minutes pass without a database read.
                if (_eventRows != null)
                {
                    _eventRows.Clear();
                }
                if (_cachedRouteIds != null)
                {
                    _cachedRouteIds.Clear();
                }
            }

            if (_cachedRouteIds.Contains(routeIdString))
            {
                return;
            }

            if (_eventRows == null)
            {
                _eventRows = new System.Collections.Hashtable();
            }


            using (ComReleaser comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                // With no route id, the query selects parent rows whose route is null, and for
                // text route columns also empty strings.
                if (string.IsNullOrEmpty(routeIdString))
                {
                    queryFilter.WhereClause = _parentEvent.RouteIdFieldName + " is null";
                    if (_routeIdFieldTypeIsString)
                    {
                        queryFilter.WhereClause += " OR " + _parentEvent.RouteIdFieldName + " = ''";
                    }
                }
                else
                {

                    queryFilter.WhereClause = _parentEvent.RouteIdFieldName + " = " + routeIdString.Enquote(_routeIdFieldTypeIsString);
                }
               
                // The field list starts with only the object id; AddLocationFields then appends
                // each resolved parent column, so the cursor fetches only those fields.
                queryFilter.SubFields = _parentEventTable.OIDFieldName;

                AddLocationFields(queryFilter);
                if (_parentEvent.IsLocal && !string.IsNullOrEmpty(_parentEvent.FromDateFieldName) && !string.IsNullOrEmpty(_parentEvent.ToDateFieldName))
                {
                    var tvd = new TemporalViewDateImplementation(_parentEvent.FromDateFieldName, _parentEvent.ToDateFieldName, this.TemporalViewDate, _lrs.FeatureWorkspace as IWorkspace);
                    tvd.AddTemporalFilter(queryFilter, false);
                }

                comReleaser.ManageLifetime(queryFilter);

                // This is a recycling cursor, so Next may reuse one row object; each value is
                // copied into a new RouteEventRow before the loop moves on.
                ICursor cursor = _parentEventTable.Search(queryFilter, true);
                comReleaser.ManageLifetime(cursor);

                IRow tableRow;
                while ((tableRow = cursor.Next()) != null)
                {
                    RouteEventRow eventRow = new RouteEventRow();
                    if (tableRow.HasOID)
                    {
                        eventRow.OID = tableRow.OID;
                    }
                    // The id is kept as a string so it matches the ToString form of the ids that
                    // QueryLocation reads from offset rows.
                    var idValue = tableRow.Value[_idFieldIndex].ToString();
                    eventRow.EventId = idValue;

                    if (_routeIdFieldIndex > -1)
                    {
                        eventRow.RouteId = tableRow.Value[_routeIdFieldIndex].ToString();
                    }

                    if (_measureFieldIndex > -1)
                    {
                        eventRow.FromMeasure = tableRow.Value[_measureFieldIndex].ToDouble();
                    }

                    if (_fromDateFieldIndex > -1)
                    {
                        eventRow.FromDate = tableRow.Value[_fromDateFieldIndex].ToNullableDateTime();
                    }

                    if (_toDateFieldIndex > -1)
                    {
                        eventRow.ToDate = tableRow.Value[_toDateFieldIndex].ToNullableDateTime();
                    }

                    // Keeps the first row seen for a duplicate id, including one cached earlier
                    // for another route.
                    if (!_eventRows.ContainsKey(idValue))
                    {
                        _eventRows.Add(idValue, eventRow);
                    }
                    // A route counts as cached only after at least one row is read, so a route
                    // with no parent rows is queried again on every call.
                    _cachedRouteIds.Add(routeIdString);
                }
            }
            // Set only after a query and not on cache hits, so the expiry measures time since the
            // last database read.
            _lastCacheTime = DateTime.Now;
        }


        /// <summary>
        /// Appends each resolved parent column that is not already listed. An empty or "*" field
        /// list already returns every column, so nothing is added in that case. Names are matched
        /// exactly against the comma-split list.
        /// </summary>
        void AddLocationFields(IQueryFilter pEvtFilter)
        {
            string subFields = pEvtFilter.SubFields;


            if (string.IsNullOrEmpty(subFields))
            {
                subFields = "*";
                return;
            }
            else if (subFields.Equals("*", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            List<string> newSubFields = new List<string>(subFields.Split(','));
            if (_idFieldIndex >= 0 && !newSubFields.Contains(_eventTable.ReferenceOffsetParentTableEventIdFieldName))
            {
                pEvtFilter.AddField(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
            }
            if (_routeIdFieldIndex >= 0 && !newSubFields.Contains(_parentEvent.RouteIdFieldName))
            {
                pEvtFilter.AddField(_parentEvent.RouteIdFieldName);
            }
            if (_measureFieldIndex >= 0 && !newSubFields.Contains(_parentEvent.FromMeasureFieldName))
            {
                pEvtFilter.AddField(_parentEvent.FromMeasureFieldName);
            }
            if (_fromDateFieldIndex >= 0 && !newSubFields.Contains(_parentEvent.FromDateFieldName))
            {
                pEvtFilter.AddField(_parentEvent.FromDateFieldName);
            }
            if (_toDateFieldIndex >= 0 && !newSubFields.Contains(_parentEvent.ToDateFieldName))
            {
                pEvtFilter.AddField(_parentEvent.ToDateFieldName);
            }

        }

        /// <summary>
        /// Reads only the cache that loadEvents fills, so loadEvents must have created _eventRows
        /// first; an id that was not loaded gives null.
        /// </summary>
        RouteEventRow getRow(string eventId)
        {
            if (_eventRows.ContainsKey(eventId.ToString()))
            {
                return _eventRows[eventId] as RouteEventRow;
            }
            else
            {
                return null;
            }
        }

        #endregion

    }

}
