/*
 * A toolbar combo box lists the visible LRS network layers stored in the current edit workspace
 * and pushes the chosen layer into the shared highways extension. It sends the layer, its feature
 * class, the document search tolerance and a symbol width. Starting an edit session captures the
 * workspace and fills the list, and stopping it clears the list. Each list index maps to a layer
 * through _comboBoxDictionary, which OnSelChange reads. The control is disabled while the
 * extension reports its activity form as visible.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// Combo box for choosing the LRS network layer to edit.
    /// </summary>
    [Guid("8f8c394c-0609-4bb3-af7d-fa1cb9b13755")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.AdvLRSNetLayers")]
    [ComVisible(true)]
    public sealed partial class AdvLRSNetLayers : BaseCommand, IComboBox, IDisposable
    {
        /// <summary>
        /// Written only by ActivityFormShown; while true, Enabled returns false whatever the edit
        /// state.
        /// </summary>
        private bool _activityFormShowing;

        private IApplication _application;

        private IActiveViewEvents_Event _avEvent;

        /// <summary>
        /// Keys are the indexes returned by _comboHook.Add. It is rebuilt by every PopulateCombobox
        /// and set to null when editing stops.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, IFeatureLayer> _comboBoxDictionary;

        private IComboBoxHook _comboHook;

        private ESRI.ArcGIS.Editor.IEditEvents_Event _editEvents;

        private ESRI.ArcGIS.Editor.IEditEvents2_Event _editEvents2;

        /// <summary>
        /// Captured when editing starts; GetNetworkLayers keeps only layers whose feature class
        /// belongs to this workspace.
        /// </summary>
        private ESRI.ArcGIS.Geodatabase.IWorkspace _editWorkSpace;

        private ESRI.ArcGIS.Editor.IEditor _editor;

        /// <summary>
        /// Layer that was current at the last save. PopulateCombobox falls back to it when the
        /// extension has no layer. It is cleared only after the start-editing handler has
        /// repopulated.
        /// </summary>
        private IFeatureLayer _selectedFlOnSave;

        #region COM registration

        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComRegisterFunction]
        [ComVisible(false)]
        //  ReSharper disable once InconsistentNaming
        private static void RegisterFunction(Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComUnregisterFunction]
        [ComVisible(false)]
        //  ReSharper disable once InconsistentNaming
        private static void UnregisterFunction(Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces in the format string produce literal braces, so the key reads
            // ...\CLSID\{8f8c394c-...}, with the GUID wrapped as the registry expects.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }

        #endregion
        #region overrides

        /// <summary>
        /// This is the constructor for the combo box on the toolbar.
        /// </summary>
        public AdvLRSNetLayers()
        {
            const string Category = "Roads and Highways"; //localizable text

            // Define values for class members
            m_category = Category;
            m_caption = Properties.Resources.LRSNetwork;
            m_message = string.Format(Properties.Resources.LRSNetworkToolMessage, Category); 
            m_toolTip = Properties.Resources.AdvancedLRSNetworkLayer; 
            // Fixed identifier, kept separate from the localized caption, message and tooltip
            // above.
            m_name = "Roads and HighwaysAdvancedLRS Network"; //unique id, non-localizable (e.g. "MyCategory_MyCommand")
        }

        /// <summary>
        ///     Destructor
        /// </summary>
        ~AdvLRSNetLayers()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The only cleanup here is detaching ActivityFormShown from the extension, and it runs the
        /// same way for both values of the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // _application is set only in OnCreate and is set to null here, so nothing is unwired
            // when OnCreate did not assign it or Dispose has already run.
            if (_application == null)
            {
                return;
            }
            var raHExtension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            if (raHExtension != null)
            {
                raHExtension.ActivityFormVisibilityChanged -= ActivityFormShown;
            }
            _application = null;
        }

        /// <summary>
        /// Conditions are checked in order: the Roads and Highways extension must be enabled, an
        /// editor must exist in the editing state, and the activity form must be hidden.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (!_application.IsRoadsAndHighwaysExtensionEnabled())
                {
                    return false;
                }
                var editor = _application.GetEditor();
                if (editor == null || editor.EditState != ESRI.ArcGIS.Editor.esriEditState.esriStateEditing)
                {
                    return false;
                }
                if (_activityFormShowing)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Each early return leaves later members unset. SetupEditorAndEvents runs only when the
        /// hook is a combo box hook whose application has an IMxDocument with a focus map.
        /// </summary>
        public override void OnCreate(object hook)
        {
            if (hook == null)
            {
                return;
            }

            _comboHook = hook as IComboBoxHook;
            if (_comboHook == null)
            {
                return;
            }

            // Enablement here depends only on whether the host is ArcMap; the Enabled property
            // applies the stricter runtime checks.
            m_enabled = _comboHook.Hook is IMxApplication;

            _application = _comboHook.Hook as IApplication;
            if (_application == null)
            {
                return;
            }

            var document = _application.Document as IMxDocument;
            if (document == null)
            {
                return;
            }

            if (document.FocusMap == null)
            {
                return;
            }

            SetupEditorAndEvents();
        }

        public override void OnClick()
        {
        }

        /// <summary>
        /// The extension is reset before any lookup, so a cookie of -1, an unknown cookie or a
        /// layer without a feature class all end with no network selected.
        /// </summary>
        public void OnSelChange(int cookie)
        {
            var document = _application.Document as IMxDocument;

            SetLrsExtensionObjectsToNull(_application); //reset on selection change

            if (cookie == -1)
            {
                return;
            }

            IFeatureLayer fl;
            if (_comboBoxDictionary.TryGetValue(cookie, out fl))
            {
                if (fl != null && fl.FeatureClass != null)
                {
                    var maxSymWidth = GetMaxSymbolWidth(fl);

                    SetExtensionProperties(fl.FeatureClass, document.SearchTolerance, fl, maxSymWidth);
                }
            }
        }

        /// <summary>
        /// Collects the widths of SimpleLineSymbol classes in the layer's legend and returns one
        /// and a half times the largest. If the layer is not an ILegendInfo, or reading the legend
        /// throws, it returns 8, the same value the reset applies.
        /// </summary>
        private static double GetMaxSymbolWidth(IFeatureLayer fl)
        {
            try
            {
                var maxValues = new System.Collections.Generic.List<double>();
                if (fl is ILegendInfo legend)
                {
                    for (var i = 0; i < legend.LegendGroupCount; i++)
                    {
                        var legendGroup = legend.get_LegendGroup(i);
                        for (var x = 0; x < legendGroup.ClassCount; x++)
                        {
                            if (legendGroup.get_Class(x).Symbol is ESRI.ArcGIS.Display.SimpleLineSymbol lineSymbol)
                            {
                                var val = lineSymbol.Width;
                                maxValues.Add(val);
                            }
                        }
                    }

                    // With no simple line symbols the base is 4, giving 6. With widths 2 and 6 the
                    // base is 6, giving 6 + 3 = 9.
                    var maxRoadCenterlineWidth = maxValues.Count > 0 ? maxValues.Max() : 4;
                    return maxRoadCenterlineWidth + (maxRoadCenterlineWidth / 2);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return 8;
        }

        public int DropDownHeight => 10;

        /// <summary>
        /// These W strings are width templates: the control is sized to fit the text, not given a
        /// number.
        /// </summary>
        public string DropDownWidth => "WWWWWWWWWWWWWWWW";

        public bool Editable => false;

        public string HintText => Properties.Resources.LRSNetwork;

        public void OnEditChange(string editString)
        {
        }

        public void OnEnter()
        {
        }

        public void OnFocus(bool set)
        {
        }

        public bool ShowCaption => false;

        public string Width => "WWWWWWWWWWX";

        #endregion

        #region Events

        /// <summary>
        /// Saving may leave the extension without a layer, so the current one is kept for
        /// PopulateCombobox to reselect afterwards.
        /// </summary>
        private void Events_OnSaveEdits()
        {
            _selectedFlOnSave = _application.GetHighwaysToolsSharedExt().FeatureLayer;
        }

        /// <summary>
        /// Cleanup comes first and the workspace is captured before PopulateCombobox, because
        /// GetNetworkLayers filters on it. The saved layer is cleared only after populating, so a
        /// layer remembered before can still be reselected once.
        /// </summary>
        private void Events_OnStartEditing()
        {
            Utils.UtilsCleanup.CleanUp(_application, true, true, true, false);
            _editWorkSpace = _editor.EditWorkspace;
            PopulateCombobox();
            WireAvEvents(true);
            _selectedFlOnSave = null;
        }

        /// <summary>
        /// The list and dictionary are emptied before the view events are unwired and the extension
        /// is cleaned up.
        /// </summary>
        private void Events_OnStopEditing(bool save)
        {
            _editWorkSpace = null;
            _comboHook.Clear();
            _comboBoxDictionary = null;
            WireAvEvents(false);
            Utils.UtilsCleanup.CleanUp(_application, true, true, true, false);
        }

        /// <summary>
        /// Outside an edit session _editWorkSpace is null and no layers would match, so
        /// repopulating is skipped.
        /// </summary>
        private void AvEvent_ContentsChanged()
        {
            if (_editor != null && _editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateEditing)
            {
                PopulateCombobox();
            }
        }

        /// <summary>
        /// If the removed layer was the current one, the extension's reference is cleared first so
        /// PopulateCombobox does not try to match it; the list is rebuilt either way.
        /// </summary>
        private void AvEvent_ItemDeleted(object item)
        {
            var layer = item as IFeatureLayer;
            if (layer != null)
            {
                var fl = _application.GetHighwaysToolsSharedExt().FeatureLayer;
                if (fl != null)
                {
                    if (fl == layer) //is current
                    {
                        _application.GetHighwaysToolsSharedExt().FeatureLayer = null; //set back to null
                    }
                }
            }
            PopulateCombobox(); 
        }

        /// <summary>
        /// After repopulating, an added network layer is auto-selected only when nothing is already
        /// selected.
        /// </summary>
        private void AvEvent_ItemAdded(object item)
        {
            PopulateCombobox();
            if (_comboHook.Selected == -1)
            {
                var functionMatch = item as IFeatureLayer;
                if (functionMatch != null)
                {
                    // If no entry matches, FirstOrDefault yields a default pair with key 0 and a
                    // null layer. The null check below keeps index 0 from being selected by
                    // mistake.
                    var obj = _comboBoxDictionary.FirstOrDefault(x => x.Value == functionMatch);
                    var fl = obj.Value;
                    if (fl != null)
                    {
                        var key = obj.Key;
                        {
                            _comboHook.Select(key);
                            OnSelChange(key);
                        }
                    }
                }
            }
        }

        private void ActivityFormShown(object sender, ActivityFormVisibilityChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            _activityFormShowing = e.IsFormVisible;
        }

        #endregion

        #region helpers

        /// <summary>
        /// The layer to keep is read before OnSelChange(-1), which clears the extension's
        /// FeatureLayer. The dictionary and hook are then rebuilt from scratch. If no listed layer
        /// matches the remembered one, nothing is selected and the extension stays reset.
        /// </summary>
        private void PopulateCombobox()
        {
            var fl = _application.GetHighwaysToolsSharedExt().FeatureLayer;
            if (fl == null && _selectedFlOnSave != null)
            {
                fl = _selectedFlOnSave; //so popuplating drop down after save still shows last selected layer
            }
            OnSelChange(-1); //reset
            int? sel = null;
            _comboHook.Clear();
            try
            {
                _comboBoxDictionary = new System.Collections.Generic.Dictionary<int, IFeatureLayer>();
                var fLs = GetNetworkLayers(_application, _editWorkSpace);
                if (_comboHook != null)
                {
                    foreach (var kvp in fLs)
                    {
                        // When several listed layers match, the last one added wins.
                        var isSelected = CheckIfSelectedFl(kvp, fl);
                        var key = AddItemToCombobox(kvp);
                        if (isSelected)
                        {
                            sel = key;
                        }
                    }
                }

                if (sel != null)
                {
                    _comboHook.Select((int)sel);
                    OnSelChange((int)sel);
                }
            }
            catch (Exception error)
            {
                MsgHelper.ShowExceptionMessage(error, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Error);
            }
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        private static bool CheckIfSelectedFl(System.Collections.Generic.KeyValuePair<IFeatureLayer, string> kvp, IFeatureLayer selectedFl)
        {
            // Matching uses the case-sensitive layer name plus the dataset name of the feature
            // class, not object identity. A re-added layer with the same names is still
            // recognised.
            if (selectedFl != null)
            {
                var fl = kvp.Key; //fl from list of network fls
                if (string.Compare(fl.Name, selectedFl.Name, false) == 0)
                {
                    if (((ESRI.ArcGIS.Geodatabase.IDataset)fl.FeatureClass).Name == ((ESRI.ArcGIS.Geodatabase.IDataset)selectedFl.FeatureClass).Name)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The hook's index is both the returned cookie and the dictionary key. If adding fails,
        /// for example on a duplicate index, an error message is shown and int.MinValue is
        /// returned.
        /// </summary>
        internal int AddItemToCombobox(System.Collections.Generic.KeyValuePair<IFeatureLayer, string> kvp)
        {
            var cookie = int.MinValue;

            try
            {
                var index = _comboHook.Add(kvp.Value);
                _comboBoxDictionary.Add(index, kvp.Key);

                cookie = index;
            }
            catch (Exception e)
            {
                MsgHelper.ShowExceptionMessage(e, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Error);
            }

            return cookie;
        }

        /// <summary>
        /// Display text is the layer name alone when it equals the network name, ignoring case,
        /// otherwise "layer (network)". For example, "Routes" on network "Routes" shows "Routes",
        /// while "MyRoutes" shows "MyRoutes (Routes)".
        /// </summary>
        private static System.Collections.Generic.Dictionary<IFeatureLayer, string> GetNetworkLayers(IApplication application,
            ESRI.ArcGIS.Geodatabase.IWorkspace editWorkspace)
        {
            var dict = new System.Collections.Generic.Dictionary<IFeatureLayer, string>();

            try
            {
                // Keeps layers from the advanced LRS extension that are visible, have a feature
                // class, are of network entity type and whose dataset workspace is the same object
                // as the edit workspace.
                var lrsFLs =
                    application.GetAdvancedLrsExtension().MxDocumentEventsHandler.LrsLayers
                        .Where(obj => 
                        obj.FeatureLayer.Visible && 
                        obj.FeatureLayer.FeatureClass != null && 
                        obj.EntityType == LrsEntityType.Network &&
                        ((ESRI.ArcGIS.Geodatabase.IDataset)obj.FeatureLayer.FeatureClass).Workspace == editWorkspace)
                        .ToList();

                foreach (var lrsFl in lrsFLs)
                {
                    if (lrsFl.FeatureLayer.Name.Equals(lrsFl.Network.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        dict.Add(lrsFl.FeatureLayer, lrsFl.FeatureLayer.Name);
                    }
                    else
                    {
                        dict.Add(lrsFl.FeatureLayer, lrsFl.FeatureLayer.Name + " (" + lrsFl.Network.Name + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHelper.ShowExceptionMessage(ex, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Error);
            }

            return dict;
        }

        /// <summary>
        /// Puts the shared extension back to its no-network state: no layer or feature class, zero
        /// tolerance and the default width of 8. Listeners are notified with null.
        /// </summary>
        private static void SetLrsExtensionObjectsToNull(IApplication application)
        {
            var config = application.GetHighwaysToolsSharedExt();
            if (config != null)
            {
                config.FeatureLayer = null;
                config.PersistedNetworkFeatureClass = null;
                config.MxdSearchTolerance = 0;
                var raHExtension = config as HighwayDataManagementExtension;
                raHExtension.OnNetworkSelectionChanged(null);
                config.MaxSymWidth = 8d;
            }
        }

        /// <summary>
        /// The layer, feature class and search tolerance are already set when
        /// OnNetworkSelectionChanged runs; MaxSymWidth is assigned only after the notification.
        /// </summary>
        private void SetExtensionProperties(ESRI.ArcGIS.Geodatabase.IFeatureClass mRouteEventSource, double searchTolerance,
            // ReSharper disable once SuggestBaseTypeForParameter
            IFeatureLayer featureLayer, double maxSymWidth)
        {
            _application.GetHighwaysToolsSharedExt().FeatureLayer = featureLayer;
            _application.GetHighwaysToolsSharedExt().PersistedNetworkFeatureClass = featureLayer.FeatureClass;
            _application.GetHighwaysToolsSharedExt().MxdSearchTolerance = searchTolerance;
            var raHExtension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            raHExtension.OnNetworkSelectionChanged(new NetworkSelectionChangedEventArgs(mRouteEventSource));
            _application.GetHighwaysToolsSharedExt().MaxSymWidth = maxSymWidth;
        }

        #endregion
    }
}
