// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IVersion
    {
        IVersionInfo VersionInfo { get; }
        string VersionName { get; set; }
        string Description { get; set; }
        bool HasParent();
        void RefreshVersion();
        IEnumLockInfo VersionLocks { get; }
    }
}
