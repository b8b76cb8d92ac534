// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IVersionedObject
    {
        bool IsRegisteredAsVersioned { get; }
        void RegisterAsVersioned(bool isVersioned);
        IVersion Version { get; }
    }
}
