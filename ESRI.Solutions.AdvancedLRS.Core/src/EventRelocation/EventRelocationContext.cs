namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    class EventRelocationContext
    {
        private EventTable _eventInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mTolerance">
        /// Distance tolerance for relocation of event features.
        /// </param>
        public EventRelocationContext(EventTable eventInfo, double mTolerance)
        {
            // The table is not checked for null, so IsFeaturizedEvent will throw if it is read
            // after passing null here.
            _eventInfo = eventInfo;
            MTolerance = mTolerance;
        }

        /// <summary>
        /// Is the current event featurized and stored as a local feature class?
        /// </summary>
        public bool IsFeaturizedEvent
        {
            get
            {
                // Both flags must hold: a featurized event that is not stored locally reports
                // false, as does a local event that is not featurized.
                return _eventInfo.IsFeaturized && _eventInfo.IsLocal;
            }
        }

        /// <summary>
        /// Distance tolerance for relocation of event features.
        /// </summary>
        public double MTolerance { get; private set; }
    }
}
