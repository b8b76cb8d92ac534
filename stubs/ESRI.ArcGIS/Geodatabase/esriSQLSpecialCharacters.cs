// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriSQLSpecialCharacters
    {
        esriSQL_WildcardManyMatch = 1,
        esriSQL_WildcardSingleMatch = 2,
        esriSQL_DelimitedIdentifierPrefix = 3,
        esriSQL_DelimitedIdentifierSuffix = 4
    }
}
