// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// Licence initialisation of the host. The stand-in never holds a licence: it always refuses.
    /// </summary>
    public class AoInitializeClass : IAoInitialize
    {
        /// <summary>
        /// No product is ever initialised, so asking for it fails as it does before initialisation.
        /// </summary>
        public esriLicenseProductCode InitializedProduct()
        {
            throw new System.Runtime.InteropServices.COMException("No product is initialized: the licence is refused.");
        }

        /// <summary>
        /// No extension is ever checked out.
        /// </summary>
        public bool IsExtensionCheckedOut(esriLicenseExtensionCode extensionCode)
        {
            return false;
        }

        /// <summary>
        /// No extension is available.
        /// </summary>
        public esriLicenseStatus IsExtensionCodeAvailable(esriLicenseProductCode productCode, esriLicenseExtensionCode extensionCode)
        {
            return esriLicenseStatus.esriLicenseUnavailable;
        }

        /// <summary>
        /// A checkout always fails.
        /// </summary>
        public esriLicenseStatus CheckOutExtension(esriLicenseExtensionCode extensionCode)
        {
            return esriLicenseStatus.esriLicenseUnavailable;
        }

        /// <summary>
        /// Nothing is held, so nothing is checked in.
        /// </summary>
        public esriLicenseStatus CheckInExtension(esriLicenseExtensionCode extensionCode)
        {
            return esriLicenseStatus.esriLicenseNotInitialized;
        }
    }
}
