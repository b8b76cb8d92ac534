// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    public enum esriCommandStyles
    {
        esriCommandStyleTextOnly = 0,
        esriCommandStyleIconOnly = 1,
        esriCommandStyleIconAndText = 2,
        esriCommandStyleMenuBar = 4
    }
}
