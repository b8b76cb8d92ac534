// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    /// <summary>A simple fill symbol: keeps its style, colour and outline.</summary>
    public class SimpleFillSymbolClass : ISimpleFillSymbol, ISymbol
    {
        public SimpleFillSymbolClass()
        {
            ROP2 = esriRasterOpCode.esriROPCopyPen;
        }

        public IColor Color { get; set; }
        public ILineSymbol Outline { get; set; }
        public esriSimpleFillStyle Style { get; set; }
        public esriRasterOpCode ROP2 { get; set; }
    }
}
