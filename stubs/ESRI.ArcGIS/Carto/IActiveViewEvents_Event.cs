// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public delegate void IActiveViewEvents_ItemAddedEventHandler(object Item);
    public delegate void IActiveViewEvents_ItemDeletedEventHandler(object Item);
    public delegate void IActiveViewEvents_ContentsChangedEventHandler();
    public delegate void IActiveViewEvents_SelectionChangedEventHandler();
    public delegate void IActiveViewEvents_ViewRefreshedEventHandler(IActiveView view, esriViewDrawPhase phase, object data, ESRI.ArcGIS.Geometry.IEnvelope envelope);

    /// <summary>
    /// The host's interface also raises AfterDraw, FocusMapChanged and other events, which this
    /// stub leaves out.
    /// </summary>
    public interface IActiveViewEvents_Event
    {
        event IActiveViewEvents_ItemAddedEventHandler ItemAdded;
        event IActiveViewEvents_ItemDeletedEventHandler ItemDeleted;
        event IActiveViewEvents_ContentsChangedEventHandler ContentsChanged;
        event IActiveViewEvents_SelectionChangedEventHandler SelectionChanged;
        event IActiveViewEvents_ViewRefreshedEventHandler ViewRefreshed;
    }
}
