/*
 * Reconciles the intersection points already stored for a network with a freshly computed set,
 * route by route, and saves the difference. compareIntersections reads both sets through
 * getIntersections in batches of route ids and can narrow them by a start date. It then sorts each
 * route's points into adds, updates and deletes by matching on feature class, feature id, date
 * window and XY tolerance. The three lists become geometry-bearing IntersectionPoint records,
 * written through IntersectionPointRepository in the order add, update, delete, while
 * routesAffected collects every touched route with its date windows. getAllRouteIds supplies the
 * full set of route ids when neither a route selection nor a start date limits the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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
    ///     Manages the creation and update of intersection layers for the ALRS
    /// </summary>
    public partial class IntersectionClassManager
    {
        /// <summary>
        /// Produces adds, updates and deletes for one comparison run and writes them straight away,
        /// so the only output is routesAffected, which maps each route id to the date windows of
        /// every point written for it. A route can collect several, possibly repeated, ranges
        /// across the three lists and across batches. Cancellation through trackCancel surfaces as
        /// OperationCanceledException, and by then any batches already processed have been written.
        /// </summary>
        private void compareIntersections(IFeatureClass existingIntersectionFeatureClass,
            IFeatureClass newIntersectionFeatureClass, List<string> selectedRouteIds, DateTime? startDate, ITrackCancel trackCancel, IStepProgressor stepProgressor,
            out Dictionary<string, List<TemporalRange>> routesAffected)
        {
            // Created once and shared by all batches, so ranges from every batch accumulate in one
            // dictionary.
            routesAffected = new Dictionary<string, List<TemporalRange>>();
            if (trackCancel != null && !trackCancel.Continue())
            {
                throw new OperationCanceledException();
            }

            if (stepProgressor != null)
            {
                stepProgressor.Message = Resources.ComparingIntersections;
            }

            HashSet<string> allSelectedRouteIds = null;
            var useSelectedRouteIds = false;

            // A non-empty caller selection wins outright, and the start date then only filters
            // within those routes.
            if (!selectedRouteIds.IsEmpty())
            {
                allSelectedRouteIds = selectedRouteIds.ToHashSet();
                useSelectedRouteIds = true;
            }

            // With no selection and no start date, every route id found in either class is
            // compared, so routes present on only one side are covered too. With a start date but
            // no selection, the ids stay null and a single pass hands a null route filter to
            // getIntersections.
            if (allSelectedRouteIds == null && !startDate.HasValue)
            {
                allSelectedRouteIds = getAllRouteIds(existingIntersectionFeatureClass);
                allSelectedRouteIds.UnionWith(getAllRouteIds(newIntersectionFeatureClass));
                useSelectedRouteIds = true;
            }

            // Example: 2,500 route ids with a batch size of 1,000 gives Math.Ceiling(2.5) = 3
            // loops, the last taking 500 ids; without route ids there is exactly one pass.
            var numberOfLoops = useSelectedRouteIds
                ? Math.Ceiling(allSelectedRouteIds.Count / (double)NumberOfItemsToInOneLoop).ToInt()
                : 1;

            for (var i = 0; i < numberOfLoops; i++)
            {
                List<string> currentIterationSelectedRouteIds = null;
                if (useSelectedRouteIds)
                {
                    // Skip and Take over the HashSet rely on its enumeration order staying the
                    // same between iterations, which holds because the set is not modified inside
                    // the loop; batch 2 of the example takes items 1,000 to 1,999.
                    currentIterationSelectedRouteIds = allSelectedRouteIds.Skip(i * NumberOfItemsToInOneLoop)
                        .Take(NumberOfItemsToInOneLoop).ToList();
                }

                var subSetTimer = new Timer("getIntersections", true);
                // Both sides are read with the same route filter, so a route's old and new points
                // always land in the same batch.
                var newIntersections =
                    getIntersections(newIntersectionFeatureClass, currentIterationSelectedRouteIds, trackCancel);
                var existingIntersections =
                    getIntersections(existingIntersectionFeatureClass, currentIterationSelectedRouteIds,
                        trackCancel);
                subSetTimer.Stop(true);
                if (trackCancel != null && !trackCancel.Continue())
                {
                    throw new OperationCanceledException();
                }

                // filterIntersections receives both tables by ref and may replace them; the keys
                // read below come from whatever it leaves.
                if (startDate != null)
                {
                    subSetTimer = new Timer("filterIntersections", true);
                    filterIntersections(ref existingIntersections, ref newIntersections, startDate);
                    subSetTimer.Stop(true);
                }

                // Checked again after the read and filter, then Reset before the comparison phase
                // starts.
                if (trackCancel != null)
                {
                    if (!trackCancel.Continue())
                    {
                        throw new OperationCanceledException();
                    }

                    trackCancel.Reset();
                }

                if (stepProgressor != null)
                {
                    // Progress position is a multiple of the number of intersecting feature
                    // classes; the final step after the loop uses the next multiple.
                    stepProgressor.Position = _intersectionClass.IntersectingFeatureClassNames.Count * 11;
                }

                subSetTimer = new Timer("compareIntersections", true);

                // The hashtables are keyed by route id and hold List<IntersectionPointLite>
                // values, as the casts below assume.
                var existingRouteIds = new HashSet<string>(existingIntersections.Keys.Cast<string>());
                var newRouteIds = new HashSet<string>(newIntersections.Keys.Cast<string>());
                var adds = new List<IntersectionPointLite>();
                var updates = new List<IntersectionPointLite>();
                var deletes = new List<IntersectionPointLite>();

                //only create inter info
                var routeIdsOnlyInNewRoutes = newRouteIds.Except(existingRouteIds).ToHashSet();

                // Reused for each new-only route as the list of points accepted so far, which also
                // feeds name resolution.
                List<IntersectionPointLite> intersectionsOnThisRoute;

                // Tolerance comes from the existing class's spatial reference and serves both
                // point equality and, squared, the geometry-move search; the same reference is
                // stamped on every written point.
                var spRef = (((IGeoDataset)(existingIntersectionFeatureClass)).SpatialReference);
                var xyTol = ((ISpatialReferenceTolerance)spRef).XYTolerance;

                // Routes with no stored points produce only adds. A point within tolerance of one
                // already accepted is dropped, and each survivor's name is resolved against the
                // points accepted before it on the same route, so the order of the source list
                // decides which near-duplicate is kept.
                foreach (var unqRouteId in routeIdsOnlyInNewRoutes)
                {
                    intersectionsOnThisRoute = new List<IntersectionPointLite>();
                    var updatedIntersectionsOnThisRoute = newIntersections[unqRouteId] as List<IntersectionPointLite>;

                    //do create
                    foreach (var uch in updatedIntersectionsOnThisRoute)
                    {
                        if (!intersectionsOnThisRoute.Any(interectPnt => uch.Equals(interectPnt, xyTol)))
                        {
                            uch.IntersectionName = resolveIntersectionName(new List<IntersectionPointLite>(),
                                intersectionsOnThisRoute, uch);
                            intersectionsOnThisRoute.Add(uch);
                        }
                    }

                    adds.AddRange(intersectionsOnThisRoute);
                }

                var counter = 0;
                // Routes that exist only in the new set were handled above; this loop covers every
                // route that has stored points.
                foreach (DictionaryEntry existingRouteDE in existingIntersections)
                {
                    counter += 1;
                    // Cancellation is polled only every 500 routes here.
                    if (counter % 500 == 0 && trackCancel != null && !trackCancel.Continue())
                    {
                        throw new OperationCanceledException();
                    }

                    var existingRouteId = existingRouteDE.Key.ToString();
                    var currentIntersectionsOnThisRoute =
                        existingRouteDE.Value as List<IntersectionPointLite>;
                    // Copies are taken before later steps change some stored points in place
                    // (dates and measure on a geometry move); they seed name resolution for this
                    // route's new points.
                    var currentIntersectionsClone = new List<IntersectionPointLite>();
                    if (currentIntersectionsOnThisRoute != null)
                        currentIntersectionsOnThisRoute.ForEach(cint => currentIntersectionsClone.Add(cint.Clone() as IntersectionPointLite));
                    // A route with stored points but no new points loses all of them, though they
                    // still pass the class filter at write time before being deleted.
                    if (!newRouteIds.Contains(existingRouteId))
                    {
                        //this entire route does not exist anymore? have to delete all of its intersections.
                        deletes.AddRange(currentIntersectionsOnThisRoute);
                        continue;
                    }

                    var updatedIntersectionsOnThisRoute = new List<IntersectionPointLite>();

                    ((List<IntersectionPointLite>)newIntersections[existingRouteId]).ForEach(intersectionPoint =>
                    {
                        // New points on the route are deduplicated with the two-argument Equals
                        // within tolerance, keeping the first of each cluster.
                        if (!updatedIntersectionsOnThisRoute.Any(upInt => intersectionPoint.Equals(upInt, xyTol)))
                        {
                            updatedIntersectionsOnThisRoute.Add(intersectionPoint);
                        }
                    });

                    //for all the intersections in the current list, if the intersections in updated list
                    //have one of the current values, then its an exisiting or modified intersection
                    //else its a delete

                    //Deletes & same interpoint in new features
                    var intersectionsInCurrentlListButNotInUpdatedList = new List<IntersectionPointLite>();
                    // The three-argument Equals decides identity here and at the mirror step
                    // below; a stored point with an identical new point is left untouched and
                    // appears in no list.
                    currentIntersectionsOnThisRoute.ForEach(cInt =>
                    {
                        if (!updatedIntersectionsOnThisRoute.Any(upInt => cInt.Equals(upInt,xyTol, true)))
                        {
                            intersectionsInCurrentlListButNotInUpdatedList.Add(cInt);
                        }
                    });
                        
                    // Sorting both leftover lists by class, feature id and dates gives the pairing
                    // loop a fixed processing order that does not depend on read order.
                    intersectionsInCurrentlListButNotInUpdatedList = intersectionsInCurrentlListButNotInUpdatedList
                        .OrderBy(obj => obj.FeatureClassName).ThenBy(obj => obj.FeatureId)
                        .ThenBy(obj => obj.FromDate).ThenBy(obj => obj.ToDate).ToList();

                    //intersection ids used more than once on this route: delete one of them
                    var inputIntersectionIds = currentIntersectionsOnThisRoute.GroupBy(x => x.IntersectionId)
                        .Where(g => g.Count() > 1).Select(y => y.Key).ToList();
                    // Where two stored points on this route share an IntersectionId, the first in
                    // stored order is queued for deletion once. The check against deletes spans
                    // all routes of the batch, so an id already queued from any route suppresses
                    // it. The point is not taken out of the route's list.
                    if (!inputIntersectionIds.IsEmpty())
                    {
                        foreach (var intersectionId in inputIntersectionIds)
                        {
                            if (deletes.Exists(obj => obj.IntersectionId == intersectionId) == false)
                            {
                                deletes.Add(currentIntersectionsOnThisRoute.First(obj =>
                                    obj.IntersectionId == intersectionId));
                            }
                        }
                    }

                    //this list will end up being the adds as well as updates with the point existing
                    var intersectionsInUpdatedListButNotCurrentList = new List<IntersectionPointLite>();
                    // Candidates for adds; entries are removed as they are paired with a vanished
                    // stored point, and whatever remains is added.
                    updatedIntersectionsOnThisRoute.ForEach(upInt =>
                    {
                        if (!currentIntersectionsOnThisRoute.Any(cInt => cInt.Equals(upInt, xyTol, true)))
                        {
                            intersectionsInUpdatedListButNotCurrentList.Add(upInt);
                        }
                    });

                    intersectionsInUpdatedListButNotCurrentList = intersectionsInUpdatedListButNotCurrentList
                        .OrderBy(obj => obj.FeatureClassName).ThenBy(obj => obj.FeatureId)
                        .ThenBy(obj => obj.FromDate).ThenBy(obj => obj.ToDate).ToList();

                    // Each stored point with no identical new point is either paired with a new
                    // point, becoming an update, or deleted. Pairing removes the chosen new point
                    // from the candidates, so two stored points cannot claim the same one.
                    foreach (var intersection in intersectionsInCurrentlListButNotInUpdatedList)
                    {
                        //figure out if modification is about attributes or geometry. if attributes, find same interpoint and attribute it
                        //if geometry, find closest and attribute it
                        var matchedChanges = intersectionsInUpdatedListButNotCurrentList.FindAll(obj =>
                            obj.FeatureClassName.IsEqual(intersection.FeatureClassName,
                                StringComparison.OrdinalIgnoreCase) &&
                            obj.FeatureId.IsEqual(intersection.FeatureId,
                                StringComparison.OrdinalIgnoreCase) &&
                            GenericUtils.TimeSpansOverlap(intersection.FromDate, intersection.ToDate,
                                obj.FromDate, obj.ToDate));

                        if (matchedChanges.IsEmpty())
                        {
                            //either the intersection with in the same window is moved somewhere else
                            //or two of the same interpoint on same route merged.
                            var geomModification = intersectionsInUpdatedListButNotCurrentList.FindAll(obj =>
                                (obj.FeatureClassName.IsEqual(intersection.FeatureClassName,
                                    StringComparison.OrdinalIgnoreCase) &&
                                 obj.FeatureId.IsEqual(intersection.FeatureId, StringComparison.OrdinalIgnoreCase) &&
                                 (obj.FromDate == intersection.FromDate || obj.ToDate == intersection.ToDate)) &&
                                Math.Pow(intersection.X - obj.X, 2) + Math.Pow(intersection.Y - obj.Y, 2) <=
                                Math.Pow(xyTol, 2));

                            if (!geomModification.IsEmpty())
                            {
                                var closestItem = geomModification[0];

                                //if multiple changes, find the one with the date window that is closest in time
                                DateTime? fromDate = closestItem.FromDate;
                                DateTime? toDate = closestItem.ToDate;
                                double? measure = closestItem.Measure;
                                // A candidate replaces the current pick when CompareTo ranks its
                                // to date (if the stored point shares its from date) or its from
                                // date (otherwise) at or below the pick's. Because of <=, ties go
                                // to the later candidate in the sorted list, and the first
                                // candidate is compared with itself.
                                foreach (var changes in geomModification)
                                {
                                    if (intersection.FromDate == changes.FromDate
                                        ? CompareTo(changes.ToDate, closestItem.ToDate) <= 0
                                        : CompareTo(changes.FromDate, closestItem.FromDate) <= 0)
                                    {
                                        closestItem = changes;
                                        fromDate = closestItem.FromDate;
                                        toDate = closestItem.ToDate;
                                        measure = closestItem.Measure;
                                    }
                                }

                                // The stored object itself is updated and keeps its OID, id, name
                                // and original coordinates; only the dates and measure come from
                                // the candidate.
                                intersection.FromDate = fromDate;
                                intersection.ToDate = toDate;
                                intersection.Measure = measure;
                                updates.Add(intersection);
                                // Removing the paired candidate by OID keeps it out of the adds.
                                intersectionsInUpdatedListButNotCurrentList.RemoveAt(
                                    intersectionsInUpdatedListButNotCurrentList.FindIndex(obj =>
                                        obj.OID == closestItem.OID));
                            }
                            else
                            {
                                // No counterpart by dates or by position, so the stored point is
                                // deleted.
                                deletes.Add(intersection);
                            }
                        }
                        else
                        {
                            //loops through all changes that match, if label and attributes match this should work fine.
                            //if the label has changes, but only one to one has a match, neither will be removed.
                            var closestIndex = 0;
                            var shortestDistance = double.MaxValue;
                            for (var j = 0; j < matchedChanges.Count; j++)
                            {
                                var matchedChange = matchedChanges[j];
                                var dist = Math.Sqrt(Math.Pow(intersection.X - matchedChange.X, 2) +
                                                     Math.Pow(intersection.Y - matchedChange.Y, 2));
                                if (dist < shortestDistance)
                                {
                                    closestIndex = j;
                                    shortestDistance = dist;
                                }
                            }

                            // A clone carries the stored OID, IntersectionId and name onto the new
                            // position, measure and dates, so the existing record is updated
                            // rather than a new one added.
                            var pnt = intersection.Clone() as IntersectionPointLite;
                            pnt.X = matchedChanges[closestIndex].X;
                            pnt.Y = matchedChanges[closestIndex].Y;
                            pnt.Measure = matchedChanges[closestIndex].Measure;
                            pnt.FromDate = matchedChanges[closestIndex].FromDate;
                            pnt.ToDate = matchedChanges[closestIndex].ToDate;
                            updates.Add(pnt);
                            intersectionsInUpdatedListButNotCurrentList.RemoveAt(
                                intersectionsInUpdatedListButNotCurrentList.FindIndex(uch =>
                                    uch.OID == matchedChanges[closestIndex].OID));
                        }

                    }

                    // Unpaired new points become adds. Names are resolved against this route's
                    // stored points plus all updates so far in the batch, and each named point
                    // joins that pool so later points see it.
                    intersectionsInUpdatedListButNotCurrentList.ForEach(uch =>
                    {
                        uch.IntersectionName = resolveIntersectionName(currentIntersectionsClone, updates, uch);
                        currentIntersectionsClone.Add(uch);
                    });
                    adds.AddRange(intersectionsInUpdatedListButNotCurrentList);
                }

                // M and Z awareness of every written point follows the existing class.
                var hasMs = existingIntersectionFeatureClass.HasMs();
                var hasZs = existingIntersectionFeatureClass.HasZs();
                var routeDateWindowAdds = new List<IntersectionPoint>();

                if (trackCancel != null)
                {
                    if (!trackCancel.Continue())
                    {
                        throw new OperationCanceledException();
                    }

                    trackCancel.Reset();
                }

                subSetTimer.Stop(true);

                subSetTimer = new Timer("writeIntersectionsToDB", true);

                // Each add becomes a fresh point geometry in the existing class's spatial
                // reference, and its date window is recorded against its route in routesAffected.
                foreach (var intersectionPointLite in adds)
                {
                    IPoint insPnt = new PointClass();
                    insPnt.PutCoords(intersectionPointLite.X, intersectionPointLite.Y);
                    insPnt.SpatialReference = spRef;
                    ((IMAware)insPnt).MAware = hasMs;
                    ((IZAware)insPnt).ZAware = hasZs;

                    routeDateWindowAdds.Add(new IntersectionPoint
                    {
                        FeatureClassName = intersectionPointLite.FeatureClassName,
                        FeatureId = intersectionPointLite.FeatureId,
                        FromDate = intersectionPointLite.FromDate,
                        ToDate = intersectionPointLite.ToDate,
                        IntersectionId = intersectionPointLite.IntersectionId,
                        IntersectionName = intersectionPointLite.IntersectionName,
                        RouteId = intersectionPointLite.RouteId,
                        Measure = intersectionPointLite.Measure,
                        Shape = insPnt
                    });
                    var temporalRange =
                        new TemporalRange(intersectionPointLite.FromDate, intersectionPointLite.ToDate);
                    if (routesAffected.ContainsKey(intersectionPointLite.RouteId))
                    {
                        routesAffected[intersectionPointLite.RouteId].Add(temporalRange);
                    }
                    else
                    {
                        routesAffected.Add(intersectionPointLite.RouteId, new List<TemporalRange> { temporalRange });
                    }
                }

                var intersectionRepository =
                    new IntersectionPointRepository(_lrs, _network.NetworkId, _intersectionClass.IntersectionClassId);
                // Writes happen per batch in the order add, update, delete, through one repository
                // bound to this LRS network and intersection class.
                intersectionRepository.Add(routeDateWindowAdds);

                var routeDateWindowUpdates = new List<IntersectionPoint>();
                // Unlike adds, updates carry the stored ObjectId.
                foreach (var pnt in updates)
                {
                    IPoint updPoint = new PointClass();
                    updPoint.PutCoords(pnt.X, pnt.Y);
                    updPoint.SpatialReference = spRef;
                    ((IMAware)updPoint).MAware = hasMs;
                    ((IZAware)updPoint).ZAware = hasZs;

                    routeDateWindowUpdates.Add(new IntersectionPoint
                    {
                        ObjectId = pnt.OID,
                        FeatureClassName = pnt.FeatureClassName,
                        FeatureId = pnt.FeatureId,
                        FromDate = pnt.FromDate,
                        ToDate = pnt.ToDate,
                        IntersectionId = pnt.IntersectionId,
                        IntersectionName = pnt.IntersectionName,
                        RouteId = pnt.RouteId,
                        Measure = pnt.Measure,
                        Shape = updPoint
                    });

                    var temporalRange = new TemporalRange(pnt.FromDate, pnt.ToDate);
                    if (routesAffected.ContainsKey(pnt.RouteId))
                    {
                        routesAffected[pnt.RouteId].Add(temporalRange);
                    }
                    else
                    {
                        routesAffected.Add(pnt.RouteId, new List<TemporalRange> { temporalRange });
                    }
                }

                intersectionRepository.Update(routeDateWindowUpdates);

                var routeDateWindowDeletes = new List<IntersectionPoint>();
                foreach (var delete in deletes)
                {
                    // A delete is written only when its RouteId is null or empty, or its feature
                    // class is one of this intersection class's intersecting feature classes,
                    // compared case-insensitively. Other queued deletes are dropped but still
                    // counted in the log below.
                    if (string.IsNullOrEmpty(delete.RouteId) ||
                        (!delete.FeatureClassName.IsNullOrWhiteSpace() && _intersectionClass
                             .IntersectingFeatureClassNames.Any(cls =>
                                 cls.FeatureClassName.IsEqual(delete.FeatureClassName,
                                     StringComparison.OrdinalIgnoreCase))))
                    {
                        IPoint delPoint = new PointClass();
                        delPoint.PutCoords(delete.X, delete.Y);
                        delPoint.SpatialReference = spRef;
                        ((IMAware)delPoint).MAware = hasMs;
                        ((IZAware)delPoint).ZAware = hasZs;

                        routeDateWindowDeletes.Add(new IntersectionPoint
                        {
                            ObjectId = delete.OID,
                            FeatureClassName = delete.FeatureClassName,
                            FeatureId = delete.FeatureId,
                            FromDate = delete.FromDate,
                            ToDate = delete.ToDate,
                            IntersectionId = delete.IntersectionId,
                            IntersectionName = delete.IntersectionName,
                            RouteId = delete.RouteId,
                            Measure = delete.Measure,
                            Shape = delPoint
                        });

                        var temporalRange = new TemporalRange(delete.FromDate, delete.ToDate);
                        if (routesAffected.ContainsKey(delete.RouteId))
                        {
                            routesAffected[delete.RouteId].Add(temporalRange);
                        }
                        else
                        {
                            routesAffected.Add(delete.RouteId, new List<TemporalRange> { temporalRange });
                        }
                    }
                }

                intersectionRepository.Delete(routeDateWindowDeletes);
                subSetTimer.Stop(true);
 
                // Counts are per batch, and the delete count is taken before the class filter.
                Logger.Info($"No. of Adds:{adds.Count}");
                Logger.Info($"No. of Updates:{updates.Count}");
                Logger.Info($"No. of Deletes:{deletes.Count}");
                // Clearing empties this batch's collections before the next batch reads its own.
                existingRouteIds?.Clear();
                existingIntersections?.Clear();
                newRouteIds?.Clear();
                newIntersections?.Clear();
            }

            // Final progress step after all batches.
            if (stepProgressor != null)
            {
                stepProgressor.Message = "Updating the intersection feature class";
                stepProgressor.Position = _intersectionClass.IntersectingFeatureClassNames.Count * 12;
            }
        }

        /// <summary>
        /// Returns the distinct non-null route ids in the given class, read from routeIdFieldName
        /// or, when that is null or empty, from the intersection class's route id field.
        /// </summary>
        private HashSet<string> getAllRouteIds(IFeatureClass intersectionFeatureClass, string routeIdFieldName = null)
        {
            var routeIds = new HashSet<string>();

            if (string.IsNullOrEmpty(routeIdFieldName))
            {
                routeIdFieldName = _intersectionClass.RouteIdFieldName;
            }

            // ComReleaser releases the query filter and cursor when the block ends, including on
            // an exception.
            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                // Only the route id field is fetched and a distinct clause is added to the filter;
                // the HashSet still removes any repeats.
                queryFilter.SubFields = routeIdFieldName;
                queryFilter.AddDistinctClause(intersectionFeatureClass);

                // A recycling cursor reuses one feature object per row, which works here because
                // only the value's string is kept before advancing.
                IFeatureCursor intersectionFeatureCursor = intersectionFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(intersectionFeatureCursor);

                var intersectionFieldIndex = intersectionFeatureClass.Fields.FieldIndex(routeIdFieldName);

                IFeature currentFeature;
                while ((currentFeature = intersectionFeatureCursor.NextFeature()) != null)
                {
                    var val = currentFeature.Value[intersectionFieldIndex];
                    // Null and DBNull values are skipped, so features without a route id never
                    // enter the comparison set.
                    if (!val.IsNullOrDBNull())
                    {
                        routeIds.Add(val.ToString());
                    }
                }
            }

            return routeIds;
        }
    }
}
