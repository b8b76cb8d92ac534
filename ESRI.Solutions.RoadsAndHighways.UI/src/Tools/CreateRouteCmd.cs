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
    /// A command that creates a new route when the centerline drawing is complete.
    /// </summary>
    /// <seealso cref="T:ESRI.ArcGIS.ADF.BaseClasses.BaseCommand"/>
    [Guid("843D12F4-25A9-4BEF-AD0C-C4C04A057465")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.CreateRouteCmd")]
    [ComVisible(true)]
    public sealed class CreateRouteCmd : BaseCommand
    {
        #region Private Members
        private IApplication _application;
        private IHighwaysToolsShared _highwayToolsExtension;
        #endregion

        #region Component Category Registration

        /// <summary>
        /// COM registration hook for the Create Route command.
        /// </summary>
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

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The registry key is derived from the class Guid, as {guid} under
            // HKEY_CLASSES_ROOT\CLSID.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Makes the command available in ArcMap's command category.
            MxCommands.Register(regKey);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            // The same key as registration, so the entry is removed cleanly.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Removes the command from ArcMap's command category.
            MxCommands.Unregister(regKey);
        }

        #endregion
        #endregion Component Category Registration

        #region Properties

        /// <summary>
        /// Gets the highway tools extension.
        /// </summary>
        /// <value>
        /// The highway tools extension.
        /// </value>
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            // Lazily resolved extension. A null lookup is not cached, so later calls retry.
            get
            {
                // Requires OnCreate to have set _application.
                if (_highwayToolsExtension == null)
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();

                // May return null. Callers check before use.
                return _highwayToolsExtension;
            }

        }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateRouteCmd"/> class.
        /// </summary>
        public CreateRouteCmd()
        {
            // Localize the base class properties

            base.m_category = "Roads and Highways";
            // The caption and tooltip come from the Advanced LRS resources, while the message and
            // bitmap come from this assembly.
            base.m_caption = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.CreateRoute;
            base.m_message = Resources.CreateRouteCmdMessage;
            base.m_toolTip = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.CreateRoute;
            // This command name is kept stable for saved toolbars, although the class is a
            // command.
            base.m_name = "Roads and HighwaysCreateRouteTool";
            base.m_bitmap = Resources.CreateRoute16;
        }

        #endregion Constructor

        #region Base Class Overrides
        /// <summary>
        /// Overridden. Recalculates if the command is enabled every time the extension is updated.
        /// </summary>
        public override bool Enabled
        {
            // The enablement rules are shared with RealignRouteCmd through CommandUtils, so both
            // commands enable under the same conditions.
            get
            {
                // The extension may be null here. CanEnableEditingTool receives it as is.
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
            // Only ArcMap hosts start enabled. Enabled re-evaluates afterwards.
            m_enabled = hook is IMxApplication;
        }

        /// <summary>
        /// Overridden. Occurs when this command is clicked.
        /// </summary>
        public override void OnClick()
        {

            // Nothing is set or started without the extension.
            if (HighwaysToolsExtension == null)
            {
                // Returns before any activity fields change, so a previous activity setting stays
                // intact.
                return;
            }

            // Set the centerline tool current activity data

            HighwaysToolsExtension.ActivityType = AdvancedLRS.Core.ActivityTypes.CreateRoute;
            // ActivityKey is the integer value of the same enum as ActivityType. The two must stay
            // in sync.
            HighwaysToolsExtension.ActivityKey = (int)AdvancedLRS.Core.ActivityTypes.CreateRoute;
            // All three activity fields must be set before Apply, because ApplyEditCmd reads the
            // pending activity from the extension.
            HighwaysToolsExtension.ActivityValue = CorePublicConsts.ActivityNameCreateRoute;

            // Start the editing operation/s in the apply edit command
            var applyEditCmd = new ApplyEditCmd(_application);

            // Create route runs through the shared apply path, the same one realign uses with
            // different activity data.
            applyEditCmd.Apply();
        }

        #endregion Base Class Overrides
    }
}
