// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ILocatorName
    {
        string Category { get; set; }
        string Description { get; set; }
        ILocatorWorkspaceName LocatorWorkspaceName { get; set; }
        string Name { get; set; }
        bool Style { get; set; }
    }
}
