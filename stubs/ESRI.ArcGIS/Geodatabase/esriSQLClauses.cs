// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriSQLClauses
    {
        esriSQLClause_Distinct = 1,
        esriSQLClause_OrderBy = 2
    }
}
