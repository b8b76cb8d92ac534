// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
namespace ESRI.ArcGIS.Catalog
{

    /// <summary>
    /// An ordered list of catalog objects that also enumerates them.
    /// </summary>
    public class GxObjectArrayClass : IGxObjectArray, IEnumGxObject
    {
        private readonly List<IGxObject> _items = new List<IGxObject>();
        private int _next;

        public int Count { get { return _items.Count; } }
        public IGxObject Item(int index) { return _items[index]; }
        public void Insert(int index, IGxObject obj)
        {
            if (index < 0 || index >= _items.Count)
                _items.Add(obj);
            else
                _items.Insert(index, obj);
        }
        public void Remove(int index) { _items.RemoveAt(index); }
        public void Empty() { _items.Clear(); _next = 0; }
        public IEnumGxObject Enum { get { Reset(); return this; } }
        public IGxObject Next() { return _next < _items.Count ? _items[_next++] : null; }
        public void Reset() { _next = 0; }
        public IGxObject get_Item(int index) { return _items[index]; }
    }
}
