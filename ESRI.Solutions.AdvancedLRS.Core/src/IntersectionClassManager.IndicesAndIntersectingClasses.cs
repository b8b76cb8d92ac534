/*
 * Finds which routes were touched by edits since a start date, regenerates point events that hang
 * off intersection features, and maintains the intersection feature class.
 * queryModifiedRouteIdsFromStartDate starts from the route ids that getModifiedRouteIds reads from
 * the network class. It then handles each editor-tracked intersecting layer in turn, adding routes
 * that spatially meet that layer's changed features and routes already stored in the intersection
 * class against those features. It returns an empty list whenever a count passes
 * NumberOfItemsToInOneLoop. updateEvents walks event tables, routes and temporal ranges, and
 * rebuilds point event shapes against the route shape at a chosen date. The public methods add or
 * delete indexes and intersection rows, and list the networks whose persisted classes are
 * intersecting classes.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace ESRI.Solutions.AdvancedLRS.Core {
    /// <summary>
    /// Used by routes to synchronize intersectionClass with EventTables
    /// </summary>
    public partial class IntersectionClassManager {
        // This gets the subset of routeIds that were modified after the startDate.
        // This means either the route was modified (as indicated by the network feature class)
        // or that a feature layer was modified. In that case, we look at all the features
        // that were modified, spatially select all features from the network feature class
        // and return the route ids that intersect the modified features.
        private List<String> queryModifiedRouteIdsFromStartDate(DateTime? startDate,
                                                                List<IntersectingSubLayer> intersectingLayers,
                                                                ITrackCancel trackCancel,
                                                                Geoprocessor geoprocessor) {
            // if any of the layers is not editor-tracked, return empty list
            if (!intersectingLayers.All(il => il.IsEditorTrackingEnabled))
                return new List<String>();
            // This in-memory layer wraps NetworkFeatureClass so that createSelectionSet has a
            // layer to hold its route selection; the "_routes" suffix only names it.
            IFeatureLayer networkFeatureLayer = new FeatureLayerClass();
            networkFeatureLayer.FeatureClass = NetworkFeatureClass;
            networkFeatureLayer.Name = NetworkFeatureClass.AliasName + "_routes";
            HashSet<string> modifiedRouteIds;
            // Filters and cursors registered with ManageLifetime are released when this block
            // ends, including when OperationCanceledException is thrown from inside the loop.
            using (var comReleaser = new ComReleaser()) {
                // Seeds the result with routes edited directly; the sub-layer loop and the
                // intersection query add to this same HashSet, so a route found twice is kept
                // once.
                modifiedRouteIds = getModifiedRouteIds(startDate, networkFeatureLayer);
                var intersectionWhereClauseBuilder = new StringBuilder();
                foreach (var subLayer in intersectingLayers) {
                    // Cancellation is checked once per sub-layer, before any query runs for it.
                    if (!(trackCancel is null)) {
                        if (!trackCancel.Continue()) {
                            throw new OperationCanceledException();
                        }
                        trackCancel.Reset();
                    }
                    // The network class is skipped here because getModifiedRouteIds already
                    // covered it; ReferenceEquals means only the very same object instance is
                    // excluded.
                    if (!ReferenceEquals(subLayer.FeatureLayer.FeatureClass, NetworkFeatureClass)) {
                        (subLayer.FeatureLayer as IFeatureLayerDefinition).DefinitionExpression =
                            GetTemporalWhereClauseForStartDate(startDate,
                                                               subLayer.IsTimeInUTC,
                                                               subLayer.CreationDateFieldName,
                                                               subLayer.EditDateFieldName,
                                                               _lrs.FeatureWorkspace as IWorkspace,
                                                               false);
                        // The layer's definition expression now limits it to features created or
                        // edited since startDate; the same text drives the count, so the count
                        // matches what the layer shows.
                        var queryFilter = new QueryFilterClass { WhereClause = (subLayer.FeatureLayer as IFeatureLayerDefinition).DefinitionExpression };
                        comReleaser.ManageLifetime(queryFilter);
                        var count = subLayer.FeatureLayer.FeatureClass.FeatureCount(queryFilter);
                        // A layer with no recent edits adds nothing and is passed over.
                        if (count == 0) continue;
                        // Too many changed features makes the whole method return an empty list,
                        // the same result as an untracked layer, rather than a partial set.
                        if (count > NumberOfItemsToInOneLoop) {
                            return new List<String>();
                        }
                        // The selection read next on networkFeatureLayer comes from this call,
                        // made with the filtered sub-layer and the route layer.
                        createSelectionSet(geoprocessor, subLayer.FeatureLayer, networkFeatureLayer, trackCancel);

                        var selectionSet = (networkFeatureLayer as IFeatureSelection).SelectionSet;
                        // A null or empty selection means no route meets the changed features; the
                        // feature ids are still gathered below.
                        if (selectionSet != null && selectionSet.Count > 0) {
                            var query = new QueryFilterClass {
                                SubFields = _network.PersistedFeatureClassRouteIdFieldName
                            };
                            query.AddDistinctClause(NetworkFeatureClass);
                            comReleaser.ManageLifetime(query);
                            // A recycling cursor reuses one row object, so each route id is read
                            // out before NextRow is called again.
                            selectionSet.Search(query, true, out var cursor);
                            comReleaser.ManageLifetime(cursor);

                            // The field index comes from NetworkFeatureClass, on the basis that
                            // selection rows share its field layout.
                            int index = NetworkFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                            for (IRow row; (row = cursor.NextRow()) != null; ) {
                                // Null or blank route ids are dropped rather than added as empty
                                // keys.
                                var routeId = row.Value[index].ToNullableString();
                                if (!routeId.IsNullOrWhiteSpace()) {
                                    modifiedRouteIds.Add(routeId);
                                }
                            }
                        }

                        // Reuses the temporal filter, now asking only for the id field, so that
                        // routes already recorded in the intersection class against these features
                        // are found, not only routes the features meet now.
                        queryFilter.SubFields = subLayer.FeatureClassProperties.IdFieldName;
                        queryFilter.AddDistinctClause(subLayer.FeatureLayer.FeatureClass);
                        var featureCursor = subLayer.FeatureLayer.FeatureClass.Search(queryFilter, true);
                        comReleaser.ManageLifetime(featureCursor);

                        var distinctFeatureIDs = new HashSet<string>();
                        int fieldIndex = subLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(subLayer.FeatureClassProperties.IdFieldName);
                        for (IFeature feature; (feature = featureCursor.NextFeature()) != null;) {
                            // A null id becomes "", so the set can hold one empty entry.
                            var id = feature.Value[fieldIndex].ToNullableString() ?? "";
                            distinctFeatureIDs.Add(id);
                        }

                        // One clause per sub-layer, joined by OR; layers A with ids 1,2 and B with
                        // id 7 give (name = A and id in (1,2)) or (name = B and id in (7)).
                        if (intersectionWhereClauseBuilder.Length > 0) {
                            intersectionWhereClauseBuilder.Append(" or ");
                        }

                        intersectionWhereClauseBuilder.Append('(')
                                                     .Append(_intersectionClass.IntersectingFeatureClassNameFieldName)
                                                     .Append(" = ")
                                                     .Append(subLayer.FeatureClassProperties.FeatureClassName.Enquote())
                                                     .Append(" and ")
                                                     .Append(_intersectionClass.FeatureIdFieldName)
                                                     .Append(" in (")
                                                     .Append(distinctFeatureIDs.AsCommaSeparatedString())
                                                     .Append("))");

                        (subLayer.FeatureLayer as IFeatureLayerDefinition).DefinitionExpression = "";
                        (networkFeatureLayer as IFeatureSelection).Clear();
                    }
                }
                // If no sub-layer had changes, the intersection class is not queried at all.
                if (intersectionWhereClauseBuilder.Length > 0) {
                    // Query SDE for intersections
                    var queryFilter = new QueryFilterClass {
                        SubFields = _intersectionClass.RouteIdFieldName,
                        WhereClause = intersectionWhereClauseBuilder.ToString()
                    };
                    queryFilter.AddDistinctClause(IntersectionFeatureClass);
                    comReleaser.ManageLifetime(queryFilter);
                    // Recycling cursor, as above: each route id is read before the next feature is
                    // fetched.
                    var cursor = IntersectionFeatureClass.Search(queryFilter, true);
                    comReleaser.ManageLifetime(cursor);
                    int fieldIndex = IntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.RouteIdFieldName);
                    for (IFeature feature; (feature = cursor.NextFeature()) != null;) {
                        var routeId = feature.Value[fieldIndex].ToNullableString();
                        if (!routeId.IsNullOrWhiteSpace()) {
                            modifiedRouteIds.Add(routeId);
                        }
                    }
                }
            }
            // The log is written before the limit check, so it lists the ids even when an empty
            // list is returned.
            Logger.Info($@"EditorTrackingEnabled. Routes impacted:{modifiedRouteIds.AsCommaSeparatedString()}");
            // The limit is checked again on the merged set; if NumberOfItemsToInOneLoop were 500,
            // 501 distinct route ids would give an empty list.
            return
                modifiedRouteIds.Count > NumberOfItemsToInOneLoop
                    ? new List<string>()
                    : modifiedRouteIds.ToList();
        }

        /// <summary>
        /// Reads distinct, non-blank route ids from rows of the network class that the temporal
        /// clause for startDate matches. The set is empty when the network class is not
        /// editor-tracked. The returned set is new, and the caller keeps adding to it.
        /// </summary>
        private HashSet<String> getModifiedRouteIds(DateTime? startDate, IFeatureLayer networkFeatureLayer) {
            var modifiedRouteIds = new HashSet<string>();
            using (var comReleaser = new ComReleaser()) {
                // Describes the network layer as a sub-layer so that its tracking flag, UTC flag
                // and date field names can build the temporal clause.
                var subLayer = getIntersectingLayer(null, networkFeatureLayer, _network);
                if (subLayer.IsEditorTrackingEnabled) {
                    var queryFilter = new QueryFilterClass {
                        WhereClause =
                            GetTemporalWhereClauseForStartDate(startDate,
                                                               subLayer.IsTimeInUTC,
                                                               subLayer.CreationDateFieldName,
                                                               subLayer.EditDateFieldName,
                                                               _lrs.FeatureWorkspace as IWorkspace,
                                                               false)
                    };
                    queryFilter.SubFields = _network.PersistedFeatureClassRouteIdFieldName;
                    queryFilter.AddDistinctClause(NetworkFeatureClass);
                    comReleaser.ManageLifetime(queryFilter);
                    // Recycling cursor: each id is copied out in the loop before the next feature
                    // replaces it.
                    var routeCursor = NetworkFeatureClass.Search(queryFilter, true);
                    comReleaser.ManageLifetime(routeCursor);
                    int routeFcFieldIndex = NetworkFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                    for (IFeature routeFeature; (routeFeature = routeCursor.NextFeature()) != null;) {
                        var routeId = routeFeature.Value[routeFcFieldIndex].ToNullableString();
                        if (!routeId.IsNullOrWhiteSpace()) {
                            modifiedRouteIds.Add(routeId);
                        }
                    }
                }
            }
            return modifiedRouteIds;
        }

        /// <summary>
        /// Rebuilds point event shapes for every affected route and temporal range. The events
        /// rebuilt are those whose reference offsets point at this intersection class. Each rebuild
        /// treats the route's whole M extent as modified.
        /// </summary>
        private void updateEvents(
            Dictionary<string, List<TemporalRange>> routeIdsAffected,
            ITrackCancel trackCancel,
            IStepProgressor stepProgressor) {
            // Keeps only featurized tables that are offset from a point class whose local table
            // name matches the intersection class name, ignoring case.
            List<EventTable> eventTables = _network.EventTables.FindAll(
                evt =>
                evt.ReferenceOffsetType == EventReferenceOffsetType.OffsetFromPointFC &&
                evt.IsFeaturized &&
                evt.ReferenceOffsetParentFeatureClassStringName.GetLocalTableName()
                   .IsEqual(_intersectionClass.FeatureClassName.GetLocalTableName(), StringComparison.OrdinalIgnoreCase));
            // With no affected routes or no matching tables, the method does nothing.
            if (routeIdsAffected != null &&
                 routeIdsAffected.Count > 0 &&
                !eventTables.IsEmpty()) {
                // Ranges are normalized in place, so the caller's lists are changed too.
                foreach (var kvp in routeIdsAffected) {
                    kvp.Value.NormalizeTemporalRanges();
                }
                // A single CartoRealignRouteInfo, typed as its base, serves every table, route and
                // range.
                RouteEditActivityInfo routeEditActivityInfo =
                    new CartoRealignRouteInfo();
                foreach (EventTable eventTable in eventTables) {
                    // Cancellation is checked per event table, not per route or range.
                    if (trackCancel != null && !trackCancel.Continue()) {
                        throw new OperationCanceledException();
                    }
                    if (stepProgressor != null)
                        stepProgressor.Message = String.Format(Resources.UpdatingRecords, eventTable.Name);
                    // The event feature class and its M tolerance are built once per table and
                    // shared by all its routes.
                    var intersectionFc = DynamicFeatureClass.GetEventFeatureClass(_lrs, _network, eventTable, eventTable.Name, null, null, null);
                    var fcTolerance = intersectionFc.GetMTolerance();
                    foreach (var kvp in routeIdsAffected) {
                        var routeId = kvp.Key;
                        foreach (var dateRange in kvp.Value) {
                            // Picks the date used to read the route and events: an unbounded range
                            // uses now, a range with a start uses that start, and a range with
                            // only an end of 12:00 uses 11:50.
                            DateTime toDate;
                            if (dateRange.FromDate == DateTime.MinValue &&
                                dateRange.ToDate == DateTime.MaxValue)
                                toDate = DateTime.Now;
                            else if (dateRange.FromDate != DateTime.MinValue) {
                                toDate = dateRange.FromDate;
                            } else
                                toDate = dateRange.ToDate.AddMinutes(-10);

                            // A new repository per route and range, because the date is fixed when
                            // it is built.
                            var pointEventRepository = new PointEventRepository(intersectionFc as ESRI.ArcGIS.Geodatabase.ITable,
                                                                                eventTable,
                                                                                toDate,
                                                                                false);
                            // The route shape is taken as of toDate, so events are rebuilt on the
                            // route geometry valid at that time.
                            var route = RouteGeometry.QueryRouteShape(_lrs, _network, routeId, toDate, _networkFeatureClass);
                            // This expects the returned route shape to implement IMSegmentation. A
                            // null shape or another type is skipped.
                            var segmentation = route as IMSegmentation;
                            // A null shape, or one that is not IMSegmentation, is skipped.
                            if (segmentation == null) continue;
                            // Both M pairs span the full route; MMin 0 and MMax 150 give (0, 150,
                            // 0, 150).
                            var modifiedSegment = new ModifiedSegment(segmentation.MMin, segmentation.MMax, segmentation.MMin, segmentation.MMax);

                            routeEditActivityInfo.PointEventsRegenerateShape_ReferenceOffset(
                                routeId,
                                eventTable,
                                pointEventRepository,
                                modifiedSegment,
                                toDate,
                                intersectionFc,
                                route,
                                _lrs,
                                _network,
                                false,
                                fcTolerance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates three indexes named "ix_" plus the field name; a route id field named ROUTEID
        /// gives ix_ROUTEID.
        /// </summary>
        public void AddIndices() {
            IntersectionFeatureClass.AddIndex("ix_" + _intersectionClass.RouteIdFieldName, _intersectionClass.RouteIdFieldName);
            IntersectionFeatureClass.AddIndex("ix_" + _intersectionClass.FromDateFieldName, _intersectionClass.FromDateFieldName);
            IntersectionFeatureClass.AddIndex("ix_" + _intersectionClass.ToDateFieldName, _intersectionClass.ToDateFieldName);
        }

        /// <summary>
        /// Passes bare field names for six fields, three more than AddIndices covers.
        /// </summary>
        public void DeleteIndices() {
            IntersectionFeatureClass.DeleteIndex(_intersectionClass.RouteIdFieldName);
            IntersectionFeatureClass.DeleteIndex(_intersectionClass.FromDateFieldName);
            IntersectionFeatureClass.DeleteIndex(_intersectionClass.ToDateFieldName);
            IntersectionFeatureClass.DeleteIndex(_intersectionClass.IntersectionIdFieldName);
            IntersectionFeatureClass.DeleteIndex(_intersectionClass.FeatureIdFieldName);
            IntersectionFeatureClass.DeleteIndex(_intersectionClass.IntersectingFeatureClassNameFieldName);
        }

        /// <summary>
        /// Fills the intersection class for the given intersecting classes, optionally limited to
        /// startDate, and returns at once for an empty list.
        /// </summary>
        public void AddIntersections(List<IntersectingFeatureClassProperties> adds, IProgressDialogObjects progressDialogObjects, DateTime? startDate = null) {
            if (adds.IsEmpty()) return;
            try {
                // Cancellation is checked once before any layer is opened; later checks rest with
                // generateIntersections.
                if (progressDialogObjects != null && !(progressDialogObjects.TrackCancel is null)) {
                    if (!progressDialogObjects.TrackCancel.Continue()) {
                        throw new OperationCanceledException();
                    }

                }
                List<IntersectingSubLayer> subLayers = getIntersectingLayers(adds, null);

                if (!(progressDialogObjects is null)) {
                    progressDialogObjects.StepProgressor.Message = string.Format(Resources.PopulatingIntersectionFeatureClass, _intersectionClass.Name);
                    progressDialogObjects.StepProgressor.Position = 0;
                    progressDialogObjects.StepProgressor.MinRange = 0;
                    progressDialogObjects.StepProgressor.StepValue = 1;
                    // Ten steps per sub-layer, so three sub-layers give a range of 0 to 30 with
                    // step 1.
                    progressDialogObjects.StepProgressor.MaxRange = subLayers.Count * 10;
                    // The cancel tracker's progressor is cleared, leaving the step progressor set
                    // up above as the one passed on.
                    if (progressDialogObjects.TrackCancel != null)
                        progressDialogObjects.TrackCancel.Progressor = null;
                }

                // Without progressDialogObjects, both trackCancel and stepProgressor are null.
                var trackCancel = progressDialogObjects != null ? progressDialogObjects.TrackCancel : null;
                var stepProgressor = progressDialogObjects != null ? progressDialogObjects.StepProgressor : null;

                // Rows are written into IntersectionFeatureClass; startDate passes through
                // unchanged and is null when the caller omits it.
                generateIntersections(subLayers,
                                      IntersectionFeatureClass,
                                      true,
                                      startDate,
                                      null,
                                      trackCancel,
                                      stepProgressor);
            } catch (Exception ex) {
                // A cancellation is rethrown without logging; other errors are logged, and
                // "throw;" keeps the original stack trace.
                if (!(ex is OperationCanceledException))
                    Logger.ErrorException("Error populating intersection featureclass", ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes every intersection row whose intersecting class name is in the list, with a
        /// single DeleteSearchedRows call.
        /// </summary>
        public void DeleteIntersections(List<IntersectingFeatureClassProperties> deletes, IProgressDialogObjects progressDialogObjects) {
            // An empty list returns before the progress message is set.
            if (deletes.IsEmpty()) return;
            if (progressDialogObjects != null)
                progressDialogObjects.StepProgressor.Message = string.Format(Resources.DeletingIntersections, _intersectionClass.Name);

            using (var comReleaser = new ComReleaser()) {
                var featureClassNames = deletes.Select(del => del.FeatureClassName).ToList();
                var queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                queryFilter.WhereClause = _intersectionClass.IntersectingFeatureClassNameFieldName + " in (" +
                                          featureClassNames.AsCommaSeparatedString(0, featureClassNames.Count, true) + ")";

                ((ITable)IntersectionFeatureClass).DeleteSearchedRows(queryFilter);
            }
        }

        /// <summary>
        /// Maps each intersecting class name to a network in the given workspaces whose persisted
        /// class has the same local table name, ignoring case. It returns null, not an empty set,
        /// when an input is missing or there are no networks.
        /// </summary>
        public IEnumerable<Network> GetIntersectedNetworks(IEnumerable<Lrs> lrsInWorkspace) {
            if (lrsInWorkspace == null || _intersectionClass == null || _intersectionClass.IntersectingFeatureClassNames.IsEmpty()) return null;

            var networksInWorkspace = new List<Network>();
            foreach (Lrs lrs in lrsInWorkspace) {
                networksInWorkspace.AddRange(lrs.Networks);
            }
            if (networksInWorkspace.IsEmpty()) return null;

            // A HashSet, so a network matched by several intersecting classes appears once.
            var networkResult = new HashSet<Network>();
            try {
                var sourceNetFCName = _network.PersistedFeatureClassName.GetLocalTableName();
                foreach (IntersectingFeatureClassProperties item in _intersectionClass.IntersectingFeatureClassNames) {
                    var classNameToCompare = item?.FeatureClassName.GetLocalTableName();
                    // This network's own persisted class is skipped, so it never lists itself.
                    if (classNameToCompare.IsEqual(sourceNetFCName, StringComparison.OrdinalIgnoreCase)) continue;
                    var net = networksInWorkspace.Find(net1 => net1.PersistedFeatureClassName.GetLocalTableName()
                                                                   .IsEqual(classNameToCompare, StringComparison.OrdinalIgnoreCase));
                    if (net != null) networkResult.Add(net);
                }
            } catch (Exception ex) {
                // Errors are logged and swallowed, and whatever networks were matched before the
                // failure are returned.
                Logger.ErrorException($@"Error opening intersection feature classes from the database", ex);
            }
            return networkResult;
        }
    }
}
