// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Catalog
{
    public interface IGxObjectArray
    {
        int Count { get; }
        IGxObject Item(int index);
        void Insert(int index, IGxObject obj);
        void Remove(int index);
        void Empty();
        IEnumGxObject Enum { get; }
        IGxObject get_Item(int index);
    }
}
