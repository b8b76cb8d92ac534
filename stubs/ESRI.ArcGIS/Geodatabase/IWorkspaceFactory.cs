// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspaceFactory
    {
        ESRI.ArcGIS.esriSystem.UID GetClassID();
        IWorkspace Open(ESRI.ArcGIS.esriSystem.IPropertySet ConnectionProperties, int hWnd);
        IWorkspaceName Create(string parentDirectory, string Name, ESRI.ArcGIS.esriSystem.IPropertySet ConnectionProperties, int hWnd);
        bool IsWorkspace(string fileName);
        IWorkspace OpenFromFile(string fileName, int hWnd);
    }
}
