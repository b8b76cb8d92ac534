// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.CatalogUI
{
    /// <summary>
    /// The host's catalog browse dialog, plainly: a modal window that lists the datasets of the
    /// workspaces open in the process (those of the in-memory workspace factory) which the chosen
    /// filter lets be chosen, and answers with the one picked; Cancel answers false. Saving is not
    /// offered: DoModalSave answers as if the user pressed Cancel.
    /// </summary>
    public class GxDialogClass : IGxDialog, IGxObjectFilterCollection
    {
        private readonly List<IGxObjectFilter> _filters = new List<IGxObjectFilter>();
        private object _startingLocation;

        public bool AllowMultiSelect { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string ButtonCaption { get; set; }
        public IGxObject FinalLocation { get; private set; }
        public IGxObjectFilter ObjectFilter { get; set; }

        /// <summary>Shows the dialog: a filter list, the datasets it accepts, the open button and Cancel.</summary>
        public bool DoModalOpen(int parentWindow, out IEnumGxObject selection)
        {
            selection = null;
            using (var form = new Form { Name = "GxDialog", Text = Title ?? "Browse", Width = 500, Height = 400, StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var filters = new ComboBox { Name = "cboFilter", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
                var list = new ListBox { Name = "lstObjects", Dock = DockStyle.Fill, IntegralHeight = false,
                    SelectionMode = AllowMultiSelect ? SelectionMode.MultiExtended : SelectionMode.One };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                var cancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
                var open = new Button { Name = "btnOpen", Text = ButtonCaption ?? "Open", DialogResult = DialogResult.OK, Enabled = false };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(open);
                form.Controls.Add(list);
                form.Controls.Add(filters);
                form.Controls.Add(buttons);
                form.AcceptButton = open;
                form.CancelButton = cancel;

                foreach (var filter in _filters)
                    filters.Items.Add(filter);
                if (ObjectFilter != null && !_filters.Contains(ObjectFilter))
                    filters.Items.Insert(0, ObjectFilter);
                filters.SelectedIndexChanged += (s, e) =>
                {
                    ObjectFilter = (IGxObjectFilter)filters.SelectedItem;
                    list.Items.Clear();
                    foreach (var item in Datasets())
                    {
                        var result = esriDoubleClickResult.esriDCRDefault;
                        // Here the list is filled by what CanChooseObject accepts, and the result
                        // it sets is ignored. The host dialog shows what CanDisplayObject accepts
                        // and lets the user open containers. In this stub, CanDisplayObject is
                        // never called and only datasets are listed.
                        if (ObjectFilter == null || ObjectFilter.CanChooseObject(item, ref result))
                            list.Items.Add(item);
                    }
                };
                list.SelectedIndexChanged += (s, e) => open.Enabled = list.SelectedItems.Count > 0;
                list.DoubleClick += (s, e) => { if (list.SelectedItems.Count > 0) form.DialogResult = DialogResult.OK; };
                if (filters.Items.Count > 0)
                    filters.SelectedItem = ObjectFilter ?? filters.Items[0];
                else
                    list.Items.AddRange(Datasets().ToArray());

                if (form.ShowDialog(Control.FromHandle(new IntPtr(parentWindow))) != DialogResult.OK || list.SelectedItems.Count == 0)
                    return false;
                var picked = new GxObjectArrayClass();
                foreach (IGxObject item in list.SelectedItems)
                    picked.Insert(-1, item);
                // FinalLocation is the workspace entry of the first picked item. In the host
                // dialog, it is the catalog location the user was browsing when the dialog closed.
                FinalLocation = picked.Item(0).Parent;
                selection = picked;
                return true;
            }
        }

        public bool DoModalSave(int parentWindow)
        {
            return false;
        }

        public void set_StartingLocation(object location)
        {
            // The location is only stored, and DoModalOpen never reads it. The host dialog opens
            // at this location, but here the list always holds every dataset of the open in-memory
            // workspaces.
            _startingLocation = location;
        }

        public void AddFilter(IGxObjectFilter filter, bool defaultFilter)
        {
            if (defaultFilter)
            {
                _filters.Insert(0, filter);
                ObjectFilter = filter;
            }
            else
            {
                _filters.Add(filter);
                if (ObjectFilter == null)
                    ObjectFilter = filter;
            }
        }

        public void RemoveAllFilters()
        {
            _filters.Clear();
            ObjectFilter = null;
        }

        /// <summary>The tables and feature classes of the open workspaces, each named as the catalog names it.</summary>
        private static List<IGxObject> Datasets()
        {
            var items = new List<IGxObject>();
            foreach (var workspace in InMemoryWorkspaceFactoryClass.Opened())
            {
                var location = new Item(null, ((IDataset)workspace).FullName, workspace.PathName, workspace.PathName);
                var workspaceName = (IWorkspaceName)location.InternalObjectName;
                var datasets = ((IWorkspace)workspace).get_Datasets(esriDatasetType.esriDTAny);
                IDataset dataset;
                while ((dataset = datasets.Next()) != null)
                {
                    var featureClass = dataset as IFeatureClass;
                    IName name = featureClass == null ? dataset.FullName
                        : new FeatureClassNameClass { Name = dataset.Name, WorkspaceName = workspaceName, ShapeType = featureClass.ShapeType };
                    items.Add(new Item(location, name, dataset.Name, System.IO.Path.Combine(workspace.PathName, dataset.Name)));
                }
            }
            return items;
        }

        /// <summary>A workspace or dataset as the dialog lists it (shown by its full name).</summary>
        private class Item : IGxObject
        {
            public Item(IGxObject parent, IName name, string baseName, string fullName)
            {
                Parent = parent;
                InternalObjectName = name;
                Name = BaseName = baseName;
                FullName = fullName;
            }

            public string BaseName { get; private set; }
            public string Category { get { return InternalObjectName is IFeatureClassName ? "Feature Class" : InternalObjectName is IWorkspaceName ? "Database" : "Table"; } }
            public UID ClassID { get { return null; } }
            public string FullName { get; private set; }
            public IName InternalObjectName { get; private set; }
            public bool IsValid { get { return true; } }
            public string Name { get; private set; }
            public IGxObject Parent { get; private set; }
            public void Attach(IGxObject parent, IGxCatalog catalog) { Parent = parent; }
            public void Detach() { Parent = null; }
            public void Refresh() { }
            public override string ToString() { return FullName; }
        }
    }
}
