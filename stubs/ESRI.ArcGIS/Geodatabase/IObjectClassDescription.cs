// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IObjectClassDescription
    {
        ESRI.ArcGIS.esriSystem.UID InstanceCLSID { get; }
        ESRI.ArcGIS.esriSystem.UID ClassExtensionCLSID { get; }
        IFields RequiredFields { get; }
    }
}
