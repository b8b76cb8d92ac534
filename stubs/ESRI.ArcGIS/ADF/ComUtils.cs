// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF
{
    /// <summary>
    /// The host's COM helper functions (none called so far).
    /// </summary>
    public static class ComUtils
    {
    }
}
