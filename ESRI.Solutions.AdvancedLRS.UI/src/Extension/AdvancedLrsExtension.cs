using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Extension
{
    /// <summary>
    /// The extension the host loads. On startup it keeps the application and starts the document
    /// and editor event handlers (LRS layer index, feature-changed handling, listeners); on
    /// shutdown it ends them and disposes the shared object. Enabling it takes the extension
    /// licence; without one the extension cannot be enabled.
    /// </summary>
    public abstract class AdvancedLrsExtension : IExtension, IExtensionConfig, IAdvancedLrsExtension, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Licence of the linear referencing extension, taken when the extension is enabled and
        /// returned when it is disabled or shut down.
        /// </summary>
        private static readonly LicenseInitializer LicenseManager = new LicenseInitializer(esriLicenseExtensionCode.esriLicenseExtensionCodeLocationReferencing);

        private IApplication _application;
        private MxDocumentEventsHandler _mxDocumentEventsHandler;
        private MxEditorEventsHandler _mxEditorEventsHandler;
        private esriExtensionState _enableState;
        private bool _disposed;

        #region IAdvancedLrsExtension

        /// <summary>
        /// Disposed with the extension.
        /// </summary>
        public IDisposable SharedObject { get; set; }

        public MxDocumentEventsHandler MxDocumentEventsHandler
        {
            get { return _mxDocumentEventsHandler; }
        }

        public IApplication Application
        {
            get { return _application; }
        }

        #endregion

        #region IExtension

        public virtual string Name
        {
            get { return "Advanced LRS"; }
        }

        /// <summary>
        /// The host passes its application; the event handlers are started for it. Any other
        /// initialization data leaves the extension idle.
        /// </summary>
        public virtual void Startup(ref object initializationData)
        {
            _application = initializationData as IApplication;
            if (_application == null)
                return;

            _mxDocumentEventsHandler = MxDocumentEventsHandler.Create(_application);

            var editEvents = _application.GetEditor() as IEditEvents_Event;
            if (editEvents != null)
                _mxEditorEventsHandler = new MxEditorEventsHandler(_application, this, editEvents);
        }

        public virtual void Shutdown()
        {
            ReleaseHandlers();
            LicenseManager.ReturnExtensionLicense();
            _application = null;
        }

        #endregion

        #region IExtensionConfig

        public virtual string Description
        {
            get { return Name; }
        }

        public virtual string ProductName
        {
            get { return Name; }
        }

        /// <summary>
        /// Enabled only once the extension licence is checked out; otherwise setting Enabled throws
        /// and the state stays as it was. Disabling returns the licence.
        /// </summary>
        public virtual esriExtensionState State
        {
            get { return _enableState; }
            set
            {
                if (_enableState != default(esriExtensionState) && value == _enableState)
                    return;

                switch (value)
                {
                    case esriExtensionState.esriESEnabled:
                        if (_enableState == esriExtensionState.esriESUnavailable)
                            throw new System.Runtime.InteropServices.COMException(Resources.CannotEnableExtension);

                        if (!LicenseManager.GetExtensionLicense())
                        {
                            Logger.Error("License for " + Name + " extension is unavailable.");
                            throw new System.Runtime.InteropServices.COMException(string.Format(Resources.LicenseNotAvailable, Name));
                        }

                        _enableState = esriExtensionState.esriESEnabled;
                        break;

                    case default(esriExtensionState):
                    case esriExtensionState.esriESDisabled:
                        LicenseManager.ReturnExtensionLicense();
                        _enableState = esriExtensionState.esriESDisabled;
                        break;
                }
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ends the event handlers and disposes the shared object; only the first call acts.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;

            if (disposing)
                ReleaseHandlers();
        }

        #endregion

        private void ReleaseHandlers()
        {
            if (_mxEditorEventsHandler != null)
            {
                _mxEditorEventsHandler.Dispose();
                _mxEditorEventsHandler = null;
            }

            if (_mxDocumentEventsHandler != null)
            {
                _mxDocumentEventsHandler.Dispose();
                _mxDocumentEventsHandler = null;
            }

            if (SharedObject != null)
            {
                SharedObject.Dispose();
                SharedObject = null;
            }
        }
    }
}
