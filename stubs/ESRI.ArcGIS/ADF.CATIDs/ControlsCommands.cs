// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "ControlsCommands" component category.</summary>
    public static class ControlsCommands
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("ControlsCommands", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("ControlsCommands", regKey);
        }
    }
}
