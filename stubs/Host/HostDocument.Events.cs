// Stand-in for the host application (not the real program): the document's events and its
// context menu bar for table cells (the table window's shortcut menu; commands added to it are
// the application's).
using ESRI.ArcGIS.ArcMapUI;

namespace Host
{
    public partial class HostDocument : IDocumentEvents_Event
    {
        public readonly HostCommandBar TableContextMenuCell;

        public event IDocumentEvents_NewDocumentEventHandler NewDocument;
        public event IDocumentEvents_OpenDocumentEventHandler OpenDocument;
        public event IDocumentEvents_CloseDocumentEventHandler CloseDocument;
        public event IDocumentEvents_ActiveViewChangedEventHandler ActiveViewChanged;
        public event IDocumentEvents_MapsChangedEventHandler MapsChanged;
        public event IDocumentEvents_BeforeCloseDocumentEventHandler BeforeCloseDocument;

        /// <summary>As the host does once the extensions have started: the (new, empty) document is there.</summary>
        public void OnNewDocument()
        {
            NewDocument?.Invoke();
        }
    }
}
