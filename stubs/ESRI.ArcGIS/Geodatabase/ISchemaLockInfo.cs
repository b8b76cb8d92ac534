// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ISchemaLockInfo
    {
        esriSchemaLock SchemaLockType { get; }
        string TableName { get; }
        string UserName { get; }
    }
}
