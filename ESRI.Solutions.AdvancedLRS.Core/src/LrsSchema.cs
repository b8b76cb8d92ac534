namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// LRS-specific database schema.
    /// </summary>
public static class LrsSchema
{
    // table names
    public const string LrsMetadataTableName = "Lrs_Metadata";
    /// <summary>
    /// Physical table names shared by every LRS workspace.
    /// </summary>
    public const string EventBehaviorTableName = "Lrs_Event_Behavior";
    public const string LrsEditLogTableName = "Lrs_Edit_Log";
    public const string LrsLockTableName = "Lrs_Locks";
    public const string LrsLockNotificationTableName = "Lrs_Lock_Notifications";

    // domain names
    public const string ActivityTypeDomainName = "dActivityType";
    /// <summary>
    /// Coded value domain names looked up by name in the geodatabase.
    /// </summary>
    public const string NetworksDomainName = "dLRSNetworks";
    public const string ReferentMethodDomainName = "dReferentMethod";

    // Make sure to update this to whatever is the current database version
    public const string LatestVersion = "10";
}
}
