// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    /// <summary>A graphic element drawing text with a text symbol.</summary>
    public class TextElementClass : ITextElement, IElement, IElementProperties3
    {
        public ITextSymbol Symbol { get; set; }
        public string Text { get; set; }
        public IGeometry Geometry { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
