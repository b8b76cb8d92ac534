/*
 * String constants naming the edit log's fields: transaction identity and date, user, and LRS,
 * network and route scope. They also cover a from/to date range, the edit payload and four fields
 * that track processing.
 */
namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// Defines the field names of feature class containing edits made to non-versioned LRS geodatabases.
    /// </summary>
    public static class EditLogFieldNames
    {
        public const string ObjectId = "ObjectId";
        public const string TransactionId = "TransactionId";
        public const string TransactionDate = "TransactionDate";
        public const string UserName = "UserName";
        public const string ActivityType = "ActivityType";
        public const string LrsId = "LrsId";
        public const string NetworkId = "NetworkId";
        public const string RouteId = "RouteId";
        public const string ToRouteId = "ToRouteId";
        public const string FromDate = "FromDate";
        public const string ToDate = "ToDate";
        public const string EditData = "EditData";
        /// <summary>
        /// Processed and the three fields after it record whether, when, by whom and in which
        /// version an entry was handled.
        /// </summary>
        public const string Processed = "Processed";
        public const string ProcessedTime = "ProcessedTime";
        public const string ProcessedUser = "ProcessedUser";
        public const string ProcessedVersion = "ProcessedVersion";
    }
}
