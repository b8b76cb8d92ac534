// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDomain
    {
        string Name { get; set; }
        string Description { get; set; }
        esriFieldType FieldType { get; set; }
        esriDomainType Type { get; }
        esriMergePolicyType MergePolicy { get; set; }
        esriSplitPolicyType SplitPolicy { get; set; }
        string Owner { get; set; }
        int DomainID { get; }
        bool MemberOf(object value);
    }
}
