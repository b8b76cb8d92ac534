// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ArcMapUI
{
    public delegate void IDocumentEvents_NewDocumentEventHandler();
    public delegate void IDocumentEvents_OpenDocumentEventHandler();
    public delegate void IDocumentEvents_CloseDocumentEventHandler();
    public delegate void IDocumentEvents_ActiveViewChangedEventHandler();
    public delegate void IDocumentEvents_MapsChangedEventHandler();
    public delegate bool IDocumentEvents_BeforeCloseDocumentEventHandler();

    /// <summary>
    /// The host's interface also raises OnContextMenu, but this stub leaves it out, so no handler
    /// can attach to it.
    /// </summary>
    public interface IDocumentEvents_Event
    {
        event IDocumentEvents_NewDocumentEventHandler NewDocument;
        event IDocumentEvents_OpenDocumentEventHandler OpenDocument;
        event IDocumentEvents_CloseDocumentEventHandler CloseDocument;
        event IDocumentEvents_ActiveViewChangedEventHandler ActiveViewChanged;
        event IDocumentEvents_MapsChangedEventHandler MapsChanged;
        event IDocumentEvents_BeforeCloseDocumentEventHandler BeforeCloseDocument;
    }
}
