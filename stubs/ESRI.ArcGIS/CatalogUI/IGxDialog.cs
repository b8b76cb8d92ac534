// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Catalog;
namespace ESRI.ArcGIS.CatalogUI
{

    public interface IGxDialog
    {
        bool AllowMultiSelect { get; set; }
        string Title { get; set; }
        string Name { get; set; }
        string ButtonCaption { get; set; }
        IGxObject FinalLocation { get; }
        bool DoModalOpen(int parentWindow, out IEnumGxObject selection);
        bool DoModalSave(int parentWindow);
        void set_StartingLocation(object location);
        IGxObjectFilter ObjectFilter { get; set; }
    }
}
