// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface ILineDecoration
    {
        int ElementCount { get; }
        ILineDecorationElement get_Element(int index);
        void AddElement(ILineDecorationElement element);
    }
}
