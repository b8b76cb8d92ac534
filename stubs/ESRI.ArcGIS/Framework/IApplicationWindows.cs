// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface IApplicationWindows
    {
        /// <summary>The open data windows (map inset, overview ... windows).</summary>
        ESRI.ArcGIS.esriSystem.ISet DataWindows { get; }
    }
}
