// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A set of object ids of one stand-in table.</summary>
    public class InMemorySelectionSet : ISelectionSet2
    {
        private readonly InMemoryTable _table;
        private readonly List<int> _oids;

        internal InMemorySelectionSet(InMemoryTable table, IEnumerable<int> oids)
        {
            _table = table;
            _oids = oids.Distinct().ToList();
        }

        public int Count
        {
            get { return _oids.Count; }
        }

        public IEnumIDs IDs
        {
            get { return new EnumIDs(_oids.ToList()); }
        }

        public IName FullName
        {
            get { return null; }
        }

        public ITable Target
        {
            get { return _table; }
        }

        public void Add(int OID)
        {
            if (!_oids.Contains(OID))
                _oids.Add(OID);
        }

        /// <summary>The host passes the first element of an id array by reference; only that one can be read here.</summary>
        public void AddList(int Count, ref int OIDList)
        {
            Add(OIDList);
        }

        public void Search(IQueryFilter QueryFilter, bool Recycling, out ICursor Cursor)
        {
            Cursor = new InMemoryCursor(_table, _table.Query(QueryFilter).Where(_oids.Contains).ToList());
        }

        /// <summary>An update cursor over the selected rows that the filter matches.</summary>
        public void Update(IQueryFilter QueryFilter, bool Recycling, out ICursor Cursor)
        {
            Cursor = new InMemoryCursor(_table, _table.Query(QueryFilter).Where(_oids.Contains).ToList());
        }

        public ISelectionSet Select(IQueryFilter QueryFilter, esriSelectionType selType, esriSelectionOption selOption, IWorkspace selectionContainer)
        {
            if (selOption == esriSelectionOption.esriSelectionOptionEmpty)
                return new InMemorySelectionSet(_table, new int[0]);
            IEnumerable<int> oids = _table.Query(QueryFilter).Where(_oids.Contains);
            if (selOption == esriSelectionOption.esriSelectionOptionOnlyOne)
                oids = oids.Take(1);
            return new InMemorySelectionSet(_table, oids);
        }

        private class EnumIDs : IEnumIDs
        {
            private readonly List<int> _ids;
            private int _next;

            public EnumIDs(List<int> ids)
            {
                _ids = ids;
            }

            public int Next()
            {
                return _next < _ids.Count ? _ids[_next++] : -1;
            }

            public void Reset()
            {
                _next = 0;
            }
        }
    }
}
