// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// The rows of an in-memory workspace changed in the current edit session, taken when it is
    /// asked for: per table, the rows inserted, updated or deleted since StartEditing.
    /// </summary>
    internal class InMemoryDataChanges : IDataChangesEx
    {
        // Table, object id -> row values before the session changed it (null: inserted).
        private readonly List<KeyValuePair<Tuple<InMemoryTable, int>, object[]>> _changes;

        internal InMemoryDataChanges(IEnumerable<KeyValuePair<Tuple<InMemoryTable, int>, object[]>> changes)
        {
            _changes = changes == null
                ? new List<KeyValuePair<Tuple<InMemoryTable, int>, object[]>>()
                : changes.ToList();
        }

        /// <summary>The names of the tables with changed rows, each once.</summary>
        public IEnumBSTR ModifiedClasses
        {
            get
            {
                var names = new ESRI.ArcGIS.Geoprocessing.EnumBSTRClass();
                foreach (var name in _changes.Select(c => c.Key.Item1.Name).Distinct(StringComparer.OrdinalIgnoreCase))
                    names.AddString(name);
                return names;
            }
        }

        /// <summary>
        /// Inserts give the current row only; updates (UpdateNoChange) the current and the original
        /// row and the indexes of the fields that differ; deletes (DeleteNoChange) the original row
        /// only. Other difference types concern a second version and give nothing here.
        /// </summary>
        public IDifferenceCursorEx ExtractEx(string className, esriDifferenceType diffType)
        {
            var result = new List<Tuple<int, IRow, IRow, ILongArray>>();
            foreach (var change in _changes.OrderBy(c => c.Key.Item2))
            {
                InMemoryTable table = change.Key.Item1;
                if (!string.Equals(table.Name, className, StringComparison.OrdinalIgnoreCase))
                    continue;

                int oid = change.Key.Item2;
                object[] before = change.Value;
                object[] now = table.PeekRow(oid);
                if (before == null && now == null)
                    continue;

                if (diffType == esriDifferenceType.esriDifferenceTypeInsert && before == null)
                {
                    result.Add(Tuple.Create(oid, (IRow)table.ReadRow(oid), (IRow)null, (ILongArray)new LongArrayClass()));
                }
                else if (diffType == esriDifferenceType.esriDifferenceTypeUpdateNoChange && before != null && now != null)
                {
                    var changedFields = new LongArrayClass();
                    for (int i = 0; i < now.Length && i < before.Length; i++)
                    {
                        if (!Equals(now[i], before[i]))
                            changedFields.Add(i);
                    }
                    if (changedFields.Count == 0)
                        continue;
                    result.Add(Tuple.Create(oid, (IRow)table.ReadRow(oid), (IRow)new InMemoryRow(table, oid, (object[])before.Clone()), (ILongArray)changedFields));
                }
                else if (diffType == esriDifferenceType.esriDifferenceTypeDeleteNoChange && before != null && now == null)
                {
                    result.Add(Tuple.Create(oid, (IRow)null, (IRow)new InMemoryRow(table, oid, (object[])before.Clone()), (ILongArray)new LongArrayClass()));
                }
            }
            return new DifferenceCursor(result);
        }

        private class DifferenceCursor : IDifferenceCursorEx
        {
            private readonly List<Tuple<int, IRow, IRow, ILongArray>> _rows;
            private int _position;

            internal DifferenceCursor(List<Tuple<int, IRow, IRow, ILongArray>> rows)
            {
                _rows = rows;
            }

            public void Next(out int oid, out IRow sourceRow, out IRow differenceRow, out ILongArray differenceFieldIndices)
            {
                if (_position >= _rows.Count)
                {
                    oid = -1;
                    sourceRow = null;
                    differenceRow = null;
                    differenceFieldIndices = null;
                    return;
                }
                var row = _rows[_position++];
                oid = row.Item1;
                sourceRow = row.Item2;
                differenceRow = row.Item3;
                differenceFieldIndices = row.Item4;
            }
        }
    }
}
