// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface ILegendClass
    {
        ESRI.ArcGIS.Display.ISymbol Symbol { get; set; }
    }
}
