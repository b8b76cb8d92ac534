// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public class HookHelperClass : IHookHelper, IHookActions
    {
        public object Hook { get; set; }
        public ESRI.ArcGIS.Carto.IActiveView ActiveView { get { var app = Hook as ESRI.ArcGIS.Framework.IApplication; var doc = app == null ? null : app.Document as ESRI.ArcGIS.ArcMapUI.IMxDocument; return doc == null ? null : doc.ActiveView; } }
        public ESRI.ArcGIS.Carto.IMap FocusMap { get { var view = ActiveView; return view == null ? null : view.FocusMap; } }

        /// <summary>
        /// Flash, pan and zoom take a geometry (graphics and labels are left to the host's map).
        /// </summary>
        public bool get_ActionSupported(object obj, esriHookActions action)
        {
            var geometry = obj as ESRI.ArcGIS.Geometry.IGeometry;
            if (geometry == null || geometry.IsEmpty)
                return false;
            return action == esriHookActions.esriHookActionsFlash || action == esriHookActions.esriHookActionsPan || action == esriHookActions.esriHookActionsZoom;
        }

        /// <summary>
        /// Drawing on the screen is the host's work; here zoom and pan move the active view's
        /// extent to the geometry and flash draws nothing.
        /// </summary>
        public void DoAction(object obj, esriHookActions action)
        {
            var geometry = obj as ESRI.ArcGIS.Geometry.IGeometry;
            var view = ActiveView;
            if (geometry == null || view == null || !get_ActionSupported(obj, action))
                return;
            if (action == esriHookActions.esriHookActionsZoom)
                view.Extent = geometry.Envelope;
            else if (action == esriHookActions.esriHookActionsPan && view.Extent != null)
            {
                var env = geometry.Envelope;
                var extent = view.Extent;
                var center = new ESRI.ArcGIS.Geometry.PointClass();
                center.PutCoords((env.XMin + env.XMax) / 2, (env.YMin + env.YMax) / 2);
                extent.CenterAt(center);
                view.Extent = extent;
            }
        }
    }
}
