// Stand-in for the host application (not the real program): its main window. A toolbar holds a
// button for each command and tool and a drop-down for each menu; the map area below passes the
// mouse to the current tool; a log shows what the host did.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;

namespace Host
{
    /// <summary>
    /// Builds a window from the host application's registered items: one toolbar strip per toolbar
    /// definition, plus a main strip with a button for each command that is not a combo box, a
    /// drop-down per menu and an Editor drop-down. Clicking an item goes through RunCommand, which
    /// makes a tool the current tool before calling OnClick. Mouse events over the map panel go to
    /// the current tool through WithTool, with the left, right and middle buttons coded 1, 2 and 4,
    /// and Shift, Ctrl and Alt coded 1, 2 and 4. A 500 ms timer and the application's Changed event
    /// both call RefreshStates, which copies each command's Enabled and Checked state onto the
    /// items whose Tag holds it. Exceptions thrown by plug-in code while building menus, on clicks,
    /// mouse events, editing and combo picks are caught and written to the log box.
    /// </summary>
    public class MainForm : Form
    {
        private readonly HostApplication _app;
        private readonly ToolStrip _toolbar = new ToolStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
        private readonly TextBox _log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 220 };
        private readonly Panel _map = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        private readonly Panel _windows = new Panel { Dock = DockStyle.Right, Width = 320, Visible = false };
        private readonly List<ToolStrip> _toolbars = new List<ToolStrip>();
        private readonly Timer _timer = new Timer { Interval = 500 };

        public MainForm(HostApplication app, List<IMenuDef> menus, int closeAfterSeconds)
        {
            _app = app;
            Text = app.Caption;
            Size = new Size(1000, 600);
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);
            Controls.Add(_map);
            Controls.Add(_windows);
            Controls.Add(_log);
            foreach (var toolBar in app.ToolBars)
                Controls.Add(ToolBar(toolBar));
            Controls.Add(_toolbar);
            _toolbars.Add(_toolbar);
            Controls.Add(statusStrip);
            app.WindowHandle = () => IsHandleCreated ? Handle.ToInt32() : 0;
            app.Changed += RefreshStates;
            var display = ((HostMap)((ESRI.ArcGIS.ArcMapUI.IMxDocument)app.Document).FocusMap).Display;
            display.DeviceSize = () => _map.ClientSize;
            display.WindowHandle = () => _map.IsHandleCreated ? _map.Handle.ToInt32() : 0;
            app.DockableWindowChanged += ShowWindow;
            app.DockableWindows.FindAll(w => w.IsVisible()).ForEach(ShowWindow);

            foreach (var item in app.Commands)
            {
                var command = item.Command;
                if (command is IComboBox) continue;
                var button = new ToolStripButton(Program.Safe(() => command.Caption)) { ToolTipText = Program.Safe(() => command.Tooltip), Tag = item };
                button.Click += (s, e) => RunCommand(item);
                _toolbar.Items.Add(button);
            }
            foreach (var menu in menus)
                _toolbar.Items.Add(MenuButton(menu));
            _toolbar.Items.Add(EditorButton());

