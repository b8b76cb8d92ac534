/*
 * Event data carrying a Network object, which only the constructor sets, so handlers can read it
 * but not replace it.
 */
using System;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    public class NetworkChangedArgs : EventArgs
    {
        public Network Network { get; private set; }

        public NetworkChangedArgs(Network network)
        {
            Network = network;
        }
    }
}
