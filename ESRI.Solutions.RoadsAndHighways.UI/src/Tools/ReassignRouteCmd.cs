/*
 * Sets the shared highways tools extension to the reassign-route activity, then runs an
 * ApplyEditCmd so the pending edit is applied under that activity. The command is COM-registered
 * into the ArcMap command category and is enabled only when the shared editing-tool check allows
 * it.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// This GUID and ProgId are the COM identity ArcMap uses to create the command, and
    /// registration builds the CLSID key from the GUID.
    /// </summary>
    [Guid("603B4050-6C9B-44D2-8250-14AEF27FD740")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.ReassignRouteCmd")]
    [ComVisible(true)]
    public sealed class ReassignRouteCmd : BaseCommand
    {
        #region COM Registration Function(s)
        /// <summary>
        /// COM registration of the assembly calls this to add the command to the ArcMap command
        /// category.
        /// </summary>
        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support.
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support.
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar Generated Methods
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces produce literal braces around the GUID in the CLSID key path.
            MxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            MxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        #endregion
        #endregion

        #region Private Fields

        /// <summary>
        /// Taken from the hook in OnCreate, and null if the hook is not an IApplication.
        /// </summary>
        private IApplication _application;
        private IHighwaysToolsShared _highwayToolsExtension;
        #endregion

        #region Private Properties
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            get
            {
                // Resolved on first use and kept, but a null result is retried on each later
                // access.
                if (_highwayToolsExtension == null)
                {
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();
                }
                return _highwayToolsExtension;
            }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReassignRouteCmd()
        {
            m_category = "Roads and Highways"; //localizable text
            m_caption = Resources.ReassignRoute;  //localizable text
            m_message = Properties.Resources.ReassignRouteCmdMessage;  //localizable text 
            m_toolTip = Resources.ReassignRoute;  //localizable text
            m_name = "Roads and HighwaysReassignRouteTool";   //unique id, non-localizable (e.g. "MyCategory_ArcMapCommand")
            m_bitmap = Properties.Resources.ReassignRoute16;
        }

        #region Overridden Class Methods
        public override bool Enabled
        {
            get
            {
                // Uses the general editing-tool check rather than the centerline-specific one used
                // by DeleteCenterlinesCmd.
                return CommandUtils.CanEnableEditingTool(_application, HighwaysToolsExtension);
            }
        }

        /// <summary>
        /// Occurs when this command is created.
        /// </summary>
        /// <param name="hook">Instance of the application.</param>
        public override void OnCreate(object hook)
        {
            // Any host other than ArcMap leaves the command disabled.
            _application = hook as IApplication;

            //Disable if it is not ArcMap
            m_enabled = hook is IMxApplication;
        }
        #endregion

        /// <summary>
        /// Occurs when this command is clicked.
        /// </summary>
        public override void OnClick()
        {
            // Without the shared extension there is nowhere to record the activity, so the click
            // does nothing.
            if (HighwaysToolsExtension == null)
            {
                return;
            }
            // All three activity settings are made before ApplyEditCmd is created, so they are in
            // place when Apply runs.
            HighwaysToolsExtension.ActivityType = ActivityTypes.ReassignRoute;
            // The key is the numeric value of the same enum member set as the activity type.
            HighwaysToolsExtension.ActivityKey = (short)ActivityTypes.ReassignRoute;
            HighwaysToolsExtension.ActivityValue = CorePublicConsts.ActivityNameReasignRoute;
            // A new ApplyEditCmd is built from the application on every click.
            var applyCmd = new ApplyEditCmd(_application);
            applyCmd.Apply();
        }

    }
}
