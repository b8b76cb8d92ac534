// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Catalog
{
    /// <summary>A browse filter that shows containers and lets only raster datasets be chosen.</summary>
    public class GxFilterRasterDatasetsClass : IGxObjectFilter
    {
        public string Name { get { return "Raster datasets"; } }
        public string Description { get { return "Raster datasets"; } }

        public bool CanChooseObject(IGxObject obj, ref esriDoubleClickResult result)
        {
            var name = obj == null ? null : obj.InternalObjectName;
            return name is ESRI.ArcGIS.DataSourcesRaster.IRasterDatasetName;
        }

        public bool CanDisplayObject(IGxObject obj)
        {
            var result = esriDoubleClickResult.esriDCRDefault;
            return obj is IGxObjectContainer || CanChooseObject(obj, ref result);
        }

        public bool CanSaveObject(IGxObject location, string newObjectName, ref bool objectAlreadyExists)
        {
            return false;
        }
    }
}
