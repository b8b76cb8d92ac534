/*
 * Finds stretches of each route's measure range that no event in a chosen line event table covers,
 * and writes each stretch as a polyline feature to an output feature class. RunCheck opens the
 * route feature class and the event table, and queries routes in batches of up to 500 selected
 * route IDs (or all routes at once). It fills the shared _eventCache and passes every route to
 * DetectGaps2. DetectGaps2 starts from the route's whole M range and lets GetAllGaps cut away each
 * cached event interval. It then clips what remains to the requested measure window, drops short
 * gaps and stores the rest. Separate helpers merge touching gap segments, union event geometries
 * and snap a measure to known event measures.
 */
using System;
using System.Collections.Generic;

using NLog;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.esriSystem;

using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.LocationReferencing.Core;
using ESRI.Solutions.LocationReferencing.Core.ArcGIS;

using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.Core.ExtensionMethods;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;


namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    /// <summary>
    /// Perform linear event gap detection check
    /// </summary>
    public class LinearEventGapController : LinearEventViewModel
    {
        /// <summary>
        /// Returns false when the output feature class cannot be created or opened, or when an
        /// exception is thrown. Returns true on completion or when the user cancels. The number of
        /// gaps found is reported only through gpMessages.
        /// </summary>
        public override bool RunCheck(
            IGPMessages gpMessages,
            ITrackCancel trackCancel,
            IWorkspace workspace,
            Lrs lrs,
            Network network, DateTime? tvd,
            double? fromMeasure, double? toMeasure, double? tolerance,
            EventTable selectedEventTable, bool allRoutes, List<string> selectedRouteIds, HashSet<int> selectedEventOids,
            IWorkspace outputWorkspace, IFeatureDataset outputFeatureDataset, string outputFeatureClassName)
        {
            try
            {
                IFeatureClass routeFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
                int routeIdIndex = routeFC.FindField(network.PersistedFeatureClassRouteIdFieldName);
                int shapeFieldIndex = routeFC.FindField(routeFC.ShapeFieldName);
                IGeometryDef routeGeometryDef = routeFC.Fields.get_Field(shapeFieldIndex).GeometryDef;
                bool isStringField = routeFC.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
                // The XY tolerance later discards gap subcurves shorter than it, and the M
                // resolution becomes the default minimum gap length.
                double networkXYTolerance = routeFC.GetXYTolerance();
                double networkResolution = routeFC.GetMResolution();

                //validate tolerance
                if (!tolerance.HasValue && !networkResolution.IsNaNOrInfinity())
                {
                    // This happens only when the caller gave no tolerance and the resolution is a
                    // finite number; otherwise tolerance may stay null, and DetectGaps2 then keeps
                    // gaps of any length.
                    tolerance = networkResolution;
                }

                IFeatureClass outputFC = null;                       
                // The output class takes the route shape's geometry definition, so subcurves cut
                // from routes match it.
                if (!CreateOutputFeatureClass(outputWorkspace, outputFeatureDataset, outputFeatureClassName, routeGeometryDef, false, out outputFC))
                {
                    gpMessages.AddError(0, Resources.CannotCreateOrOpenOutputFeatureClass);
                    return false;
                }

                // Editing is opened on the output class here and stopped with saving in the
                // finally block, so gaps already written are kept whether the loop ends normally,
                // is cancelled or throws.
                StartEditing(outputFC);
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    gpMessages.AddMessage(string.Format(Resources.ProcessingLineEventName, selectedEventTable.Name));
                    // The event table is opened through an IName built for the network and view
                    // date; the ComReleaser frees it and each route cursor when the using block
                    // ends.
                    ITable eventITable = selectedEventTable.GetEventTableIName(lrs, network, tvd, true, workspace).Open() as ITable;
                    comReleaser.ManageLifetime(eventITable);

                    IQueryFilter filter = null;                    
                    int foundFeatures = 0;
                    //to query less at a time, run every 500 routeIDs
                    int totalQueries = 1;
                    if (!allRoutes)
                    {
                        // Ceiling division of the selected ID count by 500: 1201 IDs give 2 full
                        // batches plus 1 for the remaining 201, so 3 queries. With allRoutes a
                        // single query with no route-ID clause runs.
                        totalQueries = selectedRouteIds.Count / 500;                        
                        if (selectedRouteIds.Count % 500 != 0)
                            totalQueries++;
                    }

                    
                    // The cache is a class field read by PopulateEventCache and GetAllGaps; it is
                    // created once and cleared at the start of each batch.
                    _eventCache = new Dictionary<string, object>();
                    for (int q = 0; q < totalQueries; q++)
                    {
                        TemporalViewDateImplementation temporalImpl = new TemporalViewDateImplementation(
                                                                                                         network.FromDateFieldName, network.ToDateFieldName, tvd,
                                                                                                         workspace);

                        filter = new QueryFilterClass();
                        filter.WhereClause = String.Empty;
                        // Clearing per batch means only the current batch's route IDs are keyed in
                        // the cache, and the empty flag is reset along with it.
                        _eventCache.Clear();
                        _eventCacheEmpty = true;

                        if (!allRoutes)
                        {
                            // Covers indices q*500 up to the smaller of (q+1)*500 and the list
                            // count, so for 1201 IDs batch q=2 covers indices 1000 to 1200.
                            for (int i = q * 500; i < selectedRouteIds.Count && i < (q + 1) * 500; i++)
                            {
                                // Each ID becomes field=value, with single quotes escaped and
                                // quoted only for a string field. Items are joined by OR, and the
                                // batch's last item (the list's last ID or index (q+1)*500-1) gets
                                // no trailing OR.
                                filter.WhereClause = filter.WhereClause +
                                                     ((i == selectedRouteIds.Count - 1) || (i == (q + 1) * 500 - 1)
                                                          ? network.PersistedFeatureClassRouteIdFieldName + "=" +
                                                            selectedRouteIds[i].EscapeSingleQuotes().Enquote(isStringField)
                                                          : network.PersistedFeatureClassRouteIdFieldName + "=" +
                                                            selectedRouteIds[i].EscapeSingleQuotes().Enquote(isStringField) +
                                                            " OR ");

                                // Every requested ID gets an empty event list even if no events
                                // are later found. A duplicate ID is keyed once but still appears
                                // twice in the where clause.
                                if (!_eventCache.ContainsKey(selectedRouteIds[i]))
                                    _eventCache.Add(selectedRouteIds[i], new List<LineEvent>());
                            }
                        }
                        // The route query is further limited by a temporal clause built from the
                        // network's from/to date fields and tvd.
                        temporalImpl.AddTemporalFilter(filter, false);


                        // The progressor is set up once: with a single query it uses the count of
                        // matching routes, with several it uses the selected ID count.
                        if (q == 0)
                            InitStepProgressor(trackCancel, totalQueries == 1 ? routeFC.FeatureCount(filter) : selectedRouteIds.Count, LinearEventGapDetector.GPDisplayName);

                        // A recycling cursor is used, so each route feature is only valid until
                        // the next NextFeature call; DetectGaps2 finishes with it before the loop
                        // advances.
                        IFeatureCursor routeCursor = routeFC.Search(filter, true);
                        comReleaser.ManageLifetime(routeCursor);

                        IFeature route = null;
                        while ((route = routeCursor.NextFeature()) != null)
                        {
                            // Check for cancel button and break out if it has been clicked.
                            if (trackCancel != null)
                            {
                                if (!trackCancel.Continue())
                                {
                                    gpMessages.AddMessage(Resources.CancelPressed);
                                    // Cancelling returns true, and the finally block still saves
                                    // the gaps written so far.
                                    return true;
                                }
                            }

                            string currentRouteId = route.get_Value(routeIdIndex).ToString();
                            // PopulateEventCache runs for each route with the event table,
                            // selected event OIDs and tvd; DetectGaps2 then reads the cache
                            // through GetAllGaps by the current route ID.
                            PopulateEventCache(tvd, eventITable, selectedEventTable, selectedEventOids, gpMessages);

                            int outFeaturesCount;
                            DetectGaps2(network, tvd, route, currentRouteId, selectedEventTable,
                                          fromMeasure, toMeasure, tolerance, networkXYTolerance, outputFC, out outFeaturesCount);
                            foundFeatures += outFeaturesCount;
                        }
                    }

                    gpMessages.AddMessage(string.Format(Resources.DoneProcessingLineEventName, selectedEventTable.Name));
                    gpMessages.AddMessage(string.Format(Resources.GapsCountFound, foundFeatures.ToString()));
                    gpMessages.AddMessage(" ");
                }

                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged at info level and reach the caller only as the false return
                // value.
                _logger.InfoException(string.Format("RunCheck() failed: {0}", ex.Message), ex);
                return false;
            }
            finally
            {
                bool saveEdits = true;
                StopEditing(saveEdits);
            }
        }

        /// <summary>
        /// Union all gap segments that intersect
        /// </summary>
        /// <param name="gaps"></param>
        private void UnionAdjoiningGapSegments(ref List<SegmentHelper> gaps)
        {
		    // Walks the gaps in list order, growing one polyline while each segment touches the
		    // segment before it, and starts a new polyline when it does not. Each finished
		    // polyline is stored with the lowest and highest M of its run. Only the previous
		    // segment is compared, so order matters. For example, A(0-10) touching B(10-20), then
		    // C(50-60) apart, give 0-20 and 50-60. An empty list becomes empty; on an exception
		    // the caller's list is unchanged, since it is replaced only at the end.
		    try
		    {
                object nullValue = System.Type.Missing;
                List<SegmentHelper> unionSegments = new List<SegmentHelper>();
                ISegmentCollection unionSC = null;
                double unionFrom = 0.0;
                double unionTo = 0.0;
                for (int i = 0; i < gaps.Count; i++)
                {
                    if (i == 0)
                    {
                        unionFrom = gaps[i].FromM;
                        unionTo = gaps[i].ToM;
                        unionSC = new PolylineClass();
                        (unionSC as IPolyline).SpatialReference = gaps[i].Segment.SpatialReference;
                        unionSC.AddSegment(gaps[i].Segment, ref nullValue, ref nullValue);
                    }
                    else
                    {
                        if (AreSegmentsAdjoining(gaps[i - 1].Segment, gaps[i].Segment))
                        {
                            // Both ends of the new gap pass through Min/Max, so a gap whose FromM
                            // exceeds its ToM still widens the range correctly.
                            unionFrom = Math.Min(unionFrom, Math.Min(gaps[i].FromM, gaps[i].ToM));
                            unionTo = Math.Max(unionTo, Math.Max(gaps[i].FromM, gaps[i].ToM));
                        }
                        else
                        {
                            unionSegments.Add(new SegmentHelper(unionSC, unionFrom, unionTo));
                            unionFrom = gaps[i].FromM;
                            unionTo = gaps[i].ToM;
                            unionSC = new PolylineClass();
                            (unionSC as IPolyline).SpatialReference = gaps[i].Segment.SpatialReference;
                        }
                        unionSC.AddSegment(gaps[i].Segment, ref nullValue, ref nullValue);
                    }
                    // The run still open after the last item is flushed here, since neither branch
                    // above stores it.
                    if (i == gaps.Count - 1)
                    {
                        unionSegments.Add(new SegmentHelper(unionSC, unionFrom, unionTo));
                    }                    
                }
                gaps = unionSegments;                                
            }
		    catch (Exception)
		    {

		    }
        }

        /// <summary>
        /// Determines if a segment is adjoining another segment
        /// </summary>
        /// <param name="segment1"></param>
        /// <param name="segment2"></param>
        /// <returns></returns>
        private bool AreSegmentsAdjoining(ISegment segment1, ISegment segment2)
        {
            try
            {
                // Any of the four end-to-end pairings counts, so segment direction does not
                // matter. Points are compared with IRelationalOperator spatial equality, and any
                // exception yields false.
                if ((segment1.ToPoint as IRelationalOperator).Equals(segment2.FromPoint))
                {
                    return true;
                }

                if ((segment1.ToPoint as IRelationalOperator).Equals(segment2.ToPoint))
                {
                    return true;
                }

                if ((segment1.FromPoint as IRelationalOperator).Equals(segment2.FromPoint))
                {
                    return true;
                }

                if ((segment1.FromPoint as IRelationalOperator).Equals(segment2.ToPoint))
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Union all line event geometries and collect the valid measures in a list
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="eventFC"></param>
        /// <param name="eventTable"></param>
        /// <param name="tvd"></param>
        /// <param name="measures"></param>
        /// <returns></returns>
        private IGeometry UnionLineEventGeometries(string routeId, IFeatureClass eventFC, EventTable eventTable, 
                                                    DateTime? tvd, out List<double> measures)
        {
            // Measures receives both ends of every matching event, in cursor order and with
            // duplicates; the returned geometry is null when no event has a shape.
            measures = new List<double>();
            IGeometry unionGeometry = null;
            using (ComReleaser comReleaser = new ComReleaser())
            {
                int fromMeasureIndex = eventFC.FindField(eventTable.FromMeasureFieldName);
                int toMeasureIndex = eventFC.FindField(eventTable.ToMeasureFieldName);

                bool isStringField = eventFC.Fields.IsStringFieldType(eventTable.RouteIdFieldName);
                IQueryFilter filter = new QueryFilterClass();
                // Events are selected by route ID, quoted when the route ID field is a string,
                // then limited to those valid at tvd using the event table's own date fields.
                filter.WhereClause = eventTable.RouteIdFieldName + " = " + routeId.EscapeSingleQuotes().Enquote(isStringField);
                TemporalViewDateImplementation temporalImpl = new TemporalViewDateImplementation(
                                                                                                eventTable.FromDateFieldName, eventTable.ToDateFieldName, tvd,
                                                                                                (eventFC as IDataset).Workspace);                                
                temporalImpl.AddTemporalFilter(filter, false);

                IFeatureCursor eventCursor = eventFC.Search(filter, false);
                comReleaser.ManageLifetime(eventCursor);

                IFeature eventFeature = null;
                while ((eventFeature = eventCursor.NextFeature()) != null)
                {
                    // The shape copy is simplified before union; a null shape is left out of the
                    // union but its measures are still collected.
                    IGeometry fGeometry = eventFeature.ShapeCopy;
                    if (fGeometry != null)
                        fGeometry.Simplify(true, true);

                    // While earlier shapes were null, unionGeometry stays null until the first
                    // non-null shape is assigned.
                    if (unionGeometry == null)
                        unionGeometry = fGeometry;
                    else
                    {
                        if (fGeometry != null)
                            unionGeometry = (unionGeometry as ITopologicalOperator).Union(fGeometry);
                    }

                    //collect event measures
                    if (fromMeasureIndex > -1 && eventFeature.get_Value(fromMeasureIndex) != System.DBNull.Value)
                        measures.Add(Convert.ToDouble(eventFeature.get_Value(fromMeasureIndex)));
                    // A missing field (index -1) or a null value adds nothing, so an event may
                    // contribute fewer than two measures.
                    if (toMeasureIndex > -1 && eventFeature.get_Value(toMeasureIndex) != System.DBNull.Value)
                        measures.Add(Convert.ToDouble(eventFeature.get_Value(toMeasureIndex)));
                }                
            }

            return unionGeometry;
        }

        /// <summary>
        /// Round an input measure to the value of the closest measure in the measures list, if that measure is within the measure tolerance
        /// </summary>
        /// <param name="value"></param>
        /// <param name="measures"></param>
        /// <param name="srt"></param>
        /// <returns></returns>
        private double RoundMeasure(double value, List<double> measures, ISpatialReferenceTolerance srt)
        {
            // Snaps value to the nearest listed measure when that measure lies within the spatial
            // reference's M tolerance. closestDif starts at 1, so only measures less than 1 unit
            // away are candidates, whatever the tolerance. With a null reference or NaN tolerance,
            // the tolerance is 0 and only an exact match snaps. Example: value 10.0004, measures
            // {10.0, 12.0}, MTolerance 0.001; 10.0 is 0.0004 away, within 0.001, so 10.0 is
            // returned.
            if (measures == null)
                return value;
            double measureTolerance = 0;
            if (srt != null && !double.IsNaN(srt.MTolerance))
                measureTolerance = srt.MTolerance;

            double closestVal = value;
            double closestDif = 1;
            foreach (double mes in measures)
            {
                if (Math.Abs(value - mes) < closestDif)
                {
                    closestVal = mes;
                    closestDif = Math.Abs(value - mes);
                }
            }

            if (closestDif <= measureTolerance)
                return closestVal;
            return value;
        }

        /// <summary>
        /// Detect gaps in a particular RouteId
        /// </summary>
        /// <param name="network"></param>
        /// <param name="tvd"></param>
        /// <param name="route"></param>
        /// <param name="routeId"></param>
        /// <param name="eventTable"></param>
        /// <param name="fromMeasure"></param>
        /// <param name="toMeasure"></param>
        /// <param name="tolerance"></param>
        /// <param name="networkXYTolerance"></param>
        /// <param name="outputFC"></param>
        /// <param name="gapCount"></param>
        private void DetectGaps2(Network network, DateTime? tvd,
                                 IFeature route, string routeId, EventTable eventTable,
                                 double? fromMeasure, double? toMeasure, double? tolerance, double networkXYTolerance,
                                 IFeatureClass outputFC, out int gapCount)
        {                       
            // gapCount counts stored features; if an exception occurs partway, features already
            // stored remain and the count so far is returned.
            gapCount = 0;
            try
            {
                // A route without a non-empty polyline shape yields no gaps.
                IPolyline routeLine = route.Shape as IPolyline;
                if (routeLine == null || routeLine.IsEmpty)
                    return;
                IMSegmentation3 routeMSegmentation = routeLine as IMSegmentation3;
                double routeFromM = routeMSegmentation.MMin;
                double routeToM = routeMSegmentation.MMax;

                // A route without M values is written out whole as one gap carrying the NaN
                // measures, because event coverage cannot be measured along it.
                if (double.IsNaN(routeFromM) || double.IsNaN(routeToM))
                {
                    StoreOutputFeature(outputFC, network.Name, routeId, tvd, eventTable.Name, null, routeFromM, routeToM, route.ShapeCopy as ISegmentCollection);
                    gapCount++;
                    return;
                }

                //load all line event measures
                List<SegmentHelper> gaps = new List<SegmentHelper>();
                // Gaps start as the route's full range MMin to MMax; for a route 0-100 with events
                // 10-40 and 60-100, GetAllGaps leaves 0-10 and 40-60.
                gaps.Add(new SegmentHelper(routeFromM, routeToM));
                GetAllGaps(routeId, gaps);

                //create segments from gap measures 
                foreach (SegmentHelper gap in gaps)
                {
                    double fromM = gap.FromM;
                    double toM = gap.ToM;
                    // Each gap is clipped to the requested fromMeasure..toMeasure window: with
                    // fromMeasure 5, gap 0-10 becomes 5-10. A gap lying wholly outside the window
                    // ends with fromM > toM and is skipped.
                    if (fromMeasure != null && fromMeasure.Value > fromM)
                        fromM = fromMeasure.Value;
                    if (toMeasure != null && toMeasure.Value < toM)
                        toM = toMeasure.Value;
                    if (fromM > toM)
                        continue;

                    // The tolerance acts as a minimum gap length in M: with tolerance 8, gap 5-10
                    // (length 5) is dropped while 40-60 is kept.
                    if (tolerance == null || Math.Abs(toM - fromM) >= tolerance.Value)
                    {
                        IPolyline subCurve = routeLine.GetSubcurveBetweenMs(fromM, toM, 0.0);
                        // The subcurve is also dropped when its planar length is below the network
                        // XY tolerance, even if its M length passed.
                        if (subCurve == null || subCurve.IsEmpty || subCurve.Length < networkXYTolerance)
                            continue;
                        StoreOutputFeature(outputFC, network.Name, routeId, tvd, eventTable.Name, null, fromM, toM, subCurve as ISegmentCollection);
                        gapCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the method returns, so the remaining gaps for this
                // route are not written while RunCheck continues with the next route.
                _logger.InfoException("DetectGaps2() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Get all gaps for a particular routeId from the events cache
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="gaps"></param>
        private void GetAllGaps(string routeId, List<SegmentHelper> gaps)
        {
            // Subtracts each cached event interval for routeId from the gaps list. A route ID with
            // no cache entry, or a value that is not a List<LineEvent>, leaves the gaps untouched.
            if (!_eventCache.ContainsKey(routeId))
                return;

            List<LineEvent> eventsForRouteId = _eventCache[routeId] as List<LineEvent>;
            if (eventsForRouteId == null) return;

            foreach (LineEvent lineEvent in eventsForRouteId)
            {
                double? fromMeasure = lineEvent.FromMeasure;
                double? toMeasure = lineEvent.ToMeasure;
                // An event missing either measure is ignored, so it removes nothing from the gaps.
                if (fromMeasure != null && toMeasure != null)
                {
                    //normalize values
                    // always have fromMeasure < toMeasure
                    OrderFromToMeasures(ref fromMeasure, ref toMeasure);

                    // The index i is adjusted after each removal and insertion, so every existing
                    // gap is tested once against this event and the new pieces are not tested
                    // against it again.
                    for (int i = 0; i < gaps.Count; i++)
                    {
                        SegmentHelper measures = gaps[i];
                        double? dGapsFromM = measures.FromM;
                        double? dGapsToM = measures.ToM;

                        //calibration fully encloses Gap, remove the Gap element
                        if (fromMeasure <= dGapsFromM && dGapsToM <= toMeasure)
                        {
                            // Removal shifts later items down, so i-- makes the loop revisit the
                            // same index.
                            gaps.RemoveAt(i);
                            i--;
                            continue;
                        }
                        //(dGapsFromM <= eventFromM < dGapsToM <= eventToM) 
                        //keep the start of the Gap
                        else if (fromMeasure >= dGapsFromM && fromMeasure < dGapsToM && toMeasure >= dGapsToM)
                        {
                            // Here fromMeasure is at least dGapsFromM, so the gap becomes
                            // dGapsFromM..fromMeasure; for example, gap 40-100 with event 60-100
                            // becomes 40-60.
                            measures.FromM = Math.Min(fromMeasure.Value, dGapsFromM.Value);
                            measures.ToM = Math.Max(fromMeasure.Value, dGapsFromM.Value);
                        }
                        //(eventFromM <= dGapsFromM < eventToM <= dGapsToM) 
                        //keep the end of the Gap
                        else if (fromMeasure <= dGapsFromM && toMeasure > dGapsFromM && toMeasure <= dGapsToM)
                        {
                            // Here toMeasure is at most dGapsToM, so the gap becomes
                            // toMeasure..dGapsToM; for example, gap 40-100 with event 30-60
                            // becomes 60-100.
                            measures.FromM = Math.Min(toMeasure.Value, dGapsToM.Value);
                            measures.ToM = Math.Max(toMeasure.Value, dGapsToM.Value);
                        }
                        //split Gap in 2
                        else if (fromMeasure > dGapsFromM && fromMeasure < dGapsToM && toMeasure > dGapsFromM && toMeasure < dGapsToM)
                        {
                            // Example: gap 0-100 with event 10-40 keeps 0-10 here and inserts
                            // 40-100 after it, and i++ skips that new piece for this event. An
                            // event touching only a gap end, such as 100-120 against 40-100,
                            // matches no case and leaves the gap unchanged.
                            measures.FromM = Math.Min(fromMeasure.Value, dGapsFromM.Value);
                            measures.ToM = Math.Max(fromMeasure.Value, dGapsFromM.Value);

                            gaps.Insert(i + 1, new SegmentHelper(Math.Min(toMeasure.Value, dGapsToM.Value), Math.Max(toMeasure.Value, dGapsToM.Value)));
                            i++;
                        }
                    }
                }
            }            
        }        
    }
}
