using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Which point features measures are identified from when identifying by reference offset: the
    /// point feature class, a where clause on it, and the field whose value labels each point.
    /// </summary>
    public class ReferenceOffsetIdentifyProperties
    {
        private string _referenceOffsetNetworkName;

        public IFeatureClass PointFeatureClass { get; set; }

        public string WhereClause { get; set; }

        public string DisplayFieldName { get; set; }

        /// <summary>
        /// Name shown as the network of reference offset results; the name of the point feature
        /// class when not set.
        /// </summary>
        public string ReferenceOffsetNetworkName
        {
            get
            {
                if (_referenceOffsetNetworkName == null && PointFeatureClass is IDataset)
                    return ((IDataset)PointFeatureClass).Name;
                return _referenceOffsetNetworkName;
            }
            set { _referenceOffsetNetworkName = value; }
        }
    }
}
