// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Globalization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// A row (or feature, or row buffer) of a stand-in table: it holds its own copy of the field
    /// values until Store writes them to the table. Unset values read as DBNull, as in the host.
    /// It keeps the values as last stored (none for a new row) to tell what has changed since.
    /// </summary>
    public class InMemoryRow : IFeature, IFeatureBuffer, IRowChanges, IFeatureChanges
    {
        private readonly InMemoryTable _table;
        private readonly object[] _values;
        private object[] _stored;

        internal InMemoryRow(InMemoryTable table, int oid, object[] values)
        {
            _table = table;
            OID = oid;
            _values = values ?? new object[table.Fields.FieldCount];
            _stored = oid >= 0 ? Copy(_values) : new object[_values.Length];
        }

        private static object[] Copy(object[] values)
        {
            object[] copy = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
                copy[i] = values[i] is IClone clone ? clone.Clone() : values[i];
            return copy;
        }

        internal object[] Values
        {
            get { return _values; }
        }

        /// <summary>-1 until the row has been stored.</summary>
        public int OID { get; internal set; }

        public bool HasOID
        {
            get { return _table.HasOID; }
        }

        public ITable Table
        {
            get { return _table; }
        }

        public IObjectClass Class
        {
            get { return _table; }
        }

        public IFields Fields
        {
            get { return _table.Fields; }
        }

        public IndexedProperty<int, object> Value
        {
            get { return new IndexedProperty<int, object>(get_Value, set_Value); }
        }

        public object get_Value(int index)
        {
            if (index < 0 || index >= _table.Fields.FieldCount)
                throw new System.Runtime.InteropServices.COMException("The field index " + index + " is out of range.");
            if (index == _table.OidFieldIndex)
                return OID >= 0 ? (object)OID : DBNull.Value;
            object value = index < _values.Length ? _values[index] : null;
            return value ?? DBNull.Value;
        }

        /// <summary>The value is converted to the field's type; null and DBNull clear it.</summary>
        public void set_Value(int index, object value)
        {
            if (index < 0 || index >= _table.Fields.FieldCount)
                throw new System.Runtime.InteropServices.COMException("The field index " + index + " is out of range.");
            IField field = _table.Fields.get_Field(index);
            if (field.Type == esriFieldType.esriFieldTypeOID || field.Type == esriFieldType.esriFieldTypeGlobalID)
                throw new System.Runtime.InteropServices.COMException("The field " + field.Name + " is not editable.");
            _values[index] = ConvertToField(field, value);
        }

        internal static object ConvertToField(IField field, object value)
        {
            if (value == null || value is DBNull)
                return null;
            try
            {
                switch (field.Type)
                {
                    case esriFieldType.esriFieldTypeSmallInteger:
                        return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeInteger:
                        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeSingle:
                        return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeDouble:
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeString:
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeDate:
                        return value is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeGUID:
                    case esriFieldType.esriFieldTypeGlobalID:
                        return value is Guid g ? g.ToString("B").ToUpperInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture);
                    default:
                        return value;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new System.Runtime.InteropServices.COMException("The value is not valid for the field " + field.Name + ": " + e.Message);
            }
        }

        public IGeometry Shape
        {
            get
            {
                int index = _table.ShapeFieldIndex;
                return index < 0 ? null : _values[index] as IGeometry;
            }
            set
            {
                int index = _table.ShapeFieldIndex;
                if (index < 0)
                    throw new System.Runtime.InteropServices.COMException("The table has no geometry field.");
                _values[index] = value;
            }
        }

        public IGeometry ShapeCopy
        {
            get
            {
                IGeometry shape = Shape;
                return shape is IClone clone ? (IGeometry)clone.Clone() : shape;
            }
        }

        public esriFeatureType FeatureType
        {
            get { return _table.FeatureType; }
        }

        /// <summary>Writes the values to the table; a new row gets its object id here.</summary>
        public void Store()
        {
            _table.StoreRow(this);
            _stored = Copy(_values);
        }

        #region IRowChanges, IFeatureChanges

        public IndexedProperty<int, bool> ValueChanged
        {
            get { return new IndexedProperty<int, bool>(get_ValueChanged); }
        }

        public IndexedProperty<int, object> OriginalValue
        {
            get { return new IndexedProperty<int, object>(get_OriginalValue); }
        }

        /// <summary>Whether the value differs from the one last stored (geometries by their vertices).</summary>
        public bool get_ValueChanged(int index)
        {
            if (index == _table.OidFieldIndex)
                return false;
            return !SameValue(get_Value(index), get_OriginalValue(index));
        }

        /// <summary>The value as last stored; DBNull for a new row.</summary>
        public object get_OriginalValue(int index)
        {
            if (index < 0 || index >= _table.Fields.FieldCount)
                throw new System.Runtime.InteropServices.COMException("The field index " + index + " is out of range.");
            if (index == _table.OidFieldIndex)
                return get_Value(index);
            object value = index < _stored.Length ? _stored[index] : null;
            return value is IClone clone ? clone.Clone() : value ?? DBNull.Value;
        }

        public bool ShapeChanged
        {
            get { return _table.ShapeFieldIndex >= 0 && get_ValueChanged(_table.ShapeFieldIndex); }
        }

        public IGeometry OriginalShape
        {
            get { return _table.ShapeFieldIndex < 0 ? null : get_OriginalValue(_table.ShapeFieldIndex) as IGeometry; }
        }

        private static bool SameValue(object a, object b)
        {
            if (a is IPoint p && b is IPoint q)
                return p.IsEmpty == q.IsEmpty && (p.IsEmpty || p.X.Equals(q.X) && p.Y.Equals(q.Y) && p.Z.Equals(q.Z) && p.M.Equals(q.M));
            if (a is IPointCollection pa && b is IPointCollection pb && a.GetType() == b.GetType())
            {
                if (pa.PointCount != pb.PointCount)
                    return false;
                for (int i = 0; i < pa.PointCount; i++)
                    if (!SameValue(pa.get_Point(i), pb.get_Point(i)))
                        return false;
                return true;
            }
            return Equals(a, b);
        }

        #endregion

        public void Delete()
        {
            _table.DeleteRow(OID);
        }
    }
}
