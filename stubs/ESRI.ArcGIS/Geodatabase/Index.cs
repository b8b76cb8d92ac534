// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>The creatable index (callers write new Index()).</summary>
    public class Index : IndexClass
    {
    }
}