            _map.MouseDown += (s, e) => WithTool(t => t.OnMouseDown(Button(e), Shift(), e.X, e.Y));
            _map.MouseMove += (s, e) => WithTool(t => t.OnMouseMove(Button(e), Shift(), e.X, e.Y));
            _map.MouseUp += (s, e) => WithTool(t => t.OnMouseUp(Button(e), Shift(), e.X, e.Y));
            // The bool that OnContextMenu returns is ignored here, and no context menu of the
            // host's own is ever shown; ArcMap shows its default context menu when the tool
            // returns false.
            _map.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) WithTool(t => t.OnContextMenu(e.X, e.Y)); };
            _map.DoubleClick += (s, e) => WithTool(t => t.OnDblClick());

            Program.Lines.ForEach(Log);
            Log(app.Extensions.Count + " extensions started, " + app.Commands.Count + " commands and tools, " + menus.Count + " menus");
            _timer.Tick += (s, e) => RefreshStates();
            _timer.Start();
            if (closeAfterSeconds > 0)
            {
                var close = new Timer { Interval = closeAfterSeconds * 1000 };
                close.Tick += (s, e) => Close();
                close.Start();
            }
            RefreshStates();
        }

        /// <summary>A toolbar's items in order: a button per command or tool, a drop-down list per combo box.</summary>
        private ToolStrip ToolBar(IToolBarDef toolBar)
        {
            var strip = new ToolStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
            strip.Items.Add(new ToolStripLabel(Program.Safe(() => toolBar.Caption) + ":"));
            foreach (var entry in ToolBarItems.Of(toolBar))
            {
                if (entry.Value) strip.Items.Add(new ToolStripSeparator());
                var item = _app.Find(entry.Key);
                var hook = item == null ? null : _app.ComboBoxes.Find(h => h.ComboBox == item.Command);
                if (hook != null) { strip.Items.Add(ComboBox(hook)); continue; }
                var button = new ToolStripButton(item != null ? Program.Safe(() => item.Command.Caption) : entry.Key + " (not here)") { Tag = item, Enabled = item != null };
                if (item != null) button.Click += (s, e) => RunCommand(item);
                strip.Items.Add(button);
            }
            _toolbars.Add(strip);
            return strip;
        }

        /// <summary>A combo box shows its hook's items; picking one tells the combo box.</summary>
        private ToolStripComboBox ComboBox(HostComboBoxHook hook)
        {
            var box = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, ToolTipText = Program.Safe(() => hook.ComboBox.HintText), Tag = hook };
            bool filling = false;
            Action fill = () =>
            {
                filling = true;
                box.Items.Clear();
                foreach (var pair in hook.Items) box.Items.Add(pair.Value);
                box.SelectedIndex = hook.Items.FindIndex(p => p.Key == hook.Selected);
                filling = false;
            };
            hook.Changed += fill;
            fill();
            box.SelectedIndexChanged += (s, e) =>
            {
                if (filling || box.SelectedIndex < 0) return;
                try { hook.Pick(hook.Items[box.SelectedIndex].Key); }
                catch (Exception ex) { Log(hook.ComboBox.GetType().Name + ": " + ex.Message); }
            };
            return box;
        }

        /// <summary>The editor: start editing the workspace of the map's first feature layer, stop with or without saving.</summary>
        private ToolStripDropDownButton EditorButton()
        {
            var button = new ToolStripDropDownButton("Editor");
            button.DropDownItems.Add("Start Editing", null, (s, e) => Try(() =>
            {
                var map = ((ESRI.ArcGIS.ArcMapUI.IMxDocument)_app.Document).FocusMap;
                for (int i = 0; i < map.LayerCount; i++)
                {
                    var featureClass = (map.get_Layer(i) as ESRI.ArcGIS.Carto.IFeatureLayer)?.FeatureClass as ESRI.ArcGIS.Geodatabase.IDataset;
                    if (featureClass != null) { _app.Editor.StartEditing(featureClass.Workspace); return; }
                }
                Log("Editor: no feature layer in the map");
            }));
            button.DropDownItems.Add("Stop Editing (save)", null, (s, e) => Try(() => _app.Editor.StopEditing(true)));
            button.DropDownItems.Add("Stop Editing (discard)", null, (s, e) => Try(() => _app.Editor.StopEditing(false)));
            return button;
        }

        private void Try(Action action)
        {
            try { action(); }
            catch (Exception ex) { Log("Editor: " + ex.Message); }
        }

        /// <summary>A dockable window shown is a panel at the right of the map; hidden, the panel goes.</summary>
        private void ShowWindow(HostDockableWindow window)
        {
            var control = window.UserData as Control ?? window.Definition as Control;
            if (control == null) return;
            if (window.IsVisible())
            {
                if (control.Parent != _windows) { control.Dock = DockStyle.Fill; _windows.Controls.Add(control); }
                control.BringToFront();
            }
            else _windows.Controls.Remove(control);
            _windows.Visible = _windows.Controls.Count > 0;
        }

        private ToolStripDropDownButton MenuButton(IMenuDef menu)
        {
            var button = new ToolStripDropDownButton(Program.Safe(() => menu.Caption));
            try
            {
                for (int i = 0; i < menu.ItemCount; i++)
                {
                    var def = new ItemDef();
                    menu.GetItemInfo(i, def);
                    if (def.Group) button.DropDownItems.Add(new ToolStripSeparator());
                    var item = _app.Find(def.ID);
                    var entry = button.DropDownItems.Add(item != null ? Program.Safe(() => item.Command.Caption) : def.ID + " (not here)");
                    entry.Enabled = item != null && Program.Safe(() => item.Command.Enabled) == "True";
                    entry.Tag = item;
                    if (item != null) entry.Click += (s, e) => RunCommand(item);
                }
            }
            catch (Exception ex) { Log("menu " + menu.GetType().FullName + ": " + ex.Message); }
            // As the host does when a menu opens: each item shows its command's Enabled state.
            button.DropDownOpening += (s, e) =>
            {
                foreach (ToolStripItem entry in button.DropDownItems)
                {
                    var item = entry.Tag as ICommandItem;
                    if (item != null) entry.Enabled = Program.Safe(() => item.Command.Enabled) == "True";
                }
            };
            return button;
        }

        /// <summary>A tool becomes the current tool; each is clicked.</summary>
        private void RunCommand(ICommandItem item)
        {
            try
            {
                if (item.Command is ITool) _app.CurrentTool = item;
                item.Command.OnClick();
            }
            catch (Exception ex) { Log(item.Command.GetType().Name + ": " + ex.Message); }
        }

        private void WithTool(Action<ITool> action)
        {
            var tool = _app.CurrentTool?.Command as ITool;
            if (tool == null) return;
            try { action(tool); }
            catch (Exception ex) { Log(tool.GetType().Name + ": " + ex.Message); }
        }

        /// <summary>As the host does while idle: each button shows its command's Enabled and Checked state.</summary>
        private void RefreshStates()
        {
            foreach (var toolbar in _toolbars)
            foreach (ToolStripItem button in toolbar.Items)
            {
                var item = button.Tag as ICommandItem;
                if (item == null) continue;
                button.Enabled = Program.Safe(() => item.Command.Enabled) == "True";
                ((ToolStripButton)button).Checked = item == _app.CurrentTool || Program.Safe(() => item.Command.Checked) == "True";
            }
            foreach (var toolbar in _toolbars)
            foreach (ToolStripItem box in toolbar.Items)
            {
                var hook = box.Tag as HostComboBoxHook;
                if (hook != null) box.Enabled = Program.Safe(() => ((ICommand)hook.ComboBox).Enabled) == "True";
            }
            _status.Text = _app.get_Message(0);
        }

        private void Log(string line)
        {
            _log.AppendText(line + Environment.NewLine);
        }

        private static int Button(MouseEventArgs e)
        {
            return e.Button == MouseButtons.Left ? 1 : e.Button == MouseButtons.Right ? 2 : e.Button == MouseButtons.Middle ? 4 : 0;
        }

        private static int Shift()
        {
            var keys = ModifierKeys;
            return ((keys & Keys.Shift) != 0 ? 1 : 0) | ((keys & Keys.Control) != 0 ? 2 : 0) | ((keys & Keys.Alt) != 0 ? 4 : 0);
        }

        private class ItemDef : IItemDef
        {
            public string ID { get; set; }
            public bool Group { get; set; }
            public int SubType { get; set; }
        }
    }
}
