namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    /// <summary>
    /// should the end date be updated on the beginning or at the end of the route line?
    /// </summary>
    public enum ExtendingAt
    {
        /// <summary>
        /// This says which end of the route an extension edit applies to.
        /// </summary>
        AtBeginning,
        AtEnd,
        Unknown,
        Middle,
        Cancelled,
        Routeevent,
        ToM,
        // Other names of the two ends.
        Beginning = AtBeginning,
        AtBegin = AtBeginning,
        End = AtEnd
    }
}
