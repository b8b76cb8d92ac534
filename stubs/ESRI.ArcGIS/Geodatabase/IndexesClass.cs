// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>The indexes of a table.</summary>
    public class IndexesClass : IIndexes
    {
        private readonly List<IIndex> _indexes = new List<IIndex>();

        public int IndexCount
        {
            get { return _indexes.Count; }
        }

        public IIndex get_Index(int index)
        {
            return _indexes[index];
        }

        public void FindIndex(string Name, out int indexPosition)
        {
            indexPosition = _indexes.FindIndex(i => string.Equals(i.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Every index that covers the field, alone or with other fields.</summary>
        public IEnumIndex FindIndexesByFieldName(string FieldName)
        {
            return new EnumIndex(_indexes.Where(i => i.Fields != null && i.Fields.FindField(FieldName) >= 0).ToList());
        }

        internal void Add(IIndex index)
        {
            int position;
            FindIndex(index.Name, out position);
            if (position >= 0)
                throw new System.Runtime.InteropServices.COMException("An index named " + index.Name + " already exists.");
            _indexes.Add(index);
        }

        internal void Remove(IIndex index)
        {
            int position;
            FindIndex(index.Name, out position);
            if (position >= 0)
                _indexes.RemoveAt(position);
        }

        private class EnumIndex : IEnumIndex
        {
            private readonly List<IIndex> _items;
            private int _next;

            public EnumIndex(List<IIndex> items)
            {
                _items = items;
            }

            public IIndex Next()
            {
                return _next < _items.Count ? _items[_next++] : null;
            }

            public void Reset()
            {
                _next = 0;
            }
        }
    }
}
