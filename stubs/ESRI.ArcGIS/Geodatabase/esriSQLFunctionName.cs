// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriSQLFunctionName
    {
        esriSQL_UPPER = 10,
        esriSQL_LOWER = 11
    }
}
