// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "MxExtension" component category.</summary>
    public static class MxExtension
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("MxExtension", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("MxExtension", regKey);
        }
    }
}
