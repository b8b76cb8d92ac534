// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A field description: a name, a type and the rules for its values.</summary>
    public class FieldClass : IFieldEdit, IClone, IGPValue
    {
        private string _name;
        private string _aliasName;
        private esriFieldType _type = esriFieldType.esriFieldTypeSmallInteger;
        private bool _isNullable = true;
        private bool _editable = true;
        private bool _required;

        public string Name { get { return _name; } }

        /// <summary>The alias defaults to the name.</summary>
        public string AliasName { get { return string.IsNullOrEmpty(_aliasName) ? _name : _aliasName; } }

        public esriFieldType Type { get { return _type; } }
        public int Length { get; private set; }
        public int Precision { get; private set; }
        public int Scale { get; private set; }

        /// <summary>ObjectID, GlobalID fields are never nullable nor editable.</summary>
        public bool IsNullable
        {
            get { return _isNullable && _type != esriFieldType.esriFieldTypeOID && _type != esriFieldType.esriFieldTypeGlobalID; }
        }

        public bool Editable
        {
            get { return _editable && _type != esriFieldType.esriFieldTypeOID && _type != esriFieldType.esriFieldTypeGlobalID; }
        }

        public bool Required
        {
            get { return _required || _type == esriFieldType.esriFieldTypeOID || _type == esriFieldType.esriFieldTypeGlobalID; }
        }

        public bool DomainFixed { get; private set; }
        public IDomain Domain { get; private set; }
        public object DefaultValue { get; private set; }
        public IGeometryDef GeometryDef { get; private set; }

        public string Name_2 { set { _name = value; } }
        public string AliasName_2 { set { _aliasName = value; } }

        public esriFieldType Type_2
        {
            set
            {
                _type = value;
                if (value == esriFieldType.esriFieldTypeGUID || value == esriFieldType.esriFieldTypeGlobalID)
                    Length = 38;
            }
        }

        public int Length_2 { set { Length = value; } }
        public int Precision_2 { set { Precision = value; } }
        public int Scale_2 { set { Scale = value; } }
        public bool IsNullable_2 { set { _isNullable = value; } }
        public bool Editable_2 { set { _editable = value; } }
        public bool Required_2 { set { _required = value; } }
        public bool DomainFixed_2 { set { DomainFixed = value; } }
        public IDomain Domain_2 { set { Domain = value; } }
        public object DefaultValue_2 { set { DefaultValue = value; } }
        public IGeometryDef GeometryDef_2 { set { GeometryDef = value; } }

        string IFieldEdit.Name { get { return Name; } set { Name_2 = value; } }
        esriFieldType IFieldEdit.Type { get { return Type; } set { Type_2 = value; } }
        int IFieldEdit.Length { get { return Length; } set { Length_2 = value; } }
        IGeometryDef IFieldEdit.GeometryDef { get { return GeometryDef; } set { GeometryDef_2 = value; } }
        IDomain IFieldEdit.Domain { get { return Domain; } set { Domain_2 = value; } }
        string IFieldEdit.AliasName { get { return AliasName; } set { AliasName_2 = value; } }
        int IFieldEdit.Precision { get { return Precision; } set { Precision_2 = value; } }
        int IFieldEdit.Scale { get { return Scale; } set { Scale_2 = value; } }
        bool IFieldEdit.IsNullable { get { return IsNullable; } set { IsNullable_2 = value; } }
        bool IFieldEdit.Editable { get { return Editable; } set { Editable_2 = value; } }

        /// <summary>
        /// Whether the value can be stored in the field: null only where the field is nullable,
        /// numbers within the range of the field's number type, text within the field's length.
        /// </summary>
        public bool CheckValue(object value)
        {
            if (value == null || value is System.DBNull)
                return IsNullable;
            try
            {
                switch (Type)
                {
                    case esriFieldType.esriFieldTypeSmallInteger:
                        System.Convert.ToInt16(value, System.Globalization.CultureInfo.InvariantCulture);
                        return true;
                    case esriFieldType.esriFieldTypeInteger:
                    case esriFieldType.esriFieldTypeOID:
                        System.Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
                        return true;
                    case esriFieldType.esriFieldTypeSingle:
                        float single = System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
                        return !float.IsInfinity(single);
                    case esriFieldType.esriFieldTypeDouble:
                        System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                        return true;
                    case esriFieldType.esriFieldTypeDate:
                        System.Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);
                        return true;
                    case esriFieldType.esriFieldTypeString:
                        string text = System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                        return Length <= 0 || text.Length <= Length;
                    case esriFieldType.esriFieldTypeGUID:
                    case esriFieldType.esriFieldTypeGlobalID:
                        System.Guid guid;
                        return value is System.Guid || System.Guid.TryParse(System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), out guid);
                    default:
                        return true;
                }
            }
            catch (System.FormatException)
            {
                return false;
            }
            catch (System.OverflowException)
            {
                return false;
            }
            catch (System.InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public IClone Clone()
        {
            return (FieldClass)MemberwiseClone();
        }

        // As a tool parameter value a field stands for its name.
        IGPDataType IGPValue.DataType
        {
            get { return new ESRI.ArcGIS.Geoprocessing.FieldTypeClass(); }
        }

        bool IGPValue.IsEmpty()
        {
            return string.IsNullOrEmpty(_name);
        }

        string IGPValue.GetAsText()
        {
            return _name ?? string.Empty;
        }

        IGPMessage IGPValue.SetAsText(string text)
        {
            _name = text;
            return new GPMessageClass();
        }

        void IGPValue.Empty()
        {
            _name = null;
        }

        IGPValue IGPValue.Clone()
        {
            return (FieldClass)MemberwiseClone();
        }
    }
}
