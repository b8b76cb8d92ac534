/*
 * Regenerates route shapes for the LRS network selected in ArcCatalog, all inside one edit session
 * on the LRS feature workspace. Enabled allows the command only when the Advanced LRS extension is
 * on and a non-derived network is selected. OnClick climbs from that network to its parent LRS
 * catalog object and stops if ArcMap is editing the workspace. Otherwise it opens an edit session
 * and operation and hands the network and a progress dialog to NetworkPersistenceManager. The
 * finally block saves and refreshes the catalog node whenever the session reference is still set;
 * the catch block discards edits and clears that reference first, so a failed run is not saved.
 */
namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{

    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ArcGIS.ADF.CATIDs;

    using NLog;

    using ESRI.ArcGIS.ADF.BaseClasses;
    using ESRI.ArcGIS.Catalog;
    using ESRI.ArcGIS.CatalogUI;
    using ESRI.ArcGIS.Framework;
    using ESRI.ArcGIS.GeoDatabaseUI;

    using Properties;

    using Core;
    using Core.DAL;

    using ESRI.ArcGIS.Geodatabase;
    using UI.ExtensionMethods;
    using UI.Utils;

    /// <summary>
    /// A command that regenerates the shapes of routes for an LRS network
    /// </summary>
    [Guid("1CE5174B-54CF-4654-8303-B443FEB57B6A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.RegenerateShapesCommand")]
    [ComVisible(true)]
    public sealed class RegenerateShapesCommand : BaseCommand
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set from the hook in OnCreate; while it is null, Enabled returns false and OnClick does
        /// nothing.
        /// </summary>
        private IApplication _application;

        #region COM Registration Function(s)

        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces in the format string emit literal braces, so the key is the CLSID
            // path with this class's GUID wrapped in braces.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Registering in the Gx command category makes the command available to ArcCatalog.
            GxCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            GxCommands.Unregister(regKey);
        }

        #endregion

        /// <summary>
        /// Instantiates a new <term>RegenerateShapesCommand</term> instance
        /// </summary>
        public RegenerateShapesCommand()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.GenerateRoutes;           //localizable text
            m_message = Resources.RegeneratesRouteShapes;   //localizable text 
            m_toolTip = Resources.GenerateRoutes;           //localizable text 
            m_name = "AdvancedLRS_RegenerateNetworkShapes";        // unique id, non-localizable (e.g. "MyCategory_MyCommand")
        }

        public override bool Enabled
        {
            get
            {
                // Checked first, so no catalog selection is inspected while the extension is off
                // or no hook was received.
                if (_application == null || !_application.IsAdvancedLrsExtensionEnabled())
                    return false;
                var catApp = _application as IGxApplication;
                if (catApp == null)
                    return false;

                var selectedNetwork = catApp.SelectedObject as LrsGxNetwork;
                if (selectedNetwork == null || selectedNetwork.LrsNetwork == null)
                    return false;

                // A derived network leaves the command disabled.
                return !selectedNetwork.LrsNetwork.IsDerived;
            }
        }

        #region Overridden Class Methods

        public override void OnCreate(object hook)
        {
            // With a null hook, _application stays null, so Enabled reports false.
            if (hook == null)
                return;
            //Get the application
            _application = hook as IApplication;
            //Disable if it is not an ArcGIS catalog
            m_enabled = (hook is IGxApplication);
        }

        /// <summary>
        /// Occurs when this command is triggered
        /// </summary>
        public override void OnClick()
        {
            // Declared outside the try so that the catch and finally blocks can close the edit
            // session, refresh the selection and hide the dialog.
            WorkspaceEditing wke = null;
            ProgressDialogObjects pdo = null;
            IGxObject selObject = null;
            try
            {
                var catApp = _application as IGxApplication;
                if (catApp == null)
                    return;

                selObject = catApp.SelectedObject;

                var selectedNetwork = selObject as LrsGxNetwork;
                if (selectedNetwork == null || selectedNetwork.LrsNetwork == null)
                    return;

                var gxosLinearReferencing = selectedNetwork.Parent as LrsGxObject;
                if (gxosLinearReferencing == null)
                    return;

                var lrs = gxosLinearReferencing.Lrs;
                if (lrs == null)
                    return;

                // The command warns and stops, rather than opening its own edit session, while
                // ArcMap is editing this workspace.
                if (GxHelper.IsEditingInArcMap(lrs.FeatureWorkspace))
                {
                    MessageBox.Show(Resources.StopEditBeforeGeneratingRoutes,
                                    Resources.Warning,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                    return;
                }

                // From here on wke is non-null, so every later exit passes through finally,
                // including the schema-version return below; finally stops the edit operation and
                // saves.
                wke = new WorkspaceEditing(lrs.FeatureWorkspace as IWorkspaceEdit2);
                wke.StartEditing(true);
                wke.StartEditOperation();

                if (string.IsNullOrEmpty(lrs.SchemaVersion))      //Must be a down level LRS
                    return;

                // The dialog is given the number of networks in the whole LRS, not only the
                // selected one, and the application window as its owner.
                pdo = new ProgressDialogObjects(Resources.RegeneratingRouteShapes,
                                                       "",
                                                       lrs.Networks.Count,
                                                       true,
                                                       HelperMethods.GetOwnerWindowHandle(_application));
                var npm = new NetworkPersistenceManager(lrs, selectedNetwork.LrsNetwork);

                // Any exception from regeneration, including OperationCanceledException, goes to
                // catch, which discards all edits made so far.
                npm.RegenerateRoutesShapes(null, pdo);
            }
            catch (Exception ex)
            {
                if(wke != null)
                {
                    // Stopping with false discards the session's edits, and clearing wke keeps
                    // finally from saving them.
                    wke.StopEditing(false);
                    wke = null;
                }
                // Cancellation ends quietly with edits already discarded; other errors are logged
                // and shown.
                if (ex is OperationCanceledException)
                    return;
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
            finally
            {
                if(wke != null)
                {
                    wke.StopEditOperation();
                    wke.StopEditing(true);
                    // selObject is always assigned before wke, so the refresh shows the
                    // regenerated network in the catalog tree.
                    selObject.Refresh();
                }
                if (pdo != null && pdo.ProgressDialog != null)
                {
                    // Runs on success, error and cancel alike, once the dialog has been created.
                    pdo.ProgressDialog.HideDialog();
                }
            }
        }

        #endregion
    }
}
