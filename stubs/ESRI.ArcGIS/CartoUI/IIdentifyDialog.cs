// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
namespace ESRI.ArcGIS.CartoUI
{

    public interface IIdentifyDialog
    {
        IMap Map { set; }
        IDisplay Display { set; }
        void ClearLayers();
        void AddLayerIdentifyPoint(ILayer layer, int x, int y);
        void Show();
    }
}
