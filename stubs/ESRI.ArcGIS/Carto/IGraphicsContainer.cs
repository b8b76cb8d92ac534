// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface IGraphicsContainer
    {
        void AddElement(IElement element, int zorder);
        void DeleteElement(IElement element);
        void DeleteAllElements();
        IEnumElement LocateElements(ESRI.ArcGIS.Geometry.IPoint point, double tolerance);
        void Reset();
        IElement Next();
    }
}
