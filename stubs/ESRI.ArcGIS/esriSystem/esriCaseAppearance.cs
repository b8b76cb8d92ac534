// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public enum esriCaseAppearance
    {
        esriCaseAppearanceUnchanged = 0,
        esriCaseAppearanceUpper = 1,
        esriCaseAppearanceLower = 2,
        esriCaseAppearanceTitle = 3
    }
}
