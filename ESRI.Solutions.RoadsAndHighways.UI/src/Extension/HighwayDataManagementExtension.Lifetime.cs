using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;

namespace ESRI.Solutions.RoadsAndHighways.UI.Extension
{
    public sealed partial class HighwayDataManagementExtension
    {
        private bool _disposed;

        /// <summary>
        /// The shared object of the Roads and Highways extension, made once per application. It
        /// starts with empty edit lists, no selected centerline and the saved editing options,
        /// creates the two edit listeners, refreshes the attribute tables on undo and redo, and follows the focus map
        /// of every new or opened document to redraw the selected centerlines.
        /// </summary>
        internal HighwayDataManagementExtension(ref IApplication application)
        {
            _application = application;
            _editor = application.GetEditor();

            EditOperations = new List<RouteEditActivityInfo>();
            EditLogs = new List<EditLog>();
            ProcessedEditOperations = new Dictionary<int, List<RouteEditActivityInfo>>();
            ProcessedEditLogs = new Dictionary<int, List<EditLog>>();
            _centerlinesSelected = new List<Centerline>();
            // The editing option that EditingOptionsCmd saves is read back for the new session.
            KeepCenterlinesSelected = RegistryHelper.GetRegistryKey(CommonConstants.KeepCenterlinesSelectedRegistryKey,
                CommonConstants.KeepCenterlinesSelectedRegistrySubkey) == 1;

            CalibrationPointEditListener = new CalibrationPointEditListener(_editor, application, this);
            // Made while an edit session already runs, it follows that session at once.
            if (_editor != null && _editor.EditState != esriEditState.esriStateNotEditing)
                CalibrationPointEditListener.Start();
            CenterlineEditListener = new CenterlineEditListener(_editor, application, this);

            _editEvents = _editor as IEditEvents_Event;
            if (_editEvents != null)
            {
                _editEvents.OnUndo += Events_OnUndoRedo;
                _editEvents.OnRedo += Events_OnUndoRedo;
                _editEvents.OnStartEditing += OnStartEditing;
                _editEvents.OnStopEditing += OnStopEditing;
            }

            _documentEvents = application.Document as IDocumentEvents_Event;
            if (_documentEvents != null)
            {
                _documentEvents.NewDocument += DocumentChanged;
                _documentEvents.OpenDocument += DocumentChanged;
            }

            DocumentChanged();
        }

        /// <summary>
        /// Each edit session gets a calibration point listener of its own: it reads the LRSs of the
        /// edit workspace and follows the version being edited until editing stops.
        /// </summary>
        private void OnStartEditing()
        {
            CalibrationPointEditListener = new CalibrationPointEditListener(_editor, _application, this);
            CalibrationPointEditListener.Start();
        }

        private void OnStopEditing(bool save)
        {
            CalibrationPointEditListener.Stop();
        }

        /// <summary>
        /// Listens to the view refreshes of the document's focus map only, dropping the map
        /// listened to before.
        /// </summary>
        private void WireUpAvEvents(IMxDocument mxDocument)
        {
            UnwireAvEvents();
            _avEvent = mxDocument.FocusMap as IActiveViewEvents_Event;
            if (_avEvent != null)
                _avEvent.ViewRefreshed += AvEvents_ViewRefreshed;
        }

        private void UnwireAvEvents()
        {
            if (_avEvent != null)
                _avEvent.ViewRefreshed -= AvEvents_ViewRefreshed;
            _avEvent = null;
        }

        /// <summary>
        /// Only the first call acts. The event handlers are removed only on Dispose(), not from
        /// the finalizer, when the event sources may already be gone.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;

            if (!disposing)
                return;

            UnwireAvEvents();

            if (_editEvents != null)
            {
                _editEvents.OnUndo -= Events_OnUndoRedo;
                _editEvents.OnRedo -= Events_OnUndoRedo;
                _editEvents.OnStartEditing -= OnStartEditing;
                _editEvents.OnStopEditing -= OnStopEditing;
                _editEvents = null;
            }

            CalibrationPointEditListener.Stop();
            CenterlineEditListener.Stop();

            if (_documentEvents != null)
            {
                _documentEvents.NewDocument -= DocumentChanged;
                _documentEvents.OpenDocument -= DocumentChanged;
                _documentEvents = null;
            }
        }
    }
}
