// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    [System.Flags]
    public enum esriViewDrawPhase
    {
        esriViewNone = 0,
        esriViewBackground = 1,
        esriViewGeography = 2,
        esriViewGeoSelection = 4,
        esriViewGraphics = 8,
        esriViewGraphicSelection = 16,
        esriViewForeground = 32,
        esriViewAll = 255
    }
}
