// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "GxCommands" component category.</summary>
    public static class GxCommands
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("GxCommands", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("GxCommands", regKey);
        }
    }
}
