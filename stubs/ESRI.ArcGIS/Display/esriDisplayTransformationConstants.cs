// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public static class esriDisplayTransformationConstants
    {
        public const int esriTransformPosition = (int)esriDisplayTransformationEnum.esriTransformPosition;
        public const int esriTransformSize = (int)esriDisplayTransformationEnum.esriTransformSize;
        public const int esriTransformToMap = (int)esriDisplayTransformationEnum.esriTransformToMap;
        public const int esriTransformToDevice = (int)esriDisplayTransformationEnum.esriTransformToDevice;
    }
}
