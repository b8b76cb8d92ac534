// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPFunctionFactory
    {
        ESRI.ArcGIS.esriSystem.UID CLSID { get; }
        string Name { get; }
        string Alias { get; }
        IGPFunction GetFunction(string Name);
        ESRI.ArcGIS.Geodatabase.IGPName GetFunctionName(string Name);
        ESRI.ArcGIS.Geodatabase.IEnumGPName GetFunctionNames();
        IEnumGPEnvironment GetFunctionEnvironments();
    }
}
