// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GeoDatabaseUI;
namespace ESRI.ArcGIS.ArcMapUI
{

    /// <summary>
    /// An attribute table window of the host. A window shown from here keeps its settings but
    /// displays nothing; the one shown last (until it is hidden) is the active table window. Its
    /// table control is on the table's first row.
    /// </summary>
    public class TableWindowClass : ITableWindow3, IDataWindow2
    {
        private static TableWindowClass _active;
        private bool _visible;

        public IApplication Application { get; set; }
        public ILayer Layer { get; set; }
        public IStandaloneTable StandaloneTable { get; set; }
        public ITable Table { get; set; }
        /// <summary>The control of the window's rows; the row it is on is the table's first row, where a window opens.</summary>
        public ITableControl TableControl { get { return new Control(this); } }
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

        private class Control : ITableControl
        {
            private readonly TableWindowClass _window;

            public Control(TableWindowClass window)
            {
                _window = window;
            }

            /// <summary>The current row's object id (with the handle) or its position; -1 when the table has no row.</summary>
            public int GetCurrentRow(bool useHandle)
            {
                IRow row = _window.Table == null ? null : _window.Table.Search(null, false).NextRow();
                return row == null ? -1 : useHandle ? row.OID : 0;
            }

            /// <summary>The window displays nothing, so it has no rows to read again.</summary>
            public void RereadFIDs(ISelectionSet selectionSet) { }
            public void RemoveAndReloadCache() { }
        }
    }
}
