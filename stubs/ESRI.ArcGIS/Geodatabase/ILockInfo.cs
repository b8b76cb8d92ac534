// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ILockInfo
    {
        string UserName { get; }
        string MachineName { get; }
    }
}
