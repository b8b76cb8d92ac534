/*
 * Reads route intersection points from an intersection feature class and narrows them to the
 * points that changed since a start date, judged by editor tracking fields. getIntersections
 * builds a Hashtable that maps each route id to its list of IntersectionPointLite.
 * filterIntersections keeps every point from layers without editor tracking. It then hands the
 * tracked layers to filterIntersectionsForEditorTrackingLayers, which queries them with the clause
 * from GetTemporalWhereClauseForStartDate and merges the matches into the same filtered tables,
 * skipping duplicates by OID. resolveIntersectionName picks a free numbered name for an
 * intersection, and CompareTo orders nullable dates with null placed last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public partial class IntersectionClassManager
    {
        /// <summary>
        /// Replaces both route-keyed tables with filtered copies when a start date is given. A
        /// point stays if its layer has no editor tracking, if its feature was created or edited
        /// since startDate, or if its route changed on a tracked network.
        /// </summary>
        private void filterIntersections(
            ref Hashtable allCurrentIntersections,
            ref Hashtable allUpdatedIntersections,
            DateTime? startDate)
        {
            // With nothing to filter or no date to filter by, both tables are left exactly as
            // passed in.
            if ((allCurrentIntersections.IsEmpty() && allUpdatedIntersections.IsEmpty()) || startDate == null)
                return;

            var intersectingLayers = getIntersectingLayers(_intersectionClass.IntersectingFeatureClassNames, null);
            // Points from these layers have no creation or edit dates to test, so they are all
            // kept regardless of startDate.
            var intersectingLayersWithoutEditorTracking = intersectingLayers.Where(obj => obj.IsEditorTrackingEnabled == false).Select(obj => obj.FeatureClassProperties.FeatureClassName).ToList();
            var intersectingLayersWithEditorTracking = intersectingLayers.Where(obj => obj.IsEditorTrackingEnabled == true).ToList();

            // If no layer is tracked, no point could be dropped, so the original tables are kept
            // untouched instead of being rebuilt.
            if (intersectingLayersWithEditorTracking.Count == 0)
                return;

            var filteredCurrentIntersections = new Hashtable();
            var filteredUpdatedIntersections = new Hashtable();
            foreach (DictionaryEntry intersection in allCurrentIntersections)
            {
                // Keys are stored as strings in the new tables. A route whose remaining list would
                // be empty gets no entry at all.
                var intersectionPoints = (intersection.Value as List<IntersectionPointLite>).Where(obj => intersectingLayersWithoutEditorTracking.Contains(obj.FeatureClassName)).ToList();
                if (intersectionPoints.Count > 0)
                    filteredCurrentIntersections.Add(intersection.Key.ToString(), intersectionPoints);
            }
            foreach (DictionaryEntry intersection in allUpdatedIntersections)
            {
                var intersectionPoints = (intersection.Value as List<IntersectionPointLite>).Where(obj => intersectingLayersWithoutEditorTracking.Contains(obj.FeatureClassName)).ToList();
                if (intersectionPoints.Count > 0)
                    filteredUpdatedIntersections.Add(intersection.Key.ToString(), intersectionPoints);
            }

            // This pass adds to filteredCurrentIntersections and filteredUpdatedIntersections in
            // place, so it must run after the untracked points are copied and before the ref
            // parameters are reassigned.
            filterIntersectionsForEditorTrackingLayers(allCurrentIntersections, allUpdatedIntersections, startDate, intersectingLayersWithEditorTracking, filteredCurrentIntersections, filteredUpdatedIntersections);

            // Reassigning through ref hands the caller new tables. Routes that kept no points no
            // longer appear in them.
            allCurrentIntersections = filteredCurrentIntersections;
            allUpdatedIntersections = filteredUpdatedIntersections;
        }

        /// <summary>
        /// Adds to the filtered tables the points from tracked layers whose features changed since
        /// startDate. When the network feature class is itself tracked, it also adds whole routes
        /// whose network feature changed. Every merge skips points whose OID is already in the
        /// target list, so a point reached through several layers appears once.
        /// </summary>
        private void filterIntersectionsForEditorTrackingLayers(
            Hashtable allCurrentIntersections,
            Hashtable allUpdatedIntersections,
            DateTime? startDate,
            List<IntersectionClassManager.IntersectingSubLayer> intersectingLayersWithEditorTracking,
            Hashtable filteredCurrentIntersections,
            Hashtable filteredUpdatedIntersections)
        {
            // The query filters and cursors registered here are released when the using block
            // ends, after all layers have been read.
            using (var comReleaser = new ComReleaser())
            {
                foreach (var intLayer in intersectingLayersWithEditorTracking)
                {
                    IQueryFilter queryFilter = new QueryFilterClass();
                    comReleaser.ManageLifetime(queryFilter);
                    // Only the id field is fetched, because the set of changed feature ids is all
                    // this pass needs.
                    queryFilter.SubFields = intLayer.FeatureClassProperties.IdFieldName;
                    // In the default mode the clause selects rows created or edited at or after
                    // startDate. If the layer names neither date field, the clause is empty and
                    // every feature counts as changed.
                    queryFilter.WhereClause = IntersectionClassManager.GetTemporalWhereClauseForStartDate(
                                                                startDate,
                                                                intLayer.IsTimeInUTC,
                                                                intLayer.CreationDateFieldName,
                                                                intLayer.EditDateFieldName,
                                                                _lrs.FeatureWorkspace as IWorkspace);

                    // A recycling cursor reuses one feature object, so each id is copied into the
                    // set before the next row is read.
                    IFeatureCursor featureCursor = intLayer.FeatureLayer.FeatureClass.Search(queryFilter, true);
                    comReleaser.ManageLifetime(featureCursor);
                    HashSet<string> featureIds = new HashSet<string>();
                    IFeature feature;
                    int fieldIndex = intLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(intLayer.FeatureClassProperties.IdFieldName);
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        // Null ids are stored as "", so they match points whose FeatureId was also
                        // read as "".
                        string featureId = feature.Value[fieldIndex].ToNullableString() ?? "";
                        featureIds.Add(featureId);
                    }

                    // A layer with no changed features adds nothing, so both table scans are
                    // skipped for it.
                    if (featureIds.Count == 0)
                        continue;

                    //Ensure no duplicate intersections come for current/updated intersections
                    foreach (DictionaryEntry intersection in allCurrentIntersections)
                    {
                        string currentKey = intersection.Key.ToString();
                        var currentIntersectionPoints = intersection.Value as List<IntersectionPointLite>;
                        // Selects this route's points whose intersecting feature is one of the
                        // changed features.
                        var intersectionPoints = currentIntersectionPoints.Where(obj => featureIds.Contains(obj.FeatureId)).ToList();
                        // When the tracked layer's id field is the network's persisted route id
                        // field, the collected ids are route ids. Points are then also matched on
                        // RouteId.
                        if (intLayer.Network != null && intLayer.FeatureClassProperties.IdFieldName == intLayer.Network.PersistedFeatureClassRouteIdFieldName)
                        {
                            // A point is added by route id only if no point with the same
                            // IntersectionId was already picked by feature id.
                            intersectionPoints.AddRange(currentIntersectionPoints.Where(obj => featureIds.Contains(obj.RouteId) && !intersectionPoints.Any(fp => fp.IntersectionId == obj.IntersectionId)).ToList());
                        }

                        if (intersectionPoints.IsNotEmpty())
                        {
                            if (filteredCurrentIntersections.ContainsKey(currentKey))
                            {
                                var currentIntersections = filteredCurrentIntersections[currentKey] as List<IntersectionPointLite>;
                                // Drops points already present for this route, for example from
                                // the untracked pass or an earlier tracked layer, before appending
                                // the rest.
                                intersectionPoints.RemoveAll(fp => currentIntersections.Exists(cInt => cInt.OID == fp.OID));
                                (filteredCurrentIntersections[currentKey] as List<IntersectionPointLite>).AddRange(intersectionPoints);
                            }
                            else
                            {
                                // The newly built list becomes the route's entry, and later layers
                                // append to it.
                                filteredCurrentIntersections.Add(currentKey, intersectionPoints);
                            }
                        }
                    }

                    // Same selection and merge as above, applied to the updated intersections and
                    // their filtered table.
                    foreach (DictionaryEntry intersection in allUpdatedIntersections)
                    {
                        string updatedKey = intersection.Key.ToString();
                        var updatedIntersectionPoints = intersection.Value as List<IntersectionPointLite>;
                        var intersectionPoints = updatedIntersectionPoints.Where(obj => featureIds.Contains(obj.FeatureId)).ToList();
                        if (intLayer.Network != null && intLayer.FeatureClassProperties.IdFieldName == intLayer.Network.PersistedFeatureClassRouteIdFieldName)
                        {
                            intersectionPoints.AddRange(updatedIntersectionPoints.Where(obj => featureIds.Contains(obj.RouteId) && !intersectionPoints.Any(fp => fp.IntersectionId == obj.IntersectionId)).ToList());
                        }

                        if (intersectionPoints.IsNotEmpty())
                        {
                            if (filteredUpdatedIntersections.ContainsKey(updatedKey))
                            {
                                var updatedIntersections = filteredUpdatedIntersections[updatedKey] as List<IntersectionPointLite>;
                                intersectionPoints.RemoveAll(fp => updatedIntersections.Exists(cInt => cInt.OID == fp.OID));
                                (filteredUpdatedIntersections[updatedKey] as List<IntersectionPointLite>).AddRange(intersectionPoints);
                            }
                            else
                            {
                                filteredUpdatedIntersections.Add(updatedKey, intersectionPoints);
                            }
                        }
                    }
                }
                // Runs once, after all layers. A change to a route's own network feature brings in
                // all of that route's intersections.
                if ((_networkFeatureClass as IDataset).IsEditorTrackingEnabled())
                {
                    // A transient layer is wrapped around the network feature class so it can be
                    // passed to getModifiedRouteIds. The "Modified" suffix only alters its name.
                    IFeatureLayer networkModifiedFeatureLayer = new FeatureLayerClass()
                    {
                        FeatureClass = NetworkFeatureClass,
                        Name = NetworkFeatureClass.AliasName + "Modified"
                    };

                    // The returned route ids are compared against the table keys, which are route
                    // ids converted to strings.
                    HashSet<string> modifiedRouteIds = getModifiedRouteIds(startDate, networkModifiedFeatureLayer);
                    //Ensure no duplicate intersections come for current/updated intersections
                    foreach (DictionaryEntry intersection in allCurrentIntersections)
                    {
                        string currentKey = intersection.Key.ToString();
                        // The whole list for a modified route is merged, not just the points tied
                        // to changed features.
                        if (modifiedRouteIds.Contains(currentKey))
                        {
                            var currentIntersectionPoints = intersection.Value as List<IntersectionPointLite>;
                            if (filteredCurrentIntersections.ContainsKey(currentKey))
                            {
                                var currentIntersections = filteredCurrentIntersections[currentKey] as List<IntersectionPointLite>;
                                // RemoveAll works on the list held by the source table itself, so
                                // entries already in the filtered list are removed from the source
                                // as well.
                                currentIntersectionPoints.RemoveAll(fp => currentIntersections.Exists(cInt => cInt.OID == fp.OID));
                                (filteredCurrentIntersections[currentKey] as List<IntersectionPointLite>).AddRange(currentIntersectionPoints);
                            }
                            else
                            {
                                filteredCurrentIntersections.Add(currentKey, currentIntersectionPoints);
                            }
                        }
                    }

                    // Same whole-route merge as above, for the updated intersections.
                    foreach (DictionaryEntry intersection in allUpdatedIntersections)
                    {
                        string updatedKey = intersection.Key.ToString();
                        if (modifiedRouteIds.Contains(updatedKey))
                        {
                            var updatedIntersectionPoints = intersection.Value as List<IntersectionPointLite>;
                            if (filteredUpdatedIntersections.ContainsKey(updatedKey))
                            {
                                var updatedIntersections = filteredUpdatedIntersections[updatedKey] as List<IntersectionPointLite>;
                                updatedIntersectionPoints.RemoveAll(fp => updatedIntersections.Exists(cInt => cInt.OID == fp.OID));
                                (filteredUpdatedIntersections[updatedKey] as List<IntersectionPointLite>).AddRange(updatedIntersectionPoints);
                            }
                            else
                            {
                                filteredUpdatedIntersections.Add(updatedKey, updatedIntersectionPoints);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orders nullable dates so that null counts as later than any real date. Two nulls compare
        /// equal.
        /// </summary>
        private static int CompareTo(DateTime? dt1, DateTime? dt2)
        {
            if (dt1 == dt2)
                return 0;

            // For example, (null, 1 Jan) gives 1, (1 Jan, null) gives -1, and two real dates use
            // DateTime.CompareTo.
            if (dt1 != null && dt2 != null)
                return dt1.Value.CompareTo(dt2.Value);
            else if (dt1 == null)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// Returns the intersection's name, or that name with the lowest free numeric suffix when
        /// another intersection of the same feature, in the current or updated lists, already has
        /// that name. Matching on class name, feature id and name ignores case.
        /// </summary>
        private static string resolveIntersectionName(List<IntersectionPointLite> currentRouteIntersections, List<IntersectionPointLite> updates, IntersectionPointLite intersection)
        {
            try
            {
                var matchingChanges = new List<IntersectionPointLite>();
                // Candidates are points for the same intersecting feature class and feature id,
                // drawn from both lists.
                matchingChanges.AddRange(currentRouteIntersections.Where(obj => obj.FeatureClassName.IsEqual(intersection.FeatureClassName, StringComparison.OrdinalIgnoreCase) && obj.FeatureId.IsEqual(intersection.FeatureId, StringComparison.OrdinalIgnoreCase)));
                matchingChanges.AddRange(updates.Where(obj => obj.FeatureClassName.IsEqual(intersection.FeatureClassName, StringComparison.OrdinalIgnoreCase) && obj.FeatureId.IsEqual(intersection.FeatureId, StringComparison.OrdinalIgnoreCase)));
                if (matchingChanges.IsEmpty())
                    return intersection.IntersectionName;

                var name = intersection.IntersectionName;
                // The name is returned unchanged when no candidate uses it.
                if (!matchingChanges.Exists(mc => mc.IntersectionName.IsEqual(name, StringComparison.OrdinalIgnoreCase)))
                    return intersection.IntersectionName;
                //resolve the increment
                var suffixes = new List<int>();
                matchingChanges.ForEach(change =>
                {
                    if (change.IntersectionName != null && intersection.IntersectionName != null)
                    {
                        // The base name is removed from each candidate name and the rest is parsed
                        // as an integer. string.Replace is case-sensitive, so a candidate that
                        // matched only by ignoring case yields a non-numeric remainder and is
                        // skipped.
                        var suffix = change.IntersectionName.Replace(intersection.IntersectionName, "").Trim();
                        int suffixInt;
                        if (!suffix.IsNullOrWhiteSpace() && int.TryParse(suffix, out suffixInt))
                        {
                            suffixes.Add(suffixInt);
                        }
                    }
                });
                if (suffixes.Count == 0)
                    return intersection.IntersectionName + " " + 1;
                // After sorting, the loop stops at the first gap. With suffixes [1, 3], 1 moves
                // the index to 2, and 3 is greater than 2, so the loop stops and returns "Main St
                // 2".
                suffixes.Sort();
                var currentIndex = 1;
                foreach (var suffix in suffixes)
                {
                    if (suffix > currentIndex)
                        break;
                    currentIndex++;
                }
                return intersection.IntersectionName + " " + currentIndex;
            }
            catch
            {
                // Any exception while resolving falls back to the unchanged name.
                return intersection.IntersectionName;
            }
        }

        /// <summary>
        /// Reads the intersection feature class into a Hashtable keyed by route id, where each
        /// value is that route's list of IntersectionPointLite. With no selectedRouteIds, all rows
        /// are read in a single query. A cancel request through trackCancel throws
        /// OperationCanceledException.
        /// </summary>
        private Hashtable getIntersections(IFeatureClass intersectionFeatureClass, List<string> selectedRouteIds = null, ITrackCancel trackCancel = null)
        {
            var intersections = new Hashtable();
            using (var comReleaser = new ComReleaser())
            {
                // Field positions are looked up once and reused for every row. FieldIndex gives -1
                // for a missing field.
                int routeIdFieldIndex = intersectionFeatureClass.Fields.FieldIndex(_intersectionClass.RouteIdFieldName);
                int featureIdFieldIndex = intersectionFeatureClass.Fields.FieldIndex(_intersectionClass.FeatureIdFieldName);
                int intersectingFeatureClassNameFieldIndex = intersectionFeatureClass.Fields.FieldIndex(_intersectionClass.IntersectingFeatureClassNameFieldName);
                int intersectionNameFieldIndex = intersectionFeatureClass.Fields.FieldIndex(_intersectionClass.IntersectionNameFieldName);
                int intersectionIdFieldIndex = intersectionFeatureClass.Fields.FieldIndex(_intersectionClass.IntersectionIdFieldName);
                int fromDateFieldIndex = intersectionFeatureClass.Fields.FieldIndex(_intersectionClass.FromDateFieldName);
                int toDateFieldIndex = intersectionFeatureClass.Fields.FieldIndex(_intersectionClass.ToDateFieldName);
                int measureFieldIndex = intersectionFeatureClass.Fields.FieldIndex(_intersectionClass.MeasureFieldName);

                // This tells AsCommaSeparatedString whether the route id field is a string type
                // when building the IN list.
                var isRouteIdStringField = intersectionFeatureClass.Fields.IsStringFieldType(_intersectionClass.RouteIdFieldName);

                int totalLoopCount = 1;
                // Route ids are queried in batches of NumberOfItemsToInOneLoop. For example, 2,500
                // ids with a batch of 1,000 give Math.Ceiling(2.5) = 3 queries, covering ids
                // 0–999, 1000–1999 and 2000–2499.
                if (selectedRouteIds.IsNotEmpty())
                    totalLoopCount = Math.Ceiling(selectedRouteIds.Count / (double)NumberOfItemsToInOneLoop).ToInt();

                for (int routeIdQueryStringCounter = 0; routeIdQueryStringCounter < totalLoopCount; routeIdQueryStringCounter++)
                {
                    IQueryFilter queryFilter = new QueryFilterClass();
                    comReleaser.ManageLifetime(queryFilter);
                    // Ordering by route id keeps each route's rows together, which the grouping
                    // below depends on to build one list per route.
                    queryFilter.AddOrderByClause(intersectionFeatureClass, _intersectionClass.RouteIdFieldName);
                    if (selectedRouteIds.IsNotEmpty())
                    {
                        List<string> currentRoutes = selectedRouteIds.Skip(routeIdQueryStringCounter * NumberOfItemsToInOneLoop).Take(NumberOfItemsToInOneLoop).ToList();
                        // Each query is limited to this batch's slice of route ids.
                        queryFilter.WhereClause = _intersectionClass.RouteIdFieldName + " in (" + currentRoutes.AsCommaSeparatedString(isRouteIdStringField) + ")";
                    }

                    IFeatureCursor featureCursor = intersectionFeatureClass.Search(queryFilter, true);
                    comReleaser.ManageLifetime(featureCursor);
                    List<IntersectionPointLite> routeIntersectionPoints = new List<IntersectionPointLite>();
                    string currentRouteId = null;
                    IFeature feature;
                    long counter = 0;
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        counter++;
                        // Cancellation is checked once every 1,000 rows rather than on every row.
                        if (counter % 1000 == 0)
                        {
                            if (trackCancel != null)
                            {
                                if (!trackCancel.Continue())
                                {
                                    throw new System.OperationCanceledException();
                                }
                            }
                        }

                        // Null route and feature ids become "", so a route with no id is still
                        // stored under a key.
                        string routeId = feature.Value[routeIdFieldIndex].ToNullableString() ?? "";
                        string featureId = feature.Value[featureIdFieldIndex].ToNullableString() ?? "";
                        string intersectingFeatureClassName = feature.Value[intersectingFeatureClassNameFieldIndex].ToNullableString();
                        string intersectionName = feature.Value[intersectionNameFieldIndex].ToNullableString();
                        string intersectionId = feature.Value[intersectionIdFieldIndex].ToNullableString();
                        DateTime? fromDate = feature.Value[fromDateFieldIndex].ToNullableDateTime();
                        DateTime? toDate = feature.Value[toDateFieldIndex].ToNullableDateTime();
                        // The measure field is optional. Without it, Measure stays null instead of
                        // the row being read at index -1.
                        double? measure = measureFieldIndex <= -1 ? null : feature.Value[measureFieldIndex].ToNullableDouble();
                        var intersectionPoint = feature.Shape as IPoint;

                        // A new list starts on the first row and at each change of route id. If a
                        // route's rows were not contiguous, its later list would replace the
                        // earlier one.
                        if (currentRouteId == null || currentRouteId != routeId)
                        {
                            routeIntersectionPoints = new List<IntersectionPointLite>();
                            currentRouteId = routeId;
                        }

                        routeIntersectionPoints.Add(new IntersectionClassManager.IntersectionPointLite()
                        {
                            OID = feature.OID,
                            FeatureClassName = intersectingFeatureClassName,
                            FeatureId = featureId,
                            FromDate = fromDate,
                            IntersectionId = intersectionId,
                            IntersectionName = intersectionName,
                            RouteId = routeId,
                            ToDate = toDate,
                            X = intersectionPoint.X,
                            Y = intersectionPoint.Y,
                            Measure = measure
                        });
                        // The entry is set again on every row, but it always points to the same
                        // list for the current route.
                        intersections[routeId] = routeIntersectionPoints;
                    }
                }
            }
            return intersections;
        }

        /// <summary>
        /// Builds a SQL where clause that tests the creation and edit date fields against
        /// startDate. It returns "" when startDate has no value or neither field name is given. By
        /// default it selects rows created or edited at or after the date. With
        /// selectRecordsLessThanTemporalDate, it selects rows neither created nor edited since the
        /// date, treating null dates as old.
        /// </summary>
        public static string GetTemporalWhereClauseForStartDate(DateTime? startDate, bool isTimeInUTC, string createDateFieldName, string updateDateFieldName, IWorkspace workspace, bool selectRecordsLessThanTemporalDate = false)
        {
            string temporalWhereClause = "";
            if (startDate.HasValue)
            {
                var filterDate = startDate.Value;
                if (isTimeInUTC)
                {
                    // The start date is taken as local time and converted to UTC, so that it
                    // compares correctly with fields stored in UTC.
                    filterDate = DateTime.SpecifyKind(startDate.Value, DateTimeKind.Local).ToUniversalTime();
                }
                DBMSType dbmsType = workspace.GetDBMSType();
                // The date literal is formatted for the workspace's database type, since date
                // syntax differs between databases.
                string sqlForPermissibleStartDatetime = filterDate.FormatDateTime(dbmsType);
                if (!String.IsNullOrEmpty(createDateFieldName))
                {
                    //If it is for archived then record creation date must less than edits date
                    if (selectRecordsLessThanTemporalDate)
                        temporalWhereClause += "(" + createDateFieldName + " is null or " + createDateFieldName + " < " + sqlForPermissibleStartDatetime + ")";
                    else
                        temporalWhereClause += createDateFieldName + " >= " + sqlForPermissibleStartDatetime;
                }

                if (!String.IsNullOrEmpty(updateDateFieldName))
                {
                    if (!String.IsNullOrEmpty(temporalWhereClause))
                        temporalWhereClause += selectRecordsLessThanTemporalDate ? " and " : " or ";

                    if (selectRecordsLessThanTemporalDate)
                        temporalWhereClause += "(" + updateDateFieldName + " is null or " + updateDateFieldName + " < " + sqlForPermissibleStartDatetime + ")";
                    else
                        temporalWhereClause += updateDateFieldName + " >= " + sqlForPermissibleStartDatetime;
                }
            }
            // An empty result means no temporal restriction. Callers that use it as a WhereClause
            // therefore select every row.
            return temporalWhereClause;
        }
    }
}
