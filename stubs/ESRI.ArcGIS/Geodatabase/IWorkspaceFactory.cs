// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspaceFactory
    {
        bool IsWorkspace(string fileName);
        IWorkspace OpenFromFile(string fileName, int hWnd);
    }
}
