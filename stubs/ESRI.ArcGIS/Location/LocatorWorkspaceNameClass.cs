// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Location
{
    /// <summary>
    /// The name of a locator workspace: a path and a name string, kept as given.
    /// </summary>
    public class LocatorWorkspaceNameClass : ILocatorWorkspaceName
    {
        public string Path { get; set; }
        public string NameString { get; set; }
    }
}
