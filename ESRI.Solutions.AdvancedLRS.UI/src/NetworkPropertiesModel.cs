using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// What the network wizard and the network properties form share: the network being created or
    /// edited, its LRS, the networks and LRSs it must not clash with, and the tolerances of its
    /// feature class. One instance is handed to every page control, so a change on one page is seen
    /// on the others.
    /// </summary>
    public class NetworkPropertiesModel
    {
        /// <summary>
        /// A new model edits a new network; callers editing an existing one set ResultedNetwork to
        /// it (or to a copy of it).
        /// </summary>
        public NetworkPropertiesModel()
        {
            ResultedNetwork = new Network();
        }

        /// <summary>
        /// True while a network is being created, false when an existing one is edited.
        /// </summary>
        public bool IsNewNetwork { get; set; }

        /// <summary>
        /// The LRS that holds (or will hold) the network.
        /// </summary>
        public Lrs LRS { get; set; }

        /// <summary>
        /// The network the pages fill in.
        /// </summary>
        public Network ResultedNetwork { get; set; }

        /// <summary>
        /// The other networks of the LRS; may be null.
        /// </summary>
        public List<Network> SiblingNetworks { get; set; }

        /// <summary>
        /// The LRSs of the workspace, whose network names must stay unique; may be null.
        /// </summary>
        public List<Lrs> SiblingLrss { get; set; }

        /// <summary>
        /// Tolerances and resolutions of the network feature class, built from the centerline's
        /// spatial reference and the network's units.
        /// </summary>
        public TolerancePropertiesModel ToleranceProperties { get; set; }

        /// <summary>
        /// Whether the network feature class gets the columns that line networks need.
        /// </summary>
        public bool IsLineSupportRequested { get; set; }
    }
}
