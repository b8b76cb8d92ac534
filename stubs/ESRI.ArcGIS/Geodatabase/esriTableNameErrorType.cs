// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriTableNameErrorType
    {
        esriNoTableNameError = 0,
        esriSQLReservedWord = 1,
        esriInvalidCharacter = 2,
        esriInvalidTableNameLength = 4,
        esriInvalidStartingCharacter = 8
    }
}
