// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IVersionedObject3 : IVersionedObject
    {
        void GetVersionRegistrationInfo(out bool isRegistered, out bool isMovingEditsToBase);
        bool HasUncompressedEdits { get; }
        void RegisterAsVersioned3(bool moveEditsToBase);
        bool SupportsMovingEditsToBase();
        void UnRegisterAsVersioned3(bool compressDefault);
    }
}
