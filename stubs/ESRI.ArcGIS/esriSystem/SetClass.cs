// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>An ordered set of objects walked with Reset/Next; an object is held once.</summary>
    public class SetClass : ISet
    {
        private readonly List<object> _items = new List<object>();
        private int _position;

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(object unk)
        {
            if (!_items.Contains(unk))
                _items.Add(unk);
        }

        /// <summary>The next object, or null after the last.</summary>
        public object Next()
        {
            return _position < _items.Count ? _items[_position++] : null;
        }

        public void Reset()
        {
            _position = 0;
        }
    }
}
