// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IMemoryBlobStream
    {
        uint Size { get; }
        void AttachToMemory(ref byte pMem, uint cbSize, int bTransferOwnership);
        void SaveToFile(string fileName);
        void LoadFromFile(string fileName);
    }
}
