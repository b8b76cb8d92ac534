// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public enum esriLicenseExtensionCode
    {
        esriLicenseExtensionCodeLocation = 1,
        esriLicenseExtensionCodeLocationReferencing = 2,
        esriLicenseExtensionCodeDataInteroperabilitySupport = 3,
        esriLicenseExtensionCode3DAnalyst = 4
    }
}
