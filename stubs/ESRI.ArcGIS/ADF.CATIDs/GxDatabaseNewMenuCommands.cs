// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "GxDatabaseNewMenuCommands" component category.</summary>
    public static class GxDatabaseNewMenuCommands
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("GxDatabaseNewMenuCommands", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("GxDatabaseNewMenuCommands", regKey);
        }
    }
}
