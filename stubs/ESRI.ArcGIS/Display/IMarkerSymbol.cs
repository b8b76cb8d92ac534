// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface IMarkerSymbol
    {
        IColor Color { get; set; }
        double Size { get; set; }
    }
}
