using System;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Event arguments carrying the network whose feature class has changed.
    /// </summary>
    public class NetworkFCChangedArgs : EventArgs
    {
        /// <summary>
        /// The network whose feature class changed, set once when the event arguments are built.
        /// </summary>
        public Network Network { get; private set; }

        public NetworkFCChangedArgs(Network network)
        {
            Network = network;
        }
    }
}
