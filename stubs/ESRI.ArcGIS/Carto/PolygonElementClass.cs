// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    /// <summary>A graphic element drawing a polygon with a fill symbol.</summary>
    public class PolygonElementClass : IFillShapeElement, IElement, IElementProperties3
    {
        public IFillSymbol Symbol { get; set; }
        public IGeometry Geometry { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
