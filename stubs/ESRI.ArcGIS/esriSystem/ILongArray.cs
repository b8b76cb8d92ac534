// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface ILongArray
    {
        int Count { get; }
        int get_Element(int index);
        void Add(int value);
    }
}
