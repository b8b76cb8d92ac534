/*
 * Roads and Highways ArcGIS extension built on the shared advanced LRS extension, tying its
 * enabled state to an extension license. COM registration hooks write the class's CLSID key into
 * the ArcMap and ArcCatalog extension categories so those applications can load it. Setting State
 * to enabled requests the license and throws a COMException if the license is refused or the
 * extension is unavailable; setting it to disabled returns the license. Shutdown runs the base
 * shutdown and then also returns the license.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.Extension
{
    /// <summary>
    /// This class implements IExtension to create an extension in ArcGIS.
    /// </summary>
    [ComVisible(true)]
    [Guid("890e68af-008f-4f4d-83b1-985961a971c0")]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.RoadsAndHighwaysExtension")]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class RoadsAndHighwaysExtension : AdvancedLrsExtension, IRoadsAndHighwaysExtension
    {
        #region Initializations
        /// <summary>
        /// License manager for the extension.
        /// </summary>
        private static readonly LicenseInitializer LicenseManager = new LicenseInitializer((esriLicenseExtensionCode)67);

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region COM Registration Function(s)
        /// <summary>
        /// Called by COM registration of the assembly, for example through regasm, to add this type
        /// to the ArcGIS component categories.
        /// </summary>
        [ComRegisterFunction()]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // Doubled braces emit literal braces, so for this class's Guid attribute the key reads
            // HKEY_CLASSES_ROOT\CLSID\{890e68af-008f-4f4d-83b1-985961a971c0}.
            var regKey = String.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            MxExtension.Register(regKey);
            GxExtensions.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            var regKey = String.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            MxExtension.Unregister(regKey);
            GxExtensions.Unregister(regKey);
        }
        #endregion
        /// <summary>
        /// Finalizer path of the dispose pattern: passing false tells Dispose that it is running
        /// from the finalizer.
        /// </summary>
        ~RoadsAndHighwaysExtension()
        {
            Dispose(false);
        }

        #region overridden Class Methods

        public string Name
        {
            get { return "Roads and Highways"; }
        }

        public void Shutdown()
        {
            base.Shutdown();

            Logger.Debug("Returning license for " + Name + " extension...");
            // The license is returned after the base shutdown, so it is released when the
            // application closes the extension.
            LicenseManager.ReturnExtensionLicense();
        }

        public void Startup(ref object initializationData)
        {
            base.Startup(ref initializationData);
        }

        //enable or disable
        private esriExtensionState _enableState;
        public esriExtensionState State
        {
            get { return _enableState; }

            set
            {
                // Skips repeated requests: setting Enabled while already Enabled does not ask for
                // a second license. The unset default state never short-circuits, so the first
                // assignment always goes through the switch.
                if (_enableState != default(esriExtensionState) && value == _enableState) return;

                switch (value)
                {
                    case esriExtensionState.esriESEnabled:
                        // An extension marked unavailable cannot be enabled; the throw leaves the
                        // state unchanged.
                        if (_enableState == esriExtensionState.esriESUnavailable)
                        {
                            throw new COMException(Resources.CannotEnableExtension);
                        }

                        if (LicenseManager.GetExtensionLicense())
                        {
                            Logger.Debug("License to " + Name + " extension is acquired");
                        }
                        else
                        {
                            Logger.Error("License for " + Name + " extension is unavailable.");
                            // The state stays as it was, so a later enable attempt asks for the
                            // license again.
                            throw new COMException(string.Format(Resources.LicenseNotAvailable, Name));
                        }

                        _enableState = esriExtensionState.esriESEnabled;

                        break;

                    // An unset state is handled like Disabled: the license is returned and the
                    // state becomes Disabled. Values that match neither case, such as Unavailable,
                    // leave the state untouched.
                    case default(esriExtensionState):
                    case esriExtensionState.esriESDisabled:
                        Logger.Debug("Returning license for " + Name + " extension...");
                        LicenseManager.ReturnExtensionLicense();
                        _enableState = esriExtensionState.esriESDisabled;
                        break;
                }
            }
        }

        public string Description
        {
            get { return PublicConstants.ExtensionDescription; }
        }

        public string ProductName
        {
            get { return "Roads and Highways"; }
        }

#endregion
    }
}
