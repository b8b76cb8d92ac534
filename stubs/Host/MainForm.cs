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
    public class MainForm : Form
    {
        private readonly HostApplication _app;
        private readonly ToolStrip _toolbar = new ToolStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
        private readonly TextBox _log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 220 };
        private readonly Panel _map = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        private readonly Timer _timer = new Timer { Interval = 500 };

        public MainForm(HostApplication app, List<IMenuDef> menus, int closeAfterSeconds)
        {
            _app = app;
            Text = app.Caption;
            Size = new Size(1000, 600);
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);
            Controls.Add(_map);
            Controls.Add(_log);
            Controls.Add(_toolbar);
            Controls.Add(statusStrip);
            app.WindowHandle = () => IsHandleCreated ? Handle.ToInt32() : 0;
            app.Changed += RefreshStates;

            foreach (var item in app.Commands)
            {
                var command = item.Command;
                var button = new ToolStripButton(Program.Safe(() => command.Caption)) { ToolTipText = Program.Safe(() => command.Tooltip), Tag = item };
                button.Click += (s, e) => RunCommand(item);
                _toolbar.Items.Add(button);
            }
            foreach (var menu in menus)
                _toolbar.Items.Add(MenuButton(menu));

            _map.MouseDown += (s, e) => WithTool(t => t.OnMouseDown(Button(e), Shift(), e.X, e.Y));
            _map.MouseMove += (s, e) => WithTool(t => t.OnMouseMove(Button(e), Shift(), e.X, e.Y));
            _map.MouseUp += (s, e) => WithTool(t => t.OnMouseUp(Button(e), Shift(), e.X, e.Y));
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
                    entry.Enabled = item != null;
                    if (item != null) entry.Click += (s, e) => RunCommand(item);
                }
            }
            catch (Exception ex) { Log("menu " + menu.GetType().FullName + ": " + ex.Message); }
            return button;
        }

        /// <summary>A tool becomes the current tool; a command runs.</summary>
        private void RunCommand(ICommandItem item)
        {
            try
            {
                if (item.Command is ITool) _app.CurrentTool = item;
                else item.Command.OnClick();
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
            foreach (ToolStripItem button in _toolbar.Items)
            {
                var item = button.Tag as ICommandItem;
                if (item == null) continue;
                button.Enabled = Program.Safe(() => item.Command.Enabled) == "True";
                ((ToolStripButton)button).Checked = item == _app.CurrentTool || Program.Safe(() => item.Command.Checked) == "True";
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
