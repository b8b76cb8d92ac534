/*
 * Removes redundant intersection points from scratch feature classes, and copies points from one
 * scratch class into another. deletePointsWithinPolygon uses geoprocessing tools to drop points
 * that lie completely inside the intersecting layer's features. runDeleteIdenticalTool reads a
 * point class sorted by route, feature id and date range, groups rows that share those keys, and
 * hands each group to findDuplicateIntersections, which flags coincident points; the flagged
 * object ids are then deleted in batches. mergeIntersectionPoints appends the features of a source
 * class to a target class, matching attributes by field name. The two delete routines turn a COM
 * error reporting an aborted operation into OperationCanceledException, and the row loops poll
 * ITrackCancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public partial class IntersectionClassManager
    {
        #region Other Functions

        /// <summary>
        /// Removes from the named scratch point class the features that lie completely within the
        /// features of intersectingLayer.FeatureLayer. The class is wrapped in a new FeatureLayer
        /// so the geoprocessing tools can work through a layer selection; scratchWorkspace must
        /// support IFeatureWorkspace.
        /// </summary>
        private void deletePointsWithinPolygon(Geoprocessor geoprocessor,
                                               IWorkspace scratchWorkspace,
                                               string inputFeatureClassName,
                                               IntersectingSubLayer intersectingLayer, ITrackCancel trackCancel)
        {
            _runDeletePointsWithinPolygonToolTimer.Start();

            try
            {
                IFeatureWorkspace scratchFeaturWorkspace = scratchWorkspace as IFeatureWorkspace;

                IFeatureClass inputFeatureClass = scratchFeaturWorkspace.OpenFeatureClass(inputFeatureClassName.GetLocalTableName( true));
                IFeatureLayer inputLayer = new FeatureLayer();
                inputLayer.FeatureClass = inputFeatureClass;
                inputLayer.Name = inputFeatureClass.AliasName;

                // NEW_SELECTION replaces any earlier selection on the wrapping layer, so only
                // points chosen by this run are candidates for deletion.
                SelectLayerByLocation selectPointGpTool = new SelectLayerByLocation();
                selectPointGpTool.in_layer = inputLayer;
                selectPointGpTool.overlap_type = "COMPLETELY_WITHIN";
                selectPointGpTool.select_features = intersectingLayer.FeatureLayer;
                selectPointGpTool.selection_type = "NEW_SELECTION";
                geoprocessor.Execute(selectPointGpTool, trackCancel);

                // The selection made by the tool is held on the layer itself; its count decides
                // whether the delete tool runs at all.
                IFeatureSelection selPointFS = (IFeatureSelection)inputLayer;

                if (((IFeatureSelection)inputLayer).SelectionSet.Count > 0)   //Can cause the creation of the schema lock, very destructive, hence the select by location beforehand
                {
                    // DeleteFeatures honours the layer's selection, so only the selected points
                    // are removed from the class.
                    DeleteFeatures deleteFeaturesGpTool = new DeleteFeatures();
                    deleteFeaturesGpTool.in_features = inputLayer;
                    geoprocessor.Execute(deleteFeaturesGpTool, trackCancel);
                }
                selPointFS.Clear();

            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // A COM error whose message contains "operation aborted" is treated as a cancel,
                // so callers handle cancellation through a single exception type; any other COM
                // error is rethrown unchanged.
                if (ex.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    throw new OperationCanceledException();
                }

                throw;
            }
            _runDeletePointsWithinPolygonToolTimer.Stop();

        }

        /// <summary>
        /// Deletes redundant rows from the named scratch point class. When the intersecting
        /// features come from the same network as _network, it deletes points where a route meets
        /// itself. In every case it deletes points that coincide, within the class's XY tolerance,
        /// with another point of the same route, feature id and date range. Object ids are
        /// collected in oidsToDelete and removed only after the cursor has been read to the end.
        /// </summary>
        private void runDeleteIdenticalTool(Geoprocessor geoprocessor,
                                            IWorkspace scratchWorkspace, string featureClassName,
                                            IntersectingSubLayer intersectingLayer,
                                            ITrackCancel trackCancel)
        {
            _runDeleteIdenticalGpToolTimer.Start();

            try
            {
                IFeatureWorkspace scratchFeaturWorkspace = scratchWorkspace as IFeatureWorkspace;
                IFeatureClass fc = scratchFeaturWorkspace.OpenFeatureClass(featureClassName.GetLocalTableName( true));

                using (ComReleaser comReleaser = new ComReleaser())
                {
                    IQueryFilter qf = new QueryFilter();
                    comReleaser.ManageLifetime(qf);

                    // The index from getMergedTableFieldIndex is used directly as a position in
                    // fc, so it has to refer to fc's schema.
                    IField idField = fc.Fields.get_Field(getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.IdFieldName));

                    List<string> fieldList = new List<string>();

                    fieldList.Add(_network.PersistedFeatureClassRouteIdFieldName);
                    fieldList.Add(idField.Name);
                    fieldList.Add(_network.FromDateFieldName);
                    fieldList.Add(_network.ToDateFieldName);



                    // Sorting by route id, feature id, from date and to date puts rows with the
                    // same key next to each other; the grouping loop below relies on that
                    // adjacency and never looks back past the current group.
                    qf.AddOrderByClause(fc, fieldList.AsCommaSeparatedString(false,true));

                    // This is a recycling cursor: the same feature object is reused on each
                    // NextFeature call, so values and coordinates are copied into
                    // IntersectionPointLite before the next row is read.
                    IFeatureCursor branchFeatureCursor = fc.Search(qf, true);
                    comReleaser.ManageLifetime(branchFeatureCursor);
                    HashSet<int> oidsToDelete = new HashSet<int>();

                    List<IntersectionPointLite> intersectionPoints = new List<IntersectionPointLite>();
                    IFeature feature;


                    var routeIdIndex = fc.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                    var idFieldIndex = getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.IdFieldName);
                    var fromDateIndex = fc.Fields.FieldIndex(_network.FromDateFieldName);
                    var toDateIndex = fc.Fields.FieldIndex(_network.ToDateFieldName);

                    // True only when the intersecting layer belongs to the same network as
                    // _network. Only then are the intersecting route id and date fields read and
                    // self-intersections removed.
                    bool createNetwork = intersectingLayer.Network != null &&
                                         intersectingLayer.Network.NetworkId == _network.NetworkId;

                    // A value of -1 marks an intersecting field that is not read.
                    int intersectingRouteIdIndex = -1;
                    int intersectingFromDateIndex = -1;
                    int intersectingToDateIndex = -1;
                    
                    if (createNetwork)
                    {
                        //if intersecting with Z, want the new route, for subsequent runs
                        intersectingRouteIdIndex = getMergedTableFieldIndex(intersectingLayer, _network.PersistedFeatureClassRouteIdFieldName);
                        intersectingFromDateIndex = getMergedTableFieldIndex(intersectingLayer, _network.FromDateFieldName);
                        intersectingToDateIndex = getMergedTableFieldIndex(intersectingLayer, _network.ToDateFieldName);
                    }


                    IntersectionPointLite previousIp = null;

                    bool hasMs = fc.HasMs();
                    // The tolerance of the class's spatial reference is passed to
                    // findDuplicateIntersections as the distance used to decide that two points
                    // share a location.
                    double xyTolerance = ((ISpatialReferenceTolerance)((IGeoDataset)fc).SpatialReference).XYTolerance;

                    int i = 0;
                    while ((feature = branchFeatureCursor.NextFeature()) != null)
                    {

                        var routeId = feature.get_Value(routeIdIndex).ToNullableString();
                        var featureId = feature.get_Value(idFieldIndex).ToNullableString();

                        var fromDate = feature.get_Value(fromDateIndex).ToNullableDateTime();
                        var toDate = feature.get_Value(toDateIndex).ToNullableDateTime();

                        if (createNetwork)
                        {
                            string intersectingRouteId = null;
                            if (intersectingRouteIdIndex >= 0)
                            {
                                intersectingRouteId = feature.get_Value(intersectingRouteIdIndex).ToNullableString();
                            }

                            // The row's validity becomes the overlap of the two date ranges. A
                            // null from date counts as DateTime.MinValue, so a non-null date wins
                            // over null, and the result is null only when both dates are null.
                            if (intersectingFromDateIndex > -1)
                            {
                                var intersectingFromeDate = feature.get_Value(intersectingFromDateIndex).ToNullableDateTime();

                                //take the latest.
                                fromDate = (fromDate ?? DateTime.MinValue) > (intersectingFromeDate ?? DateTime.MinValue) ? fromDate : intersectingFromeDate;
                            }

                            // In the same way a null to date counts as DateTime.MaxValue, so the
                            // earlier non-null end date is kept.
                            if (intersectingToDateIndex > -1)
                            {
                                var intersectingFromeDate = feature.get_Value(intersectingToDateIndex).ToNullableDateTime();

                                //take the earliest
                                toDate = (toDate ?? DateTime.MaxValue) < (intersectingFromeDate ?? DateTime.MaxValue) ? toDate : intersectingFromeDate;
                            }

                            // A point where a route meets itself (the same route id on both sides,
                            // compared ignoring case) is flagged and skipped. It never joins a
                            // group and is not counted by i.
                            if (intersectingRouteId != null && intersectingRouteId.IsEqual(routeId, StringComparison.OrdinalIgnoreCase))
                            {
                                oidsToDelete.Add(feature.OID);
                                continue;
                            }
                        }

                        var point = feature.Shape as IPoint;
                        // Measure is NaN when the class has no Ms; findDuplicateIntersections
                        // treats NaN like a missing measure.
                        IntersectionPointLite ip = new IntersectionPointLite()
                        {
                            RouteId = routeId,
                            FeatureId = featureId,
                            FromDate = fromDate,
                            ToDate = toDate,
                            OID = feature.OID,
                            X = point.X,
                            Y = point.Y,

                            Measure = hasMs ? point.M : double.NaN
                        };

                        // While the key (route, feature id, from date, to date) stays the same,
                        // the point is appended to the current group. When the key changes, the
                        // finished group is checked for duplicates and a new group starts with
                        // this point. Example: keys A, A, B mean that on the third row the two A
                        // points are checked and the list then holds only the B point.
                        if (previousIp != null)
                        {

                            if (previousIp.RouteId == ip.RouteId &&
                                previousIp.FeatureId == ip.FeatureId &&
                                previousIp.FromDate == ip.FromDate &&
                                previousIp.ToDate == ip.ToDate)
                            {

                                intersectionPoints.Add(ip);
                            }
                            else
                            {
                                // find duplicate intersections
                                findDuplicateIntersections(oidsToDelete, intersectionPoints, xyTolerance);
                                intersectionPoints.Clear();
                                intersectionPoints.Add(ip);
                            }

                        }
                        else
                        {
                            intersectionPoints.Add(ip);
                        }

                        previousIp = ip;

                        // i counts only grouped points, so the cancel poll runs after every 1000
                        // of them.
                        i++;
                        // only check for cancel every 1000 records
                        if (i % 1000 == 0 && trackCancel != null && !trackCancel.Continue())
                        {
                            throw new OperationCanceledException();
                        }

                    }


                    // The last group is never closed by a key change inside the loop, so it is
                    // checked here. For an empty class the list is empty and nothing is flagged.
                    findDuplicateIntersections(oidsToDelete, intersectionPoints, xyTolerance);
                    if (trackCancel != null && !trackCancel.Continue())
                    {
                        throw new OperationCanceledException();
                    }

                    if (oidsToDelete.Count > 0)
                    {

                        // The number of batches is rounded up: with a batch size of 1000, 2500
                        // flagged ids give 3 batches of 1000, 1000 and 500.
                        var numberOfDeletesMembersLoops = Math.Ceiling((double)oidsToDelete.Count / NumberOfItemsToInOneLoop).ToInt();

                        for (int j = 0; j < numberOfDeletesMembersLoops; j++)
                        {

                            // Skip/Take walks the set from its start for every batch. This works
                            // because the set is not changed while the batches are taken, so its
                            // enumeration order stays the same.
                            var oidBatchToDelete =
                                oidsToDelete.Skip(j * IntersectionClassManager.NumberOfItemsToInOneLoop)
                                            .Take(IntersectionClassManager.NumberOfItemsToInOneLoop)
                                            .ToList();

                            IQueryFilter intersectionPointsQF = new QueryFilter();
                            comReleaser.ManageLifetime(intersectionPointsQF);
                            // Builds an "OID in (...)" clause for the batch, and
                            // DeleteSearchedRows removes all matching rows in one call.
                            intersectionPointsQF.WhereClause = fc.OIDFieldName + " in (" +oidBatchToDelete.ToList().AsCommaSeparatedString(0, oidBatchToDelete.Count, false, true) + ")";
                            ((ITable) fc).DeleteSearchedRows(intersectionPointsQF);

                            oidBatchToDelete.Clear();
                            if (trackCancel != null && !trackCancel.Continue())
                            {
                                throw new OperationCanceledException();
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A cancel raised inside the try passes through unchanged. Other errors whose
                // message contains "operation aborted" become OperationCanceledException, and the
                // rest are rethrown.
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                if (ex.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    throw new OperationCanceledException();
                }

                throw;
            }
            _runDeleteIdenticalGpToolTimer.Stop();
        }

        /// <summary>
        /// Takes one group of points that share route, feature id and date range, and adds to
        /// oidsToDelete the ids of points that duplicate another point in the group, so one point
        /// is kept per location. Points already in oidsToDelete are ignored, both as keepers and as
        /// matches.
        /// </summary>
        private void findDuplicateIntersections(HashSet<int> oidsToDelete, List<IntersectionPointLite> intersectionPoints, double xyTolerance)
        {
            _findDuplicateGpToolTimer.Start();

            foreach (var intersectionPoint in intersectionPoints)
            {
                // A flagged point is neither kept nor used to flag others, so each cluster of
                // coincident points is settled once, by its first unflagged member.
                if (oidsToDelete.Contains(intersectionPoint.OID))
                {
                    continue;
                }

                // Matching uses IntersectionPointLite.Equals with xyTolerance. Each point is
                // compared with the whole group, so the work grows with the square of the group
                // size.
                var matchingPoints = intersectionPoints.Where(
                    obj => obj.OID != intersectionPoint.OID &&
                           !oidsToDelete.Contains(obj.OID) &&
                           obj.Equals(intersectionPoint, xyTolerance, false)). ToList();

                // When the intersection class has no measure field, the current point is kept and
                // each of its matches is flagged.
                if (matchingPoints.IsEmpty()) continue;
                //we have overlapping points

                if (string.IsNullOrEmpty(_intersectionClass.MeasureFieldName))
                {
                    //no Ms, flag all points after the first for deletion

                    matchingPoints.ForEach(cp => oidsToDelete.Add(cp.OID));
                    continue;
                }

                // Ms:  Find the first one point with Ms to save for the calibration point, delete the rest.
                matchingPoints.Add(intersectionPoint);


                //need to use a point that has a RouteId, we may have added one to the collection with no RouteID, since we don't check for overlapping (physical) network features until after we have loaded all intersecting features

                var validPoint = matchingPoints.FirstOrDefault(cp => cp.Measure.HasValue && !double.IsNaN(cp.Measure.Value));

                // At this point matchingPoints ends with the current point. If no point has a
                // usable measure, or the first one that has a measure lacks a RouteId, the first
                // match is kept instead, and then the current point itself is flagged. Example:
                // with coincident A (OID 1, NaN), B (OID 2, measure 5) and C (OID 3, measure 7),
                // and A processed first, the list is B, C, A. B is kept and C and A are flagged;
                // when B is reached later it has no unflagged partner.
                if (validPoint == null || string.IsNullOrEmpty(validPoint.RouteId))
                {
                    validPoint = matchingPoints[0];
                }

                // Every point except the kept one is flagged, including the current point when
                // another point was chosen.
                matchingPoints.ForEach(cp =>
                    {
                        if (cp.OID != validPoint.OID)
                        {
                            oidsToDelete.Add(cp.OID);
                        }
                    });
            }

            _findDuplicateGpToolTimer.Stop();
        }

        /// <summary>
        /// Appends every feature of sourceFeatureClassName to featureClassToMergeInto, both in
        /// scratchWorkspace. It copies the shape, route id, date range, parent network description
        /// and id, plus the description when the intersecting layer has one. When the intersecting
        /// layer belongs to the same network as _network, it also copies that layer's route id and
        /// date fields. Field positions are resolved once, before the loop.
        /// </summary>
        private void mergeIntersectionPoints(IWorkspace scratchWorkspace, string sourceFeatureClassName, string featureClassToMergeInto, IntersectingSubLayer intersectingLayer, ITrackCancel trackCancel)
        {
            _mergeIntersectionPointsGpToolTimer.Start();

            using (ComReleaser comReleaser = new ComReleaser())
            {
                IFeatureWorkspace scratchFeaturWorkspace = scratchWorkspace as IFeatureWorkspace;
                IFeatureClass fromFC = scratchFeaturWorkspace.OpenFeatureClass(sourceFeatureClassName.GetLocalTableName( true));

                // A null filter returns all rows. The cursor is recycling, which is why the
                // geometry is taken through ShapeCopy below.
                IFeatureCursor fromFC_FeatureCursor = fromFC.Search(null, true);
                comReleaser.ManageLifetime(fromFC_FeatureCursor);


                IFeatureClass toFC = scratchFeaturWorkspace.OpenFeatureClass(featureClassToMergeInto.GetLocalTableName( true));
                // One buffer is reused for every insert. Each row overwrites the same set of
                // fields, because the conditions inside the loop do not change while it runs.
                IFeatureBuffer toFeatureBuffer = toFC.CreateFeatureBuffer();
                comReleaser.ManageLifetime(toFeatureBuffer);


                // Insert(true) buffers the inserted rows; they are written in batches and finally
                // by Flush.
                IFeatureCursor toFC_featureCursor = toFC.Insert(true);
                comReleaser.ManageLifetime(toFC_featureCursor);

                var fromFC_routeIdIndex = fromFC.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                var fromFC_fromDateIndex = fromFC.Fields.FieldIndex(_network.FromDateFieldName);
                var fromFC_toDateIndex = fromFC.Fields.FieldIndex(_network.ToDateFieldName);
                var fromFC_parentDescFieldIndex = fromFC.Fields.FieldIndex(_intersectionClass.ParentNetworkDescriptionFieldName);
                var fromFC_descFieldIndex = getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.DescriptionFieldName);

                // getMergedTableFieldIndex returns a position in the target class. The field name
                // found at that position is looked up in the source class to get the index to read
                // from, and the target index is used for writing. Example: if the description is
                // field 7 in the target and field 4 in the source, values are read from 4 and
                // written to 7.
                if (fromFC_descFieldIndex > -1)
                    fromFC_descFieldIndex = fromFC.FindField(toFC.Fields.get_Field(fromFC_descFieldIndex).Name);

                var fromFC_idIndex = getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.IdFieldName);
                // Unlike the description, the id lookup has no -1 guard, so the id field must
                // exist in the merged schema.
                fromFC_idIndex = fromFC.FindField(toFC.Fields.get_Field(fromFC_idIndex).Name);

                var fromFC_intersectRouteIdIndex = -1;
                var fromFC_intersectFromDateIndex = -1;
                var fromFC_intersectToDateIndex = -1;

                // Despite their names, these hold target-class positions and serve as the write
                // indices for the intersecting fields in the loop.
                var fromFC_intersectRouteIdIndexName = -1;
                var fromFC_intersectFromDateIndexName = -1;
                var fromFC_intersectToDateIndexName = -1;

                if (intersectingLayer.Network != null &&
                    intersectingLayer.Network.NetworkId == _network.NetworkId)
                {
                    //if intersecting with Z, want the new route, for subsequent runs
                    fromFC_intersectRouteIdIndexName = getMergedTableFieldIndex(intersectingLayer, _network.PersistedFeatureClassRouteIdFieldName);
                    fromFC_intersectRouteIdIndex = fromFC.FindField(toFC.Fields.get_Field(fromFC_intersectRouteIdIndexName).Name);

                    fromFC_intersectFromDateIndexName = getMergedTableFieldIndex(intersectingLayer, _network.FromDateFieldName);
                    fromFC_intersectFromDateIndex = fromFC.FindField(toFC.Fields.get_Field(fromFC_intersectFromDateIndexName).Name);

                    fromFC_intersectToDateIndexName = getMergedTableFieldIndex(intersectingLayer, _network.ToDateFieldName);
                    fromFC_intersectToDateIndex = fromFC.FindField(toFC.Fields.get_Field(fromFC_intersectToDateIndexName).Name);
                }

                var toFC_routeIdIndex = toFC.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
                var toFC_fromDateIndex = toFC.Fields.FieldIndex(_network.FromDateFieldName);
                var toFC_toDateIndex = toFC.Fields.FieldIndex(_network.ToDateFieldName);
                var toFC_parentDescFieldIndex = toFC.Fields.FieldIndex(_intersectionClass.ParentNetworkDescriptionFieldName);
                var toFC_descFieldIndex = getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.DescriptionFieldName);
                var toFC_idIndex = getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.IdFieldName);
                
                // Cancellation is checked once before any row is copied.
                if (trackCancel != null && !trackCancel.Continue())
                {
                    throw new OperationCanceledException();
                }

                var fromFC_counter = 0;

                IFeature fromFC_feature;


                while ((fromFC_feature = fromFC_FeatureCursor.NextFeature()) != null)
                {
                    toFeatureBuffer.set_Value(toFC_routeIdIndex, fromFC_feature.get_Value(fromFC_routeIdIndex));
                    toFeatureBuffer.set_Value(toFC_fromDateIndex, fromFC_feature.get_Value(fromFC_fromDateIndex));
                    toFeatureBuffer.set_Value(toFC_toDateIndex, fromFC_feature.get_Value(fromFC_toDateIndex));
                    toFeatureBuffer.set_Value(toFC_parentDescFieldIndex, fromFC_feature.get_Value(fromFC_parentDescFieldIndex));
                    // A description is copied only when the intersecting layer has a description
                    // field in the merged schema.
                    if (toFC_descFieldIndex > -1)
                        toFeatureBuffer.set_Value(toFC_descFieldIndex, fromFC_feature.get_Value(fromFC_descFieldIndex));
                    toFeatureBuffer.set_Value(toFC_idIndex, fromFC_feature.get_Value(fromFC_idIndex));                    

                    if (fromFC_intersectRouteIdIndex >= 0)
                    {
                        toFeatureBuffer.set_Value(fromFC_intersectRouteIdIndexName, fromFC_feature.get_Value(fromFC_intersectRouteIdIndex));
                    }
                    if (fromFC_intersectFromDateIndex >= 0)
                    {
                        toFeatureBuffer.set_Value(fromFC_intersectFromDateIndexName, fromFC_feature.get_Value(fromFC_intersectFromDateIndex));
                    }
                    if (fromFC_intersectToDateIndex >= 0)
                    {
                        toFeatureBuffer.set_Value(fromFC_intersectToDateIndexName, fromFC_feature.get_Value(fromFC_intersectToDateIndex));
                    }


                    // ShapeCopy gives a separate geometry. This is needed because the recycling
                    // cursor reuses the source feature's shape on the next NextFeature call.
                    toFeatureBuffer.Shape = fromFC_feature.ShapeCopy;
                    toFC_featureCursor.InsertFeature(toFeatureBuffer);

                    fromFC_counter++;

                    // Cancellation is polled after every 1000 inserted rows.
                    if (fromFC_counter % 1000 == 0 && trackCancel != null && !trackCancel.Continue())
                    {
                        throw new OperationCanceledException();
                    }
                }
                // Flush writes the rows still held in the insert buffer before the cursor is
                // released.
                toFC_featureCursor.Flush();
            }

            _mergeIntersectionPointsGpToolTimer.Stop();
        }


        #endregion

    }
}
