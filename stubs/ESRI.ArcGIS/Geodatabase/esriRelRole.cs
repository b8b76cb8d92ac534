// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriRelRole
    {
        esriRelRoleAny = 1,
        esriRelRoleOrigin = 2,
        esriRelRoleDestination = 3
    }
}
