// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GeoDatabaseUI;
namespace ESRI.ArcGIS.ArcMapUI
{

    /// <summary>
    /// An attribute table window of the host. A window shown from here keeps its settings but
    /// displays nothing; the one shown last (until it is hidden) is the active table window.
    /// </summary>
    public class TableWindowClass : ITableWindow3, IDataWindow2
    {
        private static TableWindowClass _active;
        private bool _visible;

        public IApplication Application { get; set; }
        public ILayer Layer { get; set; }
        public IStandaloneTable StandaloneTable { get; set; }
        public ITable Table { get; set; }
        public ITableControl TableControl { get { return null; } }
        public ISelectionSet SelectionSet { get; set; }
        public bool ShowSelected { get; set; }
        public esriTableSelectionActions TableSelectionAction { get; set; }
        public bool IsVisible { get { return _visible; } }
        public ITableWindow3 ActiveTableWindow { get { return _active; } }
        public void Show(bool show)
        {
            _visible = show;
            if (show) _active = this;
            else if (_active == this) _active = null;
        }
        public void Destroy() { Show(false); }
        public void Refresh() { }
        public object FindViaLayer(ILayer layer) { return null; }
        public void FindOpenTableWindows(out ESRI.ArcGIS.esriSystem.ISet tableWindows)
        {
            tableWindows = new ESRI.ArcGIS.esriSystem.SetClass();
        }
    }
}
