// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPEnvironment
    {
        string Name { get; set; }
        IGPValue Value { get; set; }
    }
}
