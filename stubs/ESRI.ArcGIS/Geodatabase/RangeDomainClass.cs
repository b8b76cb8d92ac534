// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A domain allowing the values from MinValue to MaxValue, both included.</summary>
    public class RangeDomainClass : DomainBase, IRangeDomain
    {
        public object MinValue { get; set; }
        public object MaxValue { get; set; }

        public override esriDomainType Type
        {
            get { return esriDomainType.esriDTRange; }
        }

        public override bool MemberOf(object value)
        {
            if (value == null || value is DBNull)
                return false;
            IComparable v = value as IComparable;
            try
            {
                if (MinValue != null && Convert.ToDouble(value) < Convert.ToDouble(MinValue))
                    return false;
                if (MaxValue != null && Convert.ToDouble(value) > Convert.ToDouble(MaxValue))
                    return false;
                return true;
            }
            catch (FormatException)
            {
                return v != null && (MinValue == null || v.CompareTo(MinValue) >= 0) && (MaxValue == null || v.CompareTo(MaxValue) <= 0);
            }
        }

        public override IClone Clone()
        {
            return new RangeDomainClass
            {
                Name = Name, Description = Description, FieldType = FieldType, MergePolicy = MergePolicy,
                SplitPolicy = SplitPolicy, Owner = Owner, MinValue = MinValue, MaxValue = MaxValue
            };
        }
    }
}
