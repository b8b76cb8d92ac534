/*
 * Tells whether the from end or to end touches, else Unknown.
 */
namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    public enum FromOrToTouching
    {
        Unknown,
        FromTouching,
        ToTouching       
    }
}
