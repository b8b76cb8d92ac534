using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Keeps the route features of a network (its persisted feature class) in step with the
    /// centerlines, centerline sequences and calibration points of the LRS. A route is stored as
    /// one feature per date range; each range's shape is the union of the centerlines the route
    /// runs over then, calibrated with the calibration points active then (see RouteManager).
    /// Writing a route for a date window cuts the stored features at the window's ends, replaces
    /// the ones inside it and carries the attributes of the replaced features over.
    /// </summary>
    public class NetworkPersistenceManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Lrs _lrs;
        private readonly Network _network;

        /// <summary>
        /// One date range of a route and the shape built for it.
        /// </summary>
        private class RouteSlice
        {
            public TemporalRange Range;
            public IPolyline Shape;
        }

        public NetworkPersistenceManager(Lrs lrs, Network network)
        {
            if (lrs == null) throw new ArgumentNullException("lrs");
            if (network == null) throw new ArgumentNullException("network");
            _lrs = lrs;
            _network = network;
        }

        #region Public Methods

        /// <summary>
        /// Writes a new route for the dates fromDate to toDate (null: open) from its centerlines and
        /// calibration points, with the given route id field values (parsed from the route id when
        /// null) and optional attributes (field name to value). Returns the object id of the first
        /// feature written, -1 when the route has no shape in the range.
        /// </summary>
        public int CreateRoute(string routeId, List<string> routeIdValues, Dictionary<string, object> optionalAttributes, DateTime? fromDate, DateTime? toDate)
        {
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");

            var template = new NetworkRoute { RouteId = routeId };
            template.SetRouteId(routeIdValues ?? _network.ParseRouteId(routeId));
            object routeName;
            if (_network.SupportsRouteName && optionalAttributes != null && optionalAttributes.TryGetValue(_network.RouteNameFieldName, out routeName))
            {
                template.RouteName = routeName.ToNullableString();
            }

            IPolyline shape;
            List<int> writtenObjectIds;
            int objectId = WriteRoute(routeId, new TemporalRange(fromDate, toDate), template, true, null, out shape, out writtenObjectIds);
            foreach (var writtenObjectId in writtenObjectIds)
            {
                UpdateOptionalAttributes(writtenObjectId, optionalAttributes);
            }
            return objectId;
        }

        /// <summary>
        /// Rebuilds the route from fromDate on after its centerlines or calibration points changed.
        /// newShape is the route's shape at fromDate as built (before it is simplified for
        /// storage). previousShape, the shape before the edit, is not needed for the rebuild: the
        /// route takes its direction and measures from the calibration points, which the callers
        /// (a reversal included) have already changed.
        /// Returns the object id of the feature written at fromDate (-1 when none).
        /// </summary>
        public int UpdateRoute(string routeId, DateTime fromDate, out IPolyline newShape, IPolyline previousShape = null, IGPMessages messages = null)
        {
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");

            List<int> writtenObjectIds;
            return WriteRoute(routeId, new TemporalRange(fromDate, DateTime.MaxValue), null, true, messages, out newShape, out writtenObjectIds);
        }

        /// <summary>
        /// Ends the route at retireDate: features that start on or after it are deleted and the
        /// feature active then ends at it.
        /// </summary>
        public void RetireRoute(string routeId, DateTime retireDate)
        {
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");

            IPolyline shape;
            List<int> writtenObjectIds;
            WriteRoute(routeId, new TemporalRange(retireDate, DateTime.MaxValue), null, false, null, out shape, out writtenObjectIds);
        }

        /// <summary>
        /// Rebuilds the shape of each stored feature of the route that is active at fromDate, over
        /// that feature's own date range.
        /// </summary>
        public void RecalibrateRoute(string routeId, DateTime? fromDate)
        {
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");

            var viewDate = fromDate ?? DateTime.MinValue;
            var repository = new NetworkRouteRepository(_lrs, _network.NetworkId, true);
            var ranges = GetStoredRoutes(repository, routeId)
                .Select(route => new TemporalRange(route.FromDate, route.ToDate))
                .Where(range => range.FromDate <= viewDate && viewDate < range.ToDate)
                .ToList();
            foreach (var range in ranges)
            {
                IPolyline shape;
                List<int> writtenObjectIds;
                WriteRoute(routeId, range, null, true, null, out shape, out writtenObjectIds);
            }
        }

        /// <summary>
        /// Sets the given field values (field name to value) on the route feature with the object
        /// id. Names that are not editable fields of the feature class are skipped; an empty text
        /// goes into a non-text field as null.
        /// </summary>
        public void UpdateOptionalAttributes(int objectId, Dictionary<string, object> optionalAttributes)
        {
            if (objectId < 0 || optionalAttributes == null || optionalAttributes.Count == 0)
                return;

            var table = (ITable)DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network);
            var row = table.GetRow(objectId);
            if (row == null)
                return;

            bool changed = false;
            foreach (var attribute in optionalAttributes)
            {
                if (string.IsNullOrEmpty(attribute.Key))
                    continue;
                int index = row.Fields.FindField(attribute.Key);
                if (index < 0)
                    continue;
                var field = row.Fields.get_Field(index);
                if (!field.Editable || field.Type == esriFieldType.esriFieldTypeOID ||
                    field.Type == esriFieldType.esriFieldTypeGeometry || field.Type == esriFieldType.esriFieldTypeGlobalID)
                    continue;

                object value = attribute.Value;
                if (value == null || (field.Type != esriFieldType.esriFieldTypeString && value is string && (string)value == string.Empty))
                    value = DBNull.Value;
                row.set_Value(index, value);
                changed = true;
            }
            if (changed)
                row.Store();
        }

        /// <summary>
        /// Rebuilds every route with a feature that matches the filter (all when null), limited to
        /// the selected features when a selection is given, over all dates.
        /// </summary>
        public void RegenerateRoutesShapes(IQueryFilter queryFilter, IProgressDialogObjects progressDialogObjects, ISelectionSet2 selectionSet = null, IGPMessages messages = null)
        {
            var routeIds = GetNetworkRouteIds(queryFilter, selectionSet);
            WriteRoutes(routeIds, progressDialogObjects, messages);
        }

        /// <summary>
        /// Fills the (new) network feature class with every route that has centerline sequences in
        /// the network, over all dates.
        /// </summary>
        public void PopulatePersistedNetwork(IProgressDialogObjects progressDialogObjects)
        {
            var routeIds = GetCenterlineSequenceRouteIds();
            WriteRoutes(routeIds, progressDialogObjects, null);
        }

        #endregion

        #region Private Methods

        private void WriteRoutes(List<string> routeIds, IProgressDialogObjects progressDialogObjects, IGPMessages messages)
        {
            var stepProgressor = progressDialogObjects?.StepProgressor;
            var trackCancel = progressDialogObjects?.TrackCancel;
            if (stepProgressor != null)
            {
                stepProgressor.MinRange = 0;
                stepProgressor.MaxRange = routeIds.Count;
                stepProgressor.StepValue = 1;
                stepProgressor.Position = 0;
            }

            for (int i = 0; i < routeIds.Count; i++)
            {
                if (trackCancel != null && !trackCancel.Continue())
                    throw new OperationCanceledException();
                if (stepProgressor != null)
                    stepProgressor.Message = string.Format(Resources.ProcessingRouteOutOfRoutes, i + 1, routeIds.Count, routeIds[i]);

                IPolyline shape;
                List<int> writtenObjectIds;
                WriteRoute(routeIds[i], new TemporalRange(), null, true, messages, out shape, out writtenObjectIds);

                if (stepProgressor != null)
                    stepProgressor.Step();
            }
        }

        /// <summary>
        /// Cuts the stored features of the route at the ends of the window and removes the parts
        /// inside it; then (when build is set) writes one feature per date range of the route inside
        /// the window. A new feature takes its attributes from the stored feature active at its
        /// start (else the nearest one before it, else the template). Returns the object id of the
        /// first feature written (-1 when none); firstShape is its shape before simplifying.
        /// </summary>
        private int WriteRoute(string routeId, TemporalRange window, NetworkRoute template, bool build, IGPMessages messages,
            out IPolyline firstShape, out List<int> writtenObjectIds)
        {
            firstShape = null;
            writtenObjectIds = new List<int>();
            if (window.FromDate >= window.ToDate)
                return -1;

            var repository = new NetworkRouteRepository(_lrs, _network.NetworkId, true);
            var storedRoutes = GetStoredRoutes(repository, routeId);
            // The features as they were, for the attributes of the new ones.
            var originalRoutes = storedRoutes.Select(route => route.Clone()).ToList();

            foreach (var route in storedRoutes)
            {
                var range = new TemporalRange(route.FromDate, route.ToDate);
                if (range.ToDate <= window.FromDate || range.FromDate >= window.ToDate)
                    continue;

                if (range.FromDate < window.FromDate)
                {
                    if (range.ToDate > window.ToDate)
                    {
                        // The feature spans the whole window: its part after the window is kept.
                        var tail = route.Clone();
                        tail.ObjectId = -1;
                        tail.FromDate = window.NullableToDate;
                        repository.Add(tail);
                    }
                    route.ToDate = window.NullableFromDate;
                    repository.Update(route);
                }
                else if (range.ToDate > window.ToDate)
                {
                    route.FromDate = window.NullableToDate;
                    repository.Update(route);
                }
                else
                {
                    repository.Delete(route);
                }
            }

            if (!build)
                return -1;

            var slices = BuildRouteSlices(routeId, window);
            if (slices.Count == 0)
            {
                var message = string.Format(Resources.EmptyRouteGeometry, routeId);
                Logger.Warn(message);
                if (messages != null)
                    messages.AddWarning(message);
                return -1;
            }

            foreach (var slice in slices)
            {
                var attributeSource = FindAttributeSource(originalRoutes, slice.Range.FromDate) ?? template;
                var newRoute = attributeSource != null ? attributeSource.Clone() : new NetworkRoute();
                newRoute.ObjectId = -1;
                newRoute.RouteId = routeId;
                if (newRoute.RouteColumnValues == null)
                    newRoute.SetRouteId(_network.ParseRouteId(routeId));
                newRoute.FromDate = slice.Range.NullableFromDate;
                newRoute.ToDate = slice.Range.NullableToDate;

                var storedShape = slice.Shape.Clone();
                storedShape.Simplify(false, false);
                newRoute.Shape = storedShape;
                repository.Add(newRoute);
                writtenObjectIds.Add(newRoute.ObjectId);

                if (firstShape == null)
                    firstShape = slice.Shape;
            }
            return writtenObjectIds[0];
        }

        /// <summary>
        /// The date ranges of the route inside the window with the shapes built for them; ranges
        /// without a shape (no centerline sequence active) are left out.
        /// </summary>
        private List<RouteSlice> BuildRouteSlices(string routeId, TemporalRange window)
        {
            var slices = new List<RouteSlice>();
            using (var routeManager = new RouteManager(_lrs, _network, routeId))
            {
                routeManager.ReadRouteProperties();
                var ranges = routeManager.LatestRanges;
                var shapes = routeManager.LatestRouteShapes;
                if (ranges == null || shapes == null)
                    return slices;

                for (int i = 0; i < ranges.Count && i < shapes.Count; i++)
                {
                    if (shapes[i] == null || shapes[i].IsEmpty)
                        continue;
                    var clipped = new[] { ranges[i] }.Clip(window).FirstOrDefault();
                    if (clipped == null || clipped.FromDate >= clipped.ToDate)
                        continue;
                    slices.Add(new RouteSlice { Range = clipped, Shape = shapes[i] });
                }
            }
            return slices.OrderBy(slice => slice.Range.FromDate).ToList();
        }

        private static NetworkRoute FindAttributeSource(List<NetworkRoute> routes, DateTime date)
        {
            var active = routes.FirstOrDefault(route => new TemporalRange(route.FromDate, route.ToDate).FromDate <= date &&
                                                        date < new TemporalRange(route.FromDate, route.ToDate).ToDate);
            if (active != null)
                return active;
            // Else the latest one that started before the date, else the earliest one.
            return routes.Where(route => (route.FromDate ?? DateTime.MinValue) <= date)
                       .OrderByDescending(route => route.FromDate ?? DateTime.MinValue)
                       .FirstOrDefault()
                   ?? routes.OrderBy(route => route.FromDate ?? DateTime.MinValue).FirstOrDefault();
        }

        /// <summary>
        /// All stored features of the route, whatever their dates.
        /// </summary>
        private List<NetworkRoute> GetStoredRoutes(NetworkRouteRepository repository, string routeId)
        {
            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                queryFilter.WhereClause = _network.PersistedFeatureClassRouteIdFieldName + "=" + routeId.EscapeSingleQuotes().Enquote(true);
                return repository.GetMultipleAsList(queryFilter, false) ?? new List<NetworkRoute>();
            }
        }

        /// <summary>
        /// The distinct route ids of the network features matching the filter (all when null),
        /// searched within the selection when one with features is given.
        /// </summary>
        private List<string> GetNetworkRouteIds(IQueryFilter queryFilter, ISelectionSet2 selectionSet)
        {
            var routeIds = new List<string>();
            var seen = new HashSet<string>();
            var table = (ITable)DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network);
            int routeIdIndex = table.FindField(_network.PersistedFeatureClassRouteIdFieldName);
            if (routeIdIndex < 0)
                return routeIds;

            ICursor cursor;
            if (selectionSet != null && selectionSet.Count > 0)
                selectionSet.Search(queryFilter, true, out cursor);
            else
                cursor = table.Search(queryFilter, true);

            try
            {
                IRow row;
                while ((row = cursor.NextRow()) != null)
                {
                    var routeId = row.get_Value(routeIdIndex).ToNullableString();
                    if (!string.IsNullOrEmpty(routeId) && seen.Add(routeId))
                        routeIds.Add(routeId);
                }
            }
            finally
            {
                cursor.ReleaseComObject();
            }
            return routeIds;
        }

        /// <summary>
        /// The distinct route ids of the centerline sequences of the network.
        /// </summary>
        private List<string> GetCenterlineSequenceRouteIds()
        {
            var routeIds = new List<string>();
            var seen = new HashSet<string>();
            var table = _lrs.CenterlineSequenceTable;
            var fieldNames = _lrs.FieldNames.CenterlineSequence;
            int routeIdIndex = table.FindField(fieldNames.RouteId);
            if (routeIdIndex < 0)
                return routeIds;

            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                queryFilter.SubFields = fieldNames.RouteId;
                queryFilter.WhereClause = fieldNames.NetworkId + "=" + _network.NetworkId;
                var cursor = table.Search(queryFilter, true);
                comReleaser.ManageLifetime(cursor);
                IRow row;
                while ((row = cursor.NextRow()) != null)
                {
                    var routeId = row.get_Value(routeIdIndex).ToNullableString();
                    if (!string.IsNullOrEmpty(routeId) && seen.Add(routeId))
                        routeIds.Add(routeId);
                }
            }
            return routeIds;
        }

        #endregion
    }
}
