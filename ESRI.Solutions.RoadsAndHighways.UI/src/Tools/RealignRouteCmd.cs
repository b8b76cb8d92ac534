using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using System;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// A command that realigns a route.
    /// </summary>
    /// <seealso cref="T:ESRI.ArcGIS.ADF.BaseClasses.BaseCommand"/>
    [Guid("3AAB1523-E513-4D00-B4BC-E4E9FECDACCF")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.RealignRouteCmd")]
    [ComVisible(true)]
    public sealed class RealignRouteCmd : BaseCommand
    {
        #region Private Members
        /// <summary>
        /// Hold the application
        /// </summary>
        private IApplication _application;
        /// <summary>
        /// Lazily filled from _application on first use of HighwaysToolsExtension.
        /// </summary>
        private IHighwaysToolsShared _highwayToolsExtension;
        #endregion Private Members

        #region Component Category Registration

        /// <summary>
        /// COM registration hook for the Realign Route command.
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
            // The key comes from the class Guid. Keep the format identical in the unregister
            // method.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Adds the command to ArcMap's command category.
            MxCommands.Register(regKey);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            // This must match the registration key exactly.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Removes the command from ArcMap's command category.
            MxCommands.Unregister(regKey);
        }

        #endregion
        #endregion Component Category Registration

        #region Highways & LRS Implementation Fields and Properties

        /// <summary>
        /// Gets the highway tools extension.
        /// </summary>
        /// <value>
        /// The highway tools extension.
        /// </value>
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            // Lazily resolved. A null result is retried on later accesses.
            get
            {
                // _application must already be set by OnCreate.
                if (_highwayToolsExtension == null)
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();

                // Callers must handle a null return.
                return _highwayToolsExtension;
            }

        }

        #endregion Highways & LRS Implementation Fields and Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RealignRouteCmd"/> class.
        /// </summary>
        public RealignRouteCmd()
        {
            // Localize the base class properties

            base.m_category = "Roads and Highways";
            // The caption and tooltip text come from the Advanced LRS resources.
            base.m_caption = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.RealignRoute;
            base.m_message = Resources.RealignRouteCmdMessage;
            base.m_toolTip = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.RealignRoute;
            // A stable command name is needed for saved toolbar layouts.
            base.m_name = "Roads and HighwaysRealignRouteTool";
            base.m_bitmap = Resources.RealignRoute16;
        }

        #endregion Constructor

        #region Base Class Overrides
        /// <summary>
        /// Overridden. Recalculates if the command is enabled every time the extension is updated.
        /// </summary>
        public override bool Enabled
        {
            // Uses the same enablement rule as CreateRouteCmd through CommandUtils.
            get
            {
                // A null extension is passed through to the helper.
                return CommandUtils.CanEnableEditingTool(_application, HighwaysToolsExtension);
            }
        }

        /// <summary>
        /// Occurs when this command is created.
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate(object hook)
        {
            // Set the application
            _application = hook as IApplication;
            // Non-ArcMap hosts start disabled.
            m_enabled = hook is IMxApplication;
        }

        /// <summary>
        /// Overridden. Occurs when this command is clicked.
        /// </summary>
        public override void OnClick()
        {
            // Stops before touching the activity fields when the extension is missing.
            if (HighwaysToolsExtension == null)
            {
                // A previously set activity is left as it was.
                return;
            }

            // Set the centerline tool current activity data

            HighwaysToolsExtension.ActivityType = AdvancedLRS.Core.ActivityTypes.RealignRoute;
            // The integer key mirrors ActivityType. Both must name the same activity.
            HighwaysToolsExtension.ActivityKey = (int)AdvancedLRS.Core.ActivityTypes.RealignRoute;
            // Must be set before Apply, because ApplyEditCmd reads the activity set on the
            // extension.
            HighwaysToolsExtension.ActivityValue = CorePublicConsts.ActivityNameRealignRoute;

            // Start the editing operation/s in the apply edit command
            var applyEditCmd = new ApplyEditCmd(_application);

            // Realign uses the same apply path as create route. Only the activity data set above
            // differs.
            applyEditCmd.Apply();
        }
        #endregion Base Class Overrides
    }
}
