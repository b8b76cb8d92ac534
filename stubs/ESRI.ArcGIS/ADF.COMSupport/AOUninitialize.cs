// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.COMSupport
{
    /// <summary>
    /// The host's COM shutdown helper (none of its members called so far).
    /// </summary>
    public static class AOUninitialize
    {
    }
}
