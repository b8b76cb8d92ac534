// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS
{
    /// <summary>Describes an installed runtime of the host.</summary>
    public class RuntimeInfo
    {
        public string Version { get; set; }
        public string Path { get; set; }
        public ProductCode Product { get; set; }
    }
}
