// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// An ordered collection of fields; names are found without regard to case, also when the
    /// name asked for or the field's name is qualified ("owner.table.field").
    /// </summary>
    public class Fields : IFieldsEdit, IClone
    {
        private readonly List<IField> _fields = new List<IField>();

        public int FieldCount
        {
            get { return _fields.Count; }
        }

        public IndexedProperty<int, IField> Field
        {
            get { return new IndexedProperty<int, IField>(get_Field, set_Field); }
        }

        public IField get_Field(int index)
        {
            return _fields[index];
        }

        public void set_Field(int index, IField field)
        {
            _fields[index] = field;
        }

        public int FieldCount_2
        {
            set
            {
                while (_fields.Count > value)
                    _fields.RemoveAt(_fields.Count - 1);
                while (_fields.Count < value)
                    _fields.Add(null);
            }
        }

        public void AddField(IField field)
        {
            if (field == null)
                throw new ArgumentNullException("field");
            _fields.Add(field);
        }

        public void DeleteField(IField field)
        {
            int index = _fields.IndexOf(field);
            if (index < 0 && field != null)
                index = FindField(field.Name);
            if (index >= 0)
                _fields.RemoveAt(index);
        }

        public void DeleteAllFields()
        {
            _fields.Clear();
        }

        public int FindField(string name)
        {
            if (string.IsNullOrEmpty(name))
                return -1;
            for (int i = 0; i < _fields.Count; i++)
                if (_fields[i] != null && string.Equals(_fields[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            string shortName = Unqualified(name);
            for (int i = 0; i < _fields.Count; i++)
                if (_fields[i] != null && string.Equals(Unqualified(_fields[i].Name), shortName, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        public int FindFieldByAliasName(string name)
        {
            for (int i = 0; i < _fields.Count; i++)
                if (_fields[i] != null && string.Equals(_fields[i].AliasName, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        private static string Unqualified(string name)
        {
            if (name == null)
                return null;
            int dot = name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(dot + 1);
        }

        /// <summary>A copy holding copies of the fields.</summary>
        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public IClone Clone()
        {
            Fields copy = (Fields)Activator.CreateInstance(GetType());
            foreach (IField field in _fields)
                copy._fields.Add(field is IClone clone ? (IField)clone.Clone() : field);
            return copy;
        }
    }
}
