/*
 * Decides whether Roads and Highways editing tools may be enabled in ArcMap. Both checks require a
 * map, an ArcMap application, the Roads and Highways extension turned on and a non-null shared
 * tools extension. They also require an editor in an active edit session whose workspace is not in
 * non-versioned edit mode.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Editor;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Utils
{
    internal static class CommandUtils
    {
        /// <summary>
        /// Adds the requirement that the persisted network feature class is set. The editor is
        /// fetched either way, but the short-circuiting &amp;&amp; reaches EditWorkspace only after
        /// the editor is known to be non-null and editing.
        /// </summary>
        public static bool CanEnableEditingTool(ESRI.ArcGIS.Framework.IApplication application, IHighwaysToolsShared highwaysToolsExtension)
        {
            bool appEnabled = application.GetMap() != null &&
                              (application is IMxApplication) &&
                              application.IsRoadsAndHighwaysExtensionEnabled() &&
                              (highwaysToolsExtension != null) &&
                              (highwaysToolsExtension.PersistedNetworkFeatureClass != null);

            IEditor2 editor = application.GetEditor();
            return (appEnabled &&
                    editor != null &&
                    editor.EditState == esriEditState.esriStateEditing &&
                    !editor.EditWorkspace.IsInNonVersionedEditSessionMode());
        }

        /// <summary>
        /// Same test without the persisted network feature class check, so it can return true
        /// before that class is available.
        /// </summary>
        public static bool CanEnableCenterlineEditingTool(ESRI.ArcGIS.Framework.IApplication application, IHighwaysToolsShared highwaysToolsExtension)
        {
            bool appEnabled = application.GetMap() != null &&
                              (application is IMxApplication) &&
                              application.IsRoadsAndHighwaysExtensionEnabled() &&
                              (highwaysToolsExtension != null);

            IEditor2 editor = application.GetEditor();
            return (appEnabled &&
                    editor != null &&
                    editor.EditState == esriEditState.esriStateEditing &&
                    !editor.EditWorkspace.IsInNonVersionedEditSessionMode());
        }
    }
}
