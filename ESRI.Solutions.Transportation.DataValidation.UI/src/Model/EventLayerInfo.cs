/*
 * Extends the shared layer properties with an event table, its parent network and, once linked,
 * its network layer.
 */
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Model
{
    /// <summary>
    /// Event layer info.
    /// </summary>
    internal class EventLayerInfo : BaseLayerInfo
    {
        public EventTable EventTable;
        public Network ParentNetwork;

        public NetworkLayerInfo ParentNetworkLayer;
    }
}
