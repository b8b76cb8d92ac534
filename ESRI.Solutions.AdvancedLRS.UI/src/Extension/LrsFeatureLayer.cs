namespace ESRI.Solutions.AdvancedLRS.UI.Extension
{
    using ESRI.ArcGIS.Carto;
    using ESRI.Solutions.AdvancedLRS.Core;

    /// <summary>
    /// One entry per map feature layer that belongs to an LRS. EntityType decides which of Network,
    /// EventTable or IntersectionClass names the layer.
    /// </summary>
    public class LrsFeatureLayer
    {
        public Lrs Lrs;
        public Network Network;
        public EventTable EventTable;
        public IntersectionClass IntersectionClass;
        public IFeatureLayer FeatureLayer;
        public LrsEntityType EntityType;

        /// <summary>
        /// The temporal date associated with the current layer
        /// </summary>
        /// <remarks>
        /// If date is null, temporal is disabled.
        /// If date is DateTime.MinValue, temporal is not controlled at all (display everything)
        /// </remarks>
        public System.DateTime? TemporalDate;
    }
}
