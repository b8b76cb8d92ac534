using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Model
{
    /// <summary>
    /// NOTE: We assume there can ONLY be one LRS per network/event table name.
    /// </summary>
    internal class LrsInfo
    {
        public Lrs Lrs { get; private set; }

        /// <summary>
        /// The LRS id as a string.
        /// </summary>
        public string Id;

        /// <summary>
        /// Create and init an instance.
        /// </summary>
        /// <param name="lrs">Source LRS object.</param>
        public LrsInfo(Lrs lrs)
        {
            Lrs = lrs;
            // Callers compare LRS by this string, so two Lrs objects with equal ids count as the
            // same LRS.
            Id = lrs.LrsId.ToString();
        }
    }
}
