namespace ESRI.Solutions.AdvancedLRS.UI.Extension
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.ArcMapUI;
    using ESRI.ArcGIS.Carto;
    using ESRI.ArcGIS.Framework;
    using ESRI.ArcGIS.Geodatabase;

    /// <summary>
    /// Creation, event wiring and release of the document events handler.
    /// </summary>
    public sealed partial class MxDocumentEventsHandler
    {
        private ESRI.ArcGIS.Geoprocessor.Geoprocessor _geoprocessor;
        private bool _disposed;

        static MxDocumentEventsHandler()
        {
            // The dynamic segmentation warning is shown until the user turns it off for the
            // session.
            ShowDynSegWarningDialog = true;
        }

        /// <summary>
        /// A handler listening to the application's document: a new or opened document, or another
        /// focus map, rebuilds the LRS layer index.
        /// </summary>
        internal static MxDocumentEventsHandler Create(IApplication application)
        {
            var handler = new MxDocumentEventsHandler();
            handler._application = application;
            handler.LrsLayers = new List<LrsFeatureLayer>();

            handler._documentEvents = application.Document as IDocumentEvents_Event;
            if (handler._documentEvents != null)
            {
                handler._documentEvents.NewDocument += handler.DocumentChanged;
                handler._documentEvents.OpenDocument += handler.DocumentChanged;
                handler._documentEvents.ActiveViewChanged += handler.DocumentChanged;
            }

            handler._geoprocessor = new ESRI.ArcGIS.Geoprocessor.Geoprocessor();
            handler._geoprocessor.ToolExecuted += handler.gp_ToolExecuted;

            handler.DocumentChanged();
            return handler;
        }

        /// <summary>
        /// Listens to the focus map of the document for added and removed layers, replaced feature
        /// classes and version changes; the previous map is no longer listened to.
        /// </summary>
        private void WireUpActiveViewEvents(IMxDocument mxDoc)
        {
            UnwireMapEvents();

            _activeViewEvents = mxDoc.FocusMap as IActiveViewEvents_Event;
            if (_activeViewEvents != null)
            {
                _activeViewEvents.ItemAdded += ActiveViewEvents_ItemAdded;
                _activeViewEvents.ItemDeleted += ActiveViewEvents_ItemDeleted;
            }

            _mapEvents = mxDoc.FocusMap as IMapEvents_Event;
            if (_mapEvents != null)
            {
                _mapEvents.FeatureClassChanged += FeatureClassChanged;
                _mapEvents.VersionChanged += VersionChanged;
            }
        }

        private void UnwireMapEvents()
        {
            if (_activeViewEvents != null)
            {
                _activeViewEvents.ItemAdded -= ActiveViewEvents_ItemAdded;
                _activeViewEvents.ItemDeleted -= ActiveViewEvents_ItemDeleted;
                _activeViewEvents = null;
            }

            if (_mapEvents != null)
            {
                _mapEvents.FeatureClassChanged -= FeatureClassChanged;
                _mapEvents.VersionChanged -= VersionChanged;
                _mapEvents = null;
            }
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;

            if (!disposing)
                return;

            UnwireMapEvents();

            if (_documentEvents != null)
            {
                _documentEvents.NewDocument -= DocumentChanged;
                _documentEvents.OpenDocument -= DocumentChanged;
                _documentEvents.ActiveViewChanged -= DocumentChanged;
                _documentEvents = null;
            }

            if (_geoprocessor != null)
            {
                _geoprocessor.ToolExecuted -= gp_ToolExecuted;
                _geoprocessor = null;
            }

            _application = null;
        }
    }
}
