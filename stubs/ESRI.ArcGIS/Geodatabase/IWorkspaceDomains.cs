// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspaceDomains
    {
        IEnumDomain Domains { get; }
        IndexedProperty<string, IDomain> DomainByName { get; }
        IDomain get_DomainByName(string Name);
        IEnumDomain get_DomainsByFieldType(esriFieldType Type);
        int AddDomain(IDomain Domain);
        void DeleteDomain(string Name);
        bool get_CanDeleteDomain(string Name);
        IndexedProperty<string, bool> CanDeleteDomain { get; }
    }
}
