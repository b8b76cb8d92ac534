// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public enum esriProgressAnimationTypes
    {
        esriProgressSpiral = 0,
        esriProgressGlobe = 1,
        esriDownloadFile = 2,
        esriProgressPrint = 3,
        esriProgressRandom = 4,
        esriProgressFinite = 5,
        esriProgressShuffle = 6
    }
}
