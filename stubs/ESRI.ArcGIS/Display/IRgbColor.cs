// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface IRgbColor : IColor
    {
        int Red { get; set; }
        int Green { get; set; }
        int Blue { get; set; }
    }
}
