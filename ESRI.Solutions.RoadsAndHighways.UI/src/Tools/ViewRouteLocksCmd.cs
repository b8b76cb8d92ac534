/*
 * Adds an ArcMap command that opens a modeless window listing route locks. The command is enabled
 * only when the document has a focus map, the Roads and Highways extension is enabled, both
 * extensions can be found, and at least one visible route or static route layer sits in a remote
 * database workspace whose LRS has conflict prevention on. OnCreate stores the application, and
 * both Enabled and OnClick read it, so OnCreate must run first. Only one window is kept: a second
 * click focuses it, and the FormClosed handler clears the reference so the next click builds a new
 * one.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
#endregion

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// Product: .NET ArcMap UI
    /// Summary: Launch View Route Locks form
    /// </summary>
    [Guid("CEF499E5-2BD0-4081-92B3-44F7809920D4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.ViewRouteLocksCmd")]
    [ComVisible(true)]
    public sealed class ViewRouteLocksCmd : BaseCommand
    {
        #region class private members
        /// <summary>
        /// Host application stored by OnCreate; every other member reads it, so OnCreate must run
        /// before Enabled or OnClick.
        /// </summary>
        private IApplication _application;
        private IHighwaysToolsShared _highwayToolsExtension;
        private IRoadsAndHighwaysExtension _roadsAndHighwaysExtension;
        /// <summary>
        /// The currently open locks window, or null once it has closed; OnClick uses it to choose
        /// between creating a window and focusing the existing one.
        /// </summary>
        private ViewRouteLocksForm _viewRouteLocksForm;
        #endregion

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComRegisterFunction, ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComUnregisterFunction, ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // Adds the class CLSID key to the ArcMap command category; the doubled braces in the
            // format string produce literal braces around the GUID, giving a key that ends in
            // {CEF499E5-2BD0-4081-92B3-44F7809920D4}.
            MxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            // Removes the same key that registration added.
            MxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }
        #endregion

        #region class properties
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            get
            {
                // The extension is fetched on first read and then cached; a null result is not
                // cached, so the lookup is retried on the next read.
                if (_highwayToolsExtension == null)
                {
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();
                }
                return _highwayToolsExtension;
            }
        }

        private IRoadsAndHighwaysExtension RoadsAndHighwaysExtension
        {
            get
            {
                // Same lazy lookup and caching as the shared tools extension.
                if (_roadsAndHighwaysExtension == null)
                {
                    _roadsAndHighwaysExtension = _application.GetRoadsAndHighwaysExtension();
                }
                return _roadsAndHighwaysExtension;
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Class constructor
        /// </summary>
        public ViewRouteLocksCmd()
        {
            m_category = "Roads and Highways";//localizable text
            m_caption = Resources.ViewLocks;//localizable text
            m_message = Resources.LaunchLocksTable;//localizable text
            m_toolTip = Resources.ViewLocks;//localizable text
            m_name = "Roads and HighwaysViewRouteLocksTool";//localizable text 
            m_bitmap = Resources.Edit_Lock_16;
        }
        #endregion

        #region base class overrides
        /// <summary>
        /// Override to enable tool as appropriate
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // The checks are chained with && so that the later, costlier ones, which resolve
                // the extensions and scan layers, run only after the earlier ones pass.
                var pMxDoc = _application.Document as IMxDocument;
                bool enabled = pMxDoc != null && pMxDoc.FocusMap != null;
                enabled = enabled && _application is IMxApplication &&
                    _application.IsRoadsAndHighwaysExtensionEnabled();
                // Reading these properties here also caches both extensions for OnClick.
                enabled = enabled && HighwaysToolsExtension != null && RoadsAndHighwaysExtension != null;

                //Check if there is a route layer enabled
                if (enabled)
                {
                    // Casts to the concrete extension to reach the LRS layers tracked by its
                    // document events handler.
                    List<LrsFeatureLayer> lrsLyrs = (RoadsAndHighwaysExtension as RoadsAndHighwaysExtension)
                        .MxDocumentEventsHandler.LrsLayers;
                    // The feature class null test must precede the IDataset cast. For example, a
                    // visible route layer stored in a file geodatabase is dropped because its
                    // workspace type is not remote.
                    lrsLyrs = lrsLyrs.Where(obj => obj.Lrs.ConflictPreventionEnabled
                                                   && obj.FeatureLayer.Visible
                                                   && obj.FeatureLayer.FeatureClass != null
                                                   && (obj.FeatureLayer.FeatureClass as IDataset).Workspace.Type ==
                                                   esriWorkspaceType.esriRemoteDatabaseWorkspace
                                                   && (obj.EntityType == LrsEntityType.Route ||
                                                       obj.EntityType == LrsEntityType.StaticRoute))
                        .ToList();
                    // A single qualifying layer is enough to enable the command.
                    enabled = enabled && lrsLyrs.Count > 0;
                }
                return enabled;
            }
        }

        /// <summary>
        /// Occurs when this command is created
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate(object hook)
        {
            _application = hook as IApplication;
            // The command starts enabled only when it is hosted in ArcMap.
            m_enabled = hook is IMxApplication;
        }

        /// <summary>
        /// Called when the tool is invoked
        /// </summary>
        public override void OnClick()
        {
            // The command does nothing if either extension cannot be found.
            if (HighwaysToolsExtension == null || RoadsAndHighwaysExtension == null)
            {
                return;
            }

            //Open new form if form is not already open 
            if (_viewRouteLocksForm == null || _viewRouteLocksForm.IsDisposed)
            {
                // Passes null for the LRS, whereas the catalog command passes the LRS selected in
                // its tree; the form also gets true here, where the catalog command passes false.
                ViewRouteLocksImpl viewRouteLocksImpl = new ViewRouteLocksImpl(_application, null);
                _viewRouteLocksForm = new ViewRouteLocksForm(viewRouteLocksImpl, _application, true);
                _viewRouteLocksForm.FormClosed += ViewRouteLocksForm_FormClosed;
                // Shows the form modeless and owned by the ArcMap main window, which is wrapped
                // from its hWnd handle.
                _viewRouteLocksForm.Show(new Win32WindowWrapper(new IntPtr(_application.hWnd)));
            }
            else //form is open so give it focus
            {
                // The IsDisposed test above also covers a form that was disposed without its
                // reference being cleared.
                _viewRouteLocksForm.Focus();
            }
        }

        private void ViewRouteLocksForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            ViewRouteLocksForm viewRouteLocksForm = sender as ViewRouteLocksForm;
            if (viewRouteLocksForm != null)
            {
                // Unsubscribing releases the closed form's link to this command, and clearing the
                // field makes the next OnClick create a fresh window.
                viewRouteLocksForm.FormClosed -= ViewRouteLocksForm_FormClosed;
                _viewRouteLocksForm = null;
            }
        }
        #endregion
    }
}
