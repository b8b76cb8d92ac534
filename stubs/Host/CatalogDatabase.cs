// Stand-in for the host application (not the real program): the geodatabase as the catalog shows
// it. Its children are what each registered catalog database extension finds in its workspace.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace Host
{
    public class CatalogDatabase : IGxObject, IGxDatabase, IGxObjectContainer
    {
        private readonly CatalogApplication _catalog;
        private readonly Action<string> _log;
        private List<IGxObject> _children;

        public CatalogDatabase(CatalogApplication catalog, IWorkspace workspace, Action<string> log)
        {
            _catalog = catalog;
            _log = log;
            Workspace = workspace;
        }

        public IWorkspace Workspace { get; set; }

        /// <summary>
        /// Name and BaseName here give the workspace's whole path, the same as FullName, whereas
        /// the catalog's own database object shows only the last part of the path as its Name and
        /// keeps the full path in FullName.
        /// </summary>
        public string Name { get { return Workspace.PathName; } }
        public string BaseName { get { return Name; } }
        public string FullName { get { return Name; } }
        public string Category { get { return "Database"; } }
        public UID ClassID { get { return null; } }
        public IName InternalObjectName { get { return ((IDataset)Workspace).FullName; } }
        public bool IsValid { get { return true; } }
        public IGxObject Parent { get { return null; } }
        /// <summary>
        /// Attach ignores its parent and catalog in this stub, so Parent stays null even once
        /// attached; the catalog's own objects keep both.
        /// </summary>
        public void Attach(IGxObject parent, IGxCatalog catalog) { }
        public void Detach() { }

        /// <summary>The children are looked for again.</summary>
        public void Refresh()
        {
            Release();
            _catalog.ObjectRefreshed(this);
        }

        public bool AreChildrenViewable { get { return true; } }
        public bool HasChildren { get { return Load().Count > 0; } }

        public IEnumGxObject Children
        {
            get
            {
                var array = new GxObjectArrayClass();
                foreach (var child in Load()) array.Insert(-1, child);
                return array;
            }
        }

        public IGxObject AddChild(IGxObject child)
        {
            child.Attach(this, _catalog);
            Load().Add(child);
            _catalog.ObjectAdded(child);
            return child;
        }

        public void DeleteChild(IGxObject child)
        {
            Load().Remove(child);
            child.Detach();
            _catalog.ObjectDeleted(child);
        }

        /// <summary>Each database extension hands out its children in the workspace (null: none); they are attached here.</summary>
        private List<IGxObject> Load()
        {
            if (_children != null) return _children;
            _children = new List<IGxObject>();
            foreach (var extension in _catalog.DatabaseExtensions)
            {
                try
                {
                    var children = extension.GetChildren(Workspace);
                    IGxObject child;
                    while (children != null && (child = children.Next()) != null)
                    {
                        child.Attach(this, _catalog);
                        _children.Add(child);
                    }
                }
                catch (Exception ex) { _log("catalog extension " + extension.GetType().FullName + ": " + ex.Message); }
            }
            return _children;
        }

        /// <summary>The children are let go (and their handles freed), as the catalog does.</summary>
        public void Release()
        {
            if (_children == null) return;
            foreach (var child in _children)
            {
                child.Detach();
                (child as IDisposable)?.Dispose();
            }
            _children = null;
        }
    }
}
