// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    /// <summary>A simple marker symbol: keeps its style, size, colour and outline.</summary>
    public class SimpleMarkerSymbolClass : ISimpleMarkerSymbol, ISymbol
    {
        public SimpleMarkerSymbolClass()
        {
            Size = 8;
            ROP2 = esriRasterOpCode.esriROPCopyPen;
        }

        public IColor Color { get; set; }
        public double Size { get; set; }
        public esriSimpleMarkerStyle Style { get; set; }
        public bool Outline { get; set; }
        public IColor OutlineColor { get; set; }
        public double OutlineSize { get; set; }
        public esriRasterOpCode ROP2 { get; set; }
    }
}
