// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "GxDatabaseExtensions" component category.</summary>
    public static class GxDatabaseExtensions
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("GxDatabaseExtensions", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("GxDatabaseExtensions", regKey);
        }
    }
}
