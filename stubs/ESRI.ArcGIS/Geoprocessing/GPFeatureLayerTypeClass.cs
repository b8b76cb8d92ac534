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

        protected override IGPValue NewValue()
        {
            return new GPFeatureLayerClass();
        }
    }
}
