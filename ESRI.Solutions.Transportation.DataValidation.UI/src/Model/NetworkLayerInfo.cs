using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Model
{
    /// <summary>
    /// Network layer info.
    /// </summary>
    internal class NetworkLayerInfo : BaseLayerInfo
    {
        public Network Network;
        public string CompositeRouteIdFieldName;

        /// <summary>
        /// Child event layers linked to this network layer.
        /// </summary>
        public readonly IList<EventLayerInfo> ChildEventLayers = new List<EventLayerInfo>();
    }
}
