// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPFeatureClassDomain
    {
        void AddType(esriGeometryType type);
        void AddFeatureType(esriFeatureType type);
    }
}
