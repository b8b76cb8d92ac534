namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Error codes returned by IntersectionClassManager.CanAcquireRouteLocks when the route locks
    /// for creating or updating intersections cannot be acquired.
    /// </summary>
    internal static class CanCreateIntersectionsError
    {
        /// <summary>The parent version has changed; the version must be reconciled first.</summary>
        public const int ReconcileRequired = 1;

        /// <summary>An affected route is locked by another version.</summary>
        public const int ExistingLock = 2;
    }
}
