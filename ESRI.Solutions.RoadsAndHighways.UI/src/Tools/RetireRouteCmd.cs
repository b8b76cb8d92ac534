/*
 * ArcMap command that starts the route-retirement edit activity. It keeps the application hook in
 * OnCreate and resolves the shared highways-tools extension from it on demand, so the hook must be
 * set before Enabled or OnClick use the extension. Clicking writes the RetireRoute activity type,
 * key and name onto that extension, then constructs an ApplyEditCmd with the same application and
 * calls its Apply method.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

#pragma warning disable 1591

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    [Guid("44A1C00B-586A-4BE3-BD46-FA95FCD1624B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.RetireRouteCmd")]
    [ComVisible(true)]
    public sealed class RetireRouteCmd : BaseCommand
    {
        private IApplication _application;
        private Core.IHighwaysToolsShared _highwayToolsExtension;

        #region COM Registration Function(s)
        [ComRegisterFunction()]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces in the format string become literal braces around the GUID taken
            // from the Guid attribute, producing the class's CLSID registry key path.
            MxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            MxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));

        }
        #endregion

        private Core.IHighwaysToolsShared HighwaysToolsExtension
        {
            get
            {
                // The property caches only a non-null result, so a failed lookup is tried again on
                // the next access instead of being remembered.
                if (_highwayToolsExtension == null)
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();

                return _highwayToolsExtension;
            }
        }

        public RetireRouteCmd()
        {
            m_category = "Roads and Highways";
            m_caption = AdvancedLRS.Core.Properties.Resources.RetireRoute;
            m_message = Properties.Resources.RetireRouteCmdMessage;
            m_toolTip = AdvancedLRS.Core.Properties.Resources.RetireRoute;
            m_name = "Roads and HighwaysRetireRouteTool";
            m_bitmap = Properties.Resources.RetireRoute16;
        }

        public override bool Enabled => CommandUtils.CanEnableEditingTool(_application, HighwaysToolsExtension);

        public override void OnCreate(object hook)
        {
            // When the hook is not an IApplication, _application stays null.
            _application = hook as IApplication;
            m_enabled = hook is IMxApplication;
        }

        public override void OnClick()
        {
            // The command exits quietly when the extension is unavailable, because the activity
            // cannot be recorded.
            if (HighwaysToolsExtension == null) return;

            // The enum value, its integer cast and the constant name describe the same RetireRoute
            // activity, and all three are in place before ApplyEditCmd is created and Apply is
            // called.
            HighwaysToolsExtension.ActivityType = ActivityTypes.RetireRoute;
            HighwaysToolsExtension.ActivityKey = (int)ActivityTypes.RetireRoute;
            HighwaysToolsExtension.ActivityValue = CorePublicConsts.ActivityNameRetireRoute;

            var applyEditor = new ApplyEditCmd(_application);
            applyEditor.Apply();
        }
    }
}
