/*
 * String constants naming the lock table's fields: which network and route are locked, by which
 * user and version, when, and for which event feature class.
 */
namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames 
{
    /// <summary>
    /// Defines the field names of LRS lock table.
    /// </summary>
    public static class RouteLockFieldNames
    {
        public const string ObjectId = "ObjectId";
        public const string NetworkId = "NetworkId";
        public const string RouteId = "RouteId";
        public const string LockUser = "LockUser";
        public const string LockVersion = "LockVersion";
        public const string LockDateTime = "LockDateTime";
        public const string EventFeatureClass = "EventFeatureClass";
    }
}
