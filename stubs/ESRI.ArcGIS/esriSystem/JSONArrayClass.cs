// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using System.Text;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>A JSON array: its values in the order they were added.</summary>
    public class JSONArrayClass : IJSONArray
    {
        private readonly List<object> _values = new List<object>();

        public int Count
        {
            get { return _values.Count; }
        }

        public void AddString(string value) { _values.Add(value); }
        public void AddDouble(double value) { _values.Add(value); }
        public void AddLong(int value) { _values.Add(value); }
        public void AddBoolean(bool value) { _values.Add(value); }
        public void AddNull() { _values.Add(null); }
        public void AddJSONObject(IJSONObject value) { _values.Add(value); }
        public void AddJSONArray(IJSONArray value) { _values.Add(value); }

        public string ToJSONString(IPropertySet props)
        {
            StringBuilder text = new StringBuilder("[");
            for (int i = 0; i < _values.Count; i++)
            {
                if (i > 0)
                    text.Append(',');
                JSONObjectClass.WriteValue(text, _values[i]);
            }
            return text.Append(']').ToString();
        }
    }
}
