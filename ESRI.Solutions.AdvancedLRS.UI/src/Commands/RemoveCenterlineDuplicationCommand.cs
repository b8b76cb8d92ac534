/*
 * Removes duplicated centerline geometry for the LRS selected in ArcCatalog by handing it to
 * CenterlineDuplicationController. OnClick accepts only a selected LrsGxObject with a loaded LRS
 * and warns and stops while ArcMap is editing that LRS's feature workspace. It then runs
 * ExtractCommonCenterlines and, on a false result, shows the controller's error text. There is no
 * Enabled override, so the command stays enabled whenever OnCreate received a catalog application
 * hook.
 */
namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{

    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ArcGIS.ADF.CATIDs;

    using NLog;

    using ESRI.ArcGIS.ADF.BaseClasses;
    using ESRI.ArcGIS.CatalogUI;
    using ESRI.ArcGIS.Framework;

    using Properties;

    /// <summary>
    /// A command that removes duplicated centerline geometry of an LRS
    /// </summary>
    [Guid("C516632C-3B44-4068-8BEF-91EA422F573F")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.RemoveCenterlineDuplicationCommand")]
    [ComVisible(true)]
    public sealed class RemoveCenterlineDuplicationCommand : BaseCommand
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set in OnCreate; OnClick returns early unless it is a catalog application.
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
            // Builds the CLSID registry key with the class GUID in braces; the doubled braces in
            // the format string are escapes.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Adds the command to the ArcCatalog command category.
            GxCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            GxCommands.Unregister(regKey);
        }

        #endregion

        /// <summary>
        /// Instantiates a new <term>RemoveCenterlineDuplicationCommand</term> instance
        /// </summary>
        public RemoveCenterlineDuplicationCommand()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.RemoveCenterlineGeometryDuplication;                //localizable text
            m_message = Resources.RemoveDuplicateOverlapConcurrentCenterlines;        //localizable text 
            m_toolTip = Resources.RemoveCenterlineGeometryDuplicationLowerCase;       //localizable text 
            m_name = "AdvancedLRS_RemoveCenterlineDuplication";                       // unique id, non-localizable (e.g. "MyCategory_MyCommand")
        }

        #region Overridden Class Methods

        public override void OnCreate(object hook)
        {
            // A null hook leaves _application null and the enabled flag at its base value.
            if (hook == null)
                return;
            //Get the application
            _application = hook as IApplication;
            //Disable if it is not an ArcGIS Catalog
            m_enabled = (hook is IGxApplication);
        }

        /// <summary>
        /// Occurs when this command is triggered
        /// </summary>
        public override void OnClick()
        {
            try
            {
                var catApp = _application as IGxApplication;
                if (catApp == null)
                    return;

                var selObj = catApp.SelectedObject;
                // Any other kind of selection makes the click a no-op.
                var gxLref = selObj as LrsGxObject;
                if (gxLref == null)
                    return;

                var lrs = gxLref.Lrs;
                if (lrs == null)
                    return;

                var workspace = lrs.FeatureWorkspace;

                // Wraps the process main window handle so the warning and error boxes below are
                // owned by the application window.
                var win32Wrapper = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
                // Stops before any data is touched while ArcMap holds an edit session on the same
                // workspace.
                if (GxHelper.IsEditingInArcMap(workspace))
                {
                    MessageBox.Show(win32Wrapper, Resources.StopEditBeforeLoad,
                                    Resources.Warning,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                    return;
                }

                // The controller receives the whole LRS, not a single network.
                var strategy = new CenterlineDuplicationController(lrs);

                // A false return is reported only through ErrorMsg.
                if (!strategy.ExtractCommonCenterlines())
                {
                    // An empty ErrorMsg ends the click silently, with no message box.
                    if (string.IsNullOrEmpty(strategy.ErrorMsg)) return;
                    MessageBox.Show(win32Wrapper, strategy.ErrorMsg,
                                    Resources.Error,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                
                // Exceptions are logged at Error level and reported in a message box.
                Logger.ErrorException("OnClick() failed: " + ex.Message,ex);
                // Unlike the boxes above, this one has no owner window; it shows the exception
                // text after the error is logged.
                MessageBox.Show(ex.Message,
                                Resources.Error,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

        }

        #endregion
    }
}
