/*
 * Applies a route calibration or route extension edit to the events stored along that route. The
 * activity is serialized as XML with its calibrated portion and its flags. ShouldEventsBeModifed
 * and ApplyBehavior work out the event behavior in the same way, and DoNotApplyEventBehaviors
 * forces MeasureConstant in both. ApplyBehavior stores the LRS, network and network feature class
 * in fields and reads the route shape for featurized events. It then dispatches by point or line
 * event and by reference offset type: Along and Station events go through the two handler methods,
 * and network-value offsets go through the shared regenerate-shape methods.
 */
using System.Xml.Serialization;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class CalibrateRouteInfo : RouteEditActivityInfo
    {
        #region Constants
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Backer Variables
        /// <summary>
        /// Set at the start of each ApplyBehavior call and read by the route shape query there, so
        /// they hold nothing until ApplyBehavior has run.
        /// </summary>
        private Lrs _lrs;
        private Network _network;
        private IFeatureClass _networkFeatureClass;
        #endregion

        #region Public Variables
        /// <summary>
        /// Holds the old and new from and to measures. ApplyBehavior and both handlers read it
        /// without a null check, so it must be set before ApplyBehavior runs, while ToString prints
        /// the Null resource when it is missing.
        /// </summary>
        [XmlElement]
        public ModifiedSegment CalibratedPortion { get; set; }

        /// <summary>
        /// When true, the ExtendRoute behavior is looked up instead of CalibrateRoute, and every
        /// branch replaces the old measure range with negative to positive infinity.
        /// </summary>
        [XmlAttribute]
        public bool IsExtendRoute = false;

        [XmlAttribute]
        public bool IsCartoRealignRoute = false;
        #endregion

        #region Public Methods

        public override string ToString()
        {
            return Properties.Resources.CalibrateActivityLabel + System.Environment.NewLine +
                   string.Format(Properties.Resources.CalibratedPortationValue, CalibratedPortion == null ? Properties.Resources.Null : CalibratedPortion.ToString());
        }

        public override bool ShouldEventsBeModifed(System.Collections.Generic.IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
        {
            // Extend edits look up the ExtendRoute behavior, so a table can configure the two
            // activities differently.
            var activityType = ActivityTypes.CalibrateRoute;
            if (IsExtendRoute)
                activityType = ActivityTypes.ExtendRoute;

            var eventBehavior = RouteEditActivityInfo.FindEventBehaviorType(lrsEvent, eventBehaviors, activityType);
            if (DoNotApplyEventBehaviors)
                eventBehavior = EventBehaviorType.EventMeasureConstant;

            // Returns false for a non-featurized event under MeasureConstant, returns true for a
            // featurized event under MeasureConstant, and returns true for any other behavior;
            // this mirrors the early return in ApplyBehavior.
            return lrsEvent.IsFeaturized || eventBehavior != EventBehaviorType.EventMeasureConstant;
        }

        /// <summary>
        /// Case 1 - an event behavior is MeasureConstant - event itself just needs its geometry recalibrated
        /// Case 2 - an event behavior is MeasureChanges - so the event gets extended or contracted to its new portion 
        /// </summary>
        public override void ApplyBehavior(System.Collections.Generic.IEnumerable<EventBehavior> eventBehaviors, ESRI.Solutions.AdvancedLRS.Core.EventTable lrsEvent, ESRI.ArcGIS.Geodatabase.ITable eventTable, Lrs lrs, Network network,
            IFeatureClass networkFeatureClass, IProgressDialogObjects progressDialogObjects)
        {
            _lrs = lrs;
            _network = network;
            _networkFeatureClass = networkFeatureClass;
            // The network's M tolerance, passed to every event query and regenerate call below.
            var mTolerance = networkFeatureClass.GetMTolerance();
            var activityType = ActivityTypes.CalibrateRoute;
            if (IsExtendRoute)
                activityType = ActivityTypes.ExtendRoute;

            var eventBehavior = RouteEditActivityInfo.FindEventBehaviorType(lrsEvent, eventBehaviors, activityType);
            if (DoNotApplyEventBehaviors)
                eventBehavior = EventBehaviorType.EventMeasureConstant;

            //case 1 - an event behavior is MeasureConstant - only featurized events need their geometry recalibrated
            if (eventBehavior == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
                return;

            // Stays null for non-featurized events. Only featurized events query the route shape
            // at OperationTime, and that shape is passed on to the handlers.
            IPolyline routePolyline = null;
            if (lrsEvent.IsFeaturized)
            {
                routePolyline = RouteGeometry.QueryRouteShape(_lrs, _network, this.RouteId, this.OperationTime, _networkFeatureClass);
            }

            if (lrsEvent.IsPointEvent)
            {
                var pointEventRepository = new PointEventRepository(eventTable, lrsEvent, OperationTime, false);
                if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Along
                    || lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
                {
                    HandlePointEventsInCalibratedPortion(eventBehavior, lrsEvent, pointEventRepository, routePolyline, progressDialogObjects, mTolerance);
                }
                else //REFERENCE_OFFSET_TYPE_NETWORK_VALUE
                {
                    // For network-value offsets the calibrated portion is copied into a new
                    // segment. On extend the old bounds become negative and positive infinity, so
                    // an old range of 10 to 20 becomes unbounded while the new measures stay as
                    // calibrated.
                    var modifiedRoute = new ModifiedSegment
                    {
                        NewFromMeasure = CalibratedPortion.NewFromMeasure,
                        NewToMeasure = CalibratedPortion.NewToMeasure,
                        OldFromMeasure = IsExtendRoute ? double.NegativeInfinity : CalibratedPortion.OldFromMeasure,
                        OldToMeasure = IsExtendRoute ? double.PositiveInfinity : CalibratedPortion.OldToMeasure
                    };
                    PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, modifiedRoute, OperationTime,
                        eventTable as IFeatureClass, routePolyline, _lrs, _network, doIgnoreShapeChange: true, mTolerance: mTolerance);
                }
                // Point events finish here, and everything after this handles line events.
                return;
            }

            var lineEventRepository = new LineEventRepository(eventTable, lrsEvent, OperationTime, false);
            if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Along
                || lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
            {
                HandleLineEventsInCalibratedPortions(eventBehavior, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects, mTolerance);
                return;
            }

            //REFERENCE_OFFSET_TYPE_NETWORK_VALUE
            var modifiedRouteSegment = new ModifiedSegment
            {
                NewFromMeasure = CalibratedPortion.NewFromMeasure,
                NewToMeasure = CalibratedPortion.NewToMeasure,
                OldFromMeasure = IsExtendRoute ? double.NegativeInfinity : CalibratedPortion.OldFromMeasure,
                OldToMeasure = IsExtendRoute ? double.PositiveInfinity : CalibratedPortion.OldToMeasure
            };
            // Line events with network-value offsets use the same widened segment and the same
            // doIgnoreShapeChange flag as point events.
            LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, modifiedRouteSegment, OperationTime,
                eventTable as IFeatureClass, routePolyline, _lrs, _network, doIgnoreShapeChange: true, mTolerance: mTolerance);
        }
        #endregion

        #region Private Methods
        #region Point Event Handling Methods
        private void HandlePointEventsInCalibratedPortion(EventBehaviorType calibrateBehaviorType, EventTable lrsEvent,
            PointEventRepository pointEventRepository, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects, double mTolerance)
        {
            // Repeats the caller's checks, so this method returns without doing any work for a
            // non-featurized MeasureConstant event or for an offset type other than Along or
            // Station.
            if (calibrateBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
                return;

            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Along
                && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
                return;

            // The old measures give the range handed to GetPointEvents. A portion recalibrated
            // from old 10–20 passes 10 and 20, while an extend passes infinite bounds so the whole
            // route is covered.
            double fromMeasure = CalibratedPortion.OldFromMeasure;
            double toMeasure = CalibratedPortion.OldToMeasure;
            if(IsExtendRoute)
            {
                fromMeasure = double.NegativeInfinity;
                toMeasure = double.PositiveInfinity;
            }

            var pointEvents = GetPointEvents(RouteId, lrsEvent, pointEventRepository, fromMeasure, toMeasure, mTolerance);
            if (pointEvents == null || pointEvents.Count == 0)
                return;

            // A failure is logged and rethrown, so the caller aborts the edit operation and no
            // event stays half updated.
            try
            {
                // EventIsReassigned is handled the same as EventMeasureChanges, and a behavior not
                // listed here leaves the events unchanged.
                switch (calibrateBehaviorType)
                {
                    case EventBehaviorType.EventMeasureConstant:
                        PointEventMeasureConstant(pointEvents, lrsEvent.EventId, pointEventRepository, routePolyline, progressDialogObjects);
                        break;
                    case EventBehaviorType.EventMeasureChanges:
                    case EventBehaviorType.EventIsReassigned:
                        PointEventChangeMeasure(pointEvents, lrsEvent.EventId, pointEventRepository, CalibratedPortion, routePolyline, progressDialogObjects);
                        break;
                    case EventBehaviorType.EventRetires:
                        PointEventRetire(pointEvents, lrsEvent.EventId, pointEventRepository, progressDialogObjects);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                throw;
            }
        }

        #endregion

        #endregion
        #region LineEvent Handling Methods
        /// <summary>
        /// Follows the same flow as the point handler, except that MeasureChanges and IsReassigned
        /// run two passes on the same list: first the measures are changed, then the
        /// MeasureConstant pass runs.
        /// </summary>
        private void HandleLineEventsInCalibratedPortions(EventBehaviorType calibrateBehaviorType, EventTable lrsEvent,
            LineEventRepository lineEventRepository, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects, double mTolerance)
        {
            if (calibrateBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
                return;

            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Along
                && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
                return;

            // Same range rule as for point events: the old calibrated measures are used, or
            // infinite bounds when the route is extended.
            double fromMeasure = CalibratedPortion.OldFromMeasure;
            double toMeasure = CalibratedPortion.OldToMeasure;
            if (IsExtendRoute)
            {
                fromMeasure = double.NegativeInfinity;
                toMeasure = double.PositiveInfinity;
            }
            var lineEvents = GetLineEvents(RouteId, lrsEvent, lineEventRepository, fromMeasure, toMeasure, mTolerance);
            if (lineEvents == null || lineEvents.Count == 0)
                return;

            // As with point events, exceptions are logged and rethrown, so the caller sees the
            // failure.
            try
            {
                switch (calibrateBehaviorType)
                {
                    case EventBehaviorType.EventMeasureConstant:
                        // Receives the whole EventTable, unlike the point version, which passes
                        // only the event id.
                        LineEventMeasureConstant(lineEvents, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects);
                        break;
                    case EventBehaviorType.EventMeasureChanges:
                    case EventBehaviorType.EventIsReassigned:
                        // Wrapped in a one-element list because LineEventChangeMeasures takes a
                        // list of modified segments.
                        var modifiedRouteSegments = new System.Collections.Generic.List<ModifiedSegment> { CalibratedPortion };
                        LineEventChangeMeasures(lineEvents, lrsEvent, lineEventRepository, modifiedRouteSegments,
                            routePolyline, progressDialogObjects, mTolerance);
                        //now measures are updated, need to update the shape
                        LineEventMeasureConstant(lineEvents, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects);
                        break;
                    case EventBehaviorType.EventRetires:
                        // Retire is the only branch that needs no route shape or calibrated
                        // portion.
                        LineEventRetire(lineEvents, lrsEvent, lineEventRepository, progressDialogObjects);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                throw;
            }
        }

        #endregion
    }
}
