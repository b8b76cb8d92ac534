// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriDifferenceType
    {
        esriDifferenceTypeInsert = 0,
        esriDifferenceTypeDeleteNoChange = 1,
        esriDifferenceTypeUpdateNoChange = 2,
        esriDifferenceTypeUpdateUpdate = 3,
        esriDifferenceTypeUpdateDelete = 4,
        esriDifferenceTypeDeleteUpdate = 5
    }
}
