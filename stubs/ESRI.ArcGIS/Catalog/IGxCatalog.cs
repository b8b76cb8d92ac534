// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Catalog
{
    public interface IGxCatalog
    {
        void ObjectAdded(IGxObject obj);
        void ObjectChanged(IGxObject obj);
        void ObjectDeleted(IGxObject obj);
        void ObjectRefreshed(IGxObject obj);
        string ConstructFullName(IGxObject obj);
        string Location { get; set; }
        IGxSelection Selection { get; }
    }
}
