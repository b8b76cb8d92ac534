/*
 * Recomputes event measures on a route whose shape was cartographically realigned. For each event
 * record on the edited route, Apply keeps the route versions whose dates overlap the record's and
 * checks whether the event touches a realigned portion. If it does, Apply marks the shape for
 * update and, when referent locations are honored and stored, resolves each stored referent method
 * code to a kind of referent. A matching handler then turns the stored referent location and
 * offset into a new from or to measure, or records a locating error. Opened feature classes and
 * self-intersection results are cached in fields and reused across every record this instance
 * processes.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;
namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    /// <summary>
    /// Created per edit and event table; Apply may be called many times with records of that event
    /// table, so the per-instance caches below persist across records.
    /// </summary>
    internal class CartoRealignRouteRelocator : IEventRelocator
    {
        /// <summary>
        /// Shared class logger; exceptions from opening feature classes, from range checks and from
        /// lookups are logged here rather than propagated.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Kinds of referent a stored referent method code can resolve to; Unknown means the code
        /// could not be matched, and that side of the event is then left unchanged.
        /// </summary>
        private enum ReferentMethod
        {
            XY, Length, StartingStationAndOffset, IntersectionOffset, EventOffset, StationEventOffset, NetworkOffset, FeatureClassOffset, Unknown
        }

        /// <summary>
        /// Supplies the measure tolerance used when comparing event measures with realigned
        /// portions.
        /// </summary>
        private EventRelocationContext _eventRelocationContext;
        private EditLog _edit;
        /// <summary>
        /// Holds only HonorReferentLocation or HonorRouteMeasure once the constructor has run.
        /// </summary>
        private EventBehaviorType _cartoRealignBehavior;
        private EventTable _eventInfo;
        /// <summary>
        /// Stays null when the edit activity is not a cartographic realignment, which makes
        /// RequiresProcessing false.
        /// </summary>
        private CartoRealignRouteInfo _cartoRealignRouteInfo;
        /// <summary>
        /// Coded values of the referent method domain; codes stored on records are matched against
        /// their values, and their names identify referent tables.
        /// </summary>
        private List<CodedValue> _referentMethodDomain;
        private Lrs _parentLrs;
        private Network _parentNetwork;

        /// <summary>
        /// Caches of opened feature classes, one list per referent kind, searched by local table
        /// name before anything is opened again.
        /// </summary>
        private List<IFeatureClass> _intersectionFCs;
        private List<IFeatureClass> _eventFCs;
        private List<IFeatureClass> _networkFCs;
        private List<IFeatureClass> _pointFCs;

        /// <summary>
        /// Caches self-intersection results by route ObjectId so each route shape is only tested
        /// once per instance.
        /// </summary>
        private IDictionary<int, bool> _isSelfIntersectingRoute = new Dictionary<int, bool>();

        /// <summary>
        /// Stores the collaborators and resolves the behavior; any value other than the two honored
        /// behaviors falls back to the event table's StoreReferentLocationWithEventRecords flag.
        /// </summary>
        public CartoRealignRouteRelocator(EventRelocationContext context, EditLog edit, EventBehaviorType cartoRealignBehavior, EventTable eventInfo, Lrs lrs, Network network, List<CodedValue> referentMethodDomain)
        {
            _eventRelocationContext = context;
            _edit = edit;
            _cartoRealignBehavior = cartoRealignBehavior;
            _eventInfo = eventInfo;
            if (_cartoRealignBehavior != EventBehaviorType.HonorReferentLocation
                && _cartoRealignBehavior != EventBehaviorType.HonorRouteMeasure)
            {
                //If the user does not have an explicit behavior specified in options, set it equal to the route event's
                // StoreReferentLocationWithEventRecords setting
                if (eventInfo.StoreReferentLocationWithEventRecords)
                {
                    _cartoRealignBehavior = EventBehaviorType.HonorReferentLocation;
                }
                else
                {
                    _cartoRealignBehavior = EventBehaviorType.HonorRouteMeasure;
                }
            }
            // The as cast yields null for any other kind of route edit activity.
            _cartoRealignRouteInfo = edit.RouteEditModel.RouteEditActivity as CartoRealignRouteInfo;
            _referentMethodDomain = referentMethodDomain;

            _parentLrs = lrs;
            _parentNetwork = network;
            _intersectionFCs = new List<IFeatureClass>();
            _eventFCs = new List<IFeatureClass>();
            _networkFCs = new List<IFeatureClass>();
            _pointFCs = new List<IFeatureClass>();
        }

        /// <summary>
        /// Empties the feature class caches when the instance is finalized.
        /// </summary>
        ~CartoRealignRouteRelocator()
        {
            if (_intersectionFCs != null)
                _intersectionFCs.Clear();
            if (_eventFCs != null)
                _eventFCs.Clear();
            if (_networkFCs != null)
                _networkFCs.Clear();
            if (_pointFCs != null)
                _pointFCs.Clear();
        }

        #region IEventRelocator Members
        /// <summary>
        /// Work is needed only for local, featurized event tables and only when the realignment
        /// actually modified at least one roadway id.
        /// </summary>
        public bool RequiresProcessing()
        {
            return (_eventInfo.IsLocal && _eventInfo.IsFeaturized && _cartoRealignRouteInfo != null
                && !_cartoRealignRouteInfo.ModifiedRoadwayIds.IsEmpty());
        }

        /// <summary>
        /// This relocator gathers no statistics, so CollectStatistics is a no-op.
        /// </summary>
        public bool RequiresCollectingStatistics()
        {
            return false;
        }

        /// <summary>
        /// Only the single route named by the edit is affected.
        /// </summary>
        public IList<string> AffectedRouteIds()
        {
            return new List<string> { _edit.RouteId };
        }

        /// <summary>
        /// Matches records by route id only; dates are checked later in Apply against the route
        /// versions.
        /// </summary>
        public bool AppliesTo(EventRecord record)
        {
            return record.RouteId == _edit.RouteId;
        }

        public void CollectStatistics(EventRecord evt)
        {
            return;
        }

        /// <summary>
        /// Order matters: the from side is recomputed before the to side, and a Length referent on
        /// the to side adds its offset to the already relocated FromMeasure.
        /// </summary>
        public void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null)
        {
            // Keeps only route versions whose date span overlaps the record's, so measures are
            // read from a geometry valid for that event.
            var routes = routeFeatures.Where(route => route.FromDate.TimeSpansOverlap(route.ToDate, record.FromDate, record.ToDate)).ToList();
            // Events entirely outside the realigned portions keep their measures and shapes.
            if (!isEventInRealignRange(record, routes))
                return;
            // Every event in range gets its shape rebuilt, even when its measures are left as
            // stored.
            record.NeedsShapeUpdate = true;
            // Measures are recomputed only when the behavior honors referent locations, the table
            // stores them and a referent domain exists; otherwise the route measure is kept.
            if ((_cartoRealignBehavior != EventBehaviorType.HonorReferentLocation)
                || (!_eventInfo.StoreReferentLocationWithEventRecords)
                || _referentMethodDomain.IsEmpty())
                return;

            Network fromReferentNetwork = null;
            EventTable fromReferentEventTable = null;
            IntersectionClass fromReferentIntersectionClass = null;
            CodedValue fromReferentMethodDomain = null;
            Network toReferentNetwork = null;
            EventTable toReferentEventTable = null;
            IntersectionClass toReferentIntersectionClass = null;
            CodedValue toReferentMethodDomain = null;

            // A point event needs a from referent method; a line event needs at least one of from
            // and to.
            if ((record.IsPointEvent && (!record.FromReferentMethod.HasValue))
                || ((!record.IsPointEvent) && (!record.FromReferentMethod.HasValue) && (!record.ToReferentMethod.HasValue)))
                return;
            // A missing code on one side yields Unknown for that side; a point event never
            // resolves a to referent.
            ReferentMethod fromReferentMethod = (!record.FromReferentMethod.HasValue) ? ReferentMethod.Unknown :
                parseReferentMethod(record.FromReferentMethod.Value, out fromReferentNetwork, out fromReferentEventTable, out fromReferentIntersectionClass, out fromReferentMethodDomain);
            ReferentMethod toReferentMethod = (record.IsPointEvent || !record.ToReferentMethod.HasValue) ? ReferentMethod.Unknown :
                parseReferentMethod(record.ToReferentMethod.Value, out toReferentNetwork, out toReferentEventTable, out toReferentIntersectionClass, out toReferentMethodDomain);
            // When neither side can be resolved, the record gets an invalid-referent-method error
            // and no measure changes.
            if ((fromReferentMethod == ReferentMethod.Unknown) && (toReferentMethod == ReferentMethod.Unknown))
            {
                record.LocError = LocatingError.LOCATING_E_INVALID_REFERENT_METHOD;
                record.NeedsLocErrorUpdate = false;
                return;
            }
            // Referent kinds that do not name their own network or event table use the parent
            // network and this event table.
            if (null == fromReferentNetwork)
                fromReferentNetwork = _parentNetwork;
            if (null == toReferentNetwork)
                toReferentNetwork = _parentNetwork;
            if (null == fromReferentEventTable)
                fromReferentEventTable = _eventInfo;
            if (null == toReferentEventTable)
                toReferentEventTable = _eventInfo;

            // Each handler returns either a new measure or the current one after setting a
            // locating error; the Relocated flag is only raised when the referent network updates
            // route length during realignment.
            switch (fromReferentMethod)
            {
                case ReferentMethod.XY:
                    record.FromMeasure = handleXYReferent(record, true, routes, fromReferentNetwork);
                    if (fromReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.FromMeasureRelocated = true;
                    break;

                case ReferentMethod.StartingStationAndOffset:
                    record.FromMeasure = handleStationingReferent(record, true, routes, fromReferentNetwork);
                    if (fromReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.FromMeasureRelocated = true;
                    break;

                case ReferentMethod.IntersectionOffset:
                    record.FromMeasure = handleIntersectionOffsetReferent(record, true, routes, fromReferentIntersectionClass, fromReferentNetwork);
                    if (fromReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.FromMeasureRelocated = true;
                    break;

                // Event and station-event referents share one handler because both read the
                // referent event's from measure.
                case ReferentMethod.EventOffset:
                case ReferentMethod.StationEventOffset:
                    record.FromMeasure = handleEventOffsetReferent(record, true, fromReferentEventTable, fromReferentNetwork);
                    if (fromReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.FromMeasureRelocated = true;
                    break;

                case ReferentMethod.NetworkOffset:
                    record.FromMeasure = handleNetworkOffsetReferent(record, true, routes, fromReferentNetwork);
                    if (fromReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.FromMeasureRelocated = true;
                    break;

                case ReferentMethod.FeatureClassOffset:
                    // Feature class referents carry the point feature class name in the matched
                    // coded value's Name.
                    record.FromMeasure = handleFeatureClassOffsetReferent(record, true, routes, fromReferentNetwork, fromReferentMethodDomain.Name);
                    if (fromReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.FromMeasureRelocated = true;
                    break;

                case ReferentMethod.Unknown:
                    break;

                default:
                    break;
            }

            // The to side supports Length in addition to the from side's kinds; Length is only
            // meaningful relative to the from measure.
            switch (toReferentMethod)
            {
                case ReferentMethod.XY:
                    record.ToMeasure = handleXYReferent(record, false, routes, toReferentNetwork);
                    if (toReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.ToMeasureRelocated = true;
                    break;

                case ReferentMethod.StartingStationAndOffset:
                    record.ToMeasure = handleStationingReferent(record, false, routes, toReferentNetwork);
                    if (toReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.ToMeasureRelocated = true;
                    break;

                case ReferentMethod.Length:
                    record.ToMeasure = handleLengthReferent(record, routes, toReferentNetwork);
                    if (toReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.ToMeasureRelocated = true;
                    break;

                case ReferentMethod.IntersectionOffset:
                    record.ToMeasure = handleIntersectionOffsetReferent(record, false, routes, toReferentIntersectionClass, toReferentNetwork);
                    if (toReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.ToMeasureRelocated = true;
                    break;

                case ReferentMethod.EventOffset:
                case ReferentMethod.StationEventOffset:
                    record.ToMeasure = handleEventOffsetReferent(record, false, toReferentEventTable, toReferentNetwork);
                    if (toReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.ToMeasureRelocated = true;
                    break;

                case ReferentMethod.NetworkOffset:
                    record.ToMeasure = handleNetworkOffsetReferent(record, false, routes, toReferentNetwork);
                    if (toReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.ToMeasureRelocated = true;
                    break;

                case ReferentMethod.FeatureClassOffset:
                    record.ToMeasure = handleFeatureClassOffsetReferent(record, false, routes, toReferentNetwork, toReferentMethodDomain.Name);
                    if (toReferentNetwork.UpdateRouteLengthInCartoRealignment)
                        record.ToMeasureRelocated = true;
                    break;

                case ReferentMethod.Unknown:
                    break;

                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Returns true when the event must be processed: no route versions, no realignment info or
        /// no realigned portions all count as in range, and so does any error.
        /// </summary>
        private bool isEventInRealignRange(EventRecord record, IList<NetworkRoute> routesInTimeRange)
        {
            try
            {
                if (routesInTimeRange.IsEmpty() || _cartoRealignRouteInfo == null || _cartoRealignRouteInfo.RealignedPortions.IsEmpty())
                    return true;
                // One measure helper and one point object are reused for every portion and route
                // to avoid creating them inside the loops.
                var msb = new MeasureIdentifier(_parentLrs, 9, false);
                var pnt = new PointClass();
                // Any single portion and route pair that matches is enough to return true.
                foreach (var portion in _cartoRealignRouteInfo.RealignedPortions)
                {
                    foreach (var route in routesInTimeRange)
                    {
                        if (IsSelfIntersectingRoute(route))
                        {
                            return true; //to be safe, always process self-intersecting routes
                        }
                        // Each portion's endpoints are projected onto the route to turn the
                        // realigned stretch into a measure range.
                        pnt.PutCoords(portion.FromX, portion.FromY);
                        var fromMeasure = msb.GetMAtPoint(route.Shape as IPolyline, pnt);
                        pnt.PutCoords(portion.ToX, portion.ToY);
                        var toMeasure = msb.GetMAtPoint(route.Shape as IPolyline, pnt);
                        // Projection order depends on the route direction; for example endpoints
                        // measuring 120 and 80 become the range 80 to 120.
                        if (fromMeasure > toMeasure)
                            Utils.ExtensionMethods.Swap(ref fromMeasure, ref toMeasure);
                        // The route's own minimum and maximum M are passed along so the range
                        // check can take the route ends into account.
                        var routeFromMeasure = (route.Shape as IMSegmentation).MMin;
                        var routeToMeasure = (route.Shape as IMSegmentation).MMax;
                        if (record.IsPointEvent)
                        {
                            if (EventRelocator.IsPointEventInMeasureRange(record, record.RouteId,
                                fromMeasure, toMeasure,
                                routeFromMeasure, routeToMeasure,
                                false, false, true, true,DateTime.MinValue, mTolerance:_eventRelocationContext.MTolerance))
                                return true;
                        }
                        else if (EventRelocator.IsLineEventInMeasureRange(record, record.RouteId,
                                fromMeasure, toMeasure,
                                true, true,
                                routeFromMeasure, routeToMeasure, DateTime.MinValue, mTolerance:_eventRelocationContext.MTolerance))
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                // Errors make the event processed rather than skipped.
                return true; //to be safe, always process this event
            }
            return false;
        }

        /// <summary>
        /// Looks up the cached answer for the route's ObjectId and computes and stores it on first
        /// use.
        /// </summary>
        private bool IsSelfIntersectingRoute(NetworkRoute route)
        {
            var routeId = route.ObjectId;

            if (_isSelfIntersectingRoute.ContainsKey(routeId))
                return _isSelfIntersectingRoute[routeId];

            var isSelfIntersecting = IsSelfIntersectingRouteHelper(route.Shape as IPolyline);

            _isSelfIntersectingRoute[routeId] = isSelfIntersecting;

            return isSelfIntersecting;
        }

        /// <summary>
        /// Treats empty shapes as not self-intersecting; a closed polyline, any closed path, or a
        /// non-simple shape counts as self-intersecting.
        /// </summary>
        private bool IsSelfIntersectingRouteHelper(IPolyline routeShape)
        {
            if (routeShape.IsNullOrEmpty())
                return false;
            if (routeShape.IsClosed)
                return true;
            var routeShapeAsCollection = (IGeometryCollection)routeShape;
            for (int i = 0, count = routeShapeAsCollection.GeometryCount; i < count; ++i)
            {
                if (((IPath)(routeShapeAsCollection.Geometry[i])).IsClosed)
                    return true;
            }
            // A clone is tested so the route's own geometry keeps its simplicity flags; clearing
            // IsKnownSimple makes IsSimple re-evaluate the shape instead of trusting a cached
            // flag.
            var routeShapeAsTopologicalOperator2 = (ITopologicalOperator2)routeShape.Clone();
            routeShapeAsTopologicalOperator2.IsKnownSimple = false;
            if (!routeShapeAsTopologicalOperator2.IsSimple)
                return true;
            return false;
        }

        /// <summary>
        /// Maps a stored code to a referent kind and, for table-based kinds, returns the network,
        /// event table or intersection class it refers to; all out values start null so callers can
        /// fall back to defaults.
        /// </summary>
        private ReferentMethod parseReferentMethod(int referentMethodCode,
            out Network network, out EventTable eventInfo, out IntersectionClass intersectionClass, out CodedValue codedValue)
        {
            network = null;
            eventInfo = null;
            intersectionClass = null;
            codedValue = null;

            // A code missing from the domain yields Unknown.
            var idx = _referentMethodDomain.FindIndex(cv => cv.Value.ToNullableInt() == referentMethodCode);
            if (idx < 0)
                return ReferentMethod.Unknown;

            codedValue = _referentMethodDomain[idx];
            // Values 0, 1 and 2 are fixed kinds; any other value is resolved through the coded
            // value's name.
            if (codedValue.Value.ToInt() == 0)
                return ReferentMethod.XY;
            if (codedValue.Value.ToInt() == 1)
                return ReferentMethod.Length;
            if (codedValue.Value.ToInt() == 2)
                return ReferentMethod.StartingStationAndOffset;
            // Networks are searched in order, and within each network the network feature class
            // comes first, then event tables, then intersection classes; the first local table
            // name that matches case-insensitively wins.
            foreach (var net in _parentLrs.Networks)
            {
                if (net.PersistedFeatureClassName.GetLocalTableName(true).IsEqual(codedValue.Name.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase))
                {
                    network = net;
                    return ReferentMethod.NetworkOffset;
                }
                foreach (var ev in net.EventTables)
                {
                    if (ev.FeatureClassName.GetLocalTableName(true).IsEqual(codedValue.Name.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase))
                    {
                        eventInfo = ev;
                        network = net;
                        // Event tables whose offsets are station-based resolve to
                        // StationEventOffset, which Apply handles the same way as EventOffset.
                        if (ev.ReferenceOffsetType == EventReferenceOffsetType.Station)
                            return ReferentMethod.StationEventOffset;
                        return ReferentMethod.EventOffset;
                    }
                }
                foreach (var inter in net.IntersectionClasses)
                {
                    if (inter.FeatureClassName.GetLocalTableName(true).IsEqual(codedValue.Name.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase))
                    {
                        intersectionClass = inter;
                        network = net;
                        return ReferentMethod.IntersectionOffset;
                    }
                }
            }

            // A name matching no LRS table is accepted as a plain point feature class when that
            // feature class exists in the LRS workspace; lookup errors are swallowed and give
            // Unknown.
            if (!codedValue.Name.IsNullOrWhiteSpace())
            {
                try
                {
                    if (((IWorkspace2)_parentLrs.FeatureWorkspace).get_NameExists(esriDatasetType.esriDTFeatureClass, codedValue.Name))
                        return ReferentMethod.FeatureClassOffset;
                }
                catch { }
            }

            return ReferentMethod.Unknown;
        }

        /// <summary>
        /// Reads the referent as an "x,y" text, finds the closest point on the first usable route
        /// version and adds the offset to its M; on any failure the current measure is returned and
        /// an error is recorded.
        /// </summary>
        private double handleXYReferent(EventRecord record, bool isFromLocation, IEnumerable<NetworkRoute> routeFeatures, Network network)
        {
            var referentLocation = isFromLocation ? record.FromMeasure : record.ToMeasure;
            var referentCoordinate = isFromLocation ? record.FromReferentLocation : record.ToReferentLocation;
            // The offset is read first so every return path uses the same converted value.
            var referentOffset = getOffset(record, network, isFromLocation);
            if (referentCoordinate.IsNullOrWhiteSpace())
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            // No overlapping route version means the route itself cannot be found, which uses a
            // different error than a bad referent.
            if (routeFeatures == null || !routeFeatures.Any())
            {
                record.LocError = LocatingError.LOCATING_E_CANT_FIND_ROUTE;
                record.NeedsLocErrorUpdate = false;
                return referentLocation;
            }
            // Only the first two comma-separated parts are used; "1000.5,2000.25" gives x 1000.5
            // and y 2000.25.
            var coordinates = referentCoordinate.Split(',');
            if (coordinates.Length < 2)
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            var x = coordinates[0].ToNullableDouble();
            var y = coordinates[1].ToNullableDouble();
            if (!x.HasValue || !y.HasValue)
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            var inPnt = new PointClass();
            inPnt.PutCoords(x.Value, y.Value);
            // The point takes the record shape's spatial reference so the closest-point query
            // compares like with like.
            inPnt.SpatialReference = record.Shape != null ? record.Shape.SpatialReference : null;

            bool located = false;
            foreach (var route in routeFeatures)
            {
                var routeShape = route.Shape as IPolyline;
                if (!routeShape.IsNullOrEmpty())
                {
                    var tmpPoint = routeShape.QueryClosestPoint(inPnt);
                    // A NaN M means the route has no measure at that spot, so the next route
                    // version is tried.
                    if (!tmpPoint.IsNullOrEmpty() && !double.IsNaN(tmpPoint.M))
                    {
                        // For example a closest-point M of 350 with an offset of 10 gives 360.
                        referentLocation = tmpPoint.M + referentOffset;
                        located = true;
                        break;
                    }
                }
            }
            if (!located)
                setLocError(record, isFromLocation);
            return referentLocation;
        }

        /// <summary>
        /// Computes the to measure as the from measure plus the offset, for example 100 plus 25
        /// gives 125; a NaN from measure leaves just the offset.
        /// </summary>
        private double handleLengthReferent(EventRecord record, IEnumerable<NetworkRoute> routeFeatures, Network network)
        {
            var referentLocation = record.FromMeasure;

            var referentOffset = getOffset(record, network, false);
            if (!double.IsNaN(referentLocation))
                referentLocation += referentOffset;
            else
                referentLocation = referentOffset;

            return referentLocation;
        }

        /// <summary>
        /// Locates the offset as an M value on a different route, then measures that point on this
        /// route; the offset is not unit-converted because it is read directly as an M on the
        /// referent route.
        /// </summary>
        private double handleNetworkOffsetReferent(EventRecord record, bool isFromLocation, IEnumerable<NetworkRoute> routeFeatures, Network network)
        {
            var referentLocation = isFromLocation ? record.FromMeasure : record.ToMeasure;
            var referentRouteId = isFromLocation ? record.FromReferentLocation : record.ToReferentLocation;
            var referentOffset = getOffset(record, network, isFromLocation, convertUnits: false);

            if (referentRouteId.IsNullOrWhiteSpace())
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            // A referent on the record's own route needs no lookup, so the current measure is
            // kept.
            if (record.RouteId == referentRouteId)
                return referentLocation;

            // The network feature class is opened once and then served from _networkFCs.
            var fcIndex = _networkFCs.FindIndex(fc => ((IDataset)fc).Name.GetLocalTableName(true).IsEqual(network.PersistedFeatureClassName.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase));
            IFeatureClass networkFC = null;
            if (fcIndex >= 0)
                networkFC = _networkFCs[fcIndex];
            else
            {
                try
                {
                    networkFC = DynamicFeatureClass.GetNetworkFeatureClass(_parentLrs, network);
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("Unable to open network FC:" + network.PersistedFeatureClassName, ex);
                }
                if (null == networkFC)
                {
                    setLocError(record, isFromLocation);
                    return referentLocation;
                }
                _networkFCs.Add(networkFC);
            }

            // The ComReleaser releases the query filter and cursor when the block ends.
            using (var com = new ComReleaser())
            {
                IQueryFilter qf = new QueryFilterClass();
                // A non-string route id field needs a numeric referent id, since the value is
                // compared unquoted.
                bool quotesRequired = networkFC.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
                if (!quotesRequired && !referentRouteId.ToNullableDouble().HasValue)
                {
                    setLocError(record, isFromLocation);
                    return referentLocation;
                }
                qf.WhereClause = network.PersistedFeatureClassRouteIdFieldName + "=" +
                                        referentRouteId.EscapeSingleQuotes().Enquote(quotesRequired);

                // The temporal filter uses the record's from date or, with only a to date, a
                // moment five seconds before it.
                DateTime? minNonZeroToMeasure = null;
                if (record.FromDate.HasValue || record.ToDate.HasValue)
                {
                    minNonZeroToMeasure = record.FromDate.HasValue ? record.FromDate : record.ToDate.Value.AddSeconds(-5);
                }

                var temporalView = new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName, minNonZeroToMeasure, _parentLrs.FeatureWorkspace as IWorkspace);
                temporalView.AddTemporalFilter(qf, false);
                com.ManageLifetime(qf);

                // A recycling cursor is used; each feature's shape is used before the next feature
                // is fetched.
                var refScanner = networkFC.Search(qf, true);
                com.ManageLifetime(refScanner);
                IPolyline refShape;
                IPoint point = null;
                IFeature refFeature;
                // Stops at the first referent feature whose shape has a point at the offset M.
                while ((point == null) && (null != (refFeature = refScanner.NextFeature())))
                {
                    refShape = refFeature.Shape as IPolyline;
                    if (!refShape.IsNullOrEmpty())
                        point = refShape.GetFirstPointAtM(referentOffset, 0);
                }
                // For example an offset of 50 finds the point at M 50 on the referent route; if
                // that point measures 1250 on this route, 1250 becomes the measure.
                if (null != point)
                {
                    var msb = new MeasureIdentifier(_parentLrs, network.MeasuresDisplayPrecision, false);
                    bool located = false;
                    foreach (var route in routeFeatures)
                    {
                        if ((null != route.Shape) && (!route.Shape.IsEmpty))
                        {
                            var tmpMeasure = msb.GetMAtPoint(route.Shape as IPolyline, point);
                            if (!double.IsNaN(tmpMeasure))
                            {
                                referentLocation = tmpMeasure;
                                located = true;
                                break;
                            }
                        }
                    }
                    if (!located)
                        setLocError(record, isFromLocation);
                }
                else
                    setLocError(record, isFromLocation);
            }

            return referentLocation;
        }

        /// <summary>
        /// Takes the referent event's stored from measure and adds the offset; used for event,
        /// station-event and starting-station referents.
        /// </summary>
        private double handleEventOffsetReferent(EventRecord record, bool isFromLocation, EventTable eventInfo, Network network)
        {
            var referentLocation = isFromLocation ? record.FromMeasure : record.ToMeasure;
            var referentEventId = isFromLocation ? record.FromReferentLocation : record.ToReferentLocation;
            var referentOffset = getOffset(record, network, isFromLocation);
            if (referentEventId.IsNullOrWhiteSpace() || eventInfo == null)
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            // The id is normalized again and rejected if it becomes blank.
            var eidOffsetDoneAt = referentEventId.ToNullableString();
            if (eidOffsetDoneAt.IsNullOrWhiteSpace())
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            // When the referent is the record itself in the same table, its from measure plus the
            // offset is used without a query.
            if ((_eventInfo.EventId == eventInfo.EventId)
                && (_eventInfo.FeatureClassName == eventInfo.FeatureClassName)
                && (record.EventId == eidOffsetDoneAt))
            {
                referentLocation = record.FromMeasure;
                referentLocation += referentOffset;
                return referentLocation;
            }

            // The referent event feature class is opened once and then served from _eventFCs.
            var fcIndex = _eventFCs.FindIndex(fc => ((IDataset)fc).Name.GetLocalTableName(true).IsEqual(eventInfo.FeatureClassName.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase));
            IFeatureClass eventFC = null;
            if (fcIndex >= 0)
                eventFC = _eventFCs[fcIndex];
            else
            {
                try
                {
                    eventFC = DynamicFeatureClass.GetEventFeatureClass(_parentLrs, network, eventInfo, eventInfo.Name);
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("Unable to open offset Event FC:" + eventInfo.FeatureClassName.GetLocalTableName(true), ex);
                }
                if (null == eventFC)
                {
                    setLocError(record, isFromLocation);
                    return referentLocation;
                }
                _eventFCs.Add(eventFC);
            }

            using (var com = new ComReleaser())
            {
                IQueryFilter qf = new QueryFilterClass();
                // A non-string event id field needs a numeric referent id, since the value is
                // compared unquoted.
                bool quotesRequired = eventFC.Fields.IsStringFieldType(eventInfo.EventIdFieldName);
                if (!quotesRequired && !eidOffsetDoneAt.ToNullableDouble().HasValue)
                {
                    setLocError(record, isFromLocation);
                    return referentLocation;
                }
                qf.WhereClause = eventInfo.EventIdFieldName + "=" +
                                        eidOffsetDoneAt.EscapeSingleQuotes().Enquote(quotesRequired);

                // The same date rule as network referents picks the referent event version valid
                // for this record.
                DateTime? minNonZeroToMeasure = null;
                if (record.FromDate.HasValue || record.ToDate.HasValue)
                {
                    minNonZeroToMeasure = record.FromDate.HasValue ? record.FromDate : record.ToDate.Value.AddSeconds(-5);
                }

                var temporalView = new TemporalViewDateImplementation(eventInfo.FromDateFieldName, eventInfo.ToDateFieldName, minNonZeroToMeasure, _parentLrs.FeatureWorkspace as IWorkspace);
                temporalView.AddTemporalFilter(qf, false);
                com.ManageLifetime(qf);

                var refScanner = eventFC.Search(qf, true);
                com.ManageLifetime(refScanner);
                // Without a from-measure field there is nothing to read, so the referent counts as
                // not found.
                var measFldIdx = eventFC.Fields.FieldIndex(eventInfo.FromMeasureFieldName);
                if (measFldIdx < 0)
                {
                    setLocError(record, isFromLocation);
                    return referentLocation;
                }

                IFeature refFeature;
                bool found = false;
                // The first row with a numeric, non-NaN from measure supplies the result; an error
                // is set only when no row matched the id at all.
                while (null != (refFeature = refScanner.NextFeature()))
                {
                    found = true;
                    var fromMeas = refFeature.get_Value(measFldIdx).ToNullableDouble();
                    if ((fromMeas.HasValue) && (!double.IsNaN(fromMeas.Value)))
                    {
                        referentLocation = fromMeas.Value + referentOffset;
                        break;
                    }
                }
                if (!found)
                    setLocError(record, isFromLocation);
            }

            return referentLocation;
        }

        /// <summary>
        /// Uses a stored intersection measure plus the offset when one exists, otherwise measures
        /// the intersection point on the first usable route version and adds the offset.
        /// </summary>
        private double handleIntersectionOffsetReferent(EventRecord record, bool isFromLocation, IEnumerable<NetworkRoute> routeFeatures, IntersectionClass intersectionClass, Network network)
        {
            var referentLocation = isFromLocation ? record.FromMeasure : record.ToMeasure;
            var referentIntersectionId = isFromLocation ? record.FromReferentLocation : record.ToReferentLocation;
            var referentOffset = getOffset(record, network, isFromLocation);

            if (referentIntersectionId.IsNullOrWhiteSpace() || intersectionClass == null)
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            // Intersection ids are GUIDs; anything that does not parse is a referent error.
            var intersectionId = referentIntersectionId.ToNullableGuid();
            if (!intersectionId.HasValue)
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }

            if (routeFeatures == null || !routeFeatures.Any())
            {
                record.LocError = LocatingError.LOCATING_E_CANT_FIND_ROUTE;
                record.NeedsLocErrorUpdate = false;
                return referentLocation;
            }

            // The intersection feature class is opened once and then served from _intersectionFCs.
            var fcIndex = _intersectionFCs.FindIndex(intFC => ((IDataset)intFC).Name.GetLocalTableName(true).IsEqual(intersectionClass.FeatureClassName.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase));
            IFeatureClass intersectionFC = null;
            if (fcIndex >= 0)
                intersectionFC = _intersectionFCs[fcIndex];
            else
            {
                try
                {
                    intersectionFC = DynamicFeatureClass.GetIntersectionFeatureClass(_parentLrs, network, intersectionClass);
                }
                catch (Exception ex) { _logger.Error(ex); }
                if (null == intersectionFC)
                {
                    setLocError(record, isFromLocation);
                    return referentLocation;
                }
                _intersectionFCs.Add(intersectionFC);
            }

            using (var com = new ComReleaser())
            {
                IQueryFilter qf = new QueryFilterClass();
                // The GUID is written in bracketed upper-case form and quoted to match the id
                // field.
                qf.WhereClause = intersectionClass.IntersectionIdFieldName + "=" + intersectionId.Value.ToBracketedUpperCaseString().Enquote(true);
                com.ManageLifetime(qf);
                var refScanner = intersectionFC.Search(qf, true);
                com.ManageLifetime(refScanner);
                IFeature refFeature;
                IPoint insertionPoint = null;
                // Starts as NaN so a missing measure field, or no feature found, is treated as
                // having no stored measure.
                double? cachedInsertionPointM = double.NaN; //if we do have a measure value, use it to save computation time later
                var measFldIdx = intersectionFC.Fields.FieldIndex(intersectionClass.MeasureFieldName);
                while (null != (refFeature = refScanner.NextFeature()))
                {
                    if ((null != refFeature.Shape) && (!refFeature.Shape.IsEmpty))
                    {
                        if (measFldIdx >= 0)
                            cachedInsertionPointM = refFeature.get_Value(measFldIdx).ToNullableDouble();
                        // ShapeCopy is taken because the recycling cursor reuses the feature
                        // object on the next fetch.
                        insertionPoint = refFeature.ShapeCopy as IPoint;
                        break;
                    }
                }
                // No feature with a usable shape means there is neither a point nor a stored
                // measure, so the referent is not found.
                if (null == insertionPoint)
                {
                    if (!cachedInsertionPointM.HasValue || (cachedInsertionPointM.Value.IsNaNOrInfinity()))
                    {
                        setLocError(record, isFromLocation);
                        return referentLocation;
                    }
                }
                //referent may be Z, so if we have a measure in the intersection feature, use it
                //otherwise, antcipate inaccuracy by finding it by building a point from x,y,z values
                if (cachedInsertionPointM.HasValue && (!cachedInsertionPointM.Value.IsNaNOrInfinity()))
                {
                    referentLocation = cachedInsertionPointM.Value + referentOffset;
                    return referentLocation;
                }
                // Reached when the intersection has a shape but no usable stored measure; the
                // first route version giving a non-NaN M wins.
                var msb = new MeasureIdentifier(_parentLrs, network.MeasuresDisplayPrecision, false);
                var tmpMeasure = double.NaN;
                foreach (var route in routeFeatures)
                {
                    var routeShape = route.Shape as IPolyline;
                    if ((null != routeShape) && (!routeShape.IsEmpty))
                    {
                        //when doing operator.Disjoint() tests, if you have Z values in the shape,
                        // you need more lenient tolerances if you have a point from a route vs. a point from an intersection
                        tmpMeasure = msb.GetMAtPoint(routeShape, insertionPoint);
                        if (!double.IsNaN(tmpMeasure))
                        {
                            tmpMeasure += referentOffset;
                            referentLocation = tmpMeasure;
                            break;
                        }
                    }
                }
            }
            return referentLocation;
        }

        /// <summary>
        /// Finds a point feature by ObjectId in the named feature class, snaps it to the closest
        /// point on the first usable route version and adds the offset to that M.
        /// </summary>
        private double handleFeatureClassOffsetReferent(EventRecord record, bool isFromLocation, IEnumerable<NetworkRoute> routeFeatures, Network network, string pointFeatureClassName)
        {
            var referentLocation = isFromLocation ? record.FromMeasure : record.ToMeasure;
            var referentPointFCO = isFromLocation ? record.FromReferentLocation : record.ToReferentLocation;
            var referentOffset = getOffset(record, network, isFromLocation);
            if (referentPointFCO.IsNullOrWhiteSpace())
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            // Referent locations here are ObjectIds, so zero, negative or non-integer text is a
            // referent error.
            var referentPointId = referentPointFCO.ToNullableInt();
            if ((!referentPointId.HasValue) || (referentPointId.Value <= 0))
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }

            if (routeFeatures == null || !routeFeatures.Any())
            {
                record.LocError = LocatingError.LOCATING_E_CANT_FIND_ROUTE;
                record.NeedsLocErrorUpdate = false;
                return referentLocation;
            }

            // The point feature class is opened once and then served from _pointFCs.
            var fcIndex = _pointFCs.FindIndex(intFC => ((IDataset)intFC).Name.GetLocalTableName(true).IsEqual(pointFeatureClassName.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase));
            IFeatureClass pointFC = null;
            if (fcIndex >= 0)
                pointFC = _pointFCs[fcIndex];
            else
            {
                try
                {
                    pointFC = _parentLrs.FeatureWorkspace.OpenFeatureClass(pointFeatureClassName.GetLocalTableName(true));
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("FeatureClass Offset: Unable to open FC:" + pointFeatureClassName.GetLocalTableName(true), ex);
                }
                if (null == pointFC)
                {
                    setLocError(record, isFromLocation);
                    return referentLocation;
                }
                _pointFCs.Add(pointFC);
            }

            IFeature feat = null;
            try
            {
                // Lookup failures are logged, and a null feature then becomes a referent error.
                feat = pointFC.GetFeature(referentPointId.Value);
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Offset feature not found. EventOID:" + record.OID + ", Offset OID:" + referentPointId.Value, ex);
            }
            if (feat == null || (feat.Shape as IPoint).IsNullOrEmpty())
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }

            var routeShape = feat.Shape as IPoint;
            bool located = false;
            foreach (NetworkRoute route in routeFeatures)
            {
                var line = route.Shape as IPolyline;
                if (!line.IsNullOrEmpty())
                {
                    var tmpPoint = line.QueryClosestPoint(routeShape);
                    if (!tmpPoint.IsNullOrEmpty() && !double.IsNaN(tmpPoint.M))
                    {
                        // For example a closest-point M of 2000 with an offset of -15 gives 1985.
                        referentLocation = tmpPoint.M + referentOffset;
                        located = true;
                        break;
                    }
                }
            }
            if (!located)
                setLocError(record, isFromLocation);
            return referentLocation;
        }

        /// <summary>
        /// Resolves a starting-station referent either as an XY text or through the first
        /// station-type event table on the network.
        /// </summary>
        private double handleStationingReferent(EventRecord record, bool isFromLocation, IEnumerable<NetworkRoute> routeFeatures, Network network)
        {
            var referentLocation = isFromLocation ? record.FromMeasure : record.ToMeasure;
            var referentStation = isFromLocation ? record.FromReferentLocation : record.ToReferentLocation;
            if (referentStation.IsNullOrWhiteSpace())
            {
                setLocError(record, isFromLocation);
                return referentLocation;
            }
            //check if it's really an XY, which means station eventId wasn't stored
            if (referentStation.Split(',').Length > 1)
                return handleXYReferent(record, isFromLocation, routeFeatures, network);

            // Only the first event table with station-based offsets is used; a network with none
            // gives a referent error.
            var idxOfStationEid = network.EventTables.FindIndex(evt => evt.ReferenceOffsetType == EventReferenceOffsetType.Station);
            if (idxOfStationEid >= 0)
                return handleEventOffsetReferent(record, isFromLocation, network.EventTables[idxOfStationEid], network);

            setLocError(record, isFromLocation);
            return referentLocation;
        }

        /// <summary>
        /// Gets the offset, converted into M units if needed, and checked to make sure it's a valid M unit number
        /// </summary>
        private double getOffset(EventRecord record, Network network, bool isFromLocation, bool convertUnits = true)
        {
            // A station-formatted value is tried first, then a plain number.
            var referentOffset = isFromLocation ? record.FromReferentOffset : record.ToReferentOffset;
            var offsetAsValue = double.NaN;
            if (!referentOffset.IsNullOrWhiteSpace())
            {
                if (!StationUtils.TryParseStation(referentOffset, out offsetAsValue))
                    offsetAsValue = referentOffset.ToDouble();
                // Converts from this event table's referent offset units to the network's measure
                // units, unless the caller turns conversion off.
                if ((!offsetAsValue.IsNaNOrInfinity()) && (null != network) && convertUnits)
                    offsetAsValue = offsetAsValue.ConvertUnits(_eventInfo.ReferentOffsetUnits, (esriUnits)network.UnitsOfMeasure);
            }
            // A blank or unusable offset becomes 0, so the referent measure is used as is.
            if (offsetAsValue.IsNaNOrInfinity())
                offsetAsValue = 0;
            return offsetAsValue;
        }

        #region Helpers
        /// <summary>
        /// Records the failing side; a to-side failure after a from-side failure in the same pass
        /// becomes the combined from-and-to error.
        /// </summary>
        private void setLocError(EventRecord record, bool isFromLocation)
        {
            if (isFromLocation)
                record.LocError = LocatingError.LOCATING_E_FROM_REFERENT_NOT_FOUND;
            else if ((record.LocError == LocatingError.LOCATING_E_FROM_REFERENT_NOT_FOUND) // don't want to overwrite this error with the to referent error
                && (!record.NeedsLocErrorUpdate)) // allow overwrite if locError was previously newly set
                record.LocError = LocatingError.LOCATING_E_FROM_TO_REFERENTS_NOT_FOUND;
            else
                record.LocError = LocatingError.LOCATING_E_TO_REFERENT_NOT_FOUND;
            // Clearing the flag marks the error as set during this pass, which the to-side check
            // above relies on.
            record.NeedsLocErrorUpdate = false;
        }
        #endregion

        #region Transaction support
        /// <summary>
        /// Two relocators share a transaction only when their ids are equal and not Guid.Empty, so
        /// an unset id never matches.
        /// </summary>
        public bool IsSameTransaction(Guid otherRelocatorTransactionId)
        {
            return (_edit.TransactionId == otherRelocatorTransactionId) && (_edit.TransactionId != Guid.Empty);
        }
        #endregion
    }
}
