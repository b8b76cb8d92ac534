// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "GxExtensions" component category.</summary>
    public static class GxExtensions
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("GxExtensions", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("GxExtensions", regKey);
        }
    }
}
