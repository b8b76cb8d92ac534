// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IIndexes
    {
        int IndexCount { get; }
        IIndex get_Index(int index);
        void FindIndex(string Name, out int indexPosition);
        IEnumIndex FindIndexesByFieldName(string FieldName);
    }
}
