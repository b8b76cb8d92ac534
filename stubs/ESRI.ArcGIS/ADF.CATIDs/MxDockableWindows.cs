// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "MxDockableWindows" component category.</summary>
    public static class MxDockableWindows
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("MxDockableWindows", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("MxDockableWindows", regKey);
        }
    }
}
