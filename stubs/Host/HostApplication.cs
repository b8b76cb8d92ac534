// Stand-in for the host application (not the real program): the application object that the
// host hands its extensions and commands, with one empty document and map.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;

namespace Host
{
    /// <summary>The map application: its document, status bar, editor and current tool (its extensions and commands: see ApplicationBase).</summary>
    public partial class HostApplication : ApplicationBase, IApplication, IMxApplication, IStatusBar
    {
        private readonly Dictionary<int, string> _messages = new Dictionary<int, string>();
        private ICommandItem _currentTool;

        public HostApplication()
        {
            Document = new HostDocument(this);
            Caption = "Host (stand-in)";
            Editor = new HostEditor();
            object initializationData = this;
            Editor.Startup(ref initializationData);
            Extensions.Add(Editor);
        }

        /// <summary>The host's own editor extension, started before the parts' extensions.</summary>
        public readonly HostEditor Editor;

        public event Action Changed;

        public IDocument Document { get; private set; }
        public IStatusBar StatusBar { get { return this; } }
        public IAppDisplay Display { get { return ((HostMap)((IMxDocument)Document).FocusMap).Display; } }

        /// <summary>A new current tool deactivates the one before it.</summary>
        public ICommandItem CurrentTool
        {
            get { return _currentTool; }
            set
            {
                var old = _currentTool?.Command as ITool;
                if (old != null && value != _currentTool) old.Deactivate();
                _currentTool = value;
                Changed?.Invoke();
            }
        }

        public string get_Message(int pane)
        {
            string text;
            return _messages.TryGetValue(pane, out text) ? text : string.Empty;
        }

        public void set_Message(int pane, string message)
        {
            _messages[pane] = message;
            Changed?.Invoke();
        }

        public IndexedProperty<int, string> Message
        {
            get { return new IndexedProperty<int, string>(get_Message, set_Message); }
        }
    }

    /// <summary>The one document: one empty map, which is also the active view.</summary>
    public partial class HostDocument : IMxDocument, ICommandBars
    {
        private readonly HostApplication _app;
        private readonly HostMap _map = new HostMap();

        public HostDocument(HostApplication app)
        {
            _app = app;
            TableContextMenuCell = new HostCommandBar(app, "esriGeoDatabaseUI.TableContextMenuCell");
            Title = "Untitled";
            SearchTolerance = 1;
        }

        public ICommandBars CommandBars { get { return this; } }
        public string Title { get; set; }
        public IApplication Parent { get { return _app; } }
        public IMap FocusMap { get { return _map; } set { } }
        public IActiveView ActiveView { get { return _map; } set { } }
        public IMaps Maps { get { return _map; } }
        public ILayer SelectedLayer { get { return null; } }
        public object SelectedItem { get { return null; } }
        public object ContextItem { get; set; }
        public double SearchTolerance { get; set; }
        public int SearchTolerancePixels { get; set; } = 3;
        /// <summary>The host keeps no undo history, so there is no operation stack.</summary>
        public IOperationStack OperationStack { get { return null; } }
        public void UpdateContents() { }

        /// <summary>A new, empty command bar; only shortcut menus can be shown (Popup).</summary>
        public ICommandBar Create(string name, esriCmdBarType barType)
        {
            return new HostCommandBar(_app, name);
        }

        public ICommandItem Find(object identifier, bool noRecurse = false, bool noCreate = false)
        {
            var uid = identifier as UID;
            if (Convert.ToString(uid != null ? uid.Value : identifier) == TableContextMenuCell.Name) return TableContextMenuCell;
            return _app.Find(identifier);
        }
    }

    /// <summary>A map that holds the layers added to it and draws nothing; it is its own view and map list.</summary>
    public partial class HostMap : IMap, IActiveView, IMaps
    {
        private readonly List<ILayer> _layers = new List<ILayer>();
        private IEnvelope _extent, _fullExtent;

        public HostMap()
        {
            Display = new HostDisplay(this);
            Name = "Layers";
            MapUnits = esriUnits.esriUnknownUnits;
            _fullExtent = new EnvelopeClass();
            _fullExtent.PutCoords(0, 0, 1000, 1000);
            _extent = new EnvelopeClass();
            _extent.PutCoords(0, 0, 1000, 1000);
        }

