// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriDomainType
    {
        esriDTRange = 1,
        esriDTCodedValue = 2,
        esriDTString = 3
    }
}
