/*
 * Names a from or to end, with Unk for neither.
 */
namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    public enum FromOrTo
    {
        From,
        To,
        Unk
    }
}
