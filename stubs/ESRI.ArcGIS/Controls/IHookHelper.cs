// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public interface IHookHelper
    {
        object Hook { get; set; }
        ESRI.ArcGIS.Carto.IActiveView ActiveView { get; }
        ESRI.ArcGIS.Carto.IMap FocusMap { get; }
    }
}
