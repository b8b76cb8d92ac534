// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>A list of tool names, filled as an IArray and read as an IEnumGPName (Next: null past the end).</summary>
    public class EnumGPNameClass : IEnumGPName, IArray
    {
        private readonly List<object> _items = new List<object>();
        private int _index;

        public IGPName Next()
        {
            return _index < _items.Count ? _items[_index++] as IGPName : null;
        }

        public void Reset()
        {
            _index = 0;
        }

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
