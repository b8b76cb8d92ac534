// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspaceName
    {
        string WorkspaceFactoryProgID { get; set; }
        ESRI.ArcGIS.esriSystem.IPropertySet ConnectionProperties { get; set; }
        esriWorkspaceType Type { get; }
        IWorkspaceFactory WorkspaceFactory { get; }
        string BrowseName { get; set; }
        string Category { get; }
        string PathName { get; set; }
    }
}
