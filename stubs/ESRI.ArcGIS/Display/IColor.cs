// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface IColor
    {
        int RGB { get; set; }
        bool UseWindowsDithering { get; set; }
    }
}
