// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriDatasetType
    {
        esriDTAny = 1,
        esriDTContainer = 2,
        esriDTGeo = 3,
        esriDTFeatureDataset = 4,
        esriDTFeatureClass = 5,
        esriDTPlanarGraph = 6,
        esriDTGeometricNetwork = 7,
        esriDTText = 9,
        esriDTTable = 10,
        esriDTRelationshipClass = 11
    }
}
