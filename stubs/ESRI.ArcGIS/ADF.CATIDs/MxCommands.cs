// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "MxCommands" component category.</summary>
    public static class MxCommands
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("MxCommands", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("MxCommands", regKey);
        }
    }
}
