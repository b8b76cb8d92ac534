// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPName
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        string Category { get; set; }
        string Description { get; set; }
        ESRI.ArcGIS.Geoprocessing.IGPFunctionFactory Factory { get; set; }
    }
}
