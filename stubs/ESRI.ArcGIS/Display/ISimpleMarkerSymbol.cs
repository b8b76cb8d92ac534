// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface ISimpleMarkerSymbol : IMarkerSymbol
    {
        esriSimpleMarkerStyle Style { get; set; }
        bool Outline { get; set; }
        IColor OutlineColor { get; set; }
        double OutlineSize { get; set; }
    }
}
