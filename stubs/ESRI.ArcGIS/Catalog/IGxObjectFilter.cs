// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Catalog
{
    public interface IGxObjectFilter
    {
        bool CanChooseObject(IGxObject obj, ref esriDoubleClickResult result);
        bool CanDisplayObject(IGxObject obj);
        bool CanSaveObject(IGxObject location, string newObjectName, ref bool objectAlreadyExists);
        string Description { get; }
        string Name { get; }
    }
}
