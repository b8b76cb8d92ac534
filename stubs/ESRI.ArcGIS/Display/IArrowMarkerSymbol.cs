// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface IArrowMarkerSymbol : IMarkerSymbol
    {
        double Length { get; set; }
        double Width { get; set; }
        esriArrowMarkerStyle Style { get; set; }
    }
}
