// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Display;
namespace ESRI.ArcGIS.Carto
{

    public interface IActiveView
    {
        IScreenDisplay ScreenDisplay { get; }
        IMap FocusMap { get; set; }
        ESRI.ArcGIS.Geometry.IEnvelope Extent { get; set; }
        void Refresh();
        void PartialRefresh(esriViewDrawPhase phase, object data, ESRI.ArcGIS.Geometry.IEnvelope envelope);
        ESRI.ArcGIS.Geometry.IEnvelope FullExtent { get; set; }
    }
}
