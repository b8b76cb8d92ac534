// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// A cursor of a stand-in table. Search and update cursors walk the object ids that matched
    /// when the cursor was made (a row deleted meanwhile is skipped); an insert cursor writes each
    /// inserted row straight away, so Flush has nothing left to do.
    /// </summary>
    public class InMemoryCursor : ICursor, IFeatureCursor
    {
        private readonly InMemoryTable _table;
        private readonly IList<int> _oids;
        private int _next;
        private InMemoryRow _current;

        internal InMemoryCursor(InMemoryTable table, IList<int> oids)
        {
            _table = table;
            _oids = oids ?? new List<int>();
        }

        public IFields Fields
        {
            get { return _table.Fields; }
        }

        public int FindField(string name)
        {
            return _table.FindField(name);
        }

        public IRow NextRow()
        {
            _current = null;
            while (_next < _oids.Count)
            {
                InMemoryRow row = _table.ReadRow(_oids[_next++]);
                if (row != null)
                {
                    _current = row;
                    return row;
                }
            }
            return null;
        }

        public IFeature NextFeature()
        {
            return (IFeature)NextRow();
        }

        public object InsertRow(IRowBuffer buffer)
        {
            InMemoryRow row = _table.CreateNewRow();
            for (int i = 0; i < _table.Fields.FieldCount; i++)
            {
                IField field = _table.Fields.get_Field(i);
                if (field.Type == esriFieldType.esriFieldTypeOID || field.Type == esriFieldType.esriFieldTypeGlobalID)
                    continue;
                object value = buffer.get_Value(i);
                row.Values[i] = InMemoryRow.ConvertToField(field, value);
            }
            row.Store();
            return row.OID;
        }

        public object InsertFeature(IFeatureBuffer buffer)
        {
            return InsertRow(buffer);
        }

        public void UpdateRow(IRow row)
        {
            if (row == null)
                return;
            row.Store();
        }

        public void UpdateFeature(IFeature feature)
        {
            UpdateRow(feature);
        }

        public void DeleteRow()
        {
            if (_current == null)
                throw new System.Runtime.InteropServices.COMException("The cursor has no current row.");
            _table.DeleteRow(_current.OID);
            _current = null;
        }

        public void DeleteFeature()
        {
            DeleteRow();
        }

        public void Flush()
        {
        }
    }
}
