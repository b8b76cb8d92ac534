// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldNameErrorType
    {
        esriNoFieldError = 0,
        esriSQLReservedWord = 1,
        esriDuplicatedFieldName = 2,
        esriInvalidCharacter = 4,
        esriInvalidFieldNameLength = 8
    }
}
