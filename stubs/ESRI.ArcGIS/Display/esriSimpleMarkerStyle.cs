// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public enum esriSimpleMarkerStyle
    {
        esriSMSCircle = 0,
        esriSMSSquare = 1,
        esriSMSCross = 2,
        esriSMSX = 3,
        esriSMSDiamond = 4
    }
}
