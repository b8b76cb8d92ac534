// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessing
{
    public enum esriGPParameterType
    {
        esriGPParameterTypeRequired = 0,
        esriGPParameterTypeOptional = 1,
        esriGPParameterTypeDerived = 2
    }
}
