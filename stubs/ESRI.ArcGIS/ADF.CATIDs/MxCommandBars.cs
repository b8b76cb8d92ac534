// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "MxCommandBars" component category.</summary>
    public static class MxCommandBars
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("MxCommandBars", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("MxCommandBars", regKey);
        }
    }
}
