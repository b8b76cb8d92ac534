// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>An ordered list of objects.</summary>
    public class ArrayClass : IArray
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

        public IndexedProperty<int, object> Element
        {
            get { return new IndexedProperty<int, object>(get_Element, Replace); }
        }

        public void Add(object unk)
        {
            _items.Add(unk);
        }

        public void Insert(int index, object unk)
        {
            _items.Insert(index, unk);
        }

        public void Remove(int index)
        {
            _items.RemoveAt(index);
        }

        public void RemoveAll()
        {
            _items.Clear();
        }

        public void Replace(int index, object unk)
        {
            _items[index] = unk;
        }
    }
}
