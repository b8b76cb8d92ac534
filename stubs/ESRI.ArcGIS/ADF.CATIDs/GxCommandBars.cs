// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "GxCommandBars" component category.</summary>
    public static class GxCommandBars
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("GxCommandBars", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("GxCommandBars", regKey);
        }
    }
}
