/*
 * Outcome codes returned by every DoApply and by the activity validation.
 */
namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    public enum EnumTransCoreApplyReturnValues
    {
        Debugging = 0,
        Unknown = 1,
        Success = 2,
        Failed = 3,
        Cancelled = 4,
        NoWork = 5        
    }
}
