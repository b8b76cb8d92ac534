// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IAoInitialize
    {
        esriLicenseProductCode InitializedProduct();
        bool IsExtensionCheckedOut(esriLicenseExtensionCode extensionCode);
        esriLicenseStatus IsExtensionCodeAvailable(esriLicenseProductCode productCode, esriLicenseExtensionCode extensionCode);
        esriLicenseStatus CheckOutExtension(esriLicenseExtensionCode extensionCode);
        esriLicenseStatus CheckInExtension(esriLicenseExtensionCode extensionCode);
    }
}
