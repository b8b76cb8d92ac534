using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Structure that accumulates event states (before and after) during editing operations
    /// </summary>
    /// <typeparam name="T">Class that represents a particular event</typeparam>
    public abstract class EventsPipe<T> : IEventsPipe
        where T: LrsEvent, ILrsEvent, new()
    {
        #region Fields
        /// <summary>
        /// Events move between these lists: selected originals get a ToDate and go to
        /// RetiredEvents, and preserved copies are added to NewEvents.
        /// </summary>
        public List<T> OriginalEvents = new List<T>();
        public List<T> RetiredEvents = new List<T>();
        public List<T> NewEvents = new List<T>();
        private bool _snapEnds;
        #endregion
        #region Properties
        /// <summary>
        /// Time of editing operation, used for associating event with time periods
        /// </summary>
        public DateTime OperationTime { get; set; }

        /// <summary>
        /// Route being operated
        /// </summary>
        public string RouteId { get; set; }

        private double _firstM= System.Double.NaN;
        /// <summary>
        /// Minimum measure on the route being operated
        /// </summary>
        public double FirstM { get { return _firstM; } set { _firstM = value; } }

        private double _lastM = System.Double.NaN;
        /// <summary>
        /// Maximum measure on the route being operated
        /// </summary>
        public double LastM { get { return _lastM; } set { _lastM = value; } }


        /// <summary>
        /// The default tolerance is 1e-6 in measure units. For example, a setter value of -0.01 is
        /// stored as 0.01.
        /// </summary>
        private double _tolerance = 0.000001;
        /// <summary>
        /// Distance tolerance for comparing geometries
        /// </summary>
        public double Tolerance
        {
            get { return this._tolerance; }
            set
            {
                // NaN or infinite values are ignored, so the previous tolerance is kept.
                if (value.IsNaNOrInfinity() == false)
                {
                    //tolerance in this class is used for measure tolerance only, so a negative value is made positive
                    this._tolerance = value;
                    if (this._tolerance < 0.0)
                        this._tolerance = -this._tolerance;
                }//if
            }//set
        }//property Tolerance

        /// <summary>
        /// Selects subcollection of events
        /// </summary>
        /// <param name="events">Collection of events (route-events)</param>
        /// <param name="minM">Lowerbound</param>
        /// <param name="maxM">Upperbound</param>
        /// <param name="isInclusiveInterval">Determines whether (minM,maxM) interval is inclusive or not</param>
        /// <returns></returns>
        protected abstract List<T> SelectEvents(List<T> events, double minM, double maxM, bool isInclusiveInterval = false);

        protected abstract string EventToString(T lrsEvent);

        /// <summary>
        /// Snaps events to the route for overlapped portions
        /// </summary>
        /// <param name="overlapPortion"></param>
        /// <param name="fromM"></param>
        /// <param name="toM"></param>
        public abstract void SnapToRoute(List<OverlappedPortion> overlapPortion, double fromM, double toM);

        #endregion
        #region Constructor
        /// <summary>
        /// The constructor assigns through the Tolerance property, so its sign and NaN rules apply
        /// here as well.
        /// </summary>
        public EventsPipe(DateTime operationTime, string routeId, double tolerance, double firstM, double lastM, bool snapEnds = false)
        {
            OperationTime = operationTime;
            RouteId = routeId;
            Tolerance = tolerance;
            FirstM = firstM;
            LastM = lastM;
            this._snapEnds = snapEnds;
        }//Constructor
        #endregion
        #region Helper Operations
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        //*** retire original portion and select all replaced from new ***
        /// <summary>
        /// Retires events in specified measures range
        /// </summary>
        /// <param name="fromM">Domain starting measure</param>
        /// <param name="toM">Domain ending measure</param>
        /// <param name="isInclusiveInterval">If false, fromM and toM are not included in the domain
        /// which measures of events are validated against.</param>
        internal void Retire(double fromM, double toM, bool isInclusiveInterval = false)
        {
            // The selection is made before RetireOriginalEvents, since that step adds the events
            // to RetiredEvents.
            List<T> original = this.SelectEvents(OriginalEvents, fromM, toM, isInclusiveInterval);
            RetireOriginalEvents(original);

            List<T> newSelected = this.SelectEvents(NewEvents, fromM, toM, isInclusiveInterval);
        }//Retire

        protected void RetireOriginalEvents(List<T> originalEvents)
        {
            if (originalEvents != null && originalEvents.Count > 0)
            {
                foreach (T lrsEvent in originalEvents)
                {
                    // Retiring closes an event's time period at OperationTime rather than deleting
                    // it.
                    lrsEvent.ToDate = this.OperationTime;
                    // The event stays in OriginalEvents, so it can be selected and retired again
                    // if the same range is used twice.
                    RetiredEvents.Add(lrsEvent);
                }//foreach
            }//if
        }//RetireOriginalEvents

        /// <summary>
        /// Preserves measures of the event portions in OriginalEvents and NewEvents
        /// </summary>
        /// <param name="fromM">start measure</param>
        /// <param name="toM">end measure</param>
        /// <param name="isInclusiveInterval">True if the domain must include measures equal to fromM and toM</param>
        internal void PreserveMeasure(double fromM, double toM, bool isInclusiveInterval = false)
        {
            #region Generate new events for time on this stage of operation
            List<T> lrsEventsToPreserve = new List<T>();

            List<T> originalEvents = this.SelectEvents(OriginalEvents, fromM, toM, isInclusiveInterval);
            if (originalEvents != null && originalEvents.Count > 0)
            {
                // Originals and existing new events in the range are both copied, so every piece
                // that survives the stage gets a fresh version starting at OperationTime.
                lrsEventsToPreserve.AddRange(originalEvents);
            }//if

            List<T> newEvents = this.SelectEvents(NewEvents, fromM, toM, isInclusiveInterval);
            if (newEvents != null && newEvents.Count > 0)
            {
                lrsEventsToPreserve.AddRange(newEvents);
            }//if

            foreach (T lrsEvent in lrsEventsToPreserve)
            {
                // The copy is made through Init on a fresh T, so later changes to the copy leave
                // the original's ToDate and other fields untouched.
                T newEvent = new T();
                newEvent.Init((LrsEvent)lrsEvent);

                newEvent.FromDate = OperationTime;

                // Appending to NewEvents after it has been selected keeps the fresh copies out of
                // this call's own selection.
                NewEvents.Add(newEvent);
            }//foreach
            #endregion
            
            // Originals are retired only after they have been copied, so each retired event has a
            // matching new copy starting at the same OperationTime.
            this.RetireOriginalEvents(originalEvents);
        }//Preserve


        /// <summary>
        /// Generates shapes for all events in NewEvents collection, for given polylines for each routeId
        /// </summary>
        /// <param name="routeShapes">Shapes of the routes</param>
        public void GenerateShapes(IDictionary<string, IPolyline> routeShapes)
        {
            if (routeShapes == null || routeShapes.Count == 0)
                return;//no route shapes given

            foreach (T newEvent in NewEvents)
            {
                if (newEvent == null)
                    continue;

                IPolyline routeShape = null;
                // If the event's route has no shape, routeShape stays null and GenerateShape is
                // still called with null.
                routeShapes.TryGetValue(newEvent.RouteId, out routeShape);

                newEvent.GenerateShape(routeShape);
            }//foreach
        }//GenerateShapes

        /// <summary>
        /// Generates shape for all events in NewEvents collection, for given polylines of the route being operated
        /// </summary>
        /// <param name="routeShape">Shape of the route</param>
        public void GenerateShapes(IPolyline routeShape)
        {
            // An empty route shape leaves every event without a generated shape.
            if (routeShape.IsNullOrEmpty())
                return;//no route shape given

            foreach (T newEvent in NewEvents)
            {
                if (newEvent == null)
                    continue;

                newEvent.GenerateShape(routeShape);
            }//foreach
        }//GenerateShapes

        internal void LogState()
        {
            StringBuilder sb = new StringBuilder();

            #region Original Events
            if (OriginalEvents == null || OriginalEvents.Count == 0)
                sb.AppendLine("OriginalEvents is empty");
            else
            {
                sb.AppendLine("OriginalEvents:");
                foreach (T lrsEvent in OriginalEvents)
                {
                    sb.AppendLine(EventToString(lrsEvent));
                }//foreach
            }//if..else
            #endregion

            #region Retired Events
            if (RetiredEvents == null || RetiredEvents.Count == 0)
                sb.AppendLine("RetiredEvents is empty");
            else
            {
                sb.AppendLine("RetiredEvents:");
                foreach (T lrsEvent in RetiredEvents)
                {
                    sb.AppendLine(EventToString(lrsEvent));
                }//foreach
            }//if..else
            #endregion

            #region New Events
            if (NewEvents == null || NewEvents.Count == 0)
                sb.AppendLine("NewEvents is empty");
            else
            {
                sb.AppendLine("NewEvents:");
                foreach (T lrsEvent in NewEvents)
                {
                    sb.AppendLine(EventToString(lrsEvent));
                }//foreach
            }//if..else
            #endregion

            // The text is always built even when Debug logging is disabled.
            _logger.Debug(sb.ToString());
        }//LogState
        #endregion
    }//class LrsEventsPipe
}//ns
