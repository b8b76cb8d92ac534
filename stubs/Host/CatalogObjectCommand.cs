// Stand-in for the host application (not the real program): the catalog's own commands on the
// selected object, under the ids by which the parts' catalog menus list them: Delete, Rename,
// Refresh and Properties, each enabled as the object answers (IGxObjectEdit, IGxObject).
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.SystemUI;

namespace Host
{
    public class CatalogObjectCommand : ICommand
    {
        private readonly CatalogApplication _app;
        private readonly Func<IGxObject, bool> _enabled;
        private readonly Action<IGxObject> _click;

        public CatalogObjectCommand(CatalogApplication app, string name, string caption, Func<IGxObject, bool> enabled, Action<IGxObject> click)
        {
            _app = app;
            Name = name;
            Caption = caption;
            _enabled = enabled;
            _click = click;
        }

        /// <summary>
        /// Delete, Rename (the new label is asked of the catalog's view, which renames the object with it),
        /// Refresh and Properties (IGxObjectEdit.EditProperties with the catalog's window).
        /// </summary>
        public static IEnumerable<CatalogObjectCommand> Of(CatalogApplication app)
        {
            yield return new CatalogObjectCommand(app, "esriCatalogUI.DeleteMenuItem", "Delete", o => (o as IGxObjectEdit)?.CanDelete() == true, o => ((IGxObjectEdit)o).Delete());
            yield return new CatalogObjectCommand(app, "esriCatalogUI.RenameMenuItem", "Rename", o => (o as IGxObjectEdit)?.CanRename() == true, o => app.EditLabel(o));
            yield return new CatalogObjectCommand(app, "esriCatalogUI.RefreshMenuItem", "Refresh", o => o != null, o => o.Refresh());
            yield return new CatalogObjectCommand(app, "esriCatalogUI.PropertiesMenuItem", "Properties", o => o is IGxObjectEdit, o => ((IGxObjectEdit)o).EditProperties(app.hWnd));
        }

        public string Name { get; private set; }
        public string Caption { get; private set; }
        public string Tooltip { get { return Caption; } }
        public bool Enabled { get { return _enabled(_app.SelectedObject); } }
        public void OnClick() { _click(_app.SelectedObject); }
        public void OnCreate(object hook) { }

        public int Bitmap { get { return 0; } }
        public string Category { get { return "Catalog"; } }
        public bool Checked { get { return false; } }
        public int HelpContextID { get { return 0; } }
        public string HelpFile { get { return null; } }
        public string Message { get { return Caption; } }
    }
}
