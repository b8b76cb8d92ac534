/*
 * Lists three options, unknown, retire and transfer proportionally, each shown through a localized
 * description from Resources.
 */
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    public enum CartoRealignExistingPoints
    {
        [LocalizedDescription("Unknown", typeof(Resources))]
        Unk,
        [LocalizedDescription("Retire", typeof(Resources))]
        Retire,
        [LocalizedDescription("TransferProportionally", typeof(Resources))]
        TransferProportionally
    }    
}
