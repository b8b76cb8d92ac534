// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public class RgbColorClass : IRgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public bool UseWindowsDithering { get; set; }
        public int RGB
        {
            get { return Red | (Green << 8) | (Blue << 16); }
            set { Red = value & 0xFF; Green = (value >> 8) & 0xFF; Blue = (value >> 16) & 0xFF; }
        }
    }
}
