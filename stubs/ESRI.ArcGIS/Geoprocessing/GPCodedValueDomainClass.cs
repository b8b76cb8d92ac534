// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// A choice list: pairs of a value and its name (the keyword). A value is a member when its
    /// text equals one code's value text; an empty list accepts anything.
    /// </summary>
    public class GPCodedValueDomainClass : IGPCodedValueDomain, IGPDomain, IClone
    {
        private readonly List<KeyValuePair<IGPValue, string>> _codes = new List<KeyValuePair<IGPValue, string>>();

        public int CodeCount
        {
            get { return _codes.Count; }
        }

        public IGPValue get_Value(int index)
        {
            return _codes[index].Key;
        }

        public string get_Name(int index)
        {
            return _codes[index].Value;
        }

        public void AddCode(IGPValue value, string name)
        {
            _codes.Add(new KeyValuePair<IGPValue, string>(value, name));
        }

        public void AddStringCode(string value, string name)
        {
            var v = new GPStringClass();
            v.Value = value;
            AddCode(v, name);
        }

        /// <summary>The value whose name (keyword) is the given one, or null.</summary>
        public IGPValue FindValue(string name)
        {
            foreach (var c in _codes)
                if (string.Equals(c.Value, name, System.StringComparison.OrdinalIgnoreCase)) return c.Key;
            return null;
        }

        /// <summary>The name (keyword) of the code whose value has the given text, or null.</summary>
        public string FindName(string value)
        {
            foreach (var c in _codes)
                if (c.Key != null && c.Key.GetAsText() == value) return c.Value;
            return null;
        }

        public void Empty()
        {
            _codes.Clear();
        }

        public IGPMessage MemberOf(IGPValue value)
        {
            var msg = new GPMessageClass();
            if (_codes.Count == 0 || value == null || value.IsEmpty()) return msg;
            var text = value.GetAsText();
            foreach (var c in _codes)
                if (c.Key != null && c.Key.GetAsText() == text) return msg;
            msg.Type = esriGPMessageType.esriGPMessageTypeError;
            msg.Description = "Value is not a member of the list: " + text;
            return msg;
        }

        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public IClone Clone()
        {
            var copy = new GPCodedValueDomainClass();
            copy._codes.AddRange(_codes);
            return copy;
        }
    }
}
