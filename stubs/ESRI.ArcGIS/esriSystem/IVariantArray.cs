// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IVariantArray
    {
        int Count { get; }
        object get_Element(int index);
        void Add(object element);
        void Insert(int index, object element);
        void Remove(int index);
        void RemoveAll();
    }
}
