using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    public sealed partial class AdvLRSNetLayers
    {
        /// <summary>
        /// Takes the application's editor and follows its start, stop and save of edits, and
        /// follows the activity form of the shared extension so the combo box is disabled while
        /// that form is open (Dispose stops following it).
        /// </summary>
        private void SetupEditorAndEvents()
        {
            _editor = _application.GetEditor();

            _editEvents = _editor as ESRI.ArcGIS.Editor.IEditEvents_Event;
            if (_editEvents != null)
            {
                _editEvents.OnStartEditing += Events_OnStartEditing;
                _editEvents.OnStopEditing += Events_OnStopEditing;
            }

            _editEvents2 = _editor as ESRI.ArcGIS.Editor.IEditEvents2_Event;
            if (_editEvents2 != null)
            {
                _editEvents2.OnSaveEdits += Events_OnSaveEdits;
            }

            var raHExtension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            if (raHExtension != null)
            {
                raHExtension.ActivityFormVisibilityChanged += ActivityFormShown;
            }
        }

        /// <summary>
        /// With wire true, follows the layers added to, removed from and changed in the focus map
        /// of the document, so the combo box lists the current network layers; with false, stops.
        /// </summary>
        private void WireAvEvents(bool wire)
        {
            if (_avEvent != null)
            {
                _avEvent.ContentsChanged -= AvEvent_ContentsChanged;
                _avEvent.ItemAdded -= AvEvent_ItemAdded;
                _avEvent.ItemDeleted -= AvEvent_ItemDeleted;
                _avEvent = null;
            }

            if (!wire)
            {
                return;
            }

            var document = _application.Document as IMxDocument;
            _avEvent = document == null ? null : document.FocusMap as IActiveViewEvents_Event;
            if (_avEvent != null)
            {
                _avEvent.ContentsChanged += AvEvent_ContentsChanged;
                _avEvent.ItemAdded += AvEvent_ItemAdded;
                _avEvent.ItemDeleted += AvEvent_ItemDeleted;
            }
        }
    }
}
