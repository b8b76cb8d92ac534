// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface ITextElement
    {
        ESRI.ArcGIS.Display.ITextSymbol Symbol { get; set; }
        string Text { get; set; }
    }
}
