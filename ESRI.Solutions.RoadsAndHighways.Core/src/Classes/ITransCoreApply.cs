namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    /// <summary>
    /// Functionally equivalent to an interface, but classes are declared as internal versus public.
    /// </summary>
    internal interface ITransCoreApply
    {
        /// <summary>
        /// This is the activity name used for progress dialog titles, messages and logging.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns Success, Failed or Cancelled. Validation may also return other values.
        /// </summary>
        Helpers.EnumTransCoreApplyReturnValues DoApply(IHighwaysToolsShared ext, ActivityDataObject aActivityDataObject);
    }
}
