using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.RoadsAndHighways.UI.Extension
{
    /// <summary>
    /// The Roads and Highways extension as the host sees it. It restates IExtension and
    /// IExtensionConfig so that the extension's own Name, Startup, Shutdown and State (with its
    /// licence check) answer the host's calls, not those of the base extension.
    /// </summary>
    public interface IRoadsAndHighwaysExtension : IExtension, IExtensionConfig
    {
    }
}
