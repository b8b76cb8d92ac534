// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriConnectionDBMS
    {
        esriDBMS_Unknown = 0,
        esriDBMS_Oracle = 1,
        esriDBMS_Informix = 2,
        esriDBMS_SQLServer = 3,
        esriDBMS_DB2 = 4,
        esriDBMS_PostgreSQL = 5
    }
}
