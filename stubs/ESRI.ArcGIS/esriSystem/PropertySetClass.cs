// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>Named values; names are matched without regard to case.</summary>
    public class PropertySetClass : IPropertySet, IClone
    {
        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public int Count
        {
            get { return _items.Count; }
        }

        private int IndexOf(string name)
        {
            return _items.FindIndex(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A name that is not set throws, as the host does.</summary>
        public object GetProperty(string Name)
        {
            int index = IndexOf(Name);
            if (index < 0)
                throw new System.Runtime.InteropServices.COMException("The property " + Name + " is not set.");
            return _items[index].Value;
        }

        public void SetProperty(string Name, object Value)
        {
            int index = IndexOf(Name);
            if (index < 0)
                _items.Add(new KeyValuePair<string, object>(Name, Value));
            else
                _items[index] = new KeyValuePair<string, object>(_items[index].Key, Value);
        }

        public void GetProperties(object names, out object values)
        {
            IEnumerable<object> asked = names as object[] ?? (names is System.Array array ? array.Cast<object>() : new[] { names });
            values = asked.Select(n => IndexOf(Convert.ToString(n)) is int i && i >= 0 ? _items[i].Value : null).ToArray();
        }

        public void GetAllProperties(out object names, out object values)
        {
            names = _items.Select(p => (object)p.Key).ToArray();
            values = _items.Select(p => p.Value).ToArray();
        }

        public void RemoveProperty(string Name)
        {
            int index = IndexOf(Name);
            if (index >= 0)
                _items.RemoveAt(index);
        }

        /// <summary>The same names with equal values (compared by their text).</summary>
        public bool IsEqual(IPropertySet PropertySet)
        {
            if (PropertySet == null || PropertySet.Count != Count)
                return false;
            object names, values;
            PropertySet.GetAllProperties(out names, out values);
            object[] n = (object[])names, v = (object[])values;
            for (int i = 0; i < n.Length; i++)
            {
                int index = IndexOf(Convert.ToString(n[i]));
                if (index < 0 || !string.Equals(Convert.ToString(_items[index].Value), Convert.ToString(v[i]), StringComparison.Ordinal))
                    return false;
            }
            return true;
        }

        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public IClone Clone()
        {
            PropertySetClass copy = new PropertySetClass();
            copy._items.AddRange(_items);
            return copy;
        }
    }
}
