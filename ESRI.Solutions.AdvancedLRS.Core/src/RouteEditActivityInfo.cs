using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Base of the descriptions of one route edit activity (create, calibrate, extend, reverse,
    /// retire, reassign, realign, cartographic realign, load). Each is stored as XML in the edit
    /// log and later applied to the events of every event table of the network, according to the
    /// behavior configured for the event table and activity. The helpers here do the event work
    /// common to the activities: selecting the events of the edited route and keeping, moving,
    /// retiring or re-locating them at OperationTime.
    /// </summary>
    [XmlInclude(typeof(CreateRouteInfo))]
    [XmlInclude(typeof(LoadRouteInfo))]
    [XmlInclude(typeof(CalibrateRouteInfo))]
    [XmlInclude(typeof(ExtendRouteInfo))]
    [XmlInclude(typeof(ReverseRouteInfo))]
    [XmlInclude(typeof(RetireRouteInfo))]
    [XmlInclude(typeof(ReassignRouteInfo))]
    [XmlInclude(typeof(RealignRouteInfo))]
    [XmlInclude(typeof(RealignOverlapRouteInfo))]
    [XmlInclude(typeof(CartoRealignRouteInfo))]
    public class RouteEditActivityInfo
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public RouteEditActivityInfo()
        {
            FirstM = double.NaN;
            LastM = double.NaN;
        }

        #region Properties
        [XmlAttribute]
        public Guid LrsId { get; set; }

        [XmlAttribute]
        public int NetworkId { get; set; }

        /// <summary>
        /// The edited route.
        /// </summary>
        [XmlAttribute]
        public string RouteId { get; set; }

        /// <summary>
        /// The route the edit moves (part of) the route to; the same as RouteId when the id stays.
        /// </summary>
        [XmlAttribute]
        public string NewRouteId { get; set; }

        /// <summary>
        /// Effective date of the edit: events changed by it are retired at this time and their
        /// replacements start at it.
        /// </summary>
        [XmlAttribute]
        public DateTime OperationTime { get; set; }

        /// <summary>
        /// First and last measure of the route before the edit; NaN when not known.
        /// </summary>
        [XmlAttribute]
        public double FirstM { get; set; }

        [XmlAttribute]
        public double LastM { get; set; }

        [XmlAttribute]
        public bool IsPerformDownstreamCalibration { get; set; }

        /// <summary>
        /// When set, the configured behaviors are ignored and events keep their measures.
        /// </summary>
        [XmlAttribute]
        public bool DoNotApplyEventBehaviors { get; set; }

        [XmlAttribute]
        public bool AllowUnorderedMs { get; set; }

        [XmlAttribute]
        public bool ReverseOutOfRangeMs { get; set; }

        /// <summary>
        /// Events already handled by an earlier activity (or an earlier step of this one), which
        /// are left alone; null when not tracked.
        /// </summary>
        [XmlIgnore]
        public List<HandledEventHelper> ProcessedEvents { get; set; }
        #endregion

        #region Behavior
        /// <summary>
        /// Whether applying this activity changes anything in the events of lrsEvent.
        /// </summary>
        public virtual bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
        {
            return false;
        }

        /// <summary>
        /// Applies this activity to the events of lrsEvent stored in eventTable.
        /// </summary>
        public virtual void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent, ITable eventTable, Lrs lrs, Network network,
            IFeatureClass networkFeatureClass, IProgressDialogObjects progressDialogObjects)
        {
        }

        /// <summary>
        /// The behavior configured for the event table and activity. Without one, a cartographic
        /// realignment honors the referent location when the event stores it and the route measure
        /// otherwise; every other activity changes the event measures.
        /// </summary>
        public static EventBehaviorType FindEventBehaviorType(EventTable lrsEvent, IEnumerable<EventBehavior> eventBehaviors, ActivityTypes activityType)
        {
            if (eventBehaviors != null && lrsEvent != null)
            {
                var behavior = eventBehaviors.FirstOrDefault(eb => eb != null && eb.EventTableId == lrsEvent.EventId && eb.ActivityType == activityType);
                if (behavior != null)
                    return behavior.BehaviorType;
            }
            if (activityType == ActivityTypes.CartoRealignRoute && lrsEvent != null)
                return lrsEvent.StoreReferentLocationWithEventRecords ? EventBehaviorType.HonorReferentLocation : EventBehaviorType.HonorRouteMeasure;
            return EventBehaviorType.EventMeasureChanges;
        }

        protected bool IsInProcessedEvents(Guid eventTableId, int objectId)
        {
            return ProcessedEvents != null && ProcessedEvents.Any(pe => pe.EventTableId == eventTableId && pe.ObjectId == objectId);
        }

        private void AddToProcessedEvents(Guid eventTableId, int objectId)
        {
            if (ProcessedEvents != null)
                ProcessedEvents.Add(new HandledEventHelper(eventTableId, objectId));
        }
        #endregion

        #region Event selection
        /// <summary>
        /// The point events of the route valid at the repository's date whose measure lies in
        /// fromMeasure..toMeasure (either end may be infinite), widened by mTolerance. Events
        /// without a measure are left out.
        /// </summary>
        protected List<PointEvent> GetPointEvents(string routeId, EventTable lrsEvent, PointEventRepository pointEventRepository,
            double fromMeasure, double toMeasure, double mTolerance)
        {
            double low, high;
            GetRange(fromMeasure, toMeasure, mTolerance, out low, out high);
            return pointEventRepository.GetMultiple()
                .Where(pe => pe.RouteId == routeId && pe.Measure.HasValue && pe.Measure.Value >= low && pe.Measure.Value <= high)
                .ToList();
        }

        /// <summary>
        /// The line events of the route valid at the repository's date that overlap
        /// fromMeasure..toMeasure (either end may be infinite), widened by mTolerance. Events with
        /// no measures are left out; one missing measure counts as equal to the other.
        /// </summary>
        protected List<LineEvent> GetLineEvents(string routeId, EventTable lrsEvent, LineEventRepository lineEventRepository,
            double fromMeasure, double toMeasure, double mTolerance)
        {
            double low, high;
            GetRange(fromMeasure, toMeasure, mTolerance, out low, out high);
            return lineEventRepository.GetMultiple()
                .Where(le => le.RouteId == routeId && (le.FromMeasure.HasValue || le.ToMeasure.HasValue))
                .Where(le =>
                    {
                        var from = le.FromMeasure ?? le.ToMeasure.Value;
                        var to = le.ToMeasure ?? le.FromMeasure.Value;
                        return Math.Min(from, to) <= high && Math.Max(from, to) >= low;
                    })
                .ToList();
        }

        private static void GetRange(double fromMeasure, double toMeasure, double mTolerance, out double low, out double high)
        {
            low = double.IsNaN(fromMeasure) ? double.NegativeInfinity : fromMeasure;
            high = double.IsNaN(toMeasure) ? double.PositiveInfinity : toMeasure;
            if (low > high)
            {
                var temp = low;
                low = high;
                high = temp;
            }
            low -= Math.Abs(mTolerance);
            high += Math.Abs(mTolerance);
        }
        #endregion

        #region Point events
        /// <summary>
        /// Measures stay: the shape of each featurized event is located again on the new route
        /// shape.
        /// </summary>
        protected void PointEventMeasureConstant(List<PointEvent> pointEvents, Guid eventTableId, PointEventRepository pointEventRepository,
            IPolyline routePolyline, IProgressDialogObjects progressDialogObjects = null)
        {
            if (pointEvents == null || !pointEventRepository.IsEventFeaturized)
                return;

            progressDialogObjects.Reset(0, pointEvents.Count, 0);
            foreach (var pointEvent in pointEvents)
            {
                progressDialogObjects.Step();
                if (IsInProcessedEvents(eventTableId, pointEvent.ObjectId) || !pointEvent.Measure.HasValue)
                    continue;

                LocatePointEvent(pointEvent, routePolyline);
                pointEventRepository.Update(pointEvent);
                AddToProcessedEvents(eventTableId, pointEvent.ObjectId);
            }
        }

        /// <summary>
        /// Each event is retired at OperationTime and continued by a copy whose measure is
        /// translated from the old to the new measures of modifiedSegment.
        /// </summary>
        protected void PointEventChangeMeasure(List<PointEvent> pointEvents, Guid eventTableId, PointEventRepository pointEventRepository,
            ModifiedSegment modifiedSegment, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects = null, double mTolerance = 0)
        {
            if (pointEvents == null || modifiedSegment == null)
                return;

            progressDialogObjects.Reset(0, pointEvents.Count, 0);
            foreach (var pointEvent in pointEvents)
            {
                progressDialogObjects.Step();
                if (IsInProcessedEvents(eventTableId, pointEvent.ObjectId) || !pointEvent.Measure.HasValue)
                    continue;

                var newMeasure = modifiedSegment.Translate(pointEvent.Measure.Value, mTolerance);
                var updatedEvent = RetireAndCopy(pointEvent, pointEventRepository);
                if (updatedEvent == null)
                    continue;
                updatedEvent.Measure = newMeasure;
                updatedEvent.FromDate = OperationTime;
                if (pointEventRepository.IsEventFeaturized)
                    LocatePointEvent(updatedEvent, routePolyline);
                pointEventRepository.Update(updatedEvent);
                AddToProcessedEvents(eventTableId, pointEvent.ObjectId);
                AddToProcessedEvents(eventTableId, updatedEvent.ObjectId);
            }
        }

        /// <summary>
        /// Each event is retired at OperationTime.
        /// </summary>
        protected void PointEventRetire(List<PointEvent> pointEvents, Guid eventTableId, PointEventRepository pointEventRepository,
            IProgressDialogObjects progressDialogObjects = null)
        {
            RetireEvents(pointEvents, eventTableId, pointEventRepository, progressDialogObjects);
        }

        /// <summary>
        /// Moves the events of the reassigned portion onto the target route (NewRouteId): each
        /// event is retired at OperationTime and continued by a copy on the target route. With
        /// measure-constant behavior the copy keeps the measure; otherwise it is translated from
        /// the old to the new measures of reassignedPortion. Measures within mTolerance of an end
        /// of the portion are taken as that end.
        /// </summary>
        protected void PointEventSnapToDifferentRoute(List<PointEvent> pointEvents, EventBehaviorType behaviorType, Guid eventTableId,
            PointEventRepository pointEventRepository, RouteEditActivityInfo activityInfo, ModifiedSegment reassignedPortion,
            IPolyline reassignedFromRoute, IPolyline reassignedToRoute, IPolyline reassignedFromRouteOld,
            IProgressDialogObjects progressDialogObjects, double mTolerance = 0)
        {
            if (pointEvents == null || reassignedPortion == null)
                return;

            var targetRouteId = string.IsNullOrEmpty(activityInfo.NewRouteId) ? activityInfo.RouteId : activityInfo.NewRouteId;
            progressDialogObjects.Reset(0, pointEvents.Count, 0);
            foreach (var pointEvent in pointEvents)
            {
                progressDialogObjects.Step();
                if (IsInProcessedEvents(eventTableId, pointEvent.ObjectId) || !pointEvent.Measure.HasValue)
                    continue;

                var newMeasure = behaviorType == EventBehaviorType.EventMeasureConstant
                    ? pointEvent.Measure.Value
                    : reassignedPortion.Translate(pointEvent.Measure.Value, mTolerance);

                var updatedEvent = RetireAndCopy(pointEvent, pointEventRepository);
                if (updatedEvent == null)
                    continue;
                updatedEvent.RouteId = targetRouteId;
                updatedEvent.Measure = newMeasure;
                updatedEvent.FromDate = OperationTime;
                if (pointEventRepository.IsEventFeaturized)
                    LocatePointEvent(updatedEvent, reassignedToRoute);
                pointEventRepository.Update(updatedEvent);
                AddToProcessedEvents(eventTableId, pointEvent.ObjectId);
                AddToProcessedEvents(eventTableId, updatedEvent.ObjectId);
            }
        }

        /// <summary>
        /// For events located by reference offset (their location comes from a referent, not a
        /// stored measure): the events of the route in the old or new measures of modifiedSegment
        /// are located again on routePolyline, which gives their new shape, measure and location
        /// error. A changed event is retired at operationTime and continued by a copy holding the
        /// new location. With doIgnoreShapeChange the event is written when its measure or error
        /// changes whatever its shape; otherwise a change of shape alone also counts.
        /// </summary>
        protected internal void PointEventsRegenerateShape_ReferenceOffset(string routeId, EventTable lrsEvent, PointEventRepository pointEventRepository,
            ModifiedSegment modifiedSegment, DateTime operationTime, IFeatureClass eventFeatureClass, IPolyline routePolyline, Lrs lrs, Network network,
            bool doIgnoreShapeChange, double mTolerance)
        {
            if (modifiedSegment == null || eventFeatureClass == null || routePolyline == null)
                return;

            var pointEvents = GetPointEvents(routeId, lrsEvent, pointEventRepository,
                MinOf(OldAndNewMeasures(modifiedSegment)), MaxOf(OldAndNewMeasures(modifiedSegment)),
                mTolerance);
            if (pointEvents.Count == 0)
                return;

            var eventGeometry = new EventGeometry(lrs, network, lrsEvent, eventFeatureClass.Fields);
            foreach (var pointEvent in pointEvents)
            {
                if (IsInProcessedEvents(lrsEvent.EventId, pointEvent.ObjectId))
                    continue;

                IGeometry shape;
                LocatingError locatingError;
                eventGeometry.LocatePointEvent(routePolyline, pointEvent, out shape, out locatingError);
                var newPoint = shape as IPoint;
                double? newMeasure = newPoint == null || newPoint.IsEmpty || double.IsNaN(newPoint.M) ? pointEvent.Measure : newPoint.M;
                var newLocError = locatingError.ToString();

                bool measureChanged = !SameMeasure(pointEvent.Measure, newMeasure, mTolerance);
                if (!IsRelocated(measureChanged, pointEvent.LocError, newLocError, pointEvent.Shape, newPoint, doIgnoreShapeChange))
                    continue;

                var updatedEvent = RetireAndCopy(pointEvent, pointEventRepository, operationTime);
                if (updatedEvent == null)
                    continue;
                updatedEvent.FromDate = operationTime;
                updatedEvent.Measure = newMeasure;
                updatedEvent.LocError = newLocError;
                if (pointEventRepository.IsEventFeaturized)
                    updatedEvent.Shape = newPoint;
                pointEventRepository.Update(updatedEvent);
                AddToProcessedEvents(lrsEvent.EventId, pointEvent.ObjectId);
                AddToProcessedEvents(lrsEvent.EventId, updatedEvent.ObjectId);
            }
        }

        private static void LocatePointEvent(PointEvent pointEvent, IPolyline routePolyline)
        {
            IGeometry shape;
            LocatingError locatingError;
            EventGeometry.LocatePointEvent(routePolyline, pointEvent.Measure.Value, out shape, out locatingError);
            pointEvent.Shape = shape as IPoint;
            pointEvent.LocError = locatingError.ToString();
        }
        #endregion

        #region Line events
        /// <summary>
        /// Measures stay: the shape of each featurized event is located again on the new route
        /// shape.
        /// </summary>
        protected void LineEventMeasureConstant(List<LineEvent> lineEvents, EventTable lrsEvent, LineEventRepository lineEventRepository,
            IPolyline routePolyline, IProgressDialogObjects progressDialogObjects = null)
        {
            if (lineEvents == null || !lineEventRepository.IsEventFeaturized)
                return;

            progressDialogObjects.Reset(0, lineEvents.Count, 0);
            foreach (var lineEvent in lineEvents)
            {
                progressDialogObjects.Step();
                if (IsInProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId))
                    continue;

                LocateLineEvent(lineEvent, routePolyline);
                lineEventRepository.Update(lineEvent);
                AddToProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId);
            }
        }

        /// <summary>
        /// Each event is retired at OperationTime and continued by a copy whose from and to
        /// measures are translated by the modified segment that holds them (by their old
        /// measures); a measure outside every segment keeps its value.
        /// </summary>
        protected void LineEventChangeMeasures(List<LineEvent> lineEvents, EventTable lrsEvent, LineEventRepository lineEventRepository,
            List<ModifiedSegment> modifiedSegments, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects = null, double mTolerance = 0)
        {
            if (lineEvents == null || modifiedSegments == null || modifiedSegments.Count == 0)
                return;

            progressDialogObjects.Reset(0, lineEvents.Count, 0);
            foreach (var lineEvent in lineEvents)
            {
                progressDialogObjects.Step();
                if (IsInProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId))
                    continue;

                var newFromMeasure = TranslateMeasure(lineEvent.FromMeasure, modifiedSegments, mTolerance);
                var newToMeasure = TranslateMeasure(lineEvent.ToMeasure, modifiedSegments, mTolerance);
                if (SameMeasure(newFromMeasure, lineEvent.FromMeasure, 0) && SameMeasure(newToMeasure, lineEvent.ToMeasure, 0))
                    continue;

                var updatedEvent = RetireAndCopy(lineEvent, lineEventRepository);
                if (updatedEvent == null)
                    continue;
                updatedEvent.FromMeasure = newFromMeasure;
                updatedEvent.ToMeasure = newToMeasure;
                updatedEvent.FromDate = OperationTime;
                if (lineEventRepository.IsEventFeaturized)
                    LocateLineEvent(updatedEvent, routePolyline);
                lineEventRepository.Update(updatedEvent);
                // The caller may go on with the same list (e.g. to redraw shapes), so the list now
                // holds the continuing events.
                lineEvent.Init(updatedEvent);
                AddToProcessedEvents(lrsEvent.EventId, updatedEvent.ObjectId);
            }
        }

        /// <summary>
        /// Each event is retired at OperationTime.
        /// </summary>
        protected void LineEventRetire(List<LineEvent> lineEvents, EventTable lrsEvent, LineEventRepository lineEventRepository,
            IProgressDialogObjects progressDialogObjects = null)
        {
            if (lineEvents == null)
                return;

            RetireEvents(lineEvents, lrsEvent.EventId, lineEventRepository, progressDialogObjects);
        }

        /// <summary>
        /// The line event counterpart of PointEventsRegenerateShape_ReferenceOffset.
        /// </summary>
        protected internal void LineEventsRegenerateShape_ReferenceOffset(string routeId, EventTable lrsEvent, LineEventRepository lineEventRepository,
            ModifiedSegment modifiedSegment, DateTime operationTime, IFeatureClass eventFeatureClass, IPolyline routePolyline, Lrs lrs, Network network,
            bool doIgnoreShapeChange, double mTolerance)
        {
            if (modifiedSegment == null || eventFeatureClass == null || routePolyline == null)
                return;

            var lineEvents = GetLineEvents(routeId, lrsEvent, lineEventRepository,
                MinOf(OldAndNewMeasures(modifiedSegment)), MaxOf(OldAndNewMeasures(modifiedSegment)),
                mTolerance);
            if (lineEvents.Count == 0)
                return;

            var eventGeometry = new EventGeometry(lrs, network, lrsEvent, eventFeatureClass.Fields);
            foreach (var lineEvent in lineEvents)
            {
                if (IsInProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId))
                    continue;

                IGeometry shape;
                LocatingError locatingError;
                eventGeometry.LocateLineEvent(routePolyline, lineEvent, out shape, out locatingError);
                var newLine = shape as IPolyline;
                double? newFromMeasure = lineEvent.FromMeasure;
                double? newToMeasure = lineEvent.ToMeasure;
                if (newLine != null && !newLine.IsEmpty)
                {
                    if (!double.IsNaN(newLine.FromPoint.M))
                        newFromMeasure = newLine.FromPoint.M;
                    if (!double.IsNaN(newLine.ToPoint.M))
                        newToMeasure = newLine.ToPoint.M;
                }
                var newLocError = locatingError.ToString();

                bool measureChanged = !SameMeasure(lineEvent.FromMeasure, newFromMeasure, mTolerance) || !SameMeasure(lineEvent.ToMeasure, newToMeasure, mTolerance);
                if (!IsRelocated(measureChanged, lineEvent.LocError, newLocError, lineEvent.Shape, newLine, doIgnoreShapeChange))
                    continue;

                var updatedEvent = RetireAndCopy(lineEvent, lineEventRepository, operationTime);
                if (updatedEvent == null)
                    continue;
                updatedEvent.FromDate = operationTime;
                updatedEvent.FromMeasure = newFromMeasure;
                updatedEvent.ToMeasure = newToMeasure;
                updatedEvent.LocError = newLocError;
                if (lineEventRepository.IsEventFeaturized)
                    updatedEvent.Shape = newLine;
                lineEventRepository.Update(updatedEvent);
                AddToProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId);
                AddToProcessedEvents(lrsEvent.EventId, updatedEvent.ObjectId);
            }
        }

        private static void LocateLineEvent(LineEvent lineEvent, IPolyline routePolyline)
        {
            IGeometry shape;
            LocatingError locatingError;
            EventGeometry.LocateLineEvent(routePolyline, lineEvent.FromMeasure, lineEvent.ToMeasure, out shape, out locatingError);
            lineEvent.Shape = shape as IPolyline;
            lineEvent.LocError = locatingError.ToString();
        }

        private static double? TranslateMeasure(double? measure, List<ModifiedSegment> modifiedSegments, double mTolerance)
        {
            if (!measure.HasValue)
                return null;
            foreach (var segment in modifiedSegments)
            {
                if (segment == null)
                    continue;
                var low = Math.Min(segment.OldFromMeasure, segment.OldToMeasure) - Math.Abs(mTolerance);
                var high = Math.Max(segment.OldFromMeasure, segment.OldToMeasure) + Math.Abs(mTolerance);
                if (measure.Value >= low && measure.Value <= high)
                    return segment.Translate(measure.Value, mTolerance);
            }
            return measure;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Each event not yet processed is retired at OperationTime (point and line events alike).
        /// </summary>
        private void RetireEvents<T>(List<T> lrsEvents, Guid eventTableId, TableBasedRepository<T> repository,
            IProgressDialogObjects progressDialogObjects) where T : LrsEvent
        {
            if (lrsEvents == null)
                return;

            progressDialogObjects.Reset(0, lrsEvents.Count, 0);
            foreach (var lrsEvent in lrsEvents)
            {
                progressDialogObjects.Step();
                if (IsInProcessedEvents(eventTableId, lrsEvent.ObjectId))
                    continue;

                lrsEvent.ToDate = OperationTime;
                repository.Update(lrsEvent);
                AddToProcessedEvents(eventTableId, lrsEvent.ObjectId);
            }
        }

        /// <summary>
        /// Measure of the point of route nearest to point.
        /// </summary>
        protected static double GetMeasure(IPolyline route, IPoint point)
        {
            if (route == null || route.IsEmpty || point == null || point.IsEmpty)
                return double.NaN;

            var nearestPoint = ((IProximityOperator)route).ReturnNearestPoint(point, esriSegmentExtension.esriNoExtension);
            return nearestPoint == null ? double.NaN : nearestPoint.M;
        }

        /// <summary>
        /// Retires the event at the given time (OperationTime when null) and returns the copy the
        /// repository adds for it; null when the event's row no longer exists.
        /// </summary>
        private T RetireAndCopy<T>(T lrsEvent, TableBasedRepository<T> repository, DateTime? retireTime = null) where T : LrsEvent
        {
            lrsEvent.ToDate = retireTime ?? OperationTime;
            // The copy is made from the stored row before the base is updated, so it keeps the
            // event's original end date; the caller sets the copy's from date and new values.
            return repository.AddCopyAndUpdateBase(lrsEvent, true);
        }

        private static bool SameMeasure(double? a, double? b, double mTolerance)
        {
            if (!a.HasValue || !b.HasValue)
                return a.HasValue == b.HasValue;
            return Math.Abs(a.Value - b.Value) <= Math.Abs(mTolerance);
        }

        /// <summary>
        /// Whether an event located again is written: its measure or location error changed, or
        /// (unless doIgnoreShapeChange) its shape.
        /// </summary>
        private static bool IsRelocated(bool measureChanged, string oldLocError, string newLocError, IGeometry oldShape, IGeometry newShape,
            bool doIgnoreShapeChange)
        {
            bool errorChanged = oldLocError != newLocError;
            bool shapeChanged = !SameShape(oldShape, newShape);
            return measureChanged || errorChanged || (!doIgnoreShapeChange && shapeChanged);
        }

        private static bool SameShape(IGeometry a, IGeometry b)
        {
            if (a == null || a.IsEmpty)
                return b == null || b.IsEmpty;
            if (b == null || b.IsEmpty)
                return false;
            return ((IRelationalOperator)a).Equals(b);
        }

        private static double[] OldAndNewMeasures(ModifiedSegment modifiedSegment)
        {
            return new[] { modifiedSegment.OldFromMeasure, modifiedSegment.OldToMeasure, modifiedSegment.NewFromMeasure, modifiedSegment.NewToMeasure };
        }

        private static double MinOf(params double[] values)
        {
            var valid = values.Where(v => !double.IsNaN(v)).ToList();
            return valid.Count == 0 ? double.NegativeInfinity : valid.Min();
        }

        private static double MaxOf(params double[] values)
        {
            var valid = values.Where(v => !double.IsNaN(v)).ToList();
            return valid.Count == 0 ? double.PositiveInfinity : valid.Max();
        }
        #endregion
    }
}
