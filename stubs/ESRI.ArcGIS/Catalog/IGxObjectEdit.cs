// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Catalog
{
    public interface IGxObjectEdit
    {
        bool CanCopy();
        bool CanDelete();
        bool CanRename();
        void Delete();
        void EditProperties(int hParent);
        void Rename(string newShortName);
    }
}
