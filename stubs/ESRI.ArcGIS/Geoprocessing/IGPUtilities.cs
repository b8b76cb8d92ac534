// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPUtilities
    {
        IGPValue UnpackGPValue(object param);
        void PackGPValue(IGPValue value, object param);
        IGPValue MakeGPValueFromObject(object inputObject);
        void DecodeFeatureLayer(IGPValue value, out IFeatureClass featureClass, out IQueryFilter queryFilter);
        void DecodeTableView(IGPValue value, out ITable table, out IQueryFilter queryFilter);
        ESRI.ArcGIS.Carto.ILayer DecodeLayer(IGPValue value);
        IFeatureClassName CreateFeatureClassName(string catalogPath);
        bool Exists(IGPValue value);
        void Delete(IGPValue value);
    }
}
