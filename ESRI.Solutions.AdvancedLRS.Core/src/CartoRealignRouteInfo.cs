/*
 * Recalibrates the shapes of featurized events on one route after cartographic realignment has
 * changed some of its centerlines. ApplyBehavior caches the event table, network and field indexes
 * in instance fields, then loads the changed centerlines by roadway id.
 * HandleEventsInCartoRealignedPortion visits every route feature carrying RouteId and converts
 * each changed centerline's end points into a measure span on that route. Those spans are merged
 * by consolidateMeasureRanges and then passed to updatePointEvents or updateLineEvents. Events
 * using Offset or Station referencing are relocated directly from their stored measures, while
 * other reference types are regenerated through inherited helpers with an unchanged measure
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Class used for carto realignment editing
    /// </summary>
    public class CartoRealignRouteInfo: RouteEditActivityInfo
    {
        #region Logger

        /// <summary>
        /// Exceptions thrown while relocating an event are logged here, and the feature is still
        /// written with a fallback shape and an error code.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Private Class

        /// <summary>
        /// One measure span on the route covered by changed centerlines; when built, FromMeasure
        /// never exceeds ToMeasure, and consolidateMeasureRanges can widen ToMeasure in place.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]

        private class MeasureRange
        {
            public double FromMeasure;
            public double ToMeasure;
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// These are filled by ApplyBehavior and read by the private helpers instead of being
        /// passed as parameters, so the helpers are meaningful only after ApplyBehavior has set
        /// them.
        /// </summary>
        private Lrs _lrs;
        private Network _network;
        private IFeatureClass _networkFeatureClass;
        private IFeatureClass _eventFeatureClass;
        private EventTable _lrsEvent;
        private bool _isEventRouteIdString;
        private ISpatialReference _eventSpatialReference;
        private bool _eventFeatureClassHasMs;
        private bool _eventFeatureClassHasZs;
        /// <summary>
        /// Field indexes in the event feature class; ArcObjects FieldIndex returns -1 for a missing
        /// field, and the location error index is checked against -1 before every write.
        /// </summary>
        private int _idxEventFeatureClassFromMeasure = -1;
        private int _idxEventFeatureClassToMeasure = -1;
        private int _idxEventFeatureClassLocError = -1;

        #endregion


        #region Public Properties

        /// <summary>
        /// Roadway ids of the centerlines the realignment changed; an empty list makes both
        /// ShouldEventsBeModifed and ApplyBehavior leave events alone.
        /// </summary>
        [XmlElement]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]

        public List<Guid> ModifiedRoadwayIds { get; set; }

        /// <summary>
        /// Realigned portions stored as coordinate end points, serialized as XML elements together
        /// with the activity.
        /// </summary>
        [XmlElement]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]

        public List<ModifiedPortion> RealignedPortions { get; set; }


        #endregion

        #region Public Methods

        /// <summary>
        /// The eventBehaviors argument is not consulted; the answer depends only on the event being
        /// featurized and on at least one roadway having been modified.
        /// </summary>
        public override bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
        {
            //only featurized events
            return lrsEvent.IsFeaturized && !this.ModifiedRoadwayIds.IsEmpty();
        }
        //Apply the Auto behavior: recalibrate the events on the modified route(s)
        public override void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent, ITable eventTable, Lrs lrs, 
            Network network, IFeatureClass networkFeatureClass, IProgressDialogObjects progressDialogObjects)
        {
            // Non-featurized events have no shape to recalibrate, and without a route id or
            // changed roadways there is nothing to locate against.
            if (!lrsEvent.IsFeaturized || string.IsNullOrEmpty(this.RouteId) || this.ModifiedRoadwayIds.IsEmpty())
                return;

            // The order matters: every field below must be assigned before
            // HandleEventsInCartoRealignedPortion runs, because it and the update helpers read
            // them.
            _lrsEvent = lrsEvent;
            _eventFeatureClass = eventTable as IFeatureClass;
            _lrs = lrs;
            _network = network;
            _networkFeatureClass = networkFeatureClass;
            // The table is treated as a feature class here, which the featurized check above
            // supports; its spatial reference is the target of every projected event shape.
            _eventSpatialReference = ((IGeoDataset)_eventFeatureClass).SpatialReference;

            // The M tolerance of the network feature class is passed down unchanged to the
            // regeneration helpers used for non-offset reference types.
            double mTolerance = _networkFeatureClass.GetMTolerance();

            _idxEventFeatureClassFromMeasure = _eventFeatureClass.Fields.FieldIndex(_lrsEvent.FromMeasureFieldName);
            _idxEventFeatureClassToMeasure = _eventFeatureClass.Fields.FieldIndex(_lrsEvent.ToMeasureFieldName);
            _idxEventFeatureClassLocError = _eventFeatureClass.Fields.FieldIndex(_lrsEvent.LocErrorFieldName);
            _isEventRouteIdString = _eventFeatureClass.Fields.IsStringFieldType(_lrsEvent.RouteIdFieldName);
            _eventFeatureClassHasMs = _eventFeatureClass.HasMs();
            _eventFeatureClassHasZs = _eventFeatureClass.HasZs();
            //fetch the affected roadways from the database
            IQueryFilter queryFilter = new QueryFilterClass();
            // Builds an IN clause over all modified roadway ids, so a single query returns every
            // changed centerline.
            queryFilter.WhereClause = lrs.FieldNames.Centerline.RoadwayId + " in (" +
                this.ModifiedRoadwayIds.AsCommaSeparatedString(0, this.ModifiedRoadwayIds.Count) + ")";
            var centerlineRepository = new CenterlineRepository(lrs, false);
            // The whole result is loaded into a list, because every route feature visited later
            // walks the same centerlines again.
            var modifiedCenterlines = centerlineRepository.GetMultipleAsList(queryFilter);
            //update the events on all portions of this route that are delimited by the modified roadways
            HandleEventsInCartoRealignedPortion(modifiedCenterlines, mTolerance);
            // The filter is created outside a ComReleaser, so it is released explicitly once the
            // events have been handled.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(queryFilter);
        }

        private void HandleEventsInCartoRealignedPortion(List<Centerline> modifiedCenterlines, double mTolerance)
        {
            // Everything registered with comReleaser (the filter and the route cursor) is released
            // when the using block ends, including when an exception is thrown.
            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                var isRouteIdString = _networkFeatureClass.Fields.IsStringFieldType(_network.PersistedFeatureClassRouteIdFieldName);
                // Selects every persisted route feature with this route id, quoting the value only
                // when the route id field is a string.
                queryFilter.WhereClause = _network.PersistedFeatureClassRouteIdFieldName + " = " + RouteId.Enquote(isRouteIdString);
                // A recycling cursor reuses one feature object, so each routeFeature is valid only
                // until the next NextFeature call.
                var cursor = _networkFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(cursor);
                IFeature routeFeature;
                var idxFromDateField = _networkFeatureClass.Fields.FieldIndex(_network.FromDateFieldName);
                var idxToDateField = _networkFeatureClass.Fields.FieldIndex(_network.ToDateFieldName);
                var measureIdentifier = new MeasureIdentifier(_lrs, 9);

                // Several features can share one route id, each with its own from/to dates, and
                // each is recalibrated separately against its own geometry and date window.
                while ((routeFeature = cursor.NextFeature()) != null)
                {
                    //the validity dates of this route feature
                    DateTime? fromDate = routeFeature.get_Value(idxFromDateField).ToNullableDateTime();
                    DateTime? toDate = routeFeature.get_Value(idxToDateField).ToNullableDateTime();
                    //associated M's for the realigned portions
                    IPolyline routePolyline = routeFeature.Shape as IPolyline;
                    var measureRanges = new List<MeasureRange>();
                    //normalize the portions into measure ranges
                    foreach (Centerline centerline in modifiedCenterlines)
                    {
                        IPolyline centerlinePolyline = ((IPolyline)centerline.Shape);
                        // Each centerline end point is projected onto this route's geometry to get
                        // the measure at that spot.
                        double fromMeasure = measureIdentifier.GetMAtPoint(routePolyline, centerlinePolyline.FromPoint);
                        double toMeasure = measureIdentifier.GetMAtPoint(routePolyline, centerlinePolyline.ToPoint);

                        // A NaN measure means the end point could not be placed on the route, so
                        // the range falls back to the route's first or last M.
                        if (double.IsNaN(fromMeasure))
                            fromMeasure = routePolyline.FromPoint.M;
                        if (double.IsNaN(toMeasure))
                            toMeasure = routePolyline.ToPoint.M;

                        // A centerline digitized against the route direction yields reversed
                        // measures; for example 40 and 25 are swapped to give the span 25 to 40.
                        if (toMeasure < fromMeasure)
                        {
                            double aux = fromMeasure;
                            fromMeasure = toMeasure;
                            toMeasure = aux;
                        }
                        measureRanges.Add(new MeasureRange { FromMeasure = fromMeasure, ToMeasure = toMeasure });
                    }
                    //If the redigitized segments are not contiguously, merge the segments
                    measureRanges = consolidateMeasureRanges(measureRanges);
                    //now deal with he associated events for this particular route
                    if (_lrsEvent.IsPointEvent)
                        updatePointEvents(routePolyline, measureRanges, fromDate, toDate, mTolerance);
                    else
                        updateLineEvents(routePolyline, measureRanges, fromDate, toDate, mTolerance);
                }
            }
        }

        private void updatePointEvents(IPolyline routePolyline, List<MeasureRange> measureRanges, DateTime? fromDate, DateTime? toDate, double mTolerance)
        {
            using (var comReleaser = new ComReleaser())
            {
                // Uses now when the route's validity window contains now (no fromDate or fromDate
                // at or before now, and no toDate or toDate after now); otherwise fromDate, or
                // toDate minus ten minutes when fromDate is null. For example, a route valid from
                // a future date uses that date, and a retired route with only a toDate uses ten
                // minutes before the retirement.
                DateTime detailActivityDate = ((!fromDate.HasValue || fromDate.Value <= DateTime.Now) && (!toDate.HasValue || !(toDate.Value <= DateTime.Now))
                                 ? DateTime.Now : (fromDate ?? toDate.Value.AddMinutes(-10)));
                // The repository is used only by the regeneration branch below, with the activity
                // date chosen above.
                var pointEventRepository = new PointEventRepository(_eventFeatureClass as ITable, _lrsEvent, detailActivityDate, false);
                foreach (MeasureRange measureRange in measureRanges)
                {
                    // Offset and Station events carry absolute route measures, so their shapes can
                    // be rebuilt directly from the stored measure on the new geometry.
                    if (_lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Offset || _lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
                    {
                        IQueryFilter queryFilter = new QueryFilterClass();
                        comReleaser.ManageLifetime(queryFilter);
                        // A point event is selected when its single measure, held in the
                        // from-measure field, lies inside the span, with both bounds inclusive.
                        queryFilter.WhereClause = _lrsEvent.RouteIdFieldName + "=" + RouteId.Enquote(_isEventRouteIdString);

                        // A NaN bound is left out of the clause, which leaves that side of the
                        // span open.
                        if (!double.IsNaN(measureRange.FromMeasure))
                            queryFilter.WhereClause += " AND " + _lrsEvent.FromMeasureFieldName + ">=" + measureRange.FromMeasure.ToString(CultureInfo.InvariantCulture);
                        if (!double.IsNaN(measureRange.ToMeasure))
                            queryFilter.WhereClause += " AND " + _lrsEvent.FromMeasureFieldName + "<=" + measureRange.ToMeasure.ToString(CultureInfo.InvariantCulture);
                        // With route dates present, the spatial clause is wrapped in parentheses
                        // and joined to a temporal clause, so only events valid in this route
                        // feature's window are touched.
                        if (fromDate.HasValue || toDate.HasValue)
                        {
                            queryFilter.WhereClause = @"(" + queryFilter.WhereClause + @") and ";
                            queryFilter.WhereClause += (new TemporalViewDateImplementation(_lrsEvent.FromDateFieldName, _lrsEvent.ToDateFieldName,
                                null, ((IDataset)(_eventFeatureClass)).Workspace)).GetTemporalWhereClauseBetweenDates(fromDate, toDate);
                        }

                        // An update cursor lets each feature be rewritten in place through
                        // UpdateFeature.
                        IFeatureCursor cursor = _eventFeatureClass.Update(queryFilter, true);
                        comReleaser.ManageLifetime(cursor);
                        IFeature feature;
                        while ((feature = cursor.NextFeature()) != null)
                        {
                            double? eventFromMeasure = feature.get_Value(_idxEventFeatureClassFromMeasure).ToNullableDouble();
                            // Without a usable measure the event cannot be located, so its shape
                            // is cleared and an invalid-measure error is recorded when the error
                            // field exists.
                            if (eventFromMeasure == null || double.IsNaN(eventFromMeasure.Value))
                            {
                                feature.Shape = null;
                                if (_idxEventFeatureClassLocError > -1)
                                    feature.set_Value(_idxEventFeatureClassLocError, Properties.Resources.ResourceManager.GetString(LocatingError.LOCATING_E_INVALIDMEASURE.ToString()));
                                cursor.UpdateFeature(feature);
                            }
                            else
                            {
                                IGeometry eventGeometry = null;
                                var locationError = LocatingError.LOCATING_OK;
                                try
                                {
                                    // Locates the point on the realigned route geometry;
                                    // locationError reports any problem even when no exception is
                                    // thrown.
                                    EventGeometry.LocatePointEvent(routePolyline, eventFromMeasure.Value, out eventGeometry, out locationError);
                                    if (eventGeometry != null)
                                    {
                                        // The located geometry is projected to the event class's
                                        // spatial reference, and its M and Z awareness is matched
                                        // to the class so that the shape can be stored.
                                        eventGeometry.Project(_eventSpatialReference);
                                        ((IMAware)eventGeometry).MAware = _eventFeatureClassHasMs;
                                        ((IZAware)eventGeometry).ZAware = _eventFeatureClassHasZs;
                                    }
                                    feature.Shape = eventGeometry;
                                }
                                catch (Exception ex)
                                {
                                    // On failure, the code first retries with Ms and Zs dropped,
                                    // and if assigning the shape still throws, it stores a null
                                    // shape, so the cursor loop always continues.
                                    locationError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
                                    try
                                    {
                                        Logger.ErrorException("Unable to update event shape. Trying dropping Ms,Zs", ex);
                                        if (eventGeometry != null)
                                        {
                                            ((IMAware)eventGeometry).DropMs();
                                            ((IZAware)eventGeometry).DropZs();
                                        }
                                        feature.Shape = eventGeometry;
                                    }
                                    catch (Exception ex2)
                                    {
                                        Logger.ErrorException("Unable to update event shape. Setting to null", ex2);
                                        feature.Shape = null;
                                    }
                                }
                                // The error text is looked up in the resources by the enum name,
                                // so LOCATING_OK writes its own resource string as well.
                                if (_idxEventFeatureClassLocError > -1)
                                    feature.set_Value(_idxEventFeatureClassLocError, Properties.Resources.ResourceManager.GetString(locationError.ToString()));
                                cursor.UpdateFeature(feature);
                                // The updated feature is registered for release together with the
                                // cursor at the end of the using block.
                                comReleaser.ManageLifetime(feature);
                            }
                        }
                    }
                    else
                    {
                        //overlapping events that begin/end within the area of the redigitized segments must be regenerated as well
                        //This is because in these sections the M offsets may have been modified as well
                        var modifiedSegmentUsingOverlaps = new ModifiedSegment
                        {
                            NewFromMeasure = measureRange.FromMeasure,
                            NewToMeasure = measureRange.ToMeasure,
                            OldFromMeasure = measureRange.FromMeasure, //the same segment
                            OldToMeasure = measureRange.ToMeasure
                        };
                        // Other reference types depend on measures that realignment may have
                        // shifted, so events are regenerated through the inherited helper. Old and
                        // new measures are equal, which means no shift: the factor is 1 and
                        // Translate returns its input.
                        PointEventsRegenerateShape_ReferenceOffset(RouteId, _lrsEvent, pointEventRepository,
                            modifiedSegmentUsingOverlaps, detailActivityDate, _eventFeatureClass, routePolyline, _lrs, _network, false, mTolerance);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as updatePointEvents, with two differences: events are selected on both their
        /// measures, and shapes are located as lines between from and to.
        /// </summary>
        private void updateLineEvents(IPolyline routePolyline, List<MeasureRange> measureRanges, DateTime? fromDate, DateTime? toDate, double mTolerance)
        {
            using (var comReleaser = new ComReleaser())
            {
                // Same activity date rule as for point events: now if the route's window contains
                // it, else fromDate, else toDate minus ten minutes.
                DateTime detailActivityDate = ((!fromDate.HasValue || fromDate.Value <= DateTime.Now) && (!toDate.HasValue || !(toDate.Value <= DateTime.Now))
                                 ? DateTime.Now : (fromDate ?? toDate.Value.AddMinutes(-10)));
                var lineEventRepository = new LineEventRepository(_eventFeatureClass as ITable, _lrsEvent, detailActivityDate, false);
                foreach (MeasureRange measureRange in measureRanges)
                {
                    if (_lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Offset || _lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
                    {
                        var queryBuilder = new StringBuilder();
                        // The route filter comes first, followed by an optional parenthesized
                        // group of overlap tests.
                        queryBuilder.Append(_lrsEvent.RouteIdFieldName).Append("=").Append(RouteId.Enquote(_isEventRouteIdString));
                        
                        if (!double.IsNaN(measureRange.FromMeasure))
                        {
                            // Because AND binds tighter than OR, the group reads as: the event
                            // starts inside the span, or it ends inside it, or it covers it. For a
                            // span of 100 to 200, events 150-300, 50-150 and 50-300 match one
                            // alternative each, while 250-300 matches none.
                            queryBuilder
                                .Append(" AND (")
                                .Append(_lrsEvent.FromMeasureFieldName).Append(">=").Append(measureRange.FromMeasure.ToString(CultureInfo.InvariantCulture));
                            // When ToMeasure is NaN, only the lower bounds remain, so the group
                            // reduces to: the from measure is at least F, or the to measure is at
                            // least F.
                            if (!double.IsNaN(measureRange.ToMeasure))
                                queryBuilder.Append(" AND ").Append(_lrsEvent.FromMeasureFieldName).Append("<=").Append(measureRange.ToMeasure.ToString(CultureInfo.InvariantCulture));
                            queryBuilder
                                .Append(" OR ")
                                .Append(_lrsEvent.ToMeasureFieldName).Append(">=").Append(measureRange.FromMeasure.ToString(CultureInfo.InvariantCulture));
                            if (!double.IsNaN(measureRange.ToMeasure))
                            {
                                queryBuilder.Append(" AND ").Append(_lrsEvent.ToMeasureFieldName).Append("<=").Append(measureRange.ToMeasure.ToString(CultureInfo.InvariantCulture));
                                queryBuilder.Append(" OR ").Append(_lrsEvent.FromMeasureFieldName).Append("<=").Append(measureRange.FromMeasure.ToString(CultureInfo.InvariantCulture))
                                    .Append(" AND ").Append(_lrsEvent.ToMeasureFieldName).Append(">=").Append(measureRange.ToMeasure.ToString(CultureInfo.InvariantCulture));
                            }
                            queryBuilder.Append(")");
                        }

                        // The filter is created after the builder is finished, so the temporal
                        // clause can wrap the complete spatial condition.
                        IQueryFilter queryFilter = new QueryFilterClass();
                        comReleaser.ManageLifetime(queryFilter);
                        queryFilter.WhereClause = queryBuilder.ToString();
                        if (fromDate.HasValue || toDate.HasValue)
                        {
                            queryFilter.WhereClause = @"(" + queryFilter.WhereClause + @") and ";
                            queryFilter.WhereClause += (new TemporalViewDateImplementation(_lrsEvent.FromDateFieldName, _lrsEvent.ToDateFieldName,
                                null, ((IDataset)(_eventFeatureClass)).Workspace)).GetTemporalWhereClauseBetweenDates(fromDate, toDate);
                        }

                        IFeatureCursor cursor = _eventFeatureClass.Update(queryFilter, true);
                        comReleaser.ManageLifetime(cursor);
                        IFeature feature;
                        while ((feature = cursor.NextFeature()) != null)
                        {
                            // Both measures are needed, and a null or NaN in either one makes the
                            // event impossible to locate.
                            double? eventFromMeasure = feature.get_Value(_idxEventFeatureClassFromMeasure).ToNullableDouble();
                            double? eventToMeasure = feature.get_Value(_idxEventFeatureClassToMeasure).ToNullableDouble();
                            //if we haven't stored the measures, nothing to be done here
                            if (!eventFromMeasure.HasValue || double.IsNaN(eventFromMeasure.Value) || !eventToMeasure.HasValue || double.IsNaN(eventToMeasure.Value))
                            {
                                feature.Shape = null;
                                if (_idxEventFeatureClassLocError > -1)
                                    feature.set_Value(_idxEventFeatureClassLocError, Properties.Resources.ResourceManager.GetString(LocatingError.LOCATING_E_INVALIDMEASURE.ToString()));
                                cursor.UpdateFeature(feature);
                            }
                            else
                            {
                                //recalibrate the event to the geometry of the modified route
                                IGeometry eventGeometry = null;
                                var locationError = LocatingError.LOCATING_OK;
                                try
                                {
                                    // Rebuilds the line shape between the stored measures on the
                                    // realigned route, and reports problems through locationError.
                                    EventGeometry.LocateLineEvent(routePolyline, eventFromMeasure, eventToMeasure, out eventGeometry, out locationError);

                                    if (eventGeometry != null)
                                    {
                                        eventGeometry.Project(_eventSpatialReference);
                                        ((IMAware)eventGeometry).MAware = _eventFeatureClassHasMs;
                                        ((IZAware)eventGeometry).ZAware = _eventFeatureClassHasZs;
                                    }
                                    feature.Shape = eventGeometry;
                                }
                                catch (Exception ex)
                                {
                                    // Same fallback chain as for point events: drop Ms and Zs
                                    // first, then store a null shape, always with a
                                    // cannot-find-location error.
                                    locationError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;

                                    try
                                    {
                                        Logger.ErrorException("Unable to update event shape. Trying dropping Ms,Zs", ex);
                                        if (eventGeometry != null)
                                        {
                                            ((IMAware)eventGeometry).DropMs();
                                            ((IZAware)eventGeometry).DropZs();
                                        }
                                        feature.Shape = eventGeometry;
                                    }
                                    catch (Exception ex2)
                                    {
                                        Logger.ErrorException("Unable to update event shape. Setting to null", ex2);
                                        feature.Shape = null;
                                    }
                                }
                                // The error field, when present, is written on every pass, so a
                                // previous error is replaced by the outcome of this relocation.
                                if (_idxEventFeatureClassLocError > -1)
                                    feature.set_Value(_idxEventFeatureClassLocError, Properties.Resources.ResourceManager.GetString(locationError.ToString()));
                                cursor.UpdateFeature(feature);
                                comReleaser.ManageLifetime(feature);
                            }
                        }
                    }
                    else
                    {
                        //overlapping events that begin/end within the area of the redigitized segments must be regenerated as well
                        //This is because in these sections the M offsets may have been modified as well
                        var modifiedSegmentUsingOverlaps = new ModifiedSegment
                        {
                            NewFromMeasure = measureRange.FromMeasure,
                            NewToMeasure = measureRange.ToMeasure,
                            OldFromMeasure = measureRange.FromMeasure, //the same segment
                            OldToMeasure = measureRange.ToMeasure
                        };
                        // Regenerates line events that start, end or overlap inside the span,
                        // using an identity segment, so that offsets measured from reference
                        // points are recomputed on the new geometry.
                        LineEventsRegenerateShape_ReferenceOffset(RouteId, _lrsEvent, lineEventRepository,
                            modifiedSegmentUsingOverlaps, detailActivityDate, _eventFeatureClass, routePolyline, _lrs, _network, false, mTolerance);
                    }
                }
            }
        }


        /// <summary>
        /// Sorts the spans by FromMeasure, then ToMeasure, and merges every span that overlaps or
        /// touches the current one. For example, 30-50, 10-20 and 15-40 sort to 10-20, 15-40, 30-50
        /// and merge into a single span 10-50. Merged spans are widened in place, so the input
        /// objects are changed too.
        /// </summary>
        private static List<MeasureRange> consolidateMeasureRanges(List<MeasureRange> measureRanges)
        {
            var targetMeasureRanges = new List<MeasureRange>();
            // An empty input returns an empty list, so no event update runs for that route
            // feature.
            if (measureRanges.IsEmpty())
                return targetMeasureRanges;
            //first order the segments by their FromMeasure
            measureRanges = measureRanges.OrderBy(obj => obj.FromMeasure).ThenBy(obj => obj.ToMeasure).ToList(); //if a project does not have its segments sorted by measure but by the tab order this is important
            var currentMeasureRange = measureRanges[0];
            targetMeasureRanges.Add(currentMeasureRange);
            for (int i = 1; i < measureRanges.Count; i++)
            {
                var measureRange = measureRanges[i];
                // Sorting already guarantees FromMeasure is at least the current start, so this
                // skips any span lying wholly inside the current one.
                if (measureRange.FromMeasure >= currentMeasureRange.FromMeasure && measureRange.ToMeasure <= currentMeasureRange.ToMeasure)
                    continue; //this is already contained in our current segment
                // A span that starts at or before the current end extends it, and touching ends
                // count as overlap because the comparison is inclusive.
                if (measureRange.FromMeasure >= currentMeasureRange.FromMeasure && measureRange.FromMeasure <= currentMeasureRange.ToMeasure)
                    currentMeasureRange.ToMeasure = measureRange.ToMeasure; //simply extend the range of the current segment
                else
                {
                    // A gap after the current span starts a new output span, which becomes the one
                    // later spans are merged into.
                    targetMeasureRanges.Add(measureRange);
                    currentMeasureRange = measureRange;
                }
            }
            return targetMeasureRanges;
        }
        
        #endregion

    }
}
