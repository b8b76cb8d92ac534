/*
 * Works out which routes an intersection run touches and whether they can be locked, using the
 * partial class's shared _lrs, _network, _intersectionClass, NetworkFeatureClass and
 * ScratchWorkspace state. selectRouteIdsNearTheSelectedRoutes widens a set of route IDs with every
 * route that meets a buffer drawn around them, using geoprocessing tools. CanAcquireRouteLocks
 * gathers candidate routes in one of three ways: from routes edited since a start time, from
 * routes tied to edited intersecting features, or from all routes of the intersected networks. The
 * edited-feature case runs GetUpdatedFeatureIds first and then both FindAffectedRoutes helpers.
 * The resulting routes are then checked against the route lock table for conflicting locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using FieldExtensionMethods = ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.FieldExtensionMethods;
using QueryExtensionMethods = ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.QueryExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public partial class IntersectionClassManager
    {
        /// <summary>
        /// Returns the input IDs plus the IDs of every network route meeting a 150 meter buffer
        /// around those input routes. Empty input returns an empty set and runs no geoprocessing.
        /// </summary>
        public HashSet<string> selectRouteIdsNearTheSelectedRoutes(List<string> routeIds, ITrackCancel trackCancel)
        {
            if (routeIds.IsEmpty())
            {
                return new HashSet<string>();
            }

            Geoprocessor gp = new Geoprocessor();
            // The caller's AddOutputsToMap setting is saved and switched off so the buffer output
            // is not added to a map; the finally block puts it back even when a tool fails.
            bool addOutputsToMap = gp.AddOutputsToMap;
            gp.AddOutputsToMap = false;
            try
            {
                // String route ID fields get quoted values in the IN list below, while numeric
                // ones stay unquoted.
                bool needToQuote = NetworkFeatureClass.Fields.IsStringFieldType(_network.PersistedFeatureClassRouteIdFieldName);
                IFeatureLayer routeFeatureLayer = new FeatureLayerClass();
                routeFeatureLayer.FeatureClass = NetworkFeatureClass;
                routeFeatureLayer.Name = NetworkFeatureClass.AliasName + "_1";
                ((IFeatureLayerDefinition)routeFeatureLayer).DefinitionExpression = 
                    $"{_network.PersistedFeatureClassRouteIdFieldName} in ({routeIds.AsCommaSeparatedString(needToQuote, true)})";
                // A GUID in "N" format (32 hex digits, no hyphens) gives each run its own output
                // class in the scratch workspace, so repeated calls don't collide.
                string bufName = $"{ScratchWorkspace.PathName}\\Buf_{Guid.NewGuid():N}";
                //create a gp buffer
                ESRI.ArcGIS.AnalysisTools.Buffer bufferTool = new ESRI.ArcGIS.AnalysisTools.Buffer();
                bufferTool.in_features = routeFeatureLayer;
                bufferTool.buffer_distance_or_field = "150 Meters";
                bufferTool.out_feature_class = bufName;
                // Passing trackCancel lets the user abort the tool; an abort comes back as a
                // COMException, handled in the catch below.
                gp.Execute(bufferTool, trackCancel);
                //need a featurelayer from buf gp output

                IFeatureWorkspace fws = (IFeatureWorkspace)ScratchWorkspace;
                // The output was written by full path, so it is reopened by its local table name
                // in the scratch workspace.
                IFeatureClass bufFC = fws.OpenFeatureClass(bufName.GetLocalTableName(true));
                
                IFeatureLayer bufFeatureLayer = new FeatureLayerClass();
                bufFeatureLayer.FeatureClass = bufFC;
                bufFeatureLayer.Name = bufFC.AliasName + "_2";

                ((IFeatureLayerDefinition)routeFeatureLayer).DefinitionExpression = "";

                // By this point the route layer's definition expression has been cleared, so the
                // location selection sees the whole network and not only the input routes.
                SelectLayerByLocation selectLayer = new SelectLayerByLocation();
                selectLayer.in_layer = routeFeatureLayer;
                selectLayer.select_features = bufFeatureLayer;

                // The tool writes its result into the route layer's selection, which is read back
                // through IFeatureSelection below.
                gp.Execute(selectLayer, trackCancel);

                // The set is seeded with the input IDs, so they are returned even when the
                // selection is empty.
                HashSet<string> result = new HashSet<string>(routeIds);

                ISelectionSet selectionSet = ((IFeatureSelection)routeFeatureLayer).SelectionSet;
                if (selectionSet.Count > 0)
                {
                    IQueryFilter qf = new QueryFilterClass();
                    qf.SubFields = _network.PersistedFeatureClassRouteIdFieldName;
                    // Only distinct route ID values are read, so a route split over several
                    // features is fetched once.
                    qf.AddDistinctClause(NetworkFeatureClass);
                    ICursor cursor;
                    selectionSet.Search(qf, true, out cursor);
                    IRow row;
                    int routeIdFieldIndex = NetworkFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                    while ((row = cursor.NextRow()) != null)
                    {
                        var routeId = row.Value[routeIdFieldIndex].ToNullableString();
                        // Null or blank route IDs are skipped; the HashSet drops IDs already
                        // present.
                        if (!routeId.IsNullOrWhiteSpace())
                        {
                            result.Add(routeId);
                        }

                    }
                    Marshal.ReleaseComObject(cursor);
                    Marshal.ReleaseComObject(qf);
                }
                return result;
            }
            catch (COMException cex)
            {
                // The geoprocessor reports a cancel only as a COMException whose message contains
                // "operation aborted", so that case becomes an OperationCanceledException. Any
                // other COM error is rethrown with its stack intact.
                if (cex.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                    throw new OperationCanceledException();
                throw;
            }
            finally
            {
                gp.AddOutputsToMap = addOutputsToMap;
            }
        }

        /// <summary>
        /// True only when the intersection class and LRS are set, at least one intersecting class
        /// is listed, and every listed class has editor tracking. An empty list gives false, which
        /// disables the edited-since path in CanAcquireRouteLocks.
        /// </summary>
        private bool IsEditorTrackingEnabledOnAllLayers()
        {
            if (_intersectionClass == null || _lrs == null || _intersectionClass.IntersectingFeatureClassNames.IsEmpty())
                return false;

            foreach (var intersectingClass in _intersectionClass.IntersectingFeatureClassNames)
            {
                if (!((_lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + intersectingClass.FeatureClassName.GetLocalTableName(true))) as IDataset).IsEditorTrackingEnabled())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Collects the OIDs, and optionally the feature ID values, of features created or edited
        /// since startTime. When featureClass or startTime is null, both outputs stay null;
        /// otherwise they are new, possibly empty collections.
        /// </summary>
        private void GetUpdatedFeatureIds(IFeatureClass featureClass, DateTime? startTime, string featureIdFieldName, out ICollection<int> updatedObjectIds, out ICollection<string> updatedFeatureIds)
        {
            updatedObjectIds = null;
            updatedFeatureIds = null;

            if (featureClass == null || startTime == null)
                return;

            // New/modified intersecting features since start time, and edited before current version started.
            bool supportsEditorTracking;
            IField createDateField;
            IField creatorField;
            IField lastEditDateField;
            IField lastEditorField;
            bool isStackable;
            (featureClass as IDataset).GetEditorTrackingInfo(out supportsEditorTracking, out creatorField, out createDateField,
                out lastEditorField, out lastEditDateField, out isStackable);
            // A tracking field may be absent, so its name can be null here; both names go to
            // GetTemporalWhereClauseForStartDate, which builds the date filter.
            var createDateFieldName = createDateField?.Name;
            var lastEditDateFieldName = lastEditDateField?.Name;
            updatedObjectIds = new List<int>();
            updatedFeatureIds = new HashSet<string>();
            // The index stays -1 when no ID field name is given or the field isn't found; then
            // only OIDs are gathered and updatedFeatureIds stays empty.
            var featureIdFieldIndex = -1;
            if (!string.IsNullOrEmpty(featureIdFieldName))
            {
                featureIdFieldIndex = featureClass.Fields.FieldIndex(featureIdFieldName);
            }
            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                queryFilter.WhereClause = GetTemporalWhereClauseForStartDate(startTime, isStackable, createDateFieldName, lastEditDateFieldName, _lrs.FeatureWorkspace as IWorkspace);
                // The fetch is limited to the OID plus the ID field; for an OID field OBJECTID and
                // ID field ASSET_ID, SubFields becomes "OBJECTID,ASSET_ID".
                queryFilter.SubFields = featureClass.OIDFieldName;
                if (featureIdFieldIndex >= 0)
                {
                    queryFilter.SubFields = $"{queryFilter.SubFields},{featureIdFieldName}";
                }
                // The cursor is recycling, so each row object is reused; values are copied out at
                // once as an int and a string.
                var featureCursor = featureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(featureCursor);
                IFeature intersectingFeature;
                
                while ((intersectingFeature = featureCursor.NextFeature()) != null)
                {
                    updatedObjectIds.Add(intersectingFeature.OID);
                    if (featureIdFieldIndex >= 0)
                    {
                        // A null ID is stored as an empty string, so it still takes one slot in
                        // the set.
                        string featureId = intersectingFeature.Value[featureIdFieldIndex].ToNullableString() ?? "";
                        updatedFeatureIds.Add(featureId);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the route IDs of intersection rows already recorded for the given intersecting
        /// class whose feature ID is among the updated ones. It returns without change when any
        /// input or the route or feature ID field is missing.
        /// </summary>
        private void FindAffectedRoutesForExistingIntersections(HashSet<string> affectedRouteIds, string intersectingFeatureClassName, ICollection<string> updatedFeatureIds)
        {
            var routeIdFieldName = _intersectionClass.RouteIdFieldName;
            var featureIdFieldName = _intersectionClass.FeatureIdFieldName;
            if (affectedRouteIds == null || 
                string.IsNullOrEmpty(intersectingFeatureClassName) || 
                string.IsNullOrEmpty(routeIdFieldName) || 
                string.IsNullOrEmpty(featureIdFieldName) ||
                updatedFeatureIds.IsEmpty())
                return;

            var intersectionFeatureClass = _intersectionClass.GetIntersectionFeatureClass(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);
            int routeFieldIndex = intersectionFeatureClass.Fields.FieldIndex(routeIdFieldName);
            int featureFieldIndex = intersectionFeatureClass.Fields.FieldIndex(featureIdFieldName);
            if (routeFieldIndex < 0 || featureFieldIndex < 0)
                return;

            // Search first by intersecting feature class name and query by feature IDs.
            var updatedFeatureIdsList = updatedFeatureIds.ToList();
            // IDs are queried in pages of 1000 to keep each IN list bounded. For 2500 IDs the
            // offsets are 0, 1000 and 2000, and Math.Min clamps the last range to [2000, 2500).
            const int pageSize = 1000;
            int offset = 0;
            while (offset < updatedFeatureIdsList.Count)
            {
                using (var comReleaser = new ComReleaser())
                {
                    IQueryFilter queryFilter = new QueryFilterClass();
                    comReleaser.ManageLifetime(queryFilter);
                    queryFilter.SubFields = routeIdFieldName;
                    // Single quotes in the class name are doubled so the name stays a valid SQL
                    // string literal.
                    queryFilter.WhereClause = $"{_intersectionClass.IntersectingFeatureClassNameFieldName}='{intersectingFeatureClassName.Replace("'", "''")}' AND {featureIdFieldName} IN ({updatedFeatureIdsList.AsCommaSeparatedString(offset, Math.Min(offset + pageSize, updatedFeatureIdsList.Count), true, true)})";
                    // A distinct query returns each route ID once per page.
                    queryFilter.AddDistinctClause(intersectionFeatureClass);
                    var intersectionCursor = intersectionFeatureClass.Search(queryFilter, true);
                    comReleaser.ManageLifetime(intersectionCursor);
                    IFeature intersectionFeature;
                    while ((intersectionFeature = intersectionCursor.NextFeature()) != null)
                    {
                        var routeId = intersectionFeature.Value[routeFieldIndex];
                        // Null and DBNull route values are skipped; the HashSet drops repeats
                        // across pages.
                        if (!routeId.IsNullOrDBNull())
                        {
                            affectedRouteIds.Add(routeId.ToString());
                        }
                    }
                }
                offset += pageSize;
            }
        }

        /// <summary>
        /// Adds routes that spatially meet each updated intersecting feature, which catches
        /// features with no intersection rows yet. This runs one spatial query per updated OID.
        /// </summary>
        private void FindAffectedRoutesForNewIntersections(HashSet<string> affectedRouteIds, ICollection<int> updatedObjectIds, IFeatureClass intersectingFeatureClass)
        {
            if (affectedRouteIds == null || updatedObjectIds.IsEmpty() || intersectingFeatureClass == null)
                return;

            // The network class comes from DynamicFeatureClass for this LRS and network; a null
            // result ends the search with nothing added.
            var networkFeatureClass = Utils.DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network);
            if (networkFeatureClass == null)
                return;

            // Find routes that spatially intersect the updated features.
            ISpatialFilter spatialFilter = new SpatialFilterClass();
            spatialFilter.GeometryField = networkFeatureClass.ShapeFieldName;
            spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
            spatialFilter.SubFields = _network.PersistedFeatureClassRouteIdFieldName;
            // FindField gives -1 when the route ID field is absent, and the method then returns
            // before any query.
            int routeFieldIndex = networkFeatureClass.Fields.FindField(_network.PersistedFeatureClassRouteIdFieldName);
            if (routeFieldIndex < 0)
                return;

            foreach (int updatedObjectId in updatedObjectIds)
            {
                IFeature intersectingFeature = intersectingFeatureClass.GetFeature(updatedObjectId);
                // Features not found or with empty shapes are skipped, since an empty geometry
                // cannot drive a spatial filter.
                if (intersectingFeature != null && !intersectingFeature.Shape.IsEmpty)
                {
                    spatialFilter.Geometry = intersectingFeature.Shape;
                    using (var comReleaser = new ComReleaser())
                    {
                        var networkCursor = networkFeatureClass.Search(spatialFilter, true);
                        comReleaser.ManageLifetime(networkCursor);
                        IFeature networkFeature;
                        while ((networkFeature = networkCursor.NextFeature()) != null)
                        {
                            var affectedRouteId = networkFeature.Value[routeFieldIndex];
                            if (!affectedRouteId.IsNullOrDBNull())
                            {
                                affectedRouteIds.Add(affectedRouteId.ToString());
                            }
                        }
                    }
                    // Each fetched feature is released once its query is done, so COM objects
                    // don't pile up over a long OID list.
                    intersectingFeature.FinalReleaseComObject();
                }
            }
            spatialFilter.FinalReleaseComObject();
        }

        /// <summary>
        /// Returns true when no lock check is needed, when no candidate routes are found, or when
        /// no conflicting lock exists. It returns false with errorCode 1 when the parent version
        /// changed, with errorCode 2 when conflicting locks exist, and also when an exception is
        /// caught. With gpMessages, errors are written there; without it, errorMessage and csvLocks
        /// carry the details back to the caller.
        /// </summary>
        public bool CanAcquireRouteLocks(IEnumerable<Lrs> lrsInWorkspace, IEnumerable<Network> intersectedNetworks, DateTime? startTime, bool creatingNewIntersections, IStepProgressor stepProgressor, IGPMessages gpMessages, out IEnumerable<RouteIdentity> routesToLock, out IEnumerable<RouteLockState> allRouteLockStates, out int errorCode, out string errorMessage, out string csvLocks)
        {
            routesToLock = null;
            allRouteLockStates = null;
            errorCode = 0;
            errorMessage = "";
            csvLocks = null;
            try
            {
                var version = _lrs.IfNotNull(l => l.FeatureWorkspace as IVersion2);
                // Without a versioned workspace or with conflict prevention off, nothing is
                // locked; true is returned and routesToLock stays null.
                if (version == null || !_lrs.ConflictPreventionEnabled)
                {
                    return true;
                }

                // only change the PRODUCT_NAME tag with this warning since this message is
                // not written under its own tag and may butt up against the begin/end CRUD time
                string surrogateParent;
                string lineage;
                // The surrogate-ancestor warning is only produced when a message sink is given.
                if (gpMessages != null && LrsRouteUtils.ConnectedToSurrogateAncestor(_lrs, out surrogateParent, out lineage))
                {
                    string message = string.Format(Resources.CreateIntersectionsSurrogateVersion,
                        surrogateParent, ProductName, lineage);
                    gpMessages.AddWarning(message);
                }

                var versionedWorkspace = version as IVersionedWorkspace;
                if (versionedWorkspace != null && versionedWorkspace.IsParentVersionChanged(_lrs.DefaultVersionName, version.VersionName))
                {
                    // Raise an error if the parent version has changed. In this case, we will not want to lock the
                    // LRS, because the user is likely to reconcile with the parent, which will invalidate the work
                    // that they've done up until the reconcile, requiring them to run the tool again afterward
                    errorCode = 1;
                    // errorCode 1 is set on every path here; only the wording of errorMessage
                    // depends on whether messages go to gpMessages or whether intersections are
                    // being created or updated.
                    if (gpMessages != null)
                    {
                        errorMessage = string.Format(Resources.ReconcileRequired, _lrs.DefaultVersionName);
                        gpMessages.AddError(0, errorMessage);
                    }
                    else if (creatingNewIntersections)
                    {
                        errorMessage = string.Format(Resources.ReconcileBeforeCreatingIntersection, _lrs.DefaultVersionName);
                    }
                    else
                    {
                        errorMessage = string.Format(Resources.ReconcileBeforeUpdatingIntersection, _lrs.DefaultVersionName);
                    }
                    return false;
                }

                if (stepProgressor != null)
                {
                    stepProgressor.Message = Resources.SearchingAffectedRoutes;
                }

                IFeatureClass networkFeatureClass = Utils.DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network);
                // The edited-since path needs a start time, a network class, an update rather than
                // a create, and editor tracking on the network class and on every intersecting
                // class. Creating new intersections always takes one of the other branches.
                bool supportsEditorTracking = startTime != null && networkFeatureClass != null && !creatingNewIntersections && (networkFeatureClass as IDataset).IsEditorTrackingEnabled() && IsEditorTrackingEnabledOnAllLayers();

                // Any updated routes since last edit of the intersection feature class
                var networkRouteRepository = new NetworkRouteRepository(_lrs, _network.NetworkId, false);
                List<NetworkRoute> affectedRoutes;
                // With tracking, only routes created or edited since startTime are read, using the
                // network class's tracking date fields.
                if (supportsEditorTracking)
                {
                    // Get the start date
                    (networkFeatureClass as IDataset).GetEditorTrackingInfo(out _, out _, out var createDateField, out _,
                        out var lastEditDateField, out var isStackable);
                    var createDateFieldName = createDateField?.Name;
                    var lastEditDateFieldName = lastEditDateField?.Name;
                    IQueryFilter queryFilter = new QueryFilterClass();
                    queryFilter.WhereClause = GetTemporalWhereClauseForStartDate(startTime, isStackable, createDateFieldName, lastEditDateFieldName, _lrs.FeatureWorkspace as IWorkspace);
                    affectedRoutes = networkRouteRepository.GetMultipleAsList(queryFilter, false);
                }
                else if (startTime != null)
                {
                    // Without tracking but with a start time, the repository reads all routes as
                    // they stood at that date.
                    networkRouteRepository.TemporalViewDate = startTime.Value;
                    affectedRoutes = networkRouteRepository.GetMultipleAsList();
                }
                else
                {
                    // With no start time, every route is read through a null filter.
                    affectedRoutes = networkRouteRepository.GetMultipleAsList(null, false);
                }

                // Create Identity from network and route
                var routeList = new List<RouteIdentity>();
                if (!affectedRoutes.IsEmpty())
                {
                    // Each route becomes a (network ID, route ID) identity; Distinct relies on
                    // RouteIdentity's equality.
                    var routeIdentities = affectedRoutes.Select(nr => new RouteIdentity(_network.NetworkId, nr.RouteId));
                    routeList.AddRange(routeIdentities.Distinct());
                }

                // Updates to intersecting features.
                var intersectingClasses = _intersectionClass?.IntersectingFeatureClassNames;
                // Edited intersecting features add routes in two ways: from existing intersection
                // rows that reference the edited feature IDs, and from routes meeting the edited
                // shapes.
                if (supportsEditorTracking && _intersectionClass != null && !intersectingClasses.IsEmpty())
                {
                    foreach (var intersectingClass in _intersectionClass.IntersectingFeatureClassNames)
                    {
                        var intersectingFeatureClass =
                            _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + intersectingClass.FeatureClassName.GetLocalTableName(true));
                        GetUpdatedFeatureIds(intersectingFeatureClass, startTime, intersectingClass.IdFieldName, out var updatedObjectIds, out var updatedFeatureIds);
                        // Classes with no edits since startTime add nothing and are skipped.
                        if (updatedObjectIds.IsEmpty())
                            continue;

                        var affectedRouteIds = new HashSet<string>();
                        FindAffectedRoutesForExistingIntersections(affectedRouteIds, intersectingClass.FeatureClassName, updatedFeatureIds);
                        FindAffectedRoutesForNewIntersections(affectedRouteIds, updatedObjectIds, intersectingFeatureClass);
                        if (!affectedRouteIds.IsEmpty())
                        {
                            routeList.AddRange(affectedRouteIds.Select(routeId => new RouteIdentity(_network.NetworkId, routeId)));
                        }
                    }
                }
                else if (lrsInWorkspace != null && intersectedNetworks != null)
                {
                    // not supports Edit Tracking - use allNetwork's all routes
                    foreach (var intersectedNetworkKVP in intersectedNetworks)
                    {
                        var networkId = intersectedNetworkKVP.NetworkId;
                        var relatedLrs = lrsInWorkspace.FirstOrDefault(lrs => lrs != null && !lrs.Networks.IsEmpty() &&
                                                                             lrs.Networks.Exists(net => net.NetworkId == networkId));
                        if (relatedLrs == null) continue;

                        var relatedNetworkRouteRepository = new NetworkRouteRepository(relatedLrs, networkId, false);
                        var networkRoutes = relatedNetworkRouteRepository.GetMultipleAsList();
                        if (networkRoutes.IsEmpty()) continue;

                        var routeIdentities = networkRoutes.Select(nr => new RouteIdentity(networkId, nr.RouteId));
                        routeList.AddRange(routeIdentities.Distinct());
                    }
                }

                // An empty candidate list means nothing to lock, so true is returned with
                // routesToLock and allRouteLockStates still null.
                if (routeList.IsEmpty())
                {
                    return true;
                }

                // Distinct is deferred, so routesToLock is re-evaluated each time it is
                // enumerated.
                routesToLock = routeList.Distinct();

                // Before creating intersections, check for any route locks.
                var repo = new RouteLockRepository(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix);
                // Lock states for all candidate routes are returned to the caller whether or not a
                // conflict is found.
                allRouteLockStates = repo.GetMultipleRouteLockStates(routesToLock.ToList());
                string currentVersionName = (_lrs.FeatureWorkspace as IVersion2).VersionName;
                List<RouteLock> conflictLocks;
                // ConflictLockExists judges the locks against the current version name and lists
                // the conflicting ones in conflictLocks.
                if (allRouteLockStates.ConflictLockExists(_lrs, currentVersionName, out conflictLocks))
                {
                    // Aborting: existing conflict LOCK exists for current version
                    errorCode = 2;

                    /* This filthy mess combines all of the lrs.Networks names into a comma separated string;
                     * it isn't great, but all it's trying to do is to be user friendly in the returned error
                     *  when a conflict exists. */
                    var allNetworks = string.Empty;
                    // Builds a readable list of the LRS network names; for A, B and C it yields
                    // "A, B and C networks", and for a single A it yields "A network".
                    for (var i = 0; i < _lrs.Networks.Count(); i++)
                    {
                        if (i > 0) allNetworks += i == _lrs.Networks.Count - 1 ? " and " : ", ";
                        allNetworks += _lrs.Networks[i].Name;
                    }
                    allNetworks += _lrs.Networks.Count > 1 ? " networks" : " network";

                    // With a message sink, one summary error is followed by one detail error per
                    // conflicting lock. A lock's network name falls back to its NetworkId text
                    // when the network isn't in this LRS.
                    if (gpMessages != null)
                    {
                        errorMessage = string.Format(Resources.IntersectionsUpdateConflictingLockExists, allNetworks);
                        gpMessages.AddError(0, errorMessage);
                        foreach (var rl in conflictLocks)
                        {
                            var network = _lrs.Networks.Find(n => n.NetworkId == rl.NetworkId);
                            var networkName = network != null ? network.Name : rl.NetworkId.ToString();

                            gpMessages.AddError(0, string.Format(Resources.ConflictingLockDetails, networkName,
                                rl.RouteId,
                                rl.EventFeatureClass,
                                rl.LockUser,
                                rl.LockVersion,
                                rl.LockDateTime.ToString()));
                        }
                    }
                    else
                    {
                        // Without a message sink, errorMessage holds only the network phrase, and
                        // csvLocks holds a header row followed by one quoted row per conflicting
                        // lock.
                        errorMessage = allNetworks;

                        var sb = new System.Text.StringBuilder();
                        sb.AppendLine($"{Resources.Network},{Resources.RouteID},{Resources.EventName},{Resources.User},{Resources.Version},{Resources.DateLocked}");
                        foreach (var rl in conflictLocks)
                        {
                            var network = _lrs.Networks.Find(n => n.NetworkId == rl.NetworkId);
                            var networkName = network != null ? network.Name : rl.NetworkId.ToString();
                            sb.Append($"\"{networkName}\",\"{rl.RouteId}\",\"{rl.EventFeatureClass}\",\"{rl.LockUser}\",\"{rl.LockVersion}\",\"")
                                .Append(rl.LockDateTime.ToString())
                                .Append("\"")
                                .AppendLine();
                        }
                        csvLocks = sb.ToString();
                    }
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, leaving errorCode at whatever
                // value it last held.
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }
    }
}
