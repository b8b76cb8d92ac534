// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Editor
{

    public interface IEditor
    {
        IWorkspace EditWorkspace { get; }
        esriEditState EditState { get; }
        void StartOperation();
        void StopOperation(string menuText);
        void AbortOperation();
        ESRI.ArcGIS.Display.IScreenDisplay Display { get; }
        int SelectionCount { get; }
        ESRI.ArcGIS.Geodatabase.IEnumFeature EditSelection { get; }
        void InvertAgent(ESRI.ArcGIS.Geometry.IPoint location, int hdc);
    }
}
