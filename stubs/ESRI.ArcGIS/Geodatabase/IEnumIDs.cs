// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>Object ids one by one; Next gives -1 after the last.</summary>
    public interface IEnumIDs
    {
        int Next();
        void Reset();
    }
}
