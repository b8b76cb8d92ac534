/*
 * ArcMap command that starts the route-extension edit activity. OnCreate keeps the application
 * hook, and the HighwaysToolsExtension property uses it to look up the shared highways-tools
 * extension, so OnCreate must run before Enabled or OnClick. On click the command stamps the
 * extension with the ExtendRoute activity type, key and name, then builds an ApplyEditCmd on the
 * same application and calls Apply.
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
    [Guid("BDF03210-7381-4D31-AD5C-108123DDEFF8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.ExtendRouteCmd")]
    [ComVisible(true)]
    public sealed class ExtendRouteCmd : BaseCommand
    {
        private IApplication _application;
        private Core.IHighwaysToolsShared _highwayToolsExtension;

        #region COM Registration Function(s)
        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The GUID comes from the class's Guid attribute, and the doubled braces in the format
            // string emit literal braces, giving a key such as
            // HKEY_CLASSES_ROOT\CLSID\{BDF03210-7381-4D31-AD5C-108123DDEFF8}.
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
                // The lookup result is cached once it is non-null; while it stays null, every
                // access repeats the lookup.
                if (_highwayToolsExtension == null)
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();

                return _highwayToolsExtension;
            }
        }

        public ExtendRouteCmd()
        {
            m_category = "Roads and Highways";
            m_caption = AdvancedLRS.Core.Properties.Resources.ExtendRoute;
            m_message = Properties.Resources.ExtendRouteCmdMessage;
            m_toolTip = AdvancedLRS.Core.Properties.Resources.ExtendRoute;
            m_name = "Roads and HighwaysExtendRouteTool";
            m_bitmap = Properties.Resources.ExtendRoute16;
        }

        public override bool Enabled => CommandUtils.CanEnableEditingTool(_application, HighwaysToolsExtension);

        public override void OnCreate(object hook)
        {
            // A hook that is not an IApplication leaves _application null.
            _application = hook as IApplication;
            m_enabled = hook is IMxApplication;
        }

        public override void OnClick()
        {
            // Without the shared extension there is nowhere to record the activity, so the click
            // does nothing.
            if (HighwaysToolsExtension == null) return;

            // The type, its integer key and its display name are all set before ApplyEditCmd is
            // created, so the extension holds the full ExtendRoute activity when Apply runs.
            HighwaysToolsExtension.ActivityType = ActivityTypes.ExtendRoute;
            HighwaysToolsExtension.ActivityKey = (int)ActivityTypes.ExtendRoute;
            HighwaysToolsExtension.ActivityValue = CorePublicConsts.ActivityNameExtendRoute;

            var applyEditor = new ApplyEditCmd(_application);
            applyEditor.Apply();
        }
    }
}
