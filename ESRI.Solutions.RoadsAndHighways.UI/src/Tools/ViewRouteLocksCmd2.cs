/*
 * Adds an ArcCatalog command that opens the route locks table modally for the LRS selected in the
 * catalog tree. GetLrsFromGxObject resolves the selected item to its Lrs. That item can be an LRS
 * node, or a network node whose parent is an LRS node. Enabled calls the resolver on each query,
 * and OnClick calls it again at click time. Enabled also requires the Roads and Highways extension
 * to be enabled, conflict prevention to be on and the LRS workspace to be a remote database. No
 * form is kept in a field because ShowDialog blocks until the window closes.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI;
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
    /// A catalog command that launches Locks Table form
    /// </summary>
    [Guid("76789EC2-5E53-47BF-98EA-A22BFCD93DBB")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.ViewRouteLocksCmd2")]
    [ComVisible(true)]
    public sealed class ViewRouteLocksCmd2 : BaseCommand
    {
        #region class private members

        /// <summary>
        /// Set by OnCreate; Enabled guards against it being null, while OnClick and the properties
        /// read it directly.
        /// </summary>
        private IApplication _application;
        private IHighwaysToolsShared _highwayToolsExtension;
        private IRoadsAndHighwaysExtension _roadsAndHighwaysExtension;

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
            // Registers under the ArcCatalog command category rather than the ArcMap one.
            GxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            GxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        #endregion

        #region class properties

        private IHighwaysToolsShared HighwaysToolsExtension
        {
            get
            {
                // Lazily fetched and cached; a null result is retried on the next read.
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
                if (_roadsAndHighwaysExtension == null)
                {
                    // Same lazy lookup as the shared tools extension.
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
        public ViewRouteLocksCmd2()
        {
            m_category = "Roads and Highways"; //localizable text
            m_caption = Resources.ViewLocks; //localizable text
            m_message = Resources.LaunchLocksTable; //localizable text
            m_toolTip = Resources.ViewLocks; //localizable text
            // Unlike the ArcMap command, the name is built from the resource caption, for example
            // "Roads and Highways" followed by the ViewLocks text.
            m_name = "Roads and Highways" + Resources.ViewLocks; //localizable text 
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
                // An application that is missing or disabled short-circuits before any catalog
                // selection is inspected.
                if (_application == null || !_application.IsRoadsAndHighwaysExtensionEnabled())
                {
                    return false;
                }

                // Resolved from the current selection on every query, so the command's state
                // follows what is selected in the tree.
                Lrs lrs = GetLrsFromGxObject();
                if (lrs == null || !lrs.ConflictPreventionEnabled)
                {
                    return false;
                }

                // The resolver has already rejected an LRS whose FeatureWorkspace is null, so the
                // IWorkspace cast reads a workspace that exists.
                return (lrs.FeatureWorkspace as IWorkspace).Type == esriWorkspaceType.esriRemoteDatabaseWorkspace;
            }
        }

        /// <summary>
        /// Occurs when this command is created
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate(object hook)
        {
            _application = hook as IApplication;
            // The command starts enabled only when it is hosted in ArcCatalog.
            m_enabled = hook is IGxApplication;
        }

        /// <summary>
        /// Called when the tool is invoked
        /// </summary>
        public override void OnClick()
        {
            if (HighwaysToolsExtension == null || RoadsAndHighwaysExtension == null)
            {
                return;
            }

            // The LRS is resolved again from the selection at click time rather than reused from
            // Enabled.
            Lrs lrs = GetLrsFromGxObject();
            // Passes false to the form where the ArcMap command passes true, along with the
            // resolved LRS.
            var viewLocksForm = new ViewRouteLocksForm(new ViewRouteLocksImpl(_application, lrs), _application,
                false);
            // A new modal dialog is created on each click and blocks until it is closed, owned by
            // the main window handle.
            viewLocksForm.ShowDialog(new Win32WindowWrapper(new IntPtr(_application.hWnd)));
        }


        private Lrs GetLrsFromGxObject()
        {
            IGxApplication pGxApp = _application as IGxApplication;
            // Returns null when the host is not ArcCatalog, for example when the command runs in
            // another host.
            if (pGxApp == null)
            {
                return null;
            }

            IGxObject pGxObj = pGxApp.SelectedObject;
            if (pGxObj == null)
            {
                return null;
            }

            LrsGxObject pParentGx = null;
            // An LRS node that is selected directly is used as it is.
            if (pGxObj is LrsGxObject)
            {
                pParentGx = pGxObj as LrsGxObject;
            }
            else if (pGxObj is LrsGxNetwork)
            {
                LrsGxNetwork pNetGxObj = pGxObj as LrsGxNetwork;
                // For a network node the resolver walks up one level; a parent of any other type
                // becomes null through the as cast and is rejected below.
                if (pNetGxObj == null || pNetGxObj.Parent == null)
                {
                    return null;
                }
                pParentGx = pNetGxObj.Parent as LrsGxObject;
            }

            // A selected item of any other type leaves pParentGx null and yields no LRS.
            if (pParentGx == null)
            {
                return null;
            }

            Lrs lrs = pParentGx.Lrs;
            // An LRS without a feature workspace is rejected, so both callers can use
            // FeatureWorkspace without checking it again.
            if (lrs == null || lrs.FeatureWorkspace == null)
            {
                return null;
            }

            return lrs;
        }

        #endregion
    }
}
