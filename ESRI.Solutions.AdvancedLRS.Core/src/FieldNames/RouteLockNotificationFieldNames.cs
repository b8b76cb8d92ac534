/*
 * String constants naming the fields of lock notification requests: the network, route and event
 * feature class concerned, the requesting user's name and email, and the request time.
 */
namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames 
{
    /// <summary>
    /// Defines the field names of LRS lock notification table.
    /// </summary>
    public static class RouteLockNotificationFieldNames
    {
        public const string ObjectId = "ObjectId";
        public const string NetworkId = "NetworkId";
        public const string RouteId = "RouteId";
        public const string EventFeatureClass = "EventFeatureClass";
        public const string UserName = "UserName";
        public const string UserEmail = "UserEmail";
        public const string NotificationRequestDateTime = "NotificationRequestDateTime";
    }
}
