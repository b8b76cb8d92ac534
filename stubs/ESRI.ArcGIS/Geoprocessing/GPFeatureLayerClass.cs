// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>A feature layer value: it holds a layer, or a dataset (a feature class or its catalog path).</summary>
    public class GPFeatureLayerClass : GPDataValueBase
    {
        /// <summary>The layer type while it holds a layer (or nothing yet), the feature class type while it holds a dataset.</summary>
        public override IGPDataType DataType
        {
            get { return IsEmpty() || DataObject is ILayer ? (IGPDataType)new GPFeatureLayerTypeClass() : new DEFeatureClassTypeClass(); }
        }
    }
}
