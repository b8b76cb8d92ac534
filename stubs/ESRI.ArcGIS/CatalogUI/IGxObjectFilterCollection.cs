// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Catalog;
namespace ESRI.ArcGIS.CatalogUI
{

    public interface IGxObjectFilterCollection
    {
        void AddFilter(IGxObjectFilter filter, bool defaultFilter);
        void RemoveAllFilters();
    }
}
