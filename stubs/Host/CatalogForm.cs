// Stand-in for the host application (not the real program): the catalog window. A toolbar holds a
// button for each catalog command and a drop-down for each catalog menu; the tree shows the
// geodatabase and what the catalog extensions find in it (its selection is the application's
// SelectedObject; a right click shows the object's context menu; a label edited renames the
// object); a log shows what the host did.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;

namespace Host
{
    public class CatalogForm : Form
    {
        private readonly CatalogApplication _app;
        private readonly List<IMenuDef> _menus;
        private readonly ToolStrip _toolbar = new ToolStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
        private readonly TreeView _tree = new TreeView { Name = "tree", Dock = DockStyle.Fill, HideSelection = false, LabelEdit = true };
        private readonly TextBox _log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 160 };
        private readonly Timer _timer = new Timer { Interval = 500 };

        public CatalogForm(CatalogApplication app, List<IMenuDef> menus, int closeAfterSeconds)
        {
            _app = app;
            _menus = menus;
            Text = app.Caption;
            Size = new Size(900, 600);
            Controls.Add(_tree);
            Controls.Add(_log);
            Controls.Add(_toolbar);
            app.WindowHandle = () => IsHandleCreated ? Handle.ToInt32() : 0;

            foreach (var item in app.Commands)
            {
                var command = item.Command;
                var button = new ToolStripButton(Program.Safe(() => command.Caption)) { ToolTipText = Program.Safe(() => command.Tooltip), Tag = item };
                button.Click += (s, e) => RunCommand(item);
                _toolbar.Items.Add(button);
            }
            foreach (var menu in menus)
            {
                var button = new ToolStripDropDownButton(Program.Safe(() => menu.Caption));
                button.DropDownItems.AddRange(MenuItems(menu));
                button.DropDownOpening += (s, e) => { button.DropDownItems.Clear(); button.DropDownItems.AddRange(MenuItems(menu)); };
                _toolbar.Items.Add(button);
            }

            _tree.AfterSelect += (s, e) => { if (e.Node.Tag != _app.SelectedObject) _app.SetLocation((IGxObject)e.Node.Tag, null); };
            _tree.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) ShowContextMenu(e.Node, e.Location); };
            _tree.BeforeLabelEdit += (s, e) => e.CancelEdit = Program.Safe(() => (e.Node.Tag as IGxObjectEdit)?.CanRename()) != "True";
            _tree.AfterLabelEdit += (s, e) => Rename(e);
            app.EditLabel = obj => Nodes(_tree.Nodes).FirstOrDefault(n => n.Tag == obj)?.BeginEdit();
            app.SelectionChanged += obj => { _tree.SelectedNode = Nodes(_tree.Nodes).FirstOrDefault(n => n.Tag == obj); RefreshStates(); };
            app.ObjectsChanged += obj => FillTree();
            FillTree();

            Program.Lines.ForEach(Log);
            Log(app.Extensions.Count + " extensions started, " + app.DatabaseExtensions.Count + " database extensions, "
                + app.Commands.Count + " commands, " + menus.Count + " menus");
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

        /// <summary>The whole tree again, from the geodatabase down, with the selection kept.</summary>
        private void FillTree()
        {
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            _tree.Nodes.Add(Node(_app.Root));
            _tree.ExpandAll();
            _tree.EndUpdate();
            var selected = _app.SelectedObject;
            _tree.SelectedNode = Nodes(_tree.Nodes).FirstOrDefault(n => n.Tag == selected)
                ?? Nodes(_tree.Nodes).FirstOrDefault(n => selected != null && ((IGxObject)n.Tag).FullName == Program.Safe(() => selected.FullName));
        }

        private TreeNode Node(IGxObject obj)
        {
            var node = new TreeNode(Program.Safe(() => obj.Name)) { Tag = obj };
            try
            {
                foreach (var child in CatalogApplication.Children(obj))
                    node.Nodes.Add(Node(child));
            }
            catch (Exception ex) { Log(obj.GetType().Name + ": " + ex.Message); }
            return node;
        }

        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (var child in Nodes(node.Nodes))
                    yield return child;
            }
        }

        /// <summary>The object's context menu (IGxObjectUI.ContextMenu), as the catalog shows it on a right click.</summary>
        private void ShowContextMenu(TreeNode node, Point location)
        {
            _tree.SelectedNode = node;
            var menu = ContextMenuOf(node.Tag as IGxObject);
            if (menu == null) return;
            var strip = new ContextMenuStrip();
            strip.Items.AddRange(MenuItems(menu));
            strip.Show(_tree, location);
        }

        /// <summary>The registered menu whose class id the object names as its context menu.</summary>
        public IMenuDef ContextMenuOf(IGxObject obj)
        {
            return MenuOf(Program.Safe(() => (obj as IGxObjectUI)?.ContextMenu?.Value));
        }

        private IMenuDef MenuOf(string classId)
        {
            Guid id;
            return Guid.TryParse(classId, out id) ? _menus.FirstOrDefault(m => m.GetType().GUID == id) : null;
        }

        /// <summary>The New menu: the items of the menu that the selected object names as its new menu (greyed when it names none that is here).</summary>
        private ToolStripMenuItem NewMenu()
        {
            var selected = _app.SelectedObject as IGxObjectUI;
            var menu = MenuOf(Program.Safe(() => selected?.NewMenu?.Value));
            var entry = new ToolStripMenuItem("New") { Enabled = menu != null };
            if (menu != null) entry.DropDownItems.AddRange(MenuItems(menu));
            return entry;
        }

        /// <summary>A label edited in the tree renames its object; the node keeps the label when the object took it.</summary>
        private void Rename(NodeLabelEditEventArgs e)
        {
            var obj = (IGxObject)e.Node.Tag;
            if (e.Label == null) return;
            try { ((IGxObjectEdit)obj).Rename(e.Label); }
            catch (Exception ex) { Log(obj.GetType().Name + ": " + ex.Message); }
            e.CancelEdit = Program.Safe(() => obj.Name) != e.Label;
        }

        /// <summary>The menu's items: each a catalog command (greyed while not Enabled, "(not here)" when the host has none of that id), the New menu a submenu.</summary>
        public ToolStripItem[] MenuItems(IMenuDef menu)
        {
            var items = new List<ToolStripItem>();
            try
            {
                for (int i = 0; i < menu.ItemCount; i++)
                {
                    var def = new ItemDef();
                    menu.GetItemInfo(i, def);
                    if (def.Group) items.Add(new ToolStripSeparator());
                    if (string.Equals(def.ID, "esriCatalogUI.FileNewMenu", StringComparison.OrdinalIgnoreCase)) { items.Add(NewMenu()); continue; }
                    var item = _app.Find(def.ID);
                    var entry = new ToolStripMenuItem(item != null ? Program.Safe(() => item.Command.Caption) : def.ID + " (not here)") { Tag = item };
                    entry.Enabled = item != null && Program.Safe(() => item.Command.Enabled) == "True";
                    if (item != null) entry.Click += (s, e) => RunCommand(item);
                    items.Add(entry);
                }
            }
            catch (Exception ex) { Log("menu " + menu.GetType().FullName + ": " + ex.Message); }
            return items.ToArray();
        }

        private void RunCommand(ICommandItem item)
        {
            try { item.Command.OnClick(); }
            catch (Exception ex) { Log(item.Command.GetType().Name + ": " + ex.Message); }
        }

        /// <summary>As the host does while idle: each button shows its command's Enabled state.</summary>
        private void RefreshStates()
        {
            foreach (ToolStripItem button in _toolbar.Items)
            {
                var item = button.Tag as ICommandItem;
                if (item != null) button.Enabled = Program.Safe(() => item.Command.Enabled) == "True";
                var dropDown = button as ToolStripDropDownButton;
                if (dropDown == null) continue;
                foreach (ToolStripItem entry in dropDown.DropDownItems)
                {
                    var entryItem = entry.Tag as ICommandItem;
                    if (entryItem != null) entry.Enabled = Program.Safe(() => entryItem.Command.Enabled) == "True";
                }
            }
        }

        private void Log(string line)
        {
            _log.AppendText(line + Environment.NewLine);
        }

        private class ItemDef : IItemDef
        {
            public string ID { get; set; }
            public bool Group { get; set; }
            public int SubType { get; set; }
        }
    }
}
