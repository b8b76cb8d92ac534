// Stand-in for the host application (not the real program): the application as dockable window
// manager, and what it keeps for the main window: the registered toolbars and dockable windows,
// and the hooks of the combo boxes.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;

namespace Host
{
    public partial class HostApplication : IDockableWindowManager
    {
        public readonly List<IToolBarDef> ToolBars = new List<IToolBarDef>();
        public readonly List<HostDockableWindow> DockableWindows = new List<HostDockableWindow>();
        public readonly List<HostComboBoxHook> ComboBoxes = new List<HostComboBoxHook>();
        /// <summary>A dockable window was shown or hidden (the main window shows it as a panel).</summary>
        public event Action<HostDockableWindow> DockableWindowChanged;

        /// <summary>A registered dockable window by its class id or ProgID (null when there is none).</summary>
        public IDockableWindow GetDockableWindow(UID id)
        {
            var key = Convert.ToString(id?.Value);
            return DockableWindows.Find(w => string.Equals(w.Definition.GetType().GUID.ToString("B"), key, StringComparison.OrdinalIgnoreCase)
                || Plugins.ProgId(w.Definition.GetType()) == key);
        }

        /// <summary>Creates each registered dockable window, as the host does at start, and hands it the application.</summary>
        public void CreateDockableWindows(Action<string> log)
        {
            foreach (var type in Plugins.Registered("MxDockableWindows"))
            {
                var definition = Plugins.Create(type, log) as IDockableWindowDef;
                if (definition == null) continue;
                try
                {
                    definition.OnCreate(this);
                    DockableWindows.Add(new HostDockableWindow(this, definition));
                }
                catch (Exception ex) { log("dockable window " + type.FullName + " failed in OnCreate: " + ex.Message); }
            }
        }

        internal void OnDockableWindowChanged(HostDockableWindow window)
        {
            DockableWindowChanged?.Invoke(window);
            Changed?.Invoke();
        }

        /// <summary>Creates the command of a toolbar or menu item by its ProgID or class id when the application has none yet.</summary>
        public ICommandItem FindOrCreate(string id, Action<string> log)
        {
            var item = Find(id);
            if (item != null) return item;
            var type = Plugins.Types.Find(t => t.IsClass && !t.IsAbstract && typeof(ICommand).IsAssignableFrom(t)
                && (Plugins.ProgId(t) == id || string.Equals(t.GUID.ToString("B"), id, StringComparison.OrdinalIgnoreCase)));
            var command = type == null ? null : Plugins.Create(type, log) as ICommand;
            if (command == null) return null;
            try
            {
                command.OnCreate(command is IComboBox ? new HostComboBoxHook(this, (IComboBox)command) : (object)this);
                item = command as ICommandItem ?? new CommandItem(command);
                Commands.Add(item);
                return item;
            }
            catch (Exception ex) { log("command " + type.FullName + " failed in OnCreate: " + ex.Message); return null; }
        }
    }

    /// <summary>A toolbar's items in order: the ProgID or class id of each and whether it begins a group.</summary>
    public static class ToolBarItems
    {
        public static List<KeyValuePair<string, bool>> Of(IToolBarDef toolBar)
        {
            var items = new List<KeyValuePair<string, bool>>();
            for (int i = 0; i < toolBar.ItemCount; i++)
            {
                var def = new ItemDef();
                toolBar.GetItemInfo(i, def);
                items.Add(new KeyValuePair<string, bool>(def.ID, def.Group));
            }
            return items;
        }

        private class ItemDef : IItemDef
        {
            public string ID { get; set; }
            public bool Group { get; set; }
            public int SubType { get; set; }
        }
    }

    /// <summary>A registered dockable window: its definition, shown or hidden.</summary>
    public class HostDockableWindow : IDockableWindow
    {
        private readonly HostApplication _app;
        private bool _visible;

        public HostDockableWindow(HostApplication app, IDockableWindowDef definition)
        {
            _app = app;
            Definition = definition;
            Caption = definition.Caption;
        }

        public IDockableWindowDef Definition { get; private set; }
        public string Caption { get; set; }
        public string Name { get { return Definition.Name; } }
        public object UserData { get { return Definition.UserData; } }
        public bool IsVisible() { return _visible; }

        public void Show(bool show)
        {
            _visible = show;
            _app.OnDockableWindowChanged(this);
        }

        /// <summary>Hide hides it; any other place shows it (the stand-in has one place for windows).</summary>
        public void Dock(esriDockFlags dockFlags)
        {
            Show(dockFlags != esriDockFlags.esriDockHide);
        }
    }

    /// <summary>What a combo box is handed: the application and the list it shows, each item with its cookie.</summary>
    public class HostComboBoxHook : IComboBoxHook
    {
        private int _nextCookie;

        public HostComboBoxHook(HostApplication app, IComboBox comboBox)
        {
            Hook = app;
            ComboBox = comboBox;
            Selected = -1;
            app.ComboBoxes.Add(this);
        }

        public readonly IComboBox ComboBox;
        public readonly List<KeyValuePair<int, string>> Items = new List<KeyValuePair<int, string>>();
        /// <summary>The list or the selection changed (the main window shows it).</summary>
        public event Action Changed;

        public object Hook { get; private set; }
        public int Selected { get; private set; }

        public int Add(string item)
        {
            Items.Add(new KeyValuePair<int, string>(_nextCookie, item));
            Changed?.Invoke();
            return _nextCookie++;
        }

        public void Select(int cookie)
        {
            Selected = cookie;
            Changed?.Invoke();
        }

        public void Clear()
        {
            Items.Clear();
            Selected = -1;
            Changed?.Invoke();
        }

        /// <summary>As the host does when the user picks an item: it is selected and the combo box is told.</summary>
        public void Pick(int cookie)
        {
            Select(cookie);
            ComboBox.OnSelChange(cookie);
        }
    }
}
