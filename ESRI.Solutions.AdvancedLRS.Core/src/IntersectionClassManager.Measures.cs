/*
 * Recalibrates the M values of intersection points against the current network route shapes, and
 * finds which route ids are related to a given set of route ids. populateMeasures works through
 * the intersection feature class in batches of route ids. For each batch, cacheRouteShapes builds
 * a lookup from route id to temporal range to polyline, which decides the measure written back to
 * each point. getRoutesIntersectingSelectedRoutes uses createSelectionSet (a SelectLayerByLocation
 * run) to select network features touching each batch, then maps ids through the intersection
 * feature class. All methods share the batch size NumberOfItemsToInOneLoop, the _network and
 * _intersectionClass settings, and the timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessor;
using Math = System.Math;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public partial class IntersectionClassManager
    {
        //recalibrates the measures of the intersections using the updated network features measures so the network features are snapped on the intersection features
        private void populateMeasures(IntersectingSubLayer networkLayer, IWorkspace workspace,
            string featureClassName, string routeIdFieldName, string fromDateFieldName, string toDateFieldName, ITrackCancel trackCancel)
        {
            _populateMeasuresGpToolTimer.Start();
            //get featureclass
            IFeatureClass featureClass = (workspace as IFeatureWorkspace).OpenFeatureClass(featureClassName.GetLocalTableName());

            // Route shapes are read from the network layer's class, while the measures are written
            // to the intersection class opened above, so the two are matched only by route id.
            IFeatureClass networkFeatureClass = networkLayer.FeatureLayer.FeatureClass;

            // An intersection class with no route ids leaves nothing to recalibrate, so the method
            // returns before any batch or cancellation check.
            var allRouteIds = getAllRouteIds(featureClass, routeIdFieldName);

            if (allRouteIds.Count == 0)
                return;

            // Cancellation surfaces as OperationCanceledException, so callers must expect it from
            // here and from the periodic checks inside the batches.
            if ((trackCancel != null && !trackCancel.Continue()))
                throw new OperationCanceledException();

            // For example, 2,500 route ids with a batch size of 1,000 give Ceiling(2.5) = 3
            // passes, and the last pass takes ids 2,000 to 2,499.
            var itemCount = Math.Ceiling((double)allRouteIds.Count / NumberOfItemsToInOneLoop).ToInt();
            // This releaser disposes the query filters and cursors of every batch only when the
            // whole loop ends, not after each batch.
            using (var ComReleaser = new ComReleaser())
            {
                for (int i = 0; i < itemCount; i++)
                {
                    // The shape cache below is built for this same slice, so each lookup in the
                    // loop can only find routes of the current batch.
                    var routeIdsToProcess = allRouteIds.Skip(i * NumberOfItemsToInOneLoop).Take(NumberOfItemsToInOneLoop).ToList();

                    // prepare dictionary
                    var routeIdShapes =
                        cacheRouteShapes(networkFeatureClass, routeIdsToProcess, trackCancel);

                    var queryFilter = new QueryFilterClass();
                    bool IsRouteIdAStringType = featureClass.Fields.IsStringFieldType(routeIdFieldName);
                    // The IN list is quoted only when the route id field is a string field, so
                    // numeric ids stay unquoted.
                    queryFilter.WhereClause = routeIdFieldName + " in (" + routeIdsToProcess.AsCommaSeparatedString(IsRouteIdAStringType, true) + ")";
                    ComReleaser.ManageLifetime(queryFilter);

                    // A recycling cursor reuses one feature object on each NextFeature call, so
                    // each row is updated and stored before the cursor advances.
                    IFeatureCursor featureCursor = featureClass.Search(queryFilter, true);
                    ComReleaser.ManageLifetime(featureCursor);

                    int routeIdIndex = featureClass.Fields.FieldIndex(routeIdFieldName);
                    int fromDateIndex = featureClass.Fields.FieldIndex(fromDateFieldName);
                    int toDateIndex = featureClass.Fields.FieldIndex(toDateFieldName);
                    IFeature feature;
                    // One scratch point and one MeasureIdentifier are created per batch and reused
                    // for every feature's measure lookup.
                    IPoint recalibratedPoint = new PointClass();
                    MeasureIdentifier measureIdentifier = new MeasureIdentifier(_lrs, 9);
                    // The counter rises only for rows that resolved a route shape, and every 100th
                    // such row triggers a cancellation check.
                    int counter = 0;
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        {

                            // An intersection row whose route id has no shape in the network for
                            // this batch is skipped.
                            var RouteId = feature.get_Value(routeIdIndex).ToNullableString();
                            var fromDate = feature.get_Value(fromDateIndex).ToNullableDateTime();
                            var toDate = feature.get_Value(toDateIndex).ToNullableDateTime();

                            // A missing from date or to date makes the row open-ended, so a row
                            // with both dates null overlaps every range of its route.
                            fromDate = fromDate.HasValue ? fromDate : DateTime.MinValue;
                            toDate = toDate.HasValue ? toDate : DateTime.MaxValue;

                            Dictionary<TemporalRange, IPolyline> temporalRanges;
                            if (!routeIdShapes.TryGetValue(RouteId, out temporalRanges))
                                continue;
                            // A range matches if it contains fromDate (From <= fromDate < To),
                            // contains toDate (From < toDate <= To), or lies inside the row's
                            // span. For a row from 2010 to 2015, a range from 2012 to 2020 fails
                            // the first test (2012 > 2010) but passes the second (2012 < 2015 and
                            // 2020 >= 2015).
                            var recalibratedTemporalRangeFeatures = temporalRanges.Keys.ToList().FindAll(
                                range =>
                                {
                                    if (range.FromDate <= fromDate && range.ToDate > fromDate)
                                        return true;
                                    else if (range.FromDate < toDate && range.ToDate >= toDate)
                                        return true;
                                    else if (range.FromDate >= fromDate && range.ToDate <= toDate)
                                        return true;
                                    return false;
                                });

                            if (!recalibratedTemporalRangeFeatures.IsEmpty())
                            {
                                IPolyline recalibratedRouteShape = null;
                                // With several matches, the first range in key order whose
                                // FromDate differs from its ToDate wins. If every match has zero
                                // length, no shape is chosen and the row is left unchanged. A
                                // single match is used even when it has zero length.
                                if (recalibratedTemporalRangeFeatures.Count > 1)
                                {
                                    foreach (var recalibratedTemporalRangeFeature in recalibratedTemporalRangeFeatures)
                                    {
                                        if (!(recalibratedTemporalRangeFeature.FromDate == recalibratedTemporalRangeFeature.ToDate))
                                        {
                                            recalibratedRouteShape = temporalRanges[recalibratedTemporalRangeFeature];
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    recalibratedRouteShape = temporalRanges[recalibratedTemporalRangeFeatures[0]];
                                }
                                // calc new measure for point and save the changes
                                if (recalibratedRouteShape != null)
                                {
                                    var pnt = feature.Shape as IPoint;
                                    // The measure is taken where the point falls on the chosen
                                    // route shape. It is written back only when it is finite and
                                    // differs from the current M, so unchanged rows are not stored
                                    // again.
                                    var measure = measureIdentifier.GetMAtPoint(recalibratedRouteShape, pnt, recalibratedPoint);
                                    if (!measure.IsNaNOrInfinity() && measure != pnt.M)
                                    {
                                        pnt.M = measure;
                                        feature.Store();
                                    }

                                    // The counter advances whether or not the measure was stored.
                                    ++counter;
                                    if (counter % 100 == 0)
                                    {
                                        if (trackCancel != null && !trackCancel.Continue())
                                            throw new OperationCanceledException();
                                    }

                                }
                            }
                        }
                    }

                    //releaase
                    var keys = new List<string>(routeIdShapes.Keys);
                    // The cached polylines are ShapeCopy clones owned by this method, so each is
                    // released with FinalReleaseComObject before the next batch builds its own
                    // cache.
                    foreach (var routeId in keys)
                    {
                        var shapes = routeIdShapes[routeId];
                        foreach (var keyValuePair in shapes)
                        {
                            keyValuePair.Value.FinalReleaseComObject();
                        }
                        shapes.Clear();
                    }
                    routeIdShapes.Clear();
                }
            }

            // The timer is stopped only on normal completion, not when the method returns early or
            // throws.
            _populateMeasuresGpToolTimer.Stop();
        }

        /// <summary>
        /// Builds, for the given route ids, a map from network route id to each temporal range of
        /// that route and its polyline. The caller owns the returned polylines and must release
        /// them.
        /// </summary>
        private Dictionary<string, Dictionary<TemporalRange, IPolyline>> cacheRouteShapes(IFeatureClass routeFeatureClass, List<string> routeIdsToProcess, ITrackCancel trackCancel)
        {
            var routeIdShapes = new Dictionary<string, Dictionary<TemporalRange, IPolyline>>(); // dictionary with key as routeId 

            using (var comReleaser = new ComReleaser())
            {
                var queryFilter = new QueryFilterClass();
                bool IsRouteIdAStringType = routeFeatureClass.Fields.IsStringFieldType(_network.PersistedFeatureClassRouteIdFieldName);
                // The IN list is quoted according to whether the network's persisted route id
                // field is a string field.
                queryFilter.WhereClause = _network.PersistedFeatureClassRouteIdFieldName + " in (" + routeIdsToProcess.AsCommaSeparatedString(IsRouteIdAStringType, true) + ")";
                comReleaser.ManageLifetime(queryFilter);

                IFeatureCursor featureCursor = routeFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(featureCursor);

                int networkIdFieldIndex = routeFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                int fromDateFieldIndex = routeFeatureClass.Fields.FieldIndex(_network.FromDateFieldName);
                int toDateFieldIndex = routeFeatureClass.Fields.FieldIndex(_network.ToDateFieldName);
                IFeature feature;
                var counter = 0;

                while ((feature = featureCursor.NextFeature()) != null)
                {
                    var networkId = feature.get_Value(networkIdFieldIndex).ToNullableString();
                    // Null dates become MinValue and MaxValue, so an undated route version is
                    // treated as valid for all time.
                    var fromDate = feature.get_Value(fromDateFieldIndex).ToNullableDateTime() ?? DateTime.MinValue;
                    var toDate = feature.get_Value(toDateFieldIndex).ToNullableDateTime() ?? DateTime.MaxValue;
                    // ShapeCopy gives an independent geometry, which stays valid after the
                    // recycling cursor moves to the next feature.
                    var polyline = feature.ShapeCopy as IPolyline;

                    // Each route id gets one inner dictionary that collects all of its temporal
                    // versions.
                    if (routeIdShapes.ContainsKey(networkId))
                    {
                        var temporalRanges = routeIdShapes[networkId];
                        try
                        {
                            // If a route already has an equal temporal range, Add throws and the
                            // exception is swallowed, so the first shape read for that range is
                            // the one kept.
                            temporalRanges.Add(new TemporalRange(fromDate, toDate), polyline); // this can throw exception because we don't have control over data
                            routeIdShapes[networkId] = temporalRanges;
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        var temporalRanges = new Dictionary<TemporalRange, IPolyline>();
                        temporalRanges.Add(new TemporalRange(fromDate, toDate), polyline);
                        routeIdShapes.Add(networkId, temporalRanges);
                    }

                    ++counter;
                    // Cancellation is checked every 250 network features while the cache is built.
                    if (counter % 250 == 0)
                    {
                        if (trackCancel != null && !trackCancel.Continue())
                            throw new OperationCanceledException();
                    }
                }
            }
            return routeIdShapes;
        }

        /// <summary>
        /// Returns route ids related to the given routes: network routes that spatially touch them,
        /// mapped through the intersection class when its id field differs from the network route
        /// id. The result is empty when no routes are given, when the intersection class does not
        /// target the network, or when editor tracking shows no network edits since startDate.
        /// </summary>
        private HashSet<string> getRoutesIntersectingSelectedRoutes(List<IntersectingSubLayer> intersectingLayers, List<string> routeIds, DateTime? startDate, ITrackCancel trackCancel, Geoprocessor geoprocessor)
        {
            using (ComReleaser comReleaser = new ComReleaser())
            {
                HashSet<string> results = new HashSet<string>();
                if (routeIds.IsEmpty()) // no routes were sent so do not perform any processing
                    return results;

                // The intersection class's entry for the network is found by comparing local table
                // names without regard to case, so qualified and unqualified names still match.
                var index1 = _intersectionClass.IntersectingFeatureClassNames.FindIndex(item => item.FeatureClassName.GetLocalTableName()
                          .IsEqual((NetworkFeatureClass as IDataset).Name.GetLocalTableName(), StringComparison.OrdinalIgnoreCase));
                if (index1 < 0) // intersection class is not targeting network so do not perform any processing
                    return results;

                var networkLayer = intersectingLayers.Find(obj => obj.FeatureLayer.FeatureClass == NetworkFeatureClass);
                // This shortcut applies only when the network layer tracks edits and a start date
                // is given; otherwise the search always runs.
                if (networkLayer.IsEditorTrackingEnabled && startDate.HasValue)
                {
                    // check whether there are any features newer than startDate in network or not
                    var queryFilter = new QueryFilterClass();
                    // selectRecordsLessThanTemporalDate is false, so the clause targets records on
                    // the later side of startDate.
                    queryFilter.WhereClause = GetTemporalWhereClauseForStartDate(
                        startDate, networkLayer.IsTimeInUTC, networkLayer.CreationDateFieldName, networkLayer.EditDateFieldName, _lrs.FeatureWorkspace as IWorkspace, selectRecordsLessThanTemporalDate: false);
                    if (NetworkFeatureClass.FeatureCount(queryFilter) == 0) // no network features are newer than the last process time so do not do anything.
                        return results;
                }

                //define the number of times a loop will be executed is necessary, to first narrow the set into with which we will interact with on the FGDB side.
                //In the past there were people that experiences a query that returned 1000 or more FIDs of UUIDS.
                //To prevent running into that the route ids are processed in batches that stay below that mark.
                var itemCount = Math.Ceiling((double)routeIds.Count / NumberOfItemsToInOneLoop).ToInt();

                // A temporary layer over the same network class serves as the selecting features.
                // Its definition expression limits it to one batch of routes at a time.
                IFeatureLayer selFeatLayer = new FeatureLayerClass { Name = _network.Name, FeatureClass = NetworkFeatureClass };

                bool IsRouteIdAStringType = NetworkFeatureClass.Fields.IsStringFieldType(_network.PersistedFeatureClassRouteIdFieldName);

                for (int i = 0; i < itemCount; i++)
                {
                    var routeIdsToProcess = routeIds.Skip(i * NumberOfItemsToInOneLoop).Take(NumberOfItemsToInOneLoop).ToList();


                    (selFeatLayer as IFeatureLayerDefinition).DefinitionExpression = _network.PersistedFeatureClassRouteIdFieldName + " in (" + routeIdsToProcess.AsCommaSeparatedString(IsRouteIdAStringType, true) + ")";
                    // The selection is made on the real network layer by intersecting it with the
                    // batch routes. A feature intersects itself, so the batch routes are normally
                    // among the selected routes.
                    createSelectionSet(geoprocessor, selFeatLayer, networkLayer.FeatureLayer, trackCancel);

                    // The selected rows are read through a distinct query on the route id field,
                    // so each route id is returned once per batch. Blank ids are dropped.
                    var selectionSet = (networkLayer.FeatureLayer as IFeatureSelection).SelectionSet;
                    if (selectionSet.Count > 0)
                    {
                        //Use search order for memory search which will be faster then a table search.
                        var objQueryFilter = new QueryFilterClass
                        {
                            SubFields = _network.PersistedFeatureClassRouteIdFieldName
                        };
                        objQueryFilter.AddDistinctClause(NetworkFeatureClass);
                        comReleaser.ManageLifetime(objQueryFilter);

                        ICursor pCursor;
                        selectionSet.Search(objQueryFilter, true, out pCursor);
                        comReleaser.ManageLifetime(pCursor);

                        IRow row;
                        var networkIdIndex = NetworkFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                        while ((row = pCursor.NextRow()) != null)
                        {
                            var networkId = row.get_Value(networkIdIndex).ToNullableString();
                            if (!string.IsNullOrWhiteSpace(networkId))
                                results.Add(networkId);
                        }
                    }
                    (networkLayer.FeatureLayer as IFeatureSelection).Clear();
                }
                (selFeatLayer as IFeatureLayerDefinition).DefinitionExpression = "";

                // check if intersection route id is different than network routeid then map intersection features and network features and then perform query
                if (!_intersectionClass.IntersectingFeatureClassNames[index1].IdFieldName.IsEqual(_network.PersistedFeatureClassRouteIdFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    // This runs when the intersection's id field for the network differs from the
                    // network route id field. First, the feature ids of intersection rows on the
                    // batch routes are collected. Next, the network features carrying those ids
                    // yield their route ids.
                    var intersectionFeatureIds = new HashSet<string>();
                    itemCount = Math.Ceiling((double)routeIds.Count / NumberOfItemsToInOneLoop).ToInt();
                    for (int i = 0; i < itemCount; i++)
                    {
                        var routeIdsToProcess = routeIds.Skip(i * NumberOfItemsToInOneLoop).Take(NumberOfItemsToInOneLoop).ToList();

                        var queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = "("
                                                  + _intersectionClass.IntersectingFeatureClassNameFieldName + " = "
                                                  + _intersectionClass.IntersectingFeatureClassNames[index1].FeatureClassName.Enquote();
                        if (_intersectionClass.IntersectingFeatureClassNames[index1].FeatureClassName != (NetworkFeatureClass as IDataset).Name)
                            queryFilter.WhereClause += " or " + _intersectionClass.IntersectingFeatureClassNameFieldName + " = " + (NetworkFeatureClass as IDataset).Name.Enquote();
                        // Route ids are always quoted here, whatever the field type of the network
                        // route id.
                        queryFilter.WhereClause += ") and " + _intersectionClass.RouteIdFieldName + " in (" + routeIdsToProcess.AsCommaSeparatedString(true, true) + ")";

                        queryFilter.SubFields = _intersectionClass.FeatureIdFieldName;
                        Logger.Info("Feature query:" + queryFilter.WhereClause);
                        queryFilter.AddDistinctClause(IntersectionFeatureClass);
                        comReleaser.ManageLifetime(queryFilter);

                        IFeatureCursor featureCursor = IntersectionFeatureClass.Search(queryFilter, true);
                        comReleaser.ManageLifetime(featureCursor);

                        int intersectionFeatureShapeIndex = IntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.FeatureIdFieldName);
                        IFeature feature;

                        while ((feature = featureCursor.NextFeature()) != null)
                        {
                            var intersectionFeatureId = feature.get_Value(intersectionFeatureShapeIndex).ToNullableString();
                            if (!string.IsNullOrWhiteSpace(intersectionFeatureId))
                                intersectionFeatureIds.Add(intersectionFeatureId);
                        }
                    }
                    itemCount = Math.Ceiling((double)intersectionFeatureIds.Count / NumberOfItemsToInOneLoop).ToInt();

                    // The type is checked on the network class because the second query filters
                    // the network class by this id field.
                    bool IsIntersectionRouteIdAStringType = NetworkFeatureClass.Fields.IsStringFieldType(_intersectionClass.IntersectingFeatureClassNames[index1].IdFieldName);

                    for (int i = 0; i < itemCount; i++)
                    {
                        var intersectionFeatureIdsToProcess = intersectionFeatureIds.Skip(i * NumberOfItemsToInOneLoop).Take(NumberOfItemsToInOneLoop).ToList();

                        var queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = _intersectionClass.IntersectingFeatureClassNames[index1].IdFieldName + " in ("
                                                  + intersectionFeatureIdsToProcess.AsCommaSeparatedString(IsIntersectionRouteIdAStringType, true) + ")";
                        queryFilter.SubFields = _network.PersistedFeatureClassRouteIdFieldName;
                        Logger.Info("Route query:" + queryFilter.WhereClause);
                        queryFilter.AddDistinctClause(NetworkFeatureClass);
                        comReleaser.ManageLifetime(queryFilter);

                        IFeatureCursor featureCursor = NetworkFeatureClass.Search(queryFilter, true);
                        comReleaser.ManageLifetime(featureCursor);

                        int routeIdIndex = NetworkFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                        IFeature feature;
                        while ((feature = featureCursor.NextFeature()) != null)
                        {
                            var networkId = feature.get_Value(routeIdIndex).ToNullableString();
                            if (!string.IsNullOrWhiteSpace(networkId))
                                results.Add(networkId);
                        }
                    }
                    // if there are more intersecting features then perform prefiltering 
                    if (results.Count() > routeIds.Count() * 2)
                    {
                        // Prefiltering runs only in this branch, and only when results exceed
                        // twice the input count. For example, 10 input ids with 25 results gives
                        // 25 > 20, so the results are reduced to routes near the input ones; 20
                        // results would be kept as they are.
                        var preFilteredRouteIds = selectRouteIdsNearTheSelectedRoutes(routeIds, trackCancel);
                        results.IntersectWith(preFilteredRouteIds);
                    }
                }
                else
                {
                    // When both id fields are the same, the input route ids are matched against
                    // the intersection's feature id field. The route ids stored on those
                    // intersection rows are returned directly.
                    itemCount = Math.Ceiling((double)routeIds.Count / NumberOfItemsToInOneLoop).ToInt();
                    for (int i = 0; i < itemCount; i++)
                    {
                        var routeIdsToProcess = routeIds.Skip(i * NumberOfItemsToInOneLoop).Take(NumberOfItemsToInOneLoop).ToList();

                        var queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = "("
                                                  + _intersectionClass.IntersectingFeatureClassNameFieldName + " = "
                                                  + _intersectionClass.IntersectingFeatureClassNames[index1].FeatureClassName.Enquote();
                        if (_intersectionClass.IntersectingFeatureClassNames[index1].FeatureClassName != (NetworkFeatureClass as IDataset).Name)
                            queryFilter.WhereClause += " or " + _intersectionClass.IntersectingFeatureClassNameFieldName + " = " + (NetworkFeatureClass as IDataset).Name.Enquote();
                        queryFilter.WhereClause += ") and "
                            + _intersectionClass.FeatureIdFieldName + " in ("
                            + routeIdsToProcess.AsCommaSeparatedString(true, true) + ")";

                        queryFilter.SubFields = _intersectionClass.RouteIdFieldName;
                        queryFilter.AddDistinctClause(IntersectionFeatureClass);
                        comReleaser.ManageLifetime(queryFilter);

                        Logger.Info("Feature query:" + queryFilter.WhereClause);
                        IFeatureCursor featureCursor = IntersectionFeatureClass.Search(queryFilter, true);
                        comReleaser.ManageLifetime(featureCursor);

                        int routeIdIndex = IntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.RouteIdFieldName);
                        IFeature feature;

                        while ((feature = featureCursor.NextFeature()) != null)
                        {
                            var networkId = feature.get_Value(routeIdIndex).ToNullableString();
                            if (!string.IsNullOrWhiteSpace(networkId))
                                results.Add(networkId);
                        }
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Runs SelectLayerByLocation so that the result becomes the selection on targetLayer,
        /// which the caller reads and later clears.
        /// </summary>
        private void createSelectionSet(Geoprocessor geoprocessor, IFeatureLayer selectLayer, IFeatureLayer targetLayer, ITrackCancel trackCancel)
        {
            _selectingFeaturesTimer.Start();
            try
            {
                var gpAnalysisTool = new ESRI.ArcGIS.DataManagementTools.SelectLayerByLocation();
                gpAnalysisTool.in_layer = targetLayer;
                gpAnalysisTool.select_features = selectLayer;
                geoprocessor.Execute(gpAnalysisTool, trackCancel);
            }
            catch (System.Runtime.InteropServices.COMException COMerr)
            {
                // A COM error whose message contains "operation aborted" is turned into
                // OperationCanceledException, matching the cancellation used elsewhere. Any other
                // COM error is rethrown with its stack intact.
                if (COMerr.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    throw new System.OperationCanceledException();
                }
                else
                {
                    throw;
                }
            }
            // The timer stops only when the tool succeeds, not when an exception leaves the
            // method.
            _selectingFeaturesTimer.Stop();
        }
    }
}
