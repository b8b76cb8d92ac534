// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IArray
    {
        IndexedProperty<int, object> Element { get; }
        int Count { get; }
        object get_Element(int index);
        void Add(object unk);
        void Insert(int index, object unk);
        void Remove(int index);
        void RemoveAll();
        void Replace(int index, object unk);
    }
}
