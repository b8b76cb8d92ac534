// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IRowChanges
    {
        bool get_ValueChanged(int index);
        object get_OriginalValue(int index);
        IndexedProperty<int, bool> ValueChanged { get; }
        IndexedProperty<int, object> OriginalValue { get; }
    }
}
