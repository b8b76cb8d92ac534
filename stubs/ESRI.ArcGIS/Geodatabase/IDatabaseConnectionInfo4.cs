// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDatabaseConnectionInfo4 : IDatabaseConnectionInfo2
    {
        string Realm { get; }
    }
}
