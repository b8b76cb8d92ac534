// Stand-in for the host application (not the real program): the catalog application that the host
// hands the catalog's extensions, commands and menus. It is the application (the manager of its
// started extensions, with no document, map or editor), its catalog (the tree of one geodatabase)
// and the catalog's selection and view.
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Framework;

namespace Host
{
    public class CatalogApplication : ApplicationBase, IApplication, IGxApplication, IGxCatalog, IGxSelection, IGxView
    {
        private IGxObject _selected;

        public CatalogApplication()
        {
            Caption = "Catalog (stand-in)";
        }

        /// <summary>The registered catalog database extensions, opened with this catalog.</summary>
        public readonly List<IGxDatabaseExtension> DatabaseExtensions = new List<IGxDatabaseExtension>();

        /// <summary>The geodatabase at the top of the tree.</summary>
        public CatalogDatabase Root { get; set; }

        /// <summary>Raised when the selection moves; the object is the new selection.</summary>
        public event Action<IGxObject> SelectionChanged;

        /// <summary>Raised when an object tells the catalog that it was added, changed, deleted or refreshed.</summary>
        public event Action<IGxObject> ObjectsChanged;

        /// <summary>Asks the catalog's view for a new label of the object, which renames it (the window edits the label in the tree).</summary>
        public Action<IGxObject> EditLabel = obj => { };

        /// <summary>The catalog has no document and shows no status messages.</summary>
        public IDocument Document { get { return null; } }
        public IStatusBar StatusBar { get { return null; } }
        public ICommandItem CurrentTool { get; set; }

        public IGxCatalog Catalog { get { return this; } }
        public IGxObject SelectedObject { get { return _selected; } }
        public IGxView View { get { return this; } }

        #region IGxCatalog and IGxSelection

        public IGxSelection Selection { get { return this; } }

        /// <summary>The full name of the selected object; setting it selects the object of that full name.</summary>
        string IGxCatalog.Location
        {
            get { return _selected == null ? null : _selected.FullName; }
            set { SetLocation(Find(Root, value), null); }
        }

        IGxObject IGxSelection.Location { get { return _selected; } }

        public void SetLocation(IGxObject location, object context)
        {
            _selected = location;
            SelectionChanged?.Invoke(location);
        }

        /// <summary>A child's full name is its parent's full name and its own name, as a path.</summary>
        public string ConstructFullName(IGxObject obj)
        {
            return obj.Parent == null ? obj.Name : Path.Combine(obj.Parent.FullName, obj.Name);
        }

        public void ObjectAdded(IGxObject obj) { ObjectsChanged?.Invoke(obj); }
        public void ObjectChanged(IGxObject obj) { ObjectsChanged?.Invoke(obj); }
        public void ObjectDeleted(IGxObject obj) { ObjectsChanged?.Invoke(obj); }
        public void ObjectRefreshed(IGxObject obj) { ObjectsChanged?.Invoke(obj); }

        /// <summary>The object of that full name under the given one (itself included), or null.</summary>
        public static IGxObject Find(IGxObject obj, string fullName)
        {
            if (obj == null || string.Equals(obj.FullName, fullName, StringComparison.OrdinalIgnoreCase))
                return obj;
            foreach (var child in Children(obj))
            {
                var found = Find(child, fullName);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The children of a container (none for other objects).</summary>
        public static List<IGxObject> Children(IGxObject obj)
        {
            var list = new List<IGxObject>();
            var container = obj as IGxObjectContainer;
            var children = container != null && container.HasChildren ? container.Children : null;
            IGxObject child;
            if (children != null)
            {
                children.Reset();
                while ((child = children.Next()) != null) list.Add(child);
            }
            return list;
        }

        #endregion
    }
}
