// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>What the stand-in's coded value and range domains share.</summary>
    public abstract class DomainBase : IDomain, IClone
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public esriFieldType FieldType { get; set; }
        public abstract esriDomainType Type { get; }
        public esriMergePolicyType MergePolicy { get; set; } = esriMergePolicyType.esriMPTDefaultValue;
        public esriSplitPolicyType SplitPolicy { get; set; } = esriSplitPolicyType.esriSPTDefaultValue;
        public string Owner { get; set; }
        public int DomainID { get; internal set; }
        public abstract bool MemberOf(object value);
        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public abstract IClone Clone();
    }
}
