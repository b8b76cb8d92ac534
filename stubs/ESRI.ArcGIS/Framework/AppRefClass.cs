// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    /// <summary>
    /// The running host application. No host runs here, so it has no document.
    /// </summary>
    public class AppRefClass : IApplication
    {
        public IDocument Document { get { return null; } }
        public int hWnd { get { return 0; } }
        public string Caption { get; set; }
        public IStatusBar StatusBar { get { return null; } }
        public ESRI.ArcGIS.esriSystem.IExtension FindExtensionByCLSID(ESRI.ArcGIS.esriSystem.UID extensionCLSID) { return null; }
        public ESRI.ArcGIS.esriSystem.IExtension FindExtensionByName(string extensionName) { return null; }
        public ICommandItem CurrentTool { get; set; }
    }
}
