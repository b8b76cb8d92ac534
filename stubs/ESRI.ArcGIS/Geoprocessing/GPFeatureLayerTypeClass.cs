// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public class GPFeatureLayerTypeClass : GPDataTypeBase, GPLayerType
    {
        public override string Name
        {
            get { return "GPFeatureLayer"; }
        }

        /// <summary>A layer parameter also takes a feature class (a value holding one has the feature class type).</summary>
        public override IGPMessage ValidateValue(IGPValue value, IGPDomain domain)
        {
            return value != null && value.DataType is DEFeatureClassTypeClass ? new DEFeatureClassTypeClass().ValidateValue(value, domain) : base.ValidateValue(value, domain);
        }

        protected override IGPValue NewValue()
        {
            return new GPFeatureLayerClass();
        }
    }
}
