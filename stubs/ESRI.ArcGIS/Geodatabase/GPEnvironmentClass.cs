// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>One geoprocessing environment setting: a name (e.g. "scratchWorkspace") and its value.</summary>
    public class GPEnvironmentClass : IGPEnvironment
    {
        public string Name { get; set; }
        public IGPValue Value { get; set; }
    }
}
