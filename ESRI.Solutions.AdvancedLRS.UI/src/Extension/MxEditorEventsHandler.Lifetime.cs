/*
 * Connects the handler to the editor's start-editing, stop-editing and feature-change events in
 * its constructor and detaches them on release. Release happens once: a managed release
 * unsubscribes, clears the event source, then calls the stop-editing handler directly.
 */
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.UI.Extension
{
    /// <summary>
    /// Creation, event wiring and release of the editor events handler.
    /// </summary>
    public sealed partial class MxEditorEventsHandler
    {
        private bool _disposed;

        /// <summary>
        /// Listens to the editor's start, stop and feature change events.
        /// </summary>
        public MxEditorEventsHandler(IApplication application, IAdvancedLrsExtension advancedLrsExtension, IEditEvents_Event editEvents)
        {
            _application = application;
            _advancedLrsExtension = advancedLrsExtension;
            _editEvents = editEvents;

            // With null edit events nothing is subscribed, and Dispose skips the unsubscribe step.
            if (_editEvents != null)
            {
                _editEvents.OnStartEditing += OnStartEditing;
                _editEvents.OnStopEditing += OnStopEditing;
                _editEvents.OnChangeFeature += FeatureChanged;
            }
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;

            // A non-managed call only marks the handler disposed and leaves the events alone.
            if (!disposing)
                return;

            if (_editEvents != null)
            {
                _editEvents.OnStartEditing -= OnStartEditing;
                _editEvents.OnStopEditing -= OnStopEditing;
                _editEvents.OnChangeFeature -= FeatureChanged;
                _editEvents = null;
            }

            // Runs after unsubscribing, so this direct call is the stop handler's last invocation
            // from here.
            OnStopEditing(false);
        }
    }
}
