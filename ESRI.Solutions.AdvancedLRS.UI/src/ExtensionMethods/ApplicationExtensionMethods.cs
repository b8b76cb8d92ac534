using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Editor;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.ArcGIS.Carto;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using  ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ArcMapUI;

namespace ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods
{
    public static class ApplicationExtensionMethods
    {

        /// <summary>
        /// Get the current dynamic map
        /// </summary>
        public static IMap GetMap(this IApplication application)
        {
            return
                application
                    .IfNotNull(app => app.Document as IMxDocument)
                    .IfNotNull(mxDocument => mxDocument.FocusMap);
        }

        public static IActiveView GetActiveView(this IApplication application)
        {
            return
                application
                    .IfNotNull(app => app.Document as IMxDocument)
                    .IfNotNull(mxDocument => mxDocument.ActiveView);
        }

        /// <summary>
        /// get the edit extension for the application instance, if available
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public static IEditor2 GetEditor(this IApplication application)
        {
            // Finds the editor by its ProgID. A found extension that does not implement IEditor2
            // yields null through the `as` cast.
            return application
                .IfNotNull(app => app.FindExtensionByCLSID(
                    new UIDClass { Value = "esriEditor.Editor" }))
                .IfNotNull(extension => extension as IEditor2);
        }

        /// <summary>
        /// get the Advanced LRS extension for the application instance
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public static IAdvancedLrsExtension GetAdvancedLrsExtension(this IApplication application)
        {
            // Returns the first registered extension implementing IAdvancedLrsExtension, whatever
            // its enabled state, or null when none is registered or the application is not an
            // extension manager. Use IsAdvancedLrsExtensionEnabled to check the state.
            var extensionManager = application
                .IfNotNull(app => app as IExtensionManager);

            if (extensionManager == null)
                return null;

            var extensionCount = extensionManager.ExtensionCount;
            for (var i = 0; i < extensionCount; i++)
            {
                var currentExtension = extensionManager.get_Extension(i);
                var advancedLrsExtension = currentExtension as IAdvancedLrsExtension;
                if (advancedLrsExtension != null)
                    return advancedLrsExtension;
            }

            return null;
        }

        /// <summary>
        /// checks if Advanced LRS extension for the application instance is enabled
        /// </summary>
        /// <param name="application">An application instance</param>
        /// <returns>True if Advanced LRS extension is enabled</returns>
        public static bool IsAdvancedLrsExtensionEnabled(this IApplication application)
        {
            var extensionManager = application
                .IfNotNull(app => app as IExtensionManager);

            if (extensionManager == null)
                return false;

            // True as soon as any extension implementing IAdvancedLrsExtension reports enabled.
            // Other extensions give a null config and are skipped, and a disabled match does not
            // stop the search, unlike in GetAdvancedLrsExtension.
            var extensionCount = extensionManager.ExtensionCount;
            for (var i = 0; i < extensionCount; i++)
            {
                var currentExtension = extensionManager.get_Extension(i);
                var advancedLrsExtension = currentExtension as IAdvancedLrsExtension;
                var extensionConfig = advancedLrsExtension as IExtensionConfig;
                if (extensionConfig != null && extensionConfig.State == esriExtensionState.esriESEnabled)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// checks if 3D Analyst extension for the application instance is enabled
        /// </summary>
        /// <param name="application">An application instance</param>
        /// <returns>True if 3D Analyst extension is enabled</returns>
        public static bool Is3DAnalystExtensionEnabled(this IApplication application)
        {
            // Looks the extension up directly by class ID instead of walking the extension list,
            // then tests its state.
            return application
                .IfNotNull(app => app as IExtensionManager)
                .IfNotNull(extensionManager => extensionManager.FindExtension(new UIDClass
                {
                    Value = "{94305472-592E-11D4-80EE-00C04FA0ADF8}"
                }))
                .IfNotNull(extension => extension as IExtensionConfig)
                .If(extensionConfig => extensionConfig.State == esriExtensionState.esriESEnabled)
                .ReturnSuccess();
        }
    }
}
