// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IRowBuffer
    {
        IFields Fields { get; }
        IndexedProperty<int, object> Value { get; }
        object get_Value(int index);
        void set_Value(int index, object value);
    }
}
