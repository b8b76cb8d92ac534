// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    [System.Flags]
    public enum esriDisplayTransformationEnum
    {
        esriTransformPosition = 1,
        esriTransformSize = 2,
        esriTransformToMap = 4,
        esriTransformToDevice = 8
    }
}
