// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IVersionedWorkspace : IVersion
    {
        IVersion FindVersion(string name);
        IVersion DefaultVersion { get; }
        IEnumVersionInfo Versions { get; }
    }
}
