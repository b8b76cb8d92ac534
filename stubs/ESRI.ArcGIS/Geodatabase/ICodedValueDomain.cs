// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ICodedValueDomain
    {
        int CodeCount { get; }
        string get_Name(int index);
        object get_Value(int index);
        IndexedProperty<int, string> Name { get; }
        IndexedProperty<int, object> Value { get; }
        void AddCode(object Value, string Name);
        void DeleteCode(object Value);
    }
}
