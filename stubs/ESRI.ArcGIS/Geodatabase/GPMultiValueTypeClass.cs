// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A list type whose members are of one data type.</summary>
    public class GPMultiValueTypeClass : GPDataTypeBase, IGPMultiValueType
    {
        public IGPDataType MemberDataType { get; set; }

        public override string Name
        {
            get { return "GPMultiValue"; }
        }

        protected override IGPValue NewValue()
        {
            return new GPMultiValueClass { MemberDataType = MemberDataType };
        }
    }
}
