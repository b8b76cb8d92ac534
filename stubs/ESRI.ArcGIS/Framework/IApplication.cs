// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface IApplication
    {
        IDocument Document { get; }
        int hWnd { get; }
        string Caption { get; set; }
        IStatusBar StatusBar { get; }
        ESRI.ArcGIS.esriSystem.IExtension FindExtensionByCLSID(ESRI.ArcGIS.esriSystem.UID extensionCLSID);
        ESRI.ArcGIS.esriSystem.IExtension FindExtensionByName(string extensionName);
        ICommandItem CurrentTool { get; set; }
    }
}
