// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    /// <summary>A simple line symbol: keeps its style, width and colour.</summary>
    public class SimpleLineSymbolClass : ISimpleLineSymbol, ISymbol
    {
        public SimpleLineSymbolClass()
        {
            Width = 1;
            ROP2 = esriRasterOpCode.esriROPCopyPen;
        }

        public IColor Color { get; set; }
        public double Width { get; set; }
        public esriSimpleLineStyle Style { get; set; }
        public esriRasterOpCode ROP2 { get; set; }
    }
}
