// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public enum esriSRToleranceEnum
    {
        esriSRToleranceOK = 0,
        esriSRToleranceIsNaN = 1,
        esriSRToleranceIsTooSmall = 2,
        esriSRToleranceIsTooLarge = 3
        , esriSRToleranceTooLarge = esriSRToleranceIsTooLarge
    }
}
