// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A domain listing the allowed codes, each with a description (its name).</summary>
    public class CodedValueDomainClass : DomainBase, ICodedValueDomain
    {
        private readonly List<KeyValuePair<object, string>> _codes = new List<KeyValuePair<object, string>>();

        public override esriDomainType Type
        {
            get { return esriDomainType.esriDTCodedValue; }
        }

        public int CodeCount
        {
            get { return _codes.Count; }
        }

        public string get_Name(int index)
        {
            return _codes[index].Value;
        }

        public object get_Value(int index)
        {
            return _codes[index].Key;
        }

        IndexedProperty<int, string> ICodedValueDomain.Name
        {
            get { return new IndexedProperty<int, string>(get_Name); }
        }

        public IndexedProperty<int, object> Value
        {
            get { return new IndexedProperty<int, object>(get_Value); }
        }

        public void AddCode(object Value, string Name)
        {
            if (IndexOf(Value) >= 0)
                throw new System.Runtime.InteropServices.COMException("The code already exists in the domain.");
            _codes.Add(new KeyValuePair<object, string>(Value, Name));
        }

        public void DeleteCode(object Value)
        {
            int index = IndexOf(Value);
            if (index >= 0)
                _codes.RemoveAt(index);
        }

        public override bool MemberOf(object value)
        {
            return IndexOf(value) >= 0;
        }

        private int IndexOf(object value)
        {
            for (int i = 0; i < _codes.Count; i++)
                if (string.Equals(Convert.ToString(_codes[i].Key), Convert.ToString(value), StringComparison.Ordinal))
                    return i;
            return -1;
        }

        public override IClone Clone()
        {
            CodedValueDomainClass copy = new CodedValueDomainClass
            {
                Name = Name, Description = Description, FieldType = FieldType, MergePolicy = MergePolicy,
                SplitPolicy = SplitPolicy, Owner = Owner
            };
            copy._codes.AddRange(_codes);
            return copy;
        }
    }
}
