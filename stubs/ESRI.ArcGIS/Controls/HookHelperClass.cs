// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public class HookHelperClass : IHookHelper
    {
        public object Hook { get; set; }
        public ESRI.ArcGIS.Carto.IActiveView ActiveView { get { var app = Hook as ESRI.ArcGIS.Framework.IApplication; var doc = app == null ? null : app.Document as ESRI.ArcGIS.ArcMapUI.IMxDocument; return doc == null ? null : doc.ActiveView; } }
        public ESRI.ArcGIS.Carto.IMap FocusMap { get { var view = ActiveView; return view == null ? null : view.FocusMap; } }
    }
}
