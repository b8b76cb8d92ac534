namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// Defines the field names of event behavior table.
    /// </summary>
    public static class EventBehaviorFieldNames
    {
        /// <summary>
        /// Each row ties one event table, for one activity type, to a behavior type.
        /// </summary>
        public const string ObjectId = "ObjectId";
        public const string LrsId = "LrsId";
        public const string NetworkId = "NetworkId";
        public const string EventTableId = "EventTableId";
        public const string ActivityType = "ActivityType";
        public const string BehaviorType = "BehaviorType";
    }
}
