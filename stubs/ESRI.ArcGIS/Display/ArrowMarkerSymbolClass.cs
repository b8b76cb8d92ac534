// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    /// <summary>An arrow head marker: color, size and shape kept as set.</summary>
    public class ArrowMarkerSymbolClass : IArrowMarkerSymbol, ISymbol
    {
        public IColor Color { get; set; }
        public double Size { get; set; } = 8.0;
        public double Length { get; set; } = 12.0;
        public double Width { get; set; } = 8.0;
        public esriArrowMarkerStyle Style { get; set; }
        public esriRasterOpCode ROP2 { get; set; }
    }
}
