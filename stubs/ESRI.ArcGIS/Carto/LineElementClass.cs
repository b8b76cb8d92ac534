// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    /// <summary>A graphic element drawing a line with a line symbol.</summary>
    public class LineElementClass : ILineElement, IElement, IElementProperties3
    {
        public ILineSymbol Symbol { get; set; }
        public IGeometry Geometry { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
