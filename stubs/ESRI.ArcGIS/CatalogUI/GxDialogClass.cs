// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.Catalog;

namespace ESRI.ArcGIS.CatalogUI
{
    /// <summary>
    /// The host's catalog browse dialog. There is no catalog window here: the dialog keeps its
    /// settings and filters, and every modal call answers as if the user pressed Cancel.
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

        public bool DoModalOpen(int parentWindow, out IEnumGxObject selection)
        {
            selection = null;
            return false;
        }

        public bool DoModalSave(int parentWindow)
        {
            return false;
        }

        public void set_StartingLocation(object location)
        {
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
    }
}
