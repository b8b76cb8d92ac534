// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    /// <summary>A graphic element drawing a point with a marker symbol.</summary>
    public class MarkerElementClass : IMarkerElement, IElement, IElementProperties3
    {
        public IMarkerSymbol Symbol { get; set; }
        public IGeometry Geometry { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
