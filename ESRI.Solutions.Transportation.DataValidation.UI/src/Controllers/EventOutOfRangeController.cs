/*
 * Checks linear-referencing events against the measure range of their routes and writes each
 * offending event to an output feature class as a feature. RunCheck opens the network feature
 * class and creates the output class. It then walks the routes in batches of up to 500 selected
 * IDs, filling the inherited event and calibration-point caches before handing each route to
 * DetectMeasuresOutOfRange. That method builds measure gaps for the route, tests the cached point
 * or line events against them, and stores one subcurve feature per invalid event. The widened
 * overall limits are kept in two fields, set per route and read by both event tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public class EventOutOfRangeController : LinearEventViewModel
    {
        /// <summary>
        /// Requested overall measure window, widened by the tolerance; null means no limit on that
        /// side. These are written by DetectMeasuresOutOfRange just before the event tests run and
        /// read only by them.
        /// </summary>
        private double? _adjustedFromMeasure;
        private double? _adjustedToMeasure;

        public EventOutOfRangeController()
        {
            // Clears the inherited _lineEventsOnly flag for this controller, whose RunCheck
            // handles point and line event tables alike.
            _lineEventsOnly = false;
        }

        /// <summary>
        /// Returns false if the output class cannot be created or an exception is caught; returns
        /// true on success and also when the user cancels. StopEditing(true) runs in the finally
        /// block on every path, including the early returns.
        /// </summary>
        public override bool RunCheck(IGPMessages gpMessages, ITrackCancel trackCancel, IWorkspace workspace,
                                      Lrs lrs, Network network, DateTime? tvd,
                                      double? fromMeasure, double? toMeasure, double? tolerance,
                                      EventTable selectedEventTable, bool allRoutes, List<string> selectedRouteIds,
                                      HashSet<int> selectedEventOids, IWorkspace outputWorkspace,
                                      IFeatureDataset outputFeatureDataset, string outputFeatureClassName)
        {
            try
            {
                IFeatureClass networkFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
                int routeIdFieldIndex = networkFC.FindField(network.PersistedFeatureClassRouteIdFieldName);
                int shapeFieldIndex = networkFC.FindField(networkFC.ShapeFieldName);
                IGeometryDef outputGeomDef = networkFC.Fields.Field[shapeFieldIndex].GeometryDef;
                bool routeIdFieldIsString = networkFC.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
                double networkXYTolerance = networkFC.GetXYTolerance();
                double networkMResolution = networkFC.GetMResolution();

                // update the tolerance
                if (!tolerance.HasValue && !networkMResolution.IsNaNOrInfinity())
                    tolerance = networkMResolution;

                // tweak the geometry definition if needed
                if (selectedEventTable.IsPointEvent)
                {
                    // Cloned so that switching the geometry type to point changes only the output
                    // definition, not the network field's own geometry definition.
                    outputGeomDef = outputGeomDef.Clone() as IGeometryDef;
                    ((IGeometryDefEdit)outputGeomDef).GeometryType_2 = esriGeometryType.esriGeometryPoint;
                }

                // create or open the output fc
                IFeatureClass outputFC;
                if (!CreateOutputFeatureClass(outputWorkspace, outputFeatureDataset, outputFeatureClassName, outputGeomDef, true,
                                              out outputFC))
                {
                    gpMessages.AddError(0, Resources.CannotCreateOrOpenOutputFeatureClass);
                    return false;
                }

                StartEditing(outputFC);

                using (var comReleaser = new ComReleaser())
                {
                    gpMessages.AddMessage(string.Format(Resources.ProcessingEvent, selectedEventTable.Name));

                    // get the event table to work with
                    ITable eventTable = selectedEventTable.GetEventTableIName(lrs, network, tvd, true, workspace).Open() as ITable;

                    // loop through the routes
                    //  -- segmenting request if 'All routes selected'
                    int count = 0;
                    // When all routes are wanted, a single pass runs with an empty route clause.
                    // Otherwise the selected IDs are split into batches of 500, rounded up: for
                    // example, 1203 IDs give 1203/500 = 2 plus one for the remainder 203, so there
                    // are 3 passes.
                    int loopCount = 1;

                    if (!allRoutes)
                    {
                        loopCount = selectedRouteIds.Count / 500;
                        if (selectedRouteIds.Count % 500 != 0)
                            loopCount++;
                    }

                    // Fresh caches for this run; PopulateEventCache and PopulateCPCache fill them,
                    // and the Get* methods below look entries up by route ID.
                    _eventCache = new Dictionary<string, object>();
                    _cpCache = new Dictionary<string, List<CalibrationPoint>>();

                    for (int j = 0; j < loopCount; j++)
                    {
                        TemporalViewDateImplementation tvds = new TemporalViewDateImplementation(network.FromDateFieldName,
                                                                                 network.ToDateFieldName, tvd, workspace);
                        IQueryFilter qf = new QueryFilterClass();
                        qf.WhereClause = "";

                        // build the where clause
                        if (!allRoutes)
                        {
                            // Each batch empties both caches and resets their empty flags, so the
                            // caches hold entries for at most the 500 routes of the current batch.
                            _eventCache.Clear();
                            _eventCacheEmpty = true;
                            _cpCache.Clear();
                            _cpCacheEmpty = true;

                            // Batch j covers indexes j*500 up to (j+1)*500-1. The " OR " separator
                            // is left off after the last index of the batch (for example 999 when
                            // j is 1) or after the final ID overall.
                            for (int i = j * 500; i < selectedRouteIds.Count && i < (j + 1) * 500; i++)
                            {
                                qf.WhereClause += network.PersistedFeatureClassRouteIdFieldName + "=" +
                                                  selectedRouteIds[i].EscapeSingleQuotes().Enquote(routeIdFieldIsString) +
                                                  (i == selectedRouteIds.Count - 1 || i == (j + 1) * 500 - 1
                                                       ? ""
                                                       : " OR ");

                                // The else pairs with the inner if: line tables get a LineEvent
                                // list and point tables a PointEvent list. A route ID listed twice
                                // is keyed once, although it still appears twice in the where
                                // clause.
                                if (!_eventCache.ContainsKey(selectedRouteIds[i]))
                                    if (!selectedEventTable.IsPointEvent)
                                        _eventCache.Add(selectedRouteIds[i], new List<LineEvent>());
                                    else
                                        _eventCache.Add(selectedRouteIds[i], new List<PointEvent>());
                                if (!_cpCache.ContainsKey(selectedRouteIds[i]))
                                    _cpCache.Add(selectedRouteIds[i], new List<CalibrationPoint>());
                            }

                        }

                        // set the temporal information on the where clause
                        tvds.AddTemporalFilter(qf, false);

                        // The progressor is set up once. A single pass sizes it by the features
                        // matching the filter, while several passes use the count of selected IDs.
                        if (j == 0)
                            InitStepProgressor(trackCancel,
                                               loopCount == 1 ? networkFC.FeatureCount(qf) : selectedRouteIds.Count,
                                               EventOutOfRangeDetector.GPDisplayName);

                        // loop through the routes and find the gaps that are greater than the tolerance
                        IFeatureCursor routeFCursor = networkFC.Search(qf, true);
                        // The cursor is handed to the ComReleaser so it is released when the using
                        // block ends, even on an early return.
                        comReleaser.ManageLifetime(routeFCursor);

                        IFeature routeFeature;
                        while ((routeFeature = routeFCursor.NextFeature()) != null)
                        {
                            // check the cancel tracker
                            if (trackCancel != null && !trackCancel.Continue())
                            {
                                gpMessages.AddMessage(Resources.CancelPressed);
                                // Cancelling still counts as success. Features stored before the
                                // cancel stay in place, and the finally block stops editing.
                                return true;
                            }

                            // The route ID is turned into a string so it matches the string keys
                            // of both caches.
                            string routeId = routeFeature.Value[routeIdFieldIndex].ToString();

                            // Both caches are filled per route feature, before the detection step
                            // reads them for this route.
                            PopulateEventCache(tvd, eventTable, selectedEventTable, selectedEventOids, gpMessages);
                            PopulateCPCache(lrs, network, tvd);

                            int thisCount;
                            DetectMeasuresOutOfRange(network, tvd, routeFeature, routeId, selectedEventTable, fromMeasure,
                                               toMeasure, tolerance, networkXYTolerance, outputFC, out thisCount);
                            // The total reported at the end adds up the features stored for each
                            // route.
                            count += thisCount;
                        } // end while for routes
                    }

                    gpMessages.AddMessage(string.Format(Resources.DoneProcessingEvent, selectedEventTable.Name));
                    gpMessages.AddMessage(string.Format(Resources.NumberOfMeasuresOutOfRange, count.ToString()));
                    gpMessages.AddMessage(" ");
                }

                return true;
            }
            catch (Exception ex)
            {
                LinearEventViewModel._logger.InfoException("RunCheck() failed: " + ex.Message, ex);
                return false;
            }
            finally
            {
                // Runs after the return value has been chosen, whether the method succeeded, was
                // cancelled or failed.
                StopEditing(true);
            }
        }

        private void DetectMeasuresOutOfRange(Network network, DateTime? tvd, IFeature route, string routeId,
                                              EventTable eventTable, double? fromMeasure, double? toMeasure,
                                              double? tolerance, double networkXYTolerance, IFeatureClass outputFC, out int count)
        {
            // count starts at 0 so that early returns and caught exceptions report only the
            // features already stored.
            count = 0;

            try
            {
                if (RouteHasNoEvents(routeId, eventTable.IsPointEvent))
                    return;

                double dTolerance = tolerance ?? 0;
                // For example, fromMeasure 10 and toMeasure 20 with tolerance 0.5 give a window of
                // 9.5 to 20.5. Events lying wholly outside this window are skipped by the event
                // tests.
                _adjustedFromMeasure = fromMeasure.HasValue ? fromMeasure.Value - dTolerance : (double?)null;
                _adjustedToMeasure = toMeasure.HasValue ? toMeasure.Value + dTolerance : (double?)null;
                List<SegmentHelper> routeGaps = GetRouteMeasureGaps(route, routeId, dTolerance, networkXYTolerance);
                List<SegmentHelper> invalidEvents;
                // The table's event type picks the test; both tests return SegmentHelpers carrying
                // the event ID and its from/to measures.
                if (eventTable.IsPointEvent)
                    invalidEvents = GetInvalidPointEvents(routeId, routeGaps);
                else
                    invalidEvents = GetInvalidLineEvents(routeId, routeGaps);

                if (invalidEvents.IsEmpty())
                    return;

                foreach (SegmentHelper measureGap in invalidEvents)
                {
                    double fromM = measureGap.FromM;
                    double toM = measureGap.ToM;
                    // Each invalid event is written with the part of the route between its
                    // measures. A point event has equal from and to measures.
                    IPolyline subcurve = (route.Shape as IPolyline).GetSubcurveBetweenMs(fromM, toM, 0d);
                    StoreOutputFeature(outputFC, network.Name, routeId, tvd, eventTable.Name, measureGap.EventId, fromM, toM, subcurve as ISegmentCollection);
                    count++;
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed here, so one failing route does not stop
                // RunCheck from processing the rest.
                LinearEventViewModel._logger.InfoException("DetectMeasuresOutOfRange() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the measure ranges where events count as out of range: below the route's lowest
        /// M, above its highest M, and along stretches between calibration points where the route
        /// has almost no geometry. An empty route or NaN M bounds yields no gaps at all.
        /// </summary>
        private List<SegmentHelper> GetRouteMeasureGaps(IFeature route, string routeId, double tolerance, double networkXYTolerance)
        {
            var routeGaps = new List<SegmentHelper>();
            var routeGeometry = route.Shape as IPolyline;
            if (routeGeometry == null || routeGeometry.IsEmpty)
                return routeGaps;

            var routeMs = routeGeometry as IMSegmentation3;
            double rMinM = routeMs.MMin;
            double rMaxM = routeMs.MMax;

            if (double.IsNaN(rMinM) || double.IsNaN(rMaxM))
                return routeGaps;

            // For a route with M from 0 to 100 and tolerance 0.5, the two open-ended gaps are
            // (MinValue, -0.5) and (100.5, MaxValue).
            double minLimit = rMinM - tolerance;
            double maxLimit = rMaxM + tolerance;

            var maxMGap = new SegmentHelper(double.MinValue, minLimit);
            var minMGap = new SegmentHelper(maxLimit, double.MaxValue);
            routeGaps.Add(maxMGap);
            routeGaps.Add(minMGap);

            if (!_cpCache.ContainsKey(routeId))
                return routeGaps;

            List<CalibrationPoint> calPoints = _cpCache[routeId];
            if (calPoints == null)
                return routeGaps;

            // check the gaps in the cps to determine if a route piece is out of range
            // get rid of cps with a null measure or null geometry just to be safe
            calPoints.RemoveAll(cp => cp.LRMMeasure == null || cp.Shape.IsNullOrEmpty());
            calPoints.Sort();
            for (int i = 0; i <= calPoints.Count - 2; i++)
            {
                CalibrationPoint cp1 = calPoints[i];
                CalibrationPoint cp2 = calPoints[i + 1];

                // Pairs whose measures differ by less than 1e-06 give no testable stretch and are
                // skipped.
                double delta = Math.Abs(cp1.LRMMeasure.Value - cp2.LRMMeasure.Value);
                if (delta < 1e-06)
                    continue;

                // Only the middle third of the span between the two points is probed. For measures
                // 10 and 40, delta is 30, so the probe covers 20 to 30.
                double fMeasure = Math.Min(cp1.LRMMeasure.Value, cp2.LRMMeasure.Value) + (delta / 3.0);
                double tMeasure = Math.Max(cp1.LRMMeasure.Value, cp2.LRMMeasure.Value) - (delta / 3.0);
                IPolyline subset = routeGeometry.GetSubcurveBetweenMs(fMeasure, tMeasure, 0d);
                // If that probe has no geometry, or is shorter than twice the XY tolerance, the
                // whole span minus the tolerance at each end becomes a gap; for 10 and 40 with
                // tolerance 0.5 that gap is (10.5, 39.5).
                if (subset == null || subset.IsEmpty || subset.Length < 2.0 * networkXYTolerance)
                    routeGaps.Add(new SegmentHelper(cp1.LRMMeasure.Value + tolerance,
                                                    cp2.LRMMeasure.Value - tolerance));
            }

            return routeGaps;
        }

        /// <summary>
        /// Returns an empty list when the route has no cache entry or its entry is not a PointEvent
        /// list. Events with a null measure are ignored.
        /// </summary>
        private List<SegmentHelper> GetInvalidPointEvents(string routeId, List<SegmentHelper> routeGaps)
        {
            var invalidEvents = new List<SegmentHelper>();

            if (!_eventCache.ContainsKey(routeId))
                return invalidEvents;

            List<PointEvent> events = _eventCache[routeId] as List<PointEvent>;
            if (events == null)
                return invalidEvents;

            foreach (PointEvent pointEvent in events)
            {
                double? eventM = pointEvent.Measure;
                if (eventM == null)
                    continue;

                // if there are overall measure limits check against those
                if (_adjustedFromMeasure != null && eventM <= _adjustedFromMeasure)
                    continue;
                if (_adjustedToMeasure != null && eventM >= _adjustedToMeasure)
                    continue;

                // The test is strict on both ends: with the gap (100.5, MaxValue), a measure of
                // 101 is out of range but 100.5 is not.
                bool outOfRange = routeGaps.Any(routeGap => eventM > routeGap.FromM && eventM < routeGap.ToM);

                if (outOfRange)
                    invalidEvents.Add(new SegmentHelper(pointEvent.EventId, (double)eventM, (double)eventM));
            }

            return invalidEvents;

        }

        /// <summary>
        /// Returns an empty list when the route has no cache entry or its entry is not a LineEvent
        /// list. Events missing either measure are ignored.
        /// </summary>
        private List<SegmentHelper> GetInvalidLineEvents(string routeId, List<SegmentHelper> routeGaps)
        {
            var invalidEvents = new List<SegmentHelper>();

            if (!_eventCache.ContainsKey(routeId))
                return invalidEvents;

            List<LineEvent> events = _eventCache[routeId] as List<LineEvent>;
            if (events == null)
                return invalidEvents;

            foreach (LineEvent lineEvent in events)
            {
                double? fEventM = lineEvent.FromMeasure;
                double? tEventM = lineEvent.ToMeasure;
                if (fEventM == null || tEventM == null)
                    continue;

                // if there are overall measure limits check against those
                if (_adjustedFromMeasure != null && fEventM <= _adjustedFromMeasure && tEventM <= _adjustedFromMeasure)
                    continue;
                if (_adjustedToMeasure != null && fEventM >= _adjustedToMeasure && tEventM >= _adjustedToMeasure)
                    continue;

                // Both measures are passed by reference, so the values left after this call are
                // the ones used in the gap test and in the stored result.
                OrderFromToMeasures(ref fEventM, ref tEventM);

                // An event is invalid if either end lies strictly inside a gap or if it covers a
                // gap entirely. With the gap (10.5, 39.5), an event from 5 to 45 is invalid, but
                // one from 5 to 10.5 is not.
                bool outOfRange = routeGaps.Any(routeGap => (fEventM > routeGap.FromM && fEventM < routeGap.ToM) ||
                                                            (tEventM > routeGap.FromM && tEventM < routeGap.ToM) ||
                                                            (fEventM <= routeGap.FromM && tEventM >= routeGap.ToM));

                if (outOfRange)
                    invalidEvents.Add(new SegmentHelper(lineEvent.EventId, (double)fEventM, (double)tEventM));
            }

            return invalidEvents;
        }

        /// <summary>
        /// Returns true when the route has no cache entry, when its entry is not a list of the
        /// expected event type, or when the list is empty. DetectMeasuresOutOfRange uses it to skip
        /// building gaps.
        /// </summary>
        private bool RouteHasNoEvents(string routeId, bool isPointEvent)
        {
            if (!_eventCache.ContainsKey(routeId))
                return true;

            if (!isPointEvent)
            {
                List<LineEvent> events = _eventCache[routeId] as List<LineEvent>;
                if (events == null || events.Count == 0)
                    return true;
                return false;
            }
            List<PointEvent> pEvents = _eventCache[routeId] as List<PointEvent>;
            if (pEvents == null || pEvents.Count == 0)
                return true;
            return false;
        }
    }
}
