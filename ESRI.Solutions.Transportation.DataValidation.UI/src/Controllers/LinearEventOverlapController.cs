namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    using ESRI.ArcGIS.Carto;
    using ESRI.ArcGIS.DataManagementTools;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geometry;
    using ESRI.Solutions.AdvancedLRS.Core;
    using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
    using ESRI.Solutions.AdvancedLRS.Core.Utils;
    using ESRI.Solutions.Transportation.DataValidation.Core;
    using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Detects overlaps for Linear Events
    /// </summary>
    public class LinearEventOverlapController : LinearEventViewModel
    {
        public override bool RunCheck(IGPMessages gpMessages, ITrackCancel trackCancel, IWorkspace workspace, Lrs lrs, Network network, DateTime? tvd, double? fromMeasure, double? toMeasure, double? tolerance, EventTable selectedEventTable, bool allRoutes, List<string> selectedRouteIds, HashSet<int> selectedEventOids, IWorkspace outputWorkspace, IFeatureDataset outputFeatureDataset, string outputFeatureClassName)
        {
            try
            {
                IFeatureClass networkFeatureClass = ESRI.Solutions.AdvancedLRS.Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(lrs, network, null);

                int routeIdIdx = networkFeatureClass.FindField(network.PersistedFeatureClassRouteIdFieldName);
                int networkShapeIdx = networkFeatureClass.FindField(networkFeatureClass.ShapeFieldName);
                IGeometryDef networkGeoDef = networkFeatureClass.Fields.get_Field(networkShapeIdx).GeometryDef;
                bool persistedRouteIdIsText = networkFeatureClass.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
                double networkXYTolerance = networkFeatureClass.GetXYTolerance();

                // if no tolerance is given, use the m-resolution as a tolerance
                //
                double networkMResolution = networkFeatureClass.GetMResolution();
                // An explicit tolerance of zero is kept as given. The M resolution is used only
                // when no tolerance was passed and the resolution is a finite number.
                if (!tolerance.HasValue && !networkMResolution.IsNaNOrInfinity())
                {
                    tolerance = networkMResolution;
                }

                // check if output feature class exists, if not create it
                //
                IFeatureClass outputFC;
                if (!CreateOutputFeatureClass(outputWorkspace, outputFeatureDataset, outputFeatureClassName,
                    networkGeoDef, false, out outputFC))
                {
                    gpMessages.AddError(0, Resources.CannotCreateOrOpenOutputFeatureClass);
                    return false;
                }
                StartEditing(outputFC);

                using (var COMReleaser = new ComReleaser())
                {
                    gpMessages.AddMessage(string.Format(Resources.ProcessingLineEventName, selectedEventTable.Name));

                    // open the selected event table
                    //
                    var eventTable = selectedEventTable.GetEventTableIName(lrs, network, tvd, true, workspace).Open() as ITable;

                    // configure query routeId(s)
                    //
                    int eventsCount = 0;
                    int numSegments = 1;
                    if (!allRoutes)
                    {
                        // Search geodb for max 500 routes at a time
                        // Otherwise, a very long where clause may throw invalid SQL error
                        numSegments = selectedRouteIds.Count / 500;
                        if (selectedRouteIds.Count % 500 != 0)
                        {
                            numSegments++;
                        }
                    }

                    _eventCache = new Dictionary<string, object>();
                    for (int segment = 0; segment < numSegments; segment++)
                    {
                        var temporalFilter = new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName, tvd, workspace);
                        IQueryFilter queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = "";

                        // The cache is refilled for each batch. When only selected routes are
                        // checked, the cache is seeded with empty lists for just those ids, and it
                        // starts out empty when all routes are checked.
                        _eventCache.Clear();
                        _eventCacheEmpty = true;

                        if (!allRoutes)
                        {
                            for (int i = segment * 500; i < selectedRouteIds.Count && i < (segment + 1) * 500; i++)
                            {
                                queryFilter.WhereClause += network.PersistedFeatureClassRouteIdFieldName +
                                                          "=" + ExtensionMethods.Enquote(selectedRouteIds[i].EscapeSingleQuotes(), persistedRouteIdIsText) +
                                                          ((i == selectedRouteIds.Count - 1 || i == (segment + 1) * 500 - 1) ? "" : " OR ");
                                if (!_eventCache.ContainsKey(selectedRouteIds[i]))
                                {
                                    _eventCache.Add(selectedRouteIds[i], new List<LineEvent>());
                                }
                            }
                        }

                        // add the temporal  criteria
                        //
                        temporalFilter.AddTemporalFilter(queryFilter, false);

                        // initialize the stepProgressor
                        //
                        if (segment == 0)
                        {
                            // With a single batch, the progressor counts the features the query
                            // returns. With several batches, it counts the selected route ids,
                            // because the filter only holds the first batch at this point.
                            InitStepProgressor(trackCancel,
                                               numSegments == 1 ? networkFeatureClass.FeatureCount(queryFilter) : selectedRouteIds.Count,
                                               LinearEventOverlapDetector.GPDisplayName);
                        }

                        // get the network and look for overlaps
                        //
                        IFeatureCursor cursor = networkFeatureClass.Search(queryFilter, true);
                        COMReleaser.ManageLifetime(cursor);
                        IFeature feature;
                        while ((feature = cursor.NextFeature()) != null)
                        {
                            if (trackCancel != null && !trackCancel.Continue())
                            {
                                gpMessages.AddMessage(Resources.CancelPressed);
                                // A cancel still counts as success, and the finally block still
                                // stops editing and saves the features stored so far.
                                return true;
                            }

                            // This id must match the cache keys exactly, since the overlap lookup
                            // uses string equality on it.
                            string routeId = feature.Value[routeIdIdx].ToString();

                            // populate the event cache
                            PopulateEventCache(tvd, eventTable, selectedEventTable, selectedEventOids, gpMessages);

                            // detect overlaps (if available)
                            int overlapCount;
                            DetectOverlaps(network, tvd, feature, routeId, selectedEventTable, fromMeasure, toMeasure, tolerance, networkXYTolerance, outputFC, out overlapCount);

                            eventsCount += overlapCount;
                        }
                    }

                    gpMessages.AddMessage(string.Format(Resources.DoneProcessingLineEventName, selectedEventTable.Name));

                    gpMessages.AddMessage(string.Format(Resources.OverlapsCountFound, eventsCount.ToString()));
                    gpMessages.AddMessage(" ");
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.InfoException("RunCheck() failed: " + ex.Message, ex);
                return false;
            }
            finally
            {
                // Editing is stopped with saving on every path, so output written before a failure
                // or a cancel is kept.
                StopEditing(true);
            }
        }

        private void DetectOverlaps(Network network, DateTime? tvd, IFeature route, string routeId,
            EventTable eventTable, double? fromMeasure, double? toMeasure, double? tolerance, double networkXYTolerance,
            IFeatureClass outputFC, out int overlapCount)
        {
            overlapCount = 0;

            try
            {
                // s will hold the overlaps detected for the current route feature
                List<SegmentHelper> overlaps = GetAllOverlaps(routeId);

                // sort the overlap collection if required: overlaps who have the same from and to measures and
                // overlaps who are within one overlap
                SortOverlaps(overlaps);

                // SortOverlaps returns early on null, so this null check is reached safely.
                if (overlaps == null || overlaps.Count == 0)
                {
                    return;
                }

                // go through each found overlaps
                var sourceRouteFromToMeasures = route.Shape as IPolyline;

                foreach (var overlap in overlaps)
                {
                    double overlapFrom = overlap.FromM,
                           overlapTo = overlap.ToM;

                    // truncate the overlap as needed
                    if (fromMeasure.HasValue && fromMeasure.Value > overlapFrom)
                        overlapFrom = fromMeasure.Value;
                    if (toMeasure.HasValue && toMeasure.Value < overlapTo)
                        overlapTo = toMeasure.Value;

                    if (overlapFrom > overlapTo)
                    {
                        continue;
                    }
                    // An overlap shorter than the tolerance is treated as measure noise, so with a
                    // tolerance of 0.001 a stretch of [4.0, 4.0005] is dropped.
                    if (tolerance.HasValue && Math.Abs(overlapTo - overlapFrom) < tolerance)
                    {
                        continue;
                    }

                    // Get overlapping geometry along route
                    IPolyline overlappingGeometry = sourceRouteFromToMeasures.GetSubcurveBetweenMs(overlapFrom, overlapTo, 0d);

                    // if the geoemtry is nullable the it has only one point so not an overlap, don't save it
                    if (overlappingGeometry != null && !overlappingGeometry.IsEmpty && overlappingGeometry.Length >= networkXYTolerance)
                    {
                        // store the found overlap as an output featureclass
                        StoreOutputFeature(outputFC, network.Name, routeId, tvd, eventTable.Name, null, overlapFrom, overlapTo, overlappingGeometry as ISegmentCollection);

                        overlapCount++;
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.InfoException("DetectOverlaps() failed: " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Get all overlaps for the given route. There may be more than one overlap, or none at all.
        /// </summary>
        /// <param name="routeId"></param>
        /// <returns></returns>
        private List<SegmentHelper> GetAllOverlaps(string routeId)
        {
            var overlapList = new List<SegmentHelper>();
            if (!_eventCache.ContainsKey(routeId))
            {
                return overlapList;
            }
            var eventList = _eventCache[routeId] as List<LineEvent>;
            if (eventList == null)
            {
                return overlapList;
            }

            // Every pair of events on the route is compared once, which costs n*(n-1)/2 checks, so
            // 100 events give 4950 comparisons. A route with fewer than two events never enters
            // the loop and returns an empty list.
            for (int i = 0; i < eventList.Count - 1; i++)
            {
                var event1 = eventList[i];
                var fromMeasure1 = event1.FromMeasure;
                var toMeasure1 = event1.ToMeasure;
                if (!fromMeasure1.HasValue || !toMeasure1.HasValue)
                {
                    // bad geometry, ignore this measure
                    continue;
                }
                // Measures are put in rising order first, so events digitized against the
                // direction of the route are compared on the same footing as the rest.
                OrderFromToMeasures(ref fromMeasure1, ref toMeasure1);
                for (int j = i + 1; j < eventList.Count; j++)
                {
                    var event2 = eventList[j];
                    var fromMeasure2 = event2.FromMeasure;
                    var toMeasure2 = event2.ToMeasure;
                    if (!fromMeasure2.HasValue || !toMeasure2.HasValue)
                    {
                        continue;
                    }
                    OrderFromToMeasures(ref fromMeasure2, ref toMeasure2);

                    // case 1: event2 starts or ends within event1
                    // then, there is an overlap
                    if ((fromMeasure2 >= fromMeasure1 && fromMeasure2 < toMeasure1) ||
                        (toMeasure2 >fromMeasure1 && toMeasure2 <= toMeasure1))
                    {
                        overlapList.Add(new SegmentHelper(Math.Max(fromMeasure1.Value, fromMeasure2.Value),
                                                          Math.Min(toMeasure1.Value, toMeasure2.Value)));
                    }

                    // case 2: event1 is within event2
                    // then, event1 is entirely an overlap
                    if (fromMeasure1 >= fromMeasure2 && toMeasure1 <= toMeasure2)
                    {
                        overlapList.Add(new SegmentHelper(fromMeasure1.Value, toMeasure1.Value));
                    }
                }
            }

            return overlapList;
        }

        /// <summary>
        /// Make sure to collapse the overlapping records that are right next to each other
        /// Logic: after ordering the overlaps, iterate through them and see if an overlap is to the previous one. If so, combine them.
        /// </summary>
        /// <param name="overlaps"></param>
        private void SortOverlaps(List<SegmentHelper> overlaps)
        {
            if (overlaps == null || overlaps.Count <= 1)
            {
                return;
            }

            overlaps.Sort(new SegmentComparer());

            for (int i = 0; i <= overlaps.Count - 2; i++)
            {
                SegmentHelper a = overlaps[i],
                              b = overlaps[i + 1];
                // if i+1 th overlap overlaps with i, then combine them (update the final i and remove i+1)
                if (b.FromM <= a.ToM)
                {
                    // just need to update a.ToMeasure, and remove the i+1 th element
                    a.ToM = Math.Max(a.ToM, b.ToM);
                    overlaps.RemoveAt(i + 1);
                    // also need to move back by one because there may be another element that overlaps with
                    // the new a
                    i--;
                }
            }
        }
    }
}
