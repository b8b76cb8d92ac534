// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    /// <summary>A line symbol with width, color and optional decoration, kept as set.</summary>
    public class CartographicLineSymbolClass : ICartographicLineSymbol, ISymbol
    {
        public IColor Color { get; set; }
        public double Width { get; set; } = 1.0;
        public ILineDecoration LineDecoration { get; set; }
        public esriRasterOpCode ROP2 { get; set; }
    }
}
