/*
 * A map tool for ArcMap that turns a left click into a route selection for the shared extension.
 * Each click reads the extension's chosen network and layer, search tolerance and temporal date.
 * The route selector finds the feature under the click, and the network route repository turns it
 * into a route. A route selection change is raised on every handled click, found or not. OnCreate
 * must run first, since every other member works through the application it stores.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// Picks a route of the chosen network on the map for the route forms: a click raises the
    /// route selection change of the shared object with the route id and its field values, or with
    /// no route id and a message when no route is under the click.
    /// </summary>
    [Guid("6b0c9f3e-2d7a-4c1b-9e58-3f4a1d2c7b60")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteTool")]
    [ComVisible(true)]
    public sealed class SelectRouteTool : BaseTool
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private IApplication _application;
        /// <summary>
        /// Created once in OnCreate and reused for every click; it does the hit test against the
        /// network layer.
        /// </summary>
        private EditCalibrationPointImpl _routeSelector;

        #region Registration
        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            //Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            //Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces are literal braces, so a GUID g yields
            // HKEY_CLASSES_ROOT\CLSID\{g}, the key that MxCommands registers.
            var regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            var regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }
        #endregion

        public SelectRouteTool()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.SelectRouteTool;
            m_message = Resources.SelectRouteTool;
            m_toolTip = Resources.SelectRouteTool;
            m_name = "Roads and HighwaysSelectRouteTool";
            m_bitmap = Resources.SelectRoute16;
            m_cursor = Cursors.Cross;
        }

        public override bool Enabled
        {
            get
            {
                // Before OnCreate has run there is no application, so the tool stays disabled.
                if (_application == null) return false;

                return _application.IsRoadsAndHighwaysExtensionEnabled();
            }
        }

        public override void OnCreate(object hook)
        {
            _application = hook as IApplication;
            m_enabled = hook is ESRI.ArcGIS.ArcMapUI.IMxApplication;
            _routeSelector = new EditCalibrationPointImpl(_application);
        }

        /// <summary>
        /// The route forms listening for the selection are told that the tool is no longer active.
        /// </summary>
        public override bool Deactivate()
        {
            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            if (ext != null)
                ext.OnSelectRouteToolDeactivated();

            return true;
        }

        public override void OnMouseUp(int button, int shift, int x, int y)
        {
            if (button != 1)
                return; // Only left-button supported

            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            if (ext == null)
                return;

            // These defaults stand for "no route". A missing network or layer, no feature under
            // the click, a row that gives no route, or an exception all leave them as they are.
            string routeId = null;
            List<string> routeIdValues = null;
            string message = Resources.NoRouteFound;
            try
            {
                // The route is looked for in the layer of the network chosen in the network list.
                if (ext.Network != null && ext.FeatureLayer != null)
                {
                    // Built anew on each click with the extension's temporal date, so the route
                    // read is the one valid at the current view date and follows any change of
                    // network.
                    var networkRouteRepository = new NetworkRouteRepository(ext.Lrs, ext.Network.NetworkId, false, null) { TemporalViewDate = ext.TemporalDate };

                    IFeature routeFeature;
                    IPoint clickPoint;
                    _routeSelector.SelectRoute(_application, ext.Network, ext.FeatureLayer, x, y, ext.MxdSearchTolerance,
                        networkRouteRepository, out routeFeature, out clickPoint);

                    // Without a feature under the click, route stays null and the defaults above
                    // remain.
                    NetworkRoute route = routeFeature != null ? networkRouteRepository.GetSingleFromRow(routeFeature) : null;
                    if (route != null)
                    {
                        routeId = ext.Network.GetRouteId(route);
                        routeIdValues = route.RouteColumnValues;
                        // A null message marks the result as a found route for the listeners.
                        message = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the selection change below is still raised, with no
                // route id.
                Logger.ErrorException("SelectRouteTool.OnMouseUp() failed: ", ex);
            }

            // Pane 0 of the status bar shows why nothing was selected.
            if (routeId == null)
                _application.StatusBar.set_Message(0, message);

            // Raised on every left click that reaches this point, so listening forms always get
            // either the route id and its field values or a null id with the message.
            ext.OnRouteSelectionChanged(new RouteSelectionChangedEventArgs(routeId, routeIdValues, message));
        }
    }
}
