// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDatabaseConnectionInfo2
    {
        string ConnectedDatabase { get; }
        string ConnectedUser { get; }
        object ConnectionCurrentDateTime { get; }
        esriConnectionDBMS ConnectionDBMS { get; }
    }
}
