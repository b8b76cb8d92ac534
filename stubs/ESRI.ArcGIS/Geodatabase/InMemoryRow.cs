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
    /// </summary>
    public class InMemoryRow : IFeature, IFeatureBuffer
    {
        private readonly InMemoryTable _table;
        private readonly object[] _values;

        internal InMemoryRow(InMemoryTable table, int oid, object[] values)
        {
            _table = table;
            OID = oid;
            _values = values ?? new object[table.Fields.FieldCount];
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
        }

        public void Delete()
        {
            _table.DeleteRow(OID);
        }
    }
}