        public string Name { get; set; }
        public int LayerCount { get { return _layers.Count; } }
        public ILayer get_Layer(int index) { return _layers[index]; }
        public IndexedProperty<int, ILayer> Layer { get { return new IndexedProperty<int, ILayer>(get_Layer); } }
        public IndexedProperty<UID, bool, IEnumLayer> Layers { get { return new IndexedProperty<UID, bool, IEnumLayer>(get_Layers); } }
        public void AddLayer(ILayer layer) { _layers.Insert(0, layer); OnItemAdded(layer); }
        public void DeleteLayer(ILayer layer) { if (_layers.Remove(layer)) OnItemDeleted(layer); }
        public ISpatialReference SpatialReference { get; set; }
        public esriUnits MapUnits { get; set; }

        /// <summary>All the layers: the stand-in's layers carry no interface ids to filter by.</summary>
        public IEnumLayer get_Layers(UID uid, bool recursive)
        {
            return new LayerEnum(new List<ILayer>(_layers));
        }

        public readonly HostDisplay Display;
        public IScreenDisplay ScreenDisplay { get { return Display; } }
        public IMap FocusMap { get { return this; } set { } }
        /// <summary>The extents are handed out and taken as copies, as the host does.</summary>
        public IEnvelope Extent { get { return Copy(_extent); } set { _extent = Copy(value); } }
        public IEnvelope FullExtent { get { return Copy(_fullExtent); } set { _fullExtent = Copy(value); } }
        private static IEnvelope Copy(IEnvelope envelope) { return envelope == null ? null : (IEnvelope)((IClone)envelope).Clone(); }
        public void Refresh() { }
        public void PartialRefresh(esriViewDrawPhase phase, object data, IEnvelope envelope) { }

        public int Count { get { return 1; } }
        IMap IMaps.this[int index] { get { return get_Item(index); } }
        public IMap get_Item(int index) { if (index != 0) throw new ArgumentOutOfRangeException("index"); return this; }

        private class LayerEnum : IEnumLayer
        {
            private readonly List<ILayer> _list;
            private int _next;
            public LayerEnum(List<ILayer> list) { _list = list; }
            public ILayer Next() { return _next < _list.Count ? _list[_next++] : null; }
            public void Reset() { _next = 0; }
        }
    }

    /// <summary>A command bar made at run time: the application's commands added to it, shown as a shortcut menu.</summary>
    public class HostCommandBar : ICommandBar
    {
        private readonly HostApplication _app;
        private readonly List<ICommandItem> _items = new List<ICommandItem>();

        public HostCommandBar(HostApplication app, string name)
        {
            _app = app;
            Name = name;
            Caption = name;
        }

        public ICommand Command { get { return null; } }
        public string Caption { get; set; }
        public string Name { get; private set; }
        public void Execute() { }
        public void Refresh() { }

        /// <summary>Adds the application's command of that id (nothing if there is none).</summary>
        public ICommandItem Add(object identifier, ref object index)
        {
            var item = _app.Find(identifier);
            if (item != null)
                _items.Add(item);
            return item;
        }

        public ICommandItem Find(object identifier, bool noRecurse = false)
        {
            var item = _app.Find(identifier);
            return item != null && _items.Contains(item) ? item : null;
        }

        /// <summary>Shows the items as a shortcut menu at the screen point (each greyed while its command is not Enabled); a chosen item runs when clicked.</summary>
        public ICommandItem Popup(int x = 0, int y = 0)
        {
            var menu = new System.Windows.Forms.ContextMenuStrip();
            foreach (var item in _items)
            {
                var commandItem = item;
                menu.Items.Add(commandItem.Caption, null, (s, e) => commandItem.Execute()).Enabled = Program.Safe(() => commandItem.Command.Enabled) == "True";
            }
            menu.Show(x, y);
            return null;
        }
    }

    /// <summary>A command as the application holds it (commands that are their own item stand for themselves).</summary>
    public class CommandItem : ICommandItem
    {
        public CommandItem(ICommand command) { Command = command; }
        public ICommand Command { get; private set; }
        private string _caption;
        public string Caption { get { return _caption ?? Command.Caption; } set { _caption = value; } }
        public string Name { get { return Command.Name; } }
        public void Execute() { Command.OnClick(); }
        public void Refresh() { }
    }
}
