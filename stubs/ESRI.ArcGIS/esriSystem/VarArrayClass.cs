// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>An ordered list of values (the arguments of a tool run by name).</summary>
    public class VarArrayClass : IVariantArray
    {
        private readonly List<object> _items = new List<object>();

        public int Count
        {
            get { return _items.Count; }
        }

        public object get_Element(int index)
        {
            return _items[index];
        }

        public void Add(object element)
        {
            _items.Add(element);
        }

        public void Insert(int index, object element)
        {
            _items.Insert(index, element);
        }

        public void Remove(int index)
        {
            _items.RemoveAt(index);
        }

        public void RemoveAll()
        {
            _items.Clear();
        }
    }
}
