// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    /// <summary>
    /// A text symbol: size, color and offsets kept as set.
    /// </summary>
    public class TextSymbolClass : ISimpleTextSymbol, ISymbol
    {
        public double Size { get; set; } = 8.0;
        public IColor Color { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public esriRasterOpCode ROP2 { get; set; }
    }
}
