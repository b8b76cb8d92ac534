// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IPersistStream
    {
        void GetClassID(out System.Guid pClassID);
        void IsDirty();
        void Load(IStream pstm);
        void Save(IStream pstm, int fClearDirty);
        void GetSizeMax(out _ULARGE_INTEGER pcbSize);
    }
}
