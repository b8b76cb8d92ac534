using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Model
{
    /// <summary>
    /// Common props for network and event layer types.
    /// </summary>
    internal class BaseLayerInfo
    {
        public int LayerId;
        public IFields LayerFields;
        public LrsInfo LrsInfo;
        public SpatialReferenceInfo SpatialReference;

        /// <summary>
        /// Null when the layer is read unfiltered; network layers found by matching map layers
        /// always get null here.
        /// </summary>
        public IQueryFilter QueryFilter;
    }
}
