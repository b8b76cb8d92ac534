using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using System;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// A command that clears all the drawn centerlines.
    /// </summary>
    ///
    /// <seealso cref="T:ESRI.ArcGIS.ADF.BaseClasses.BaseCommand"/>
    [Guid("118E6DA4-6D6C-4838-8389-6BC12DE4BD52"), ClassInterface(ClassInterfaceType.None), ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.DeselectCenterlineCmd")]
    [ComVisible(true)]
    public sealed class DeselectCenterlineCmd : BaseCommand
    {
        #region Private Members

        /// <summary>
        /// Stays null until OnCreate runs, so the Enabled and HighwaysToolsExtension getters depend
        /// on OnCreate having been called first.
        /// </summary>
        private IApplication _application;   // Hold the application, to be initialized in OnCreate()

        #region Highways & LRS Implementation fields

        /// <summary>
        /// Cached on first successful lookup. While the lookup returns null it is retried on every
        /// access.
        /// </summary>
        private IHighwaysToolsShared _highwayToolsExtension;              // Hold the Highways Tools Extension

        #endregion // Highways & LRS Implementation fields

        #endregion // Private Members

        #region Component Category Registration

        /// <summary>
        /// COM registration hook. It runs when the assembly is registered for COM, not when ArcMap
        /// loads.
        /// </summary>
        [ComRegisterFunction()]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces produce literal braces, so the key becomes
            // HKEY_CLASSES_ROOT\CLSID\{guid}. The class Guid attribute fixes this key, so changing
            // the Guid orphans the earlier registration.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Adds this CLSID to the ArcMap commands category so the command appears in the
            // Customize dialog.
            MxCommands.Register(regKey);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            // This must build the same key as registration, or unregistering leaves the category
            // entry behind.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }

        #endregion

        #endregion // Component Category Registration

        #region Highways & LRS Implementation Fields and Properties

        /// <summary>
        /// Gets the highways tools extension.
        /// </summary>
        ///
        /// <value>
        /// The highways tools extension.
        /// </value>
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            get
            {
                // Lazy lookup. The extension may not exist yet when the command is constructed, so
                // it is resolved on first use.
                if (_highwayToolsExtension == null)
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();

                return _highwayToolsExtension;
            }
        }

        #endregion // Highways & LRS Implementation Fields and Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DeselectCenterlineCmd"/> class.
        /// </summary>
        public DeselectCenterlineCmd()
        {
            // Localize the base class properties

            base.m_category = "Roads and Highways";
            // The caption, message and tooltip come from resources so they follow the UI language.
            base.m_caption = Resources.DeselectCenterline;
            base.m_message = Resources.DeselectCenterlineMessage;
            base.m_toolTip = Resources.ClearChosenCenterlines;
            // The name must stay stable. Toolbars saved in documents refer to the command by this
            // name.
            base.m_name = "Roads and HighwaysDeselectCenterlineCmd";
            base.m_bitmap = Resources.DeselectCenterlines16;
        }

        #endregion // Constructor

        #region Base Class Overrides

        /// <summary>
        /// Overridden. Recalculates if the command is enabled every time the extension is updated.
        /// </summary>
        public override bool Enabled
        {
            // Polled often by the framework, so every check here should stay cheap. The order
            // matters: the document and map checks run before the extension lookup.
            get
            {
                // Enabled only if in ArcMap, the Highways Extension is available and centerlines are selected
                return ((_application.Document as IMxDocument)?.FocusMap != null &&
                        _application is IMxApplication &&
                        _application.IsRoadsAndHighwaysExtensionEnabled() &&
                        HighwaysToolsExtension != null &&
                        (HighwaysToolsExtension.SelectedCenterlines != null &&
                        HighwaysToolsExtension.SelectedCenterlines.Count > 0));
            }
        }

        /// <summary>
        /// Occurs when this command is created.
        /// </summary>
        ///
        /// <param name="hook">
        /// Instance of the application.
        /// </param>
        public override void OnCreate(object hook)
        {
            // Set the application

            _application = hook as IApplication;
            // Only ArcMap hosts are enabled up front. Enabled still re-checks the map and the
            // extension state on every poll.
            m_enabled = hook is IMxApplication;
        }

        /// <summary>
        /// Overridden. Occurs when this command is clicked.
        /// </summary>
        public override void OnClick()
        {
            // Clears the chosen centerlines together with their map graphics. Enabled turns false
            // afterwards because SelectedCenterlines is read on the next poll.
            UtilsCleanup.RemoveCenterlineRelatedObjectsAndGraphics(_application);
        }

        #endregion // Base Class Overrides
    }
}
