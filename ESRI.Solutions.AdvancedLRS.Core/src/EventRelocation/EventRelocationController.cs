using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Cache;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    public class EventRelocationController
    {
        private readonly Lrs _lrs;
        private readonly Network _network;
        private readonly IFeatureClass _networkFC;
        private readonly IList<EditLog> _editLogs;
        private readonly Dictionary<Guid, List<EventBehavior>> _eventBehaviors;

        private RouteFeatureCache _routeCache;
        private RouteNameCache _routeNameCache;

        private readonly double _mTolerance;
        private DateTime? _lrsTime;
        private DateTime? _lastLrsTime;
        private DateTime? _lastInvokedTime;
        private DateTime _invokedTime;

        public DateTime InvokedTime { get { return _invokedTime; } }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly Stopwatch _timerAll = new Stopwatch();
        private readonly Stopwatch _timerCacheRoutes = new Stopwatch();
        private readonly Stopwatch _timerOpenTable = new Stopwatch();
        private readonly Stopwatch _timerOpenCursor = new Stopwatch();
        private readonly Stopwatch _timerGetRow = new Stopwatch();
        private readonly Stopwatch _timerApplyBehavior = new Stopwatch();
        private readonly Stopwatch _timerUpdate = new Stopwatch();
        private readonly Stopwatch _timerInsert = new Stopwatch();
        private readonly Stopwatch _timerExport = new Stopwatch();

        private EventTable _eventInfo;
        private EventRelocationExporter _exporter;
        private EventRelocationContext _context;
        private EventRecordContext _recordContext;

        private FieldInfo _eventIdField;
        private FieldInfo _routeIdField;
        private FieldInfo _routeNameField;
        private FieldInfo _fromDateField;
        private FieldInfo _toDateField;
        private FieldInfo _fromMeasureField;
        private FieldInfo _toMeasureField;
        private FieldInfo _locErrorField;
        private FieldInfo _fromReferentMethodField;
        private FieldInfo _toReferentMethodField;
        private FieldInfo _fromReferentLocationField;
        private FieldInfo _toReferentLocationField;
        private FieldInfo _fromReferentOffsetField;
        private FieldInfo _toReferentOffsetField;
        private ICursor _insertCursor;
        private BitArray _editableFields;
        private BitArray _nullableFields;
        private HashSet<int> _insertedOids;

        private int _countTableFields;
        private int _countRoutesCached;
        private int _countRecordsQueried;
        private int _countRecordsUpdated;
        private int _countRecordsInserted;
        private int _countRecordsExported;

        public EventRelocationController(Lrs lrs, Network network, IList<EditLog> editLogs)
        {
            _lrs = lrs;
            _network = network;
            _networkFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
            _mTolerance = _networkFC.GetMTolerance();

            SetInvokedTime();

            _editLogs = editLogs ?? new List<EditLog>();
            _eventBehaviors = LoadEventBehaviors();
        }

        public EventRelocationController(Lrs lrs, Network network, DateTime? lrsTime, DateTime? lastLrsTime, DateTime? lastInvokedTime, DateTime? invokedTime = null)
        {
            _lrs = lrs;
            _network = network;
            _networkFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
            _mTolerance = _networkFC.GetMTolerance();

            _lrsTime = lrsTime;
            _lastLrsTime = lastLrsTime;
            _lastInvokedTime = lastInvokedTime;
            invokedTime = SetInvokedTime(invokedTime);

            if (lastInvokedTime != null && invokedTime != null && lastInvokedTime >= invokedTime)
            {
                throw new Exception(Resources.EarlierLastInvokedTimeNeed);
            }

            if (lastLrsTime != null && lrsTime != null && lastLrsTime >= lrsTime)
            {
                throw new Exception(Resources.EarlierLastLRSTimeNeed);
            }

            if (lrs.IsLrsUpgradeRequired())
            {
                throw new Exception(Resources.LRSUpgradeNeed);
            }

            _editLogs = LoadEditLogs();
            _eventBehaviors = LoadEventBehaviors();
        }

        private DateTime SetInvokedTime(DateTime? invokedTime = null)
        {
            return _invokedTime = invokedTime ?? GdbUtil.GetDatabaseCurrentTime((IWorkspace)_lrs.FeatureWorkspace);
        }

        public void Execute(EventTable eventInfo, EventRelocationExporter exporter = null, ITrackCancel trackCancel = null)
        {
            _eventInfo = eventInfo;
            _exporter = exporter;
            _context = new EventRelocationContext(eventInfo, _mTolerance);
            _recordContext = new EventRecordContext();

            if (eventInfo.ReferenceOffsetType != EventReferenceOffsetType.Chainage && eventInfo.ReferenceOffsetType != EventReferenceOffsetType.Station)
            {
                throw new Exception(Resources.ReferenceOffsetNotSupported);
            }

            if (_network.EventTables.All(evt => evt.EventId != eventInfo.EventId))
            {
                throw new Exception(string.Format(Resources.EventNotBelongToLRSNetwork, eventInfo.Name, _network.Name));
            }

            ResetStatistics();
            _timerAll.Start();
            CacheRoutes();

            if (trackCancel != null && !trackCancel.Continue())
            {
                return;
            }

            IList<IEventRelocator> relocators = _editLogs
                .Where(edit => edit != null)
                .OrderBy(edit => edit.TransactionDate)
                .ThenBy(edit => edit.ObjectId)
                .Select(edit => AsRelocator(edit))
                .Where(relocator => relocator != null)
                .ToList();

            SetCartoRealignEditFlag(relocators);

            relocators = relocators.Where(relocator => relocator.RequiresProcessing()).ToList();
            relocators = MergeRelatedRelocators(relocators);
            Logger.Debug("Event " + _eventInfo.Name + ". Edit logs loaded: " + _editLogs.Count + ". Event relocator stages: " + relocators.Count + ".");

            if (_exporter != null)
            {
                _timerExport.Start();
                _exporter.StartExport(_networkFC, eventInfo.IsPointEvent, _invokedTime);
                _timerExport.Stop();
            }

            if (trackCancel != null && !trackCancel.Continue())
            {
                return;
            }

            ProcessEvents(relocators, trackCancel);

            if (trackCancel != null && !trackCancel.Continue())
            {
                return;
            }

            if (_exporter != null)
            {
                _timerExport.Start();
                _exporter.FinishExport();
                _timerExport.Stop();
            }

            _timerAll.Stop();
            PrintStatistics();
        }

        private Dictionary<Guid, List<EventBehavior>> LoadEventBehaviors()
        {
            IQueryFilter qf = new QueryFilterClass();
            qf.WhereClause = "LrsId=" + _lrs.LrsId.ToBracketedUpperCaseString().Enquote() + " AND NetworkId=" + _network.NetworkId;
            EventBehaviorRepository eventBehaviorsRepo = new EventBehaviorRepository(new AdvancedLrsDataset(_lrs.FeatureWorkspace), _lrs.UserSchemaPrefix);
            List<EventBehavior> eventBehaviorsList = eventBehaviorsRepo.GetMultipleAsList(qf, false);
            Dictionary<Guid, List<EventBehavior>> eventBehaviorsDict = new Dictionary<Guid, List<EventBehavior>>();
            foreach (EventBehavior eb in eventBehaviorsList)
            {
                eventBehaviorsDict.GetOrAdd(eb.EventTableId).Add(eb);
            }
            return eventBehaviorsDict;
        }

        private IList<EditLog> LoadEditLogs()
        {
            const string fromDate = "FromDate";
            const string toDate = "ToDate";
            const string trxDate = "TransactionDate";

            DBMSType dbmsType = ((IWorkspace)_lrs.FeatureWorkspace).GetDBMSType();

            IQueryFilter qf = new QueryFilterClass();
            qf.WhereClause = "LrsId=" + _lrs.LrsId.ToBracketedUpperCaseString().Enquote() + " AND NetworkId=" + _network.NetworkId;

            if (_lrsTime != null)
            {
                qf.AppendWhereClause(String.Format("({0} IS NULL OR {0} <= {2}) AND ({1} IS NULL OR {1} > {2})", fromDate, toDate, _lrsTime.Value.FormatDateTime(dbmsType)));
            }

            if (_lastInvokedTime != null)
            {
                string invokedTimeString = _invokedTime.FormatDateTime(dbmsType);
                string lastInvokedTimeString = _lastInvokedTime.Value.FormatDateTime(dbmsType);

                if (_lastLrsTime != null)
                {
                    string lastLrsTimeString = _lastLrsTime.Value.FormatDateTime(dbmsType);
                    qf.AppendWhereClause(String.Format("({0} > {1} AND {0} <= {2}) OR ({0} <= {1} AND (({3} IS NOT NULL AND {3} > {5}) OR ({4} IS NOT NULL AND {4} <= {5})))",
                                                       trxDate, lastInvokedTimeString, invokedTimeString, fromDate, toDate, lastLrsTimeString));
                }
                else
                {
                    qf.AppendWhereClause(String.Format("{0} > {1} AND {0} <= {2}", trxDate, lastInvokedTimeString, invokedTimeString));
                }
            }

            Logger.Debug("Loading edit logs for event relocation: " + qf.WhereClause);
            EditLogRepository editLogRepo = new EditLogRepository(new AdvancedLrsDataset(_lrs.FeatureWorkspace), _lrs.UserSchemaPrefix);
            return editLogRepo.GetMultipleAsList(qf, false);
        }

        private void CacheRoutes()
        {
            if (_routeCache != null)
            {
                return;
            }

            _timerCacheRoutes.Start();
            IList<string> routeIds = _editLogs
                .Select(edit => AsRelocator(edit))
                .Where(relocator => relocator != null)
                .SelectMany(relocator => relocator.AffectedRouteIds())
                .Where(routeId => !String.IsNullOrEmpty(routeId))
                .ToList();

            _routeCache = new RouteFeatureCache(_lrs, _network, _networkFC);
            _routeCache.Load(routeIds);

            if (_network.SupportsRouteName && _network.EventTables.Any(evt => evt.SupportsRouteName))
            {
                _routeNameCache = new RouteNameCache(_routeCache);
                _routeNameCache.Add(_routeCache.GetAll());
            }
            _timerCacheRoutes.Stop();
            _countRoutesCached += routeIds.Count;
        }

        private string GetRouteName(string routeId)
        {
            if (_routeNameCache == null)
            {
                return "";
            }
            return _routeNameCache.Get(routeId);
        }

        private void ProcessEvents(IList<IEventRelocator> relocators, ITrackCancel trackCancel = null)
        {
            if (relocators.IsEmpty())
            {
                return;
            }

            IList<string> routeIds = relocators.SelectMany(reloc => reloc.AffectedRouteIds()).Where(routeId => !String.IsNullOrEmpty(routeId)).Distinct().ToList();
            if (routeIds.IsEmpty())
            {
                return;
            }
            DateTime? minFromDate = _editLogs.Where(edit => edit != null).Select(edit => edit.FromDate).MinFromDate();
            DateTime? maxToDate = _editLogs.Where(edit => edit != null).Select(edit => edit.ToDate).MaxToDate();

            _timerOpenTable.Start();
            ITable eventTable = OpenEventTable();
            _timerOpenTable.Stop();

            if (trackCancel != null && !trackCancel.Continue())
            {
                return;
            }

            using (ComReleaser releaser = new ComReleaser())
            {
                IRow row = null;
                ICursor cursor = null;

                if (relocators.Any(e => e.RequiresCollectingStatistics()))
                {
                    cursor = QueryEventTable(eventTable, routeIds, minFromDate, maxToDate, readOnly: true);
                    releaser.ManageLifetime(cursor);

                    _timerGetRow.Start();
                    while ((row = cursor.NextRow()) != null)
                    {
                        EventRecord eventRecord = null;
                        try
                        {
                            eventRecord = Wrap(row);
                            _timerGetRow.Stop();

                            if (eventRecord != null)
                            {
                                Relocate(eventRecord, relocators, readOnly: true);
                            }
                        }
                        catch (Exception ex)
                        {
                            String msg = "Unable to relocate event " + RelocationUtils.EventRecordToString(eventRecord) + ".  " + ex.Message;
                            Logger.ErrorException(msg, ex);
                            throw;
                        }
                    }
                }

                _timerOpenCursor.Start();
                cursor = QueryEventTable(eventTable, routeIds, minFromDate, maxToDate, readOnly: false);
                releaser.ManageLifetime(cursor);
                _timerOpenCursor.Stop();

                if (trackCancel != null && !trackCancel.Continue())
                {
                    return;
                }

                try
                {
                    _timerGetRow.Start();
                    while ((row = cursor.NextRow()) != null)
                    {
                        try
                        {
                            if (_insertedOids != null && row.HasOID && _insertedOids.Contains(row.OID))
                            {
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.ErrorException("Unable to check if queried event has been previously processed.", e);
                        }

                        _countRecordsQueried++;
                        EventRecord eventRecord = null;

                        try
                        {
                            eventRecord = Wrap(row);
                            _timerGetRow.Stop();

                            if (eventRecord != null)
                            {
                                EventRecord originalRecord = Wrap(row);

                                _timerApplyBehavior.Start();
                                IList<EventRecord> newRecords = Relocate(eventRecord, relocators);
                                _timerApplyBehavior.Stop();

                                foreach (EventRecord newRecord in newRecords)
                                {
                                    if (!IsDuplicateEvent(newRecord, originalRecord))
                                    {
                                        Store(newRecord, eventTable, releaser);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            String msg = "Unable to relocate event " + RelocationUtils.EventRecordToString(eventRecord) + ".  " + ex.Message;
                            Logger.ErrorException(msg, ex);
                            throw;
                        }

                        if (trackCancel != null && !trackCancel.Continue())
                        {
                            return;
                        }

                        _timerGetRow.Start();
                    }
                    _timerGetRow.Stop();
                }
                finally
                {
                    _timerInsert.Start();
                    CloseInsertCursor();
                    _timerInsert.Stop();
                }
            }
        }

        private bool IsDuplicateEvent(EventRecord record, EventRecord originalRecord)
        {
            if (record.OID == -1)
            {
                return ((record.FromDate == originalRecord.FromDate && record.ToDate == originalRecord.ToDate)
                    && (record.FromMeasure == originalRecord.FromMeasure && record.ToMeasure == originalRecord.ToMeasure)
                    && record.EventId == originalRecord.EventId);
            }
            return false;
        }

        private IEventRelocator AsRelocator(EditLog edit)
        {
            const int minSupportedSchemaVersion = 2;

            if (edit == null || String.IsNullOrEmpty(edit.RouteId) || edit.RouteEditModel == null || edit.RouteEditModel.RouteEditActivity == null
                || edit.RouteEditModel.GetSchemaVersion() < minSupportedSchemaVersion)
            {
                return null;
            }

            EventBehaviorType behavior = FindEventBehavior(edit.ActivityType);
            EventBehaviorType calibrateBehavior = FindEventBehavior(ActivityTypes.CalibrateRoute);

            switch (edit.ActivityType)
            {
                case ActivityTypes.CalibrateRoute:
                    return new CalibrateRouteRelocator(_context, edit, behavior);

                case ActivityTypes.ExtendRoute:
                    return new ExtendRouteRelocator(_context, _network, edit, behavior, calibrateBehavior);

                case ActivityTypes.RetireRoute:
                    return new RetireRouteRelocator(_context, edit, behavior, calibrateBehavior);

                case ActivityTypes.ReverseRoute:
                    return new ReverseRouteRelocator(_context, edit, behavior, calibrateBehavior);

                case ActivityTypes.RealignRoute:
                    if (edit.RouteEditModel.RouteEditActivity is RealignOverlapRouteInfo)
                    {
                        EventBehaviorType realignOverlapBehavior = FindEventBehavior(ActivityTypes.RealignOverlap);
                        return new RealignOverlapRouteRelocator(_context, _network, edit, realignOverlapBehavior, behavior, calibrateBehavior);
                    }
                    else
                    {
                        return new RealignRouteRelocator(_context, _network, edit, behavior, calibrateBehavior);
                    }

                case ActivityTypes.RealignOverlap:
                    EventBehaviorType realignBehavior = FindEventBehavior(ActivityTypes.RealignRoute);
                    return new RealignOverlapRouteRelocator(_context, _network, edit, behavior, realignBehavior, calibrateBehavior);

                case ActivityTypes.ReassignRoute:
                    return new ReassignRouteRelocator(_context, edit, behavior, calibrateBehavior);

                case ActivityTypes.CartoRealignRoute:
                    DomainManager domainManager = new DomainManager(_lrs.FeatureWorkspace as IWorkspaceDomains);
                    List<CodedValue> referentMethodValues = domainManager.GetCodedValueDomain("dReferentMethod");
                    return new CartoRealignRouteRelocator(_context, edit, behavior, _eventInfo, _lrs, _network, referentMethodValues);

                default:
                    return null;
            }
        }

        private EventBehaviorType FindEventBehavior(ActivityTypes activityType)
        {
            List<EventBehavior> behaviors;
            if (_eventBehaviors.TryGetValue(_eventInfo.EventId, out behaviors))
            {
                EventBehavior behavior = behaviors.FirstOrDefault(eb => eb.ActivityType == activityType);
                if (behavior != null)
                {
                    return behavior.BehaviorType;
                }
            }
            if (activityType == ActivityTypes.CartoRealignRoute)
            {
                return _eventInfo.StoreReferentLocationWithEventRecords ? EventBehaviorType.HonorReferentLocation : EventBehaviorType.HonorRouteMeasure;
            }
            return EventBehaviorType.EventMeasureChanges;
        }

        private static IList<IEventRelocator> MergeRelatedRelocators(IList<IEventRelocator> relocators)
        {
            IList<IEventRelocator> mergedRelocators = new List<IEventRelocator>();
            IEventRelocator lastRelocator = null;
            foreach (IEventRelocator relocator in relocators)
            {
                if (lastRelocator == null
                    || !(lastRelocator is IMergableRelocator)
                    || !(relocator is IMergableRelocator)
                    || !((IMergableRelocator)lastRelocator).TryMerge((IMergableRelocator)relocator))
                {
                    mergedRelocators.Add(relocator);
                    lastRelocator = relocator;
                }
            }
            return mergedRelocators;
        }

        private static void SetCartoRealignEditFlag(IList<IEventRelocator> relocators)
        {
            IEventRelocator last = null;

            foreach (IEventRelocator relocator in relocators)
            {
                if (last != null)
                {
                    CalibrateRouteRelocator crr = null;
                    IEventRelocator otherRelocator = null;

                    if (last is CalibrateRouteRelocator)
                    {
                        crr = last as CalibrateRouteRelocator;
                        otherRelocator = relocator;
                    }
                    else if (relocator is CalibrateRouteRelocator)
                    {
                        crr = relocator as CalibrateRouteRelocator;
                        otherRelocator = last;
                    }

                    if (crr != null)
                    {
                        crr.SetCartoRealignEditFlag(otherRelocator);
                    }
                }

                last = relocator;
            }
        }

        private ITable OpenEventTable()
        {
            ITable eventTable = null;

            try
            {
                eventTable = _eventInfo.GetExternalTable(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Unable to open the event table for '" + _eventInfo.Name + "'.", ex);
                throw;
            }

            if (eventTable == null)
            {
                Logger.Error("Unable to open the event table for '" + _eventInfo.Name + "'.");
                throw new Exception(String.Format(Resources.CannotOpenEventDataset, _eventInfo.Name));
            }
            return eventTable;
        }

        private ICursor QueryEventTable(ITable table, IList<string> routeIds, DateTime? minFromDate, DateTime? maxToDate, bool readOnly = false)
        {
            IFields fields = table.Fields;
            FindFieldIndices(fields);
            _countTableFields = fields.FieldCount;

            IQueryFilter qf = new QueryFilterClass();

            if (routeIds.Count <= 1000)
            {
                bool quoteValues = fields.IsStringFieldType(_routeIdField.Name);
                qf.AppendWhereClause(QueryExtensionMethods.BuildSqlInClause(routeIds, _routeIdField.Name, quoteValues));
            }

            DBMSType dbmsType = table.GetWorkspace().GetDBMSType();

            if (minFromDate != null && _toDateField.Index > -1)
            {
                qf.AppendWhereClause(_toDateField.Name + " is null or " + _toDateField.Name + ">" + minFromDate.Value.FormatDateTime(dbmsType));
            }

            if (maxToDate != null && _fromDateField.Index > -1)
            {
                qf.AppendWhereClause(_fromDateField.Name + " is null or " + _fromDateField.Name + "<" + maxToDate.Value.FormatDateTime(dbmsType));
            }

            if (_eventInfo.StoreReferentLocationWithEventRecords)
            {
                string orderCols = string.Empty;

                if (_fromReferentMethodField.Index > -1)
                {
                    orderCols = _eventInfo.FromReferentMethodFieldName;
                }
                if (_toReferentMethodField.Index > -1 && _toReferentMethodField.Index != _fromReferentMethodField.Index)
                {
                    if (!string.IsNullOrEmpty(orderCols))
                    {
                        orderCols += ",";
                    }

                    orderCols += _eventInfo.ToReferentMethodFieldName;
                }

                qf.AddOrderByClause(table, orderCols);
            }

            bool useEventWrite = _exporter != null || !_eventInfo.IsLocal;
            if (useEventWrite)
            {
                qf.SubFields = FieldInfo.GetPresentFields(
                    _eventIdField, _routeIdField, _fromDateField, _toDateField, _fromMeasureField, _toMeasureField,
                    _fromReferentMethodField, _fromReferentLocationField, _fromReferentOffsetField,
                    _toReferentMethodField, _toReferentLocationField, _toReferentOffsetField);

                if (table.HasOID)
                {
                    qf.AddFields(table.OIDFieldName);
                }
            }

            Logger.Debug("Querying events for event relocation: " + qf.WhereClause);

            if (useEventWrite)
            {
                return table.Search(qf, true);
            }
            return table.Search(qf, readOnly);
        }

        private void FindFieldIndices(IFields fields)
        {
            _eventIdField = new FieldInfo(_eventInfo.EventIdFieldName, fields);
            _routeIdField = new FieldInfo(_eventInfo.RouteIdFieldName, fields);
            _routeNameField = new FieldInfo(_eventInfo.RouteNameFieldName, fields);
            _fromDateField = new FieldInfo(_eventInfo.FromDateFieldName, fields);
            _toDateField = new FieldInfo(_eventInfo.ToDateFieldName, fields);
            _fromMeasureField = new FieldInfo(_eventInfo.FromMeasureFieldName, fields);
            _toMeasureField = new FieldInfo(_eventInfo.ToMeasureFieldName, fields);
            _locErrorField = new FieldInfo(_eventInfo.LocErrorFieldName, fields);
            _fromReferentMethodField = new FieldInfo(_eventInfo.FromReferentMethodFieldName, fields);
            _toReferentMethodField = new FieldInfo(_eventInfo.ToReferentMethodFieldName, fields);
            _fromReferentLocationField = new FieldInfo(_eventInfo.FromReferentLocationFieldName, fields);
            _toReferentLocationField = new FieldInfo(_eventInfo.ToReferentLocationFieldName, fields);
            _fromReferentOffsetField = new FieldInfo(_eventInfo.FromReferentOffsetFieldName, fields);
            _toReferentOffsetField = new FieldInfo(_eventInfo.ToReferentOffsetFieldName, fields);
        }

        private bool IsGeometryReversed(double fromM, double toM, IPolyline geom)
        {
            if (geom.IsNullOrEmpty())
            {
                return false;
            }

            double geomFM = geom.FromPoint.M;
            double geomTM = geom.ToPoint.M;
            if (geomFM.IsNaNOrInfinity() || geomTM.IsNaNOrInfinity())
            {
                return false;
            }

            bool geomMIncreasing = geomFM < geomTM;
            bool measureIncreasing = fromM < toM;
            return geomMIncreasing != measureIncreasing;
        }

        private EventRecord Wrap(IRow eventRow)
        {
            string routeId = eventRow.GetValue(_routeIdField).ToNullableString();
            double fromM = eventRow.GetValue(_fromMeasureField).ToDouble();
            double toM = eventRow.GetValue(_toMeasureField).ToDouble();

            if (String.IsNullOrEmpty(routeId) || fromM.IsNaNOrInfinity() || (!_eventInfo.IsPointEvent && toM.IsNaNOrInfinity()))
            {
                return null;
            }

            bool isGeometryReversed = false;
            if (_eventInfo.IsLocal && !_eventInfo.IsPointEvent && eventRow is IFeature)
            {
                IPolyline shape = ((IFeature)eventRow).Shape as IPolyline;
                isGeometryReversed = IsGeometryReversed(fromM, toM, shape);
            }

            bool measuresReordered = false;
            if (!_eventInfo.IsPointEvent)
            {
                measuresReordered = RelocationUtils.OrderMeasures(ref fromM, ref toM);
            }

            DateTime? fromDate = eventRow.GetValue(_fromDateField).ToNullableDateTime();
            DateTime? toDate = eventRow.GetValue(_toDateField).ToNullableDateTime();
            if (fromDate.HasValue && toDate.HasValue && fromDate.Value > toDate.Value)
            {
                var dt = fromDate;
                fromDate = toDate;
                toDate = dt;
            }

            EventRecord eventRecord = new EventRecord(_recordContext, _eventInfo.IsLocal ? eventRow : null);
            eventRecord.IsPointEvent = _eventInfo.IsPointEvent;
            eventRecord.IsOriginalGeometryReversed = isGeometryReversed;
            eventRecord.AreOriginalMeasuresSwapped = measuresReordered;
            eventRecord.EventId = eventRow.GetValue(_eventIdField).ToNullableString();
            eventRecord.RouteId = eventRecord.OriginalRouteId = routeId;
            eventRecord.FromDate = eventRecord.OriginalFromDate = fromDate;
            eventRecord.ToDate = eventRecord.OriginalToDate = toDate;
            eventRecord.FromMeasure = eventRecord.OriginalFromMeasure = fromM;
            if (!_eventInfo.IsPointEvent)
            {
                eventRecord.ToMeasure = eventRecord.OriginalToMeasure = toM;
            }

            if (_eventInfo.StoreReferentLocationWithEventRecords)
            {
                eventRecord.FromReferentMethod = eventRow.GetValue(_fromReferentMethodField).ToNullableInt();
                eventRecord.FromReferentLocation = eventRow.GetValue(_fromReferentLocationField).ToNullableString();
                eventRecord.FromReferentOffset = eventRow.GetValue(_fromReferentOffsetField).ToNullableString();

                if (!_eventInfo.IsPointEvent)
                {
                    eventRecord.ToReferentMethod = eventRow.GetValue(_toReferentMethodField).ToNullableInt();
                    eventRecord.ToReferentLocation = eventRow.GetValue(_toReferentLocationField).ToNullableString();
                    eventRecord.ToReferentOffset = eventRow.GetValue(_toReferentOffsetField).ToNullableString();

                    if (measuresReordered)
                    {
                        RelocationUtils.SwapReferents(eventRecord);
                    }
                }
            }

            return eventRecord;
        }

        private IList<EventRecord> Relocate(EventRecord originalRecord, IList<IEventRelocator> relocators, bool readOnly = false)
        {
            List<EventRecord> records = new List<EventRecord>(capacity: 2) { originalRecord };

            foreach (IEventRelocator relocator in relocators)
            {
                foreach (EventRecord record in records)
                {
                    RelocationUtils.OrderMeasures(record);

                    if (relocator.AppliesTo(record))
                    {
                        IEnumerable<NetworkRoute> networkRouteHistory = null;
                        if (relocator is CartoRealignRouteRelocator)
                        {
                            networkRouteHistory = _routeCache.Get(record.RouteId);
                        }

                        if (readOnly)
                        {
                            relocator.CollectStatistics(record);
                        }
                        else
                        {
                            relocator.Apply(record, networkRouteHistory);
                        }
                    }
                }

                if (!readOnly)
                {
                    IList<EventRecord> updates = _recordContext.PurgeNewRecords();
                    if (!updates.IsEmpty())
                    {
                        records.AddRange(updates);
                    }
                }
            }

            return records;
        }

        private void Store(EventRecord record, ITable localEventTable, ComReleaser releaser)
        {
            RelocationUtils.OrderMeasures(record);

            if (_exporter != null)
            {
                if (record.IsModified() || (record.NeedsShapeUpdate && _exporter.IncludeEventShape))
                {
                    _timerExport.Start();
                    if (_exporter.IncludeEventShape)
                    {
                        GenerateEventShape(record);
                    }
                    _exporter.AddRecord(record);
                    _timerExport.Stop();
                    _countRecordsExported++;
                }
            }
            else if (_eventInfo.IsLocal)
            {
                if (record.OID == -1 || record.BackingRow == null)
                {
                    InsertInternalEvent(record, localEventTable, releaser);
                }
                else
                {
                    UpdateInternalEvent(record);
                }
            }
        }

        private void InsertInternalEvent(EventRecord record, ITable localEventTable, ComReleaser releaser)
        {
            _timerInsert.Start();
            ICursor cursor = GetInsertCursor(localEventTable, releaser);
            IRowBuffer newRow = localEventTable.CreateRowBuffer();

            IRow originalRow = record.BackingRow;
            if (originalRow != null)
            {
                for (int fieldIndex = 0, size = originalRow.Fields.FieldCount; fieldIndex < size; fieldIndex++)
                {
                    if (_editableFields[fieldIndex])
                    {
                        object fieldValue = originalRow.get_Value(fieldIndex);
                        if (_nullableFields[fieldIndex] || !fieldValue.IsNullOrDBNull())
                        {
                            newRow.set_Value(fieldIndex, fieldValue);
                        }
                    }
                }
            }
            SetEventRowValues(record, newRow);

            object insertOid = cursor.InsertRow(newRow);
            try
            {
                if (_insertedOids == null)
                {
                    _insertedOids = new HashSet<int>();
                }
                if (insertOid is int)
                {
                    _insertedOids.Add((int)insertOid);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Unable to track the ObjectID of a new event record.", e);
            }

            _timerInsert.Stop();
            _countRecordsInserted++;
        }

        private void UpdateInternalEvent(EventRecord record)
        {
            if (record.IsModified() || record.NeedsShapeUpdate)
            {
                _timerUpdate.Start();
                IRow row = record.BackingRow;
                SetEventRowValues(record, row);
                row.Store();
                _timerUpdate.Stop();
                _countRecordsUpdated++;
            }
        }

        private void SetEventRowValues(EventRecord record, IRowBuffer row)
        {
            row.SetValue(_routeIdField, record.RouteId);
            row.SetValue(_fromDateField, record.FromDate);
            row.SetValue(_toDateField, record.ToDate);
            row.SetValue(_fromMeasureField, record.FromMeasure.Round(_network.MeasuresDisplayPrecision));
            if (!_eventInfo.IsPointEvent)
            {
                row.SetValue(_toMeasureField, record.ToMeasure.Round(_network.MeasuresDisplayPrecision));
            }

            if (_eventInfo.SupportsRouteName)
            {
                row.SetValue(_routeNameField, GetRouteName(record.RouteId));
            }

            if (_eventInfo.StoreReferentLocationWithEventRecords)
            {
                row.SetValue(_fromReferentMethodField, record.FromReferentMethod);
                row.SetValue(_fromReferentLocationField, record.FromReferentLocation);
                row.SetValue(_fromReferentOffsetField, record.FromReferentOffset);

                if (!_eventInfo.IsPointEvent)
                {
                    row.SetValue(_toReferentMethodField, record.ToReferentMethod);
                    row.SetValue(_toReferentLocationField, record.ToReferentLocation);
                    row.SetValue(_toReferentOffsetField, record.ToReferentOffset);
                }
            }

            if (_eventInfo.IsFeaturized)
            {
                GenerateEventShape(record);
                string locError = Properties.Resources.ResourceManager.GetString(record.LocError.ToString());
                row.SetValue(_locErrorField, locError);

                IFeature feature = row as IFeature;
                if (feature != null)
                {
                    feature.Shape = record.Shape;
                }
                else if (row is IFeatureBuffer)
                {
                    ((IFeatureBuffer)row).Shape = record.Shape;
                }
            }
        }

        private ICursor GetInsertCursor(ITable table, ComReleaser releaser)
        {
            if (_insertCursor == null)
            {
                _insertCursor = table.Insert(true);
                releaser.ManageLifetime(_insertCursor);
                IFields fields = table.Fields;
                int fieldCount = fields.FieldCount;
                _editableFields = new BitArray(fieldCount);
                _nullableFields = new BitArray(fieldCount);
                for (int i = 0; i < fieldCount; i++)
                {
                    IField field = fields.get_Field(i);
                    _editableFields[i] = field.Editable;
                    _nullableFields[i] = field.IsNullable;
                }
            }
            return _insertCursor;
        }

        private void CloseInsertCursor()
        {
            if (_insertCursor != null)
            {
                _insertCursor.Flush();
                _insertCursor = null;
            }
            _insertedOids = null;
        }

        private void GenerateEventShape(EventRecord record)
        {
            IGeometry geom = null;
            LocatingError locError;

            if (String.IsNullOrEmpty(record.RouteId))
            {
                locError = LocatingError.LOCATING_E_INVALIDRID;
            }
            else if (record.FromMeasure.IsNaNOrInfinity() || (!record.IsPointEvent && record.ToMeasure.IsNaNOrInfinity()))
            {
                locError = LocatingError.LOCATING_E_INVALIDMEASURE;
            }
            else if (!record.IsPointEvent && GenericUtils.IsWithinTolerance(record.FromMeasure, record.ToMeasure, _mTolerance))
            {
                locError = LocatingError.LOCATING_E_NULL_EXTENT;
            }
            else
            {
                NetworkRoute routeGeneration = _routeCache.Get(record.RouteId).FirstOrDefault(route => GenericUtils.TimeSpansOverlap(route.FromDate, route.ToDate, record.FromDate, record.ToDate));
                IPolyline routeShape = routeGeneration.IfNotNull(route => route.Shape as IPolyline);

                if (routeGeneration == null)
                {
                    locError = LocatingError.LOCATING_E_CANT_FIND_ROUTE;
                }
                else if (routeShape.IsNullOrEmpty())
                {
                    locError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                }
                else if (!routeShape.IsMAware())
                {
                    locError = LocatingError.LOCATING_E_ROUTE_NOT_MAWARE;
                }
                else
                {
                    locError = LocatingError.LOCATING_OK;
                    if (record.IsPointEvent)
                    {
                        geom = routeShape.GetFirstPointAtM(record.FromMeasure);
                        if (geom == null)
                        {
                            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
                        }
                    }
                    else
                    {
                        geom = routeShape.GetSubcurveBetweenMsWithLocError(record.FromMeasure, record.ToMeasure, _mTolerance, out locError);
                    }
                }
            }

            if (!record.IsPointEvent && !geom.IsNullOrEmpty() && geom is ITopologicalOperator)
            {
                try
                {
                    ((ITopologicalOperator)geom).Simplify();

                    if (geom.IsEmpty)
                    {
                        geom = null;
                        locError = LocatingError.LOCATING_E_NULL_EXTENT;
                    }
                }
                catch (Exception e)
                {
                    Logger.WarnException("Error while simplifying event polyline geometry.", e);
                    geom = null;
                    locError = LocatingError.LOCATING_E_NULL_EXTENT;
                }
            }

            if (!record.IsPointEvent && record.IsOriginalGeometryReversed && !geom.IsNullOrEmpty() && geom is IPolyline)
            {
                // Ensure that the shape orientation is in the same direction as the original shape when relocation does not produce a point event.
                try
                {
                    ((IPolyline)geom).ReverseOrientation();
                }
                catch (Exception e)
                {
                    Logger.WarnException("Error while reversing event geometry direction.", e);
                }
            }

            record.Shape = geom;
            if (record.NeedsLocErrorUpdate)
            {
                record.LocError = locError;
            }
        }

        private void ResetStatistics()
        {
            _countTableFields = 0;
            _countRoutesCached = 0;
            _countRecordsQueried = 0;
            _countRecordsUpdated = 0;
            _countRecordsInserted = 0;
            _countRecordsExported = 0;
            _timerAll.Reset();
            _timerCacheRoutes.Reset();
            _timerOpenTable.Reset();
            _timerOpenCursor.Reset();
            _timerGetRow.Reset();
            _timerApplyBehavior.Reset();
            _timerUpdate.Reset();
            _timerInsert.Reset();
            _timerExport.Reset();
        }

        private void PrintStatistics()
        {
            Logger.Info("Event relocation statistics: " + String.Join(",",
                new[] { "event name", "# table fields", "# routes cached", "# events queried", "# events updated", "# events inserted", "# events exported",
                        "cache routes", "open table", "open cursor", "get rows", "apply behavior", "update", "insert", "export", "total time" }));

            Logger.Info(String.Join(",", new object[]
            { _eventInfo.Name, _countTableFields, _countRoutesCached, _countRecordsQueried, _countRecordsUpdated, _countRecordsInserted, _countRecordsExported,
              _timerCacheRoutes.ElapsedMilliseconds, _timerOpenTable.ElapsedMilliseconds, _timerOpenCursor.ElapsedMilliseconds, _timerGetRow.ElapsedMilliseconds,
              _timerApplyBehavior.ElapsedMilliseconds, _timerUpdate.ElapsedMilliseconds, _timerInsert.ElapsedMilliseconds, _timerExport.ElapsedMilliseconds,
              _timerAll.ElapsedMilliseconds }.Select(obj => obj.ToString()).ToArray()));
        }
    }
}
