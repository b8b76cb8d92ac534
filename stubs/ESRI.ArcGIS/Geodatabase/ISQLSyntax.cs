// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ISQLSyntax
    {
        void ParseTableName(string FullName, out string dbName, out string ownerName, out string TableName);
        string QualifyTableName(string dbName, string ownerName, string TableName);
        void ParseColumnName(string FullName, out string dbName, out string ownerName, out string TableName, out string columnName);
        string QualifyColumnName(string TableName, string ColumnName);
        int GetSupportedClauses();
        string GetSpecialCharacter(esriSQLSpecialCharacters sqlSC);
        string GetFunctionName(esriSQLFunctionName sqlFunc);
    }
}
