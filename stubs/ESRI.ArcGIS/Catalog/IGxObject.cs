// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
namespace ESRI.ArcGIS.Catalog
{

    public interface IGxObject
    {
        void Attach(IGxObject Parent, IGxCatalog pCatalog);
        string BaseName { get; }
        string Category { get; }
        UID ClassID { get; }
        void Detach();
        string FullName { get; }
        IName InternalObjectName { get; }
        bool IsValid { get; }
        string Name { get; }
        IGxObject Parent { get; }
        void Refresh();
    }
}
