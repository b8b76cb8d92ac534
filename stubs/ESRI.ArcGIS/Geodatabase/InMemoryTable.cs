// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// A table or feature class of a stand-in workspace: its rows live in memory. A table whose
    /// fields hold a geometry field is a feature class. Rows read from it are copies; a change
    /// reaches the table through Store, an update cursor or the bulk calls.
    /// </summary>
    public class InMemoryTable : ITable, IFeatureClass, IDataset, IDatasetEdit, IDatasetEditInfo, ITableCapabilities,
        IDatasetAnalyze, ISchemaLock, IObjectClassInfo2, IVersionedObject3, IClassSchemaEdit4, IClassEx, ISubtypes, IGeoDataset,
        IFeatureClassLoad
    {
        private static int _nextObjectClassId = 1;

        private readonly InMemoryWorkspace _workspace;
        private readonly Fields _fields;
        private readonly IndexesClass _indexes = new IndexesClass();
        private readonly SortedDictionary<int, object[]> _rows = new SortedDictionary<int, object[]>();
        private readonly SortedDictionary<int, string> _subtypes = new SortedDictionary<int, string>();
        private readonly Dictionary<string, IDomain> _subtypeDomains = new Dictionary<string, IDomain>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> _subtypeDefaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private int _nextOid = 1;
        private esriSchemaLock _schemaLock = esriSchemaLock.esriSharedSchemaLock;
        private string _subtypeFieldName;

        /// <summary>Load-only mode only speeds up bulk loads in the host; rows are kept the same either way.</summary>
        public bool LoadOnlyMode { get; set; }

        internal InMemoryTable(InMemoryWorkspace workspace, string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName)
        {
            _workspace = workspace;
            Name = name;
            BrowseName = name;
            AliasName = name;
            _fields = new Fields();
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField field = fields.get_Field(i);
                _fields.AddField(field is IClone clone ? (IField)clone.Clone() : field);
            }
            CLSID = clsid;
            EXTCLSID = extClsid;
            FeatureType = featureType;
            ObjectClassID = _nextObjectClassId++;
            if (!string.IsNullOrEmpty(shapeFieldName) && _fields.FindField(shapeFieldName) >= 0)
                ShapeFieldName = _fields.get_Field(_fields.FindField(shapeFieldName)).Name;
            else
            {
                IField shape = Enumerable.Range(0, _fields.FieldCount).Select(_fields.get_Field)
                    .FirstOrDefault(f => f.Type == esriFieldType.esriFieldTypeGeometry);
                ShapeFieldName = shape == null ? string.Empty : shape.Name;
            }
        }

        #region field positions

        internal int OidFieldIndex
        {
            get
            {
                for (int i = 0; i < _fields.FieldCount; i++)
                    if (_fields.get_Field(i).Type == esriFieldType.esriFieldTypeOID)
                        return i;
                return -1;
            }
        }

        internal int ShapeFieldIndex
        {
            get { return string.IsNullOrEmpty(ShapeFieldName) ? -1 : _fields.FindField(ShapeFieldName); }
        }

        private int GlobalIdFieldIndex
        {
            get
            {
                for (int i = 0; i < _fields.FieldCount; i++)
                    if (_fields.get_Field(i).Type == esriFieldType.esriFieldTypeGlobalID)
                        return i;
                return -1;
            }
        }

        #endregion

        #region rows

        internal InMemoryRow CreateNewRow()
        {
            object[] values = new object[_fields.FieldCount];
            for (int i = 0; i < values.Length; i++)
            {
                IField field = _fields.get_Field(i);
                if (field.DefaultValue != null && !(field.DefaultValue is DBNull))
                    values[i] = InMemoryRow.ConvertToField(field, field.DefaultValue);
            }
            return new InMemoryRow(this, -1, values);
        }

        internal InMemoryRow ReadRow(int oid)
        {
            object[] values;
            if (!_rows.TryGetValue(oid, out values))
                return null;
            return new InMemoryRow(this, oid, CopyValues(values));
        }

        private static object[] CopyValues(object[] values)
        {
            object[] copy = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
                copy[i] = values[i] is IClone clone ? clone.Clone() : values[i];
            return copy;
        }

        internal void StoreRow(InMemoryRow row)
        {
            if (row.Table != this)
                throw new System.Runtime.InteropServices.COMException("The row belongs to another table.");
            CheckRequired(row.Values);
            if (row.OID < 0)
            {
                int globalId = GlobalIdFieldIndex;
                if (globalId >= 0 && row.Values[globalId] == null)
                    row.Values[globalId] = Guid.NewGuid().ToString("B").ToUpperInvariant();
                row.OID = _nextOid++;
                _workspace.RecordChange(this, row.OID, null);
            }
            else
            {
                if (!_rows.ContainsKey(row.OID))
                    throw new System.Runtime.InteropServices.COMException("The row has been deleted.", unchecked((int)0x80040218));
                _workspace.RecordChange(this, row.OID, _rows[row.OID]);
            }
            esriDifferenceType change = _rows.ContainsKey(row.OID) ? esriDifferenceType.esriDifferenceTypeUpdateNoChange : esriDifferenceType.esriDifferenceTypeInsert;
            _rows[row.OID] = CopyValues(row.Values);
            // Told once the row is written; what the editor's listeners set on the row then is stored
            // with it, unless they aborted the operation (which put the row back) or deleted the row.
            if (_workspace.OnRowEdited(row, change) && _rows.ContainsKey(row.OID))
                _rows[row.OID] = CopyValues(row.Values);
        }

        /// <summary>A field that may not be null must have a value (object id and global id fields are filled here).</summary>
        private void CheckRequired(object[] values)
        {
            for (int i = 0; i < _fields.FieldCount; i++)
            {
                IField field = _fields.get_Field(i);
                if (field.IsNullable || field.Type == esriFieldType.esriFieldTypeOID || field.Type == esriFieldType.esriFieldTypeGlobalID)
                    continue;
                if (values[i] == null)
                    throw new System.Runtime.InteropServices.COMException("The field " + field.Name + " may not be null.", unchecked((int)0x80040952));
            }
        }

        internal void DeleteRow(int oid)
        {
            object[] old;
            if (!_rows.TryGetValue(oid, out old))
                throw new System.Runtime.InteropServices.COMException("The row has been deleted.", unchecked((int)0x80040218));
            InMemoryRow row = ReadRow(oid);
            _workspace.RecordChange(this, oid, old);
            _rows.Remove(oid);
            // Told once the row is removed: an abort of the operation in the event puts it back.
            _workspace.OnRowEdited(row, esriDifferenceType.esriDifferenceTypeDeleteNoChange);
        }

        /// <summary>Puts back a row as it was (used when edits are undone).</summary>
        internal void RestoreRow(int oid, object[] values)
        {
            if (values == null)
                _rows.Remove(oid);
            else
                _rows[oid] = values;
        }

        internal object[] PeekRow(int oid)
        {
            object[] values;
            return _rows.TryGetValue(oid, out values) ? values : null;
        }

        /// <summary>The object ids of the rows that meet the filter, in the filter's ORDER BY order (else by id).</summary>
        internal List<int> Query(IQueryFilter filter)
        {
            string where = filter == null ? null : filter.WhereClause;
            SqlWhereClause clause = SqlWhereClause.Parse(where);
            ISpatialFilter spatial = filter as ISpatialFilter;
            List<int> result = new List<int>();
            foreach (KeyValuePair<int, object[]> pair in _rows)
            {
                KeyValuePair<int, object[]> row = pair;
                if (!clause.Matches(name => FieldValue(row.Key, row.Value, name, where)))
                    continue;
                if (spatial != null && spatial.Geometry != null && !SpatiallyRelated(row.Value, spatial))
                    continue;
                result.Add(pair.Key);
            }
            IQueryFilterDefinition definition = filter as IQueryFilterDefinition;
            if (definition != null && !string.IsNullOrWhiteSpace(definition.PostfixClause))
                result = Order(result, definition.PostfixClause);
            return result;
        }

        private object FieldValue(int oid, object[] values, string name, string clause)
        {
            int index = _fields.FindField(name);
            if (index < 0)
                throw SqlWhereClause.Invalid(clause + " (no field " + name + ")");
            if (index == OidFieldIndex)
                return oid;
            return values[index];
        }

        private List<int> Order(List<int> oids, string postfix)
        {
            string text = postfix.Trim();
            if (!text.StartsWith("ORDER BY", StringComparison.OrdinalIgnoreCase))
                return oids;
            IOrderedEnumerable<int> ordered = null;
            foreach (string item in text.Substring(8).Split(','))
            {
                string expression = item.Trim();
                bool descending = false;
                if (expression.EndsWith(" DESC", StringComparison.OrdinalIgnoreCase))
                {
                    descending = true;
                    expression = expression.Substring(0, expression.Length - 5).Trim();
                }
                else if (expression.EndsWith(" ASC", StringComparison.OrdinalIgnoreCase))
                    expression = expression.Substring(0, expression.Length - 4).Trim();
                SqlWhereClause key = SqlWhereClause.Parse(expression);
                Func<int, object> keyOf = oid => key.Evaluate(name => FieldValue(oid, _rows[oid], name, postfix));
                IComparer<object> comparer = Comparer<object>.Create(CompareNullsFirst);
                if (ordered == null)
                    ordered = descending ? oids.OrderByDescending(keyOf, comparer) : oids.OrderBy(keyOf, comparer);
                else
                    ordered = descending ? ordered.ThenByDescending(keyOf, comparer) : ordered.ThenBy(keyOf, comparer);
            }
            return ordered == null ? oids : ordered.ToList();
        }

        private static int CompareNullsFirst(object a, object b)
        {
            bool na = SqlWhereClause.IsNull(a), nb = SqlWhereClause.IsNull(b);
            if (na || nb)
                return na == nb ? 0 : na ? -1 : 1;
            return SqlWhereClause.Compare(a, b);
        }

        #region spatial relation (by envelopes)

        /// <summary>
        /// Rows are related by their bounding boxes alone, unlike ArcGIS, which tests the actual
        /// shapes. Within and Contains compare the boxes. Every other relation, including
        /// intersects, touches and disjoint, counts as met wherever the boxes overlap, edges
        /// included. A row with no shape or an empty shape never matches. A curve that is not a
        /// point collection contributes only its end points, so an arc's bulge can lie outside its
        /// box.
        /// </summary>
        private bool SpatiallyRelated(object[] values, ISpatialFilter filter)
        {
            int index = string.IsNullOrEmpty(filter.GeometryField) ? ShapeFieldIndex : _fields.FindField(filter.GeometryField);
            if (index < 0)
                return false;
            IGeometry shape = values[index] as IGeometry;
            double[] a = Envelope(shape), b = Envelope(filter.Geometry);
            if (a == null || b == null)
                return false;
            bool overlap = a[0] <= b[2] && b[0] <= a[2] && a[1] <= b[3] && b[1] <= a[3];
            switch (filter.SpatialRel)
            {
                case esriSpatialRelEnum.esriSpatialRelWithin:
                    return a[0] >= b[0] && a[2] <= b[2] && a[1] >= b[1] && a[3] <= b[3];
                case esriSpatialRelEnum.esriSpatialRelContains:
                    return b[0] >= a[0] && b[2] <= a[2] && b[1] >= a[1] && b[3] <= a[3];
                default:
                    return overlap;
            }
        }

        /// <summary>xmin, ymin, xmax, ymax of the geometry's vertices; null for an empty or unknown geometry.</summary>
        private static double[] Envelope(IGeometry geometry)
        {
            if (geometry == null || geometry.IsEmpty)
                return null;
            if (geometry is IEnvelope envelope)
                return new[] { envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax };
            List<IPoint> points = new List<IPoint>();
            if (geometry is IPoint point)
                points.Add(point);
            else if (geometry is IPointCollection collection)
                for (int i = 0; i < collection.PointCount; i++)
                    points.Add(collection.get_Point(i));
            else if (geometry is ICurve curve)
            {
                points.Add(curve.FromPoint);
                points.Add(curve.ToPoint);
            }
            points = points.Where(p => p != null && !p.IsEmpty).ToList();
            if (points.Count == 0)
                return null;
            return new[] { points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y) };
        }

        #endregion

        #endregion

        #region IClass

        public void AddField(IField Field)
        {
            if (Field == null)
                throw new ArgumentNullException("Field");
            if (_fields.FindField(Field.Name) >= 0)
                throw new System.Runtime.InteropServices.COMException("The field " + Field.Name + " already exists.", unchecked((int)0x80040207));
            _fields.AddField(Field is IClone clone ? (IField)clone.Clone() : Field);
            foreach (int oid in _rows.Keys.ToList())
            {
                object[] values = _rows[oid];
                System.Array.Resize(ref values, _fields.FieldCount);
                if (Field.DefaultValue != null && !(Field.DefaultValue is DBNull))
                    values[values.Length - 1] = InMemoryRow.ConvertToField(Field, Field.DefaultValue);
                _rows[oid] = values;
            }
            if (Field.Type == esriFieldType.esriFieldTypeGeometry && string.IsNullOrEmpty(ShapeFieldName))
                ShapeFieldName = Field.Name;
        }

        public void DeleteField(IField Field)
        {
            int index = Field == null ? -1 : _fields.FindField(Field.Name);
            if (index < 0)
                throw new System.Runtime.InteropServices.COMException("The field does not exist.");
            if (index == OidFieldIndex)
                throw new System.Runtime.InteropServices.COMException("The object id field cannot be deleted.");
            string name = _fields.get_Field(index).Name;
            _fields.DeleteField(_fields.get_Field(index));
            foreach (int oid in _rows.Keys.ToList())
            {
                List<object> values = _rows[oid].ToList();
                values.RemoveAt(index);
                _rows[oid] = values.ToArray();
            }
            if (string.Equals(name, ShapeFieldName, StringComparison.OrdinalIgnoreCase))
                ShapeFieldName = string.Empty;
        }

        public void AddIndex(IIndex Index)
        {
            _indexes.Add(Index);
        }

        public void DeleteIndex(IIndex Index)
        {
            _indexes.Remove(Index);
        }

        public UID CLSID { get; private set; }
        public UID EXTCLSID { get; private set; }

        public object Extension
        {
            // The class extension is always null here, even after AlterClassExtensionCLSID sets an
            // extension class, whereas ArcGIS gives the loaded extension object of a class that
            // has one.
            get { return null; }
        }

        public IPropertySet ExtensionProperties { get; private set; }

        public IFields Fields
        {
            get { return _fields; }
        }

        public int FindField(string Name)
        {
            return _fields.FindField(Name);
        }

        public bool HasOID
        {
            get { return OidFieldIndex >= 0; }
        }

        public IIndexes Indexes
        {
            get { return _indexes; }
        }

        public string OIDFieldName
        {
            get { return HasOID ? _fields.get_Field(OidFieldIndex).Name : string.Empty; }
        }

        #endregion

        #region ITable

        public IRow CreateRow()
        {
            return CreateNewRow();
        }

        public IRowBuffer CreateRowBuffer()
        {
            return CreateNewRow();
        }

        public void DeleteSearchedRows(IQueryFilter queryFilter)
        {
            foreach (int oid in Query(queryFilter))
                DeleteRow(oid);
        }

        /// <summary>Null when there is no row with the id.</summary>
        public IRow GetRow(int OID)
        {
            // A missing id gives null in this stub, unlike ArcGIS, which throws a COMException;
            // GetFeature below throws instead.
            return ReadRow(OID);
        }

        public ICursor GetRows(object oids, bool recycling)
        {
            IEnumerable<int> ids = oids is IEnumerable<int> list ? list : ((System.Collections.IEnumerable)oids).Cast<object>().Select(Convert.ToInt32);
            return new InMemoryCursor(this, ids.ToList());
        }

        public ICursor Insert(bool useBuffering)
        {
            return new InMemoryCursor(this, null);
        }

        public int RowCount(IQueryFilter queryFilter)
        {
            return Query(queryFilter).Count;
        }

        public ICursor Search(IQueryFilter queryFilter, bool recycling)
        {
            return new InMemoryCursor(this, Query(queryFilter));
        }

        /// <summary>
        /// The selection type and the selection container are ignored: the set always keeps its ids
        /// in a list in memory, whatever kind of selection is asked for.
        /// </summary>
        public ISelectionSet Select(IQueryFilter queryFilter, esriSelectionType selType, esriSelectionOption selOption, IWorkspace selectionContainer)
        {
            if (selOption == esriSelectionOption.esriSelectionOptionEmpty)
                return new InMemorySelectionSet(this, new int[0]);
            IEnumerable<int> oids = Query(queryFilter);
            if (selOption == esriSelectionOption.esriSelectionOptionOnlyOne)
                oids = oids.Take(1);
            return new InMemorySelectionSet(this, oids);
        }

        public ICursor Update(IQueryFilter queryFilter, bool Recycling)
        {
            return new InMemoryCursor(this, Query(queryFilter));
        }

        /// <summary>
        /// The buffer's values of the filter's SubFields are written to each matching row; with
        /// SubFields "*", every field of the buffer that holds a value.
        /// </summary>
        public void UpdateSearchedRows(IQueryFilter queryFilter, IRowBuffer buffer)
        {
            string subFields = queryFilter == null ? "*" : queryFilter.SubFields;
            HashSet<int> listed = null;
            if (!string.IsNullOrWhiteSpace(subFields) && subFields.Trim() != "*")
                listed = new HashSet<int>(subFields.Split(',').Select(f => _fields.FindField(f.Trim())).Where(i => i >= 0));
            foreach (int oid in Query(queryFilter))
            {
                InMemoryRow row = ReadRow(oid);
                for (int i = 0; i < _fields.FieldCount; i++)
                {
                    IField field = _fields.get_Field(i);
                    if (!field.Editable || (listed != null && !listed.Contains(i)))
                        continue;
                    object value = buffer.get_Value(i);
                    if (listed != null || (value != null && !(value is DBNull)))
                        row.set_Value(i, value);
                }
                row.Store();
            }
        }

        #endregion

        #region IFeatureClass

        public esriGeometryType ShapeType
        {
            get
            {
                int index = ShapeFieldIndex;
                IGeometryDef def = index < 0 ? null : _fields.get_Field(index).GeometryDef;
                return def == null ? esriGeometryType.esriGeometryNull : def.GeometryType;
            }
        }

        public string ShapeFieldName { get; private set; }
        public esriFeatureType FeatureType { get; private set; }

        public int FeatureClassID
        {
            get { return ObjectClassID; }
        }

        /// <summary>
        /// LengthField and AreaField are always null here, whereas in ArcGIS a geodatabase feature
        /// class gives its length field for lines and polygons and its area field for polygons.
        /// </summary>
        public IField LengthField
        {
            get { return null; }
        }

        public IField AreaField
        {
            get { return null; }
        }

        public IFeature CreateFeature()
        {
            return CreateNewRow();
        }

        public IFeatureBuffer CreateFeatureBuffer()
        {
            return CreateNewRow();
        }

        public IFeature GetFeature(int ID)
        {
            InMemoryRow row = ReadRow(ID);
            if (row == null)
                throw new System.Runtime.InteropServices.COMException("A feature with the object id " + ID + " does not exist.", unchecked((int)0x80040218));
            return row;
        }

        public IFeatureCursor GetFeatures(object fids, bool Recycling)
        {
            return (IFeatureCursor)GetRows(fids, Recycling);
        }

        public int FeatureCount(IQueryFilter QueryFilter)
        {
            return RowCount(QueryFilter);
        }

        IFeatureCursor IFeatureClass.Search(IQueryFilter filter, bool Recycling)
        {
            return new InMemoryCursor(this, Query(filter));
        }

        IFeatureCursor IFeatureClass.Update(IQueryFilter filter, bool Recycling)
        {
            return new InMemoryCursor(this, Query(filter));
        }

        IFeatureCursor IFeatureClass.Insert(bool useBuffering)
        {
            return new InMemoryCursor(this, null);
        }

        #endregion

        #region IGeoDataset

        public ISpatialReference SpatialReference
        {
            get
            {
                int index = ShapeFieldIndex;
                IGeometryDef def = index < 0 ? null : _fields.get_Field(index).GeometryDef;
                return def == null ? null : def.SpatialReference;
            }
        }

        /// <summary>The envelope of all the shapes (empty when there is none).</summary>
        public IEnvelope Extent
        {
            get
            {
                EnvelopeClass extent = new EnvelopeClass { SpatialReference = SpatialReference };
                int index = ShapeFieldIndex;
                if (index < 0)
                    return extent;
                List<double[]> boxes = _rows.Values.Select(v => Envelope(v[index] as IGeometry)).Where(b => b != null).ToList();
                if (boxes.Count > 0)
                    extent.PutCoords(boxes.Min(b => b[0]), boxes.Min(b => b[1]), boxes.Max(b => b[2]), boxes.Max(b => b[3]));
                return extent;
            }
        }

        #endregion

        #region IObjectClass

        public string AliasName { get; private set; }
        public int ObjectClassID { get; private set; }

        public IEnumRelationshipClass get_RelationshipClasses(esriRelRole Role)
        {
            // No relationship class is ever listed, whatever the role, unlike ArcGIS, which
            // enumerates the relationship classes the object class takes part in.
            return new EmptyRelationshipClasses();
        }

        private class EmptyRelationshipClasses : IEnumRelationshipClass
        {
            public IRelationshipClass Next()
            {
                return null;
            }

            public void Reset()
            {
            }
        }

        public bool CanBypassEditSession()
        {
            return true;
        }

        public bool CanBypassStoreMethod()
        {
            return true;
        }

        #endregion

        #region IDataset

        public string BrowseName { get; set; }

        public bool CanCopy()
        {
            return false;
        }

        public bool CanDelete()
        {
            return true;
        }

        public bool CanRename()
        {
            return true;
        }

        public string Category
        {
            get { return string.IsNullOrEmpty(ShapeFieldName) ? "Table" : "Feature Class"; }
        }

        public IDataset Copy(string copyName, IWorkspace copyWorkspace)
        {
            throw new NotSupportedException("The stand-in does not copy datasets.");
        }

        public void Delete()
        {
            _workspace.RemoveTable(this);
        }

        public IName FullName
        {
            get { return new TableNameClass(_workspace, Name, Type, ObjectClassID); }
        }

        public string Name { get; private set; }

        public IPropertySet PropertySet
        {
            get { return new PropertySetClass(); }
        }

        public void Rename(string Name)
        {
            _workspace.RenameTable(this, Name);
            this.Name = Name;
            BrowseName = Name;
        }

        public IEnumDataset Subsets
        {
            get { return new InMemoryWorkspace.DatasetEnum(new List<IDataset>()); }
        }

        public esriDatasetType Type
        {
            get { return string.IsNullOrEmpty(ShapeFieldName) ? esriDatasetType.esriDTTable : esriDatasetType.esriDTFeatureClass; }
        }

        public IWorkspace Workspace
        {
            get { return _workspace; }
        }

        #endregion

        #region edit information, capabilities, versioning

        public bool IsBeingEdited()
        {
            return _workspace.IsBeingEdited();
        }

        public bool CanEdit
        {
            get { return true; }
        }

        public bool CanRedo
        {
            get { return false; }
        }

        public bool CanUndo
        {
            get { return false; }
        }

        public bool CanSelect
        {
            get { return true; }
        }

        public int AllowableComponents
        {
            get { return 0; }
        }

        /// <summary>There are no database statistics to update in memory.</summary>
        public void Analyze(int tableComponents)
        {
        }

        /// <summary>
        /// The lock is switched without any check, whereas ArcGIS throws when an exclusive lock is
        /// asked for while other connections hold shared locks.
        /// </summary>
        public void ChangeSchemaLock(esriSchemaLock schemaLock)
        {
            _schemaLock = schemaLock;
        }

        public void GetCurrentSchemaLocks(out IEnumSchemaLockInfo schemaLockInfo)
        {
            // Only this table's own lock is reported, under the current operating-system user,
            // whereas ArcGIS lists every lock held on the dataset, including those of other
            // connections.
            schemaLockInfo = new SchemaLocks(new SchemaLockInfo(_schemaLock, Name));
        }

        private class SchemaLockInfo : ISchemaLockInfo
        {
            public SchemaLockInfo(esriSchemaLock type, string table)
            {
                SchemaLockType = type;
                TableName = table;
                UserName = Environment.UserName;
            }

            public esriSchemaLock SchemaLockType { get; private set; }
            public string TableName { get; private set; }
            public string UserName { get; private set; }
        }

        private class SchemaLocks : IEnumSchemaLockInfo
        {
            private readonly ISchemaLockInfo _info;
            private bool _done;

            public SchemaLocks(ISchemaLockInfo info)
            {
                _info = info;
            }

            public ISchemaLockInfo Next()
            {
                if (_done)
                    return null;
                _done = true;
                return _info;
            }

            public void Reset()
            {
                _done = false;
            }
        }

        public bool IsRegisteredAsVersioned { get; private set; }

        public void RegisterAsVersioned(bool isVersioned)
        {
            IsRegisteredAsVersioned = isVersioned;
        }

        public void RegisterAsVersioned3(bool moveEditsToBase)
        {
            IsRegisteredAsVersioned = true;
        }

        public void UnRegisterAsVersioned3(bool compressDefault)
        {
            IsRegisteredAsVersioned = false;
        }

        public void GetVersionRegistrationInfo(out bool isRegistered, out bool isMovingEditsToBase)
        {
            isRegistered = IsRegisteredAsVersioned;
            isMovingEditsToBase = false;
        }

        public bool HasUncompressedEdits
        {
            get { return false; }
        }

        public bool SupportsMovingEditsToBase()
        {
            return false;
        }

        public IVersion Version
        {
            get { return _workspace as IVersion; }
        }

        #endregion

        #region schema edits

        public void AlterAliasName(string Name)
        {
            AliasName = Name;
        }

        public void AlterDefaultValue(string FieldName, object Value)
        {
            FieldEdit(FieldName).DefaultValue_2 = Value;
        }

        public void AlterDomain(string FieldName, IDomain Domain)
        {
            FieldEdit(FieldName).Domain_2 = Domain;
        }

        public void AlterFieldAliasName(string FieldName, string AliasName)
        {
            FieldEdit(FieldName).AliasName_2 = AliasName;
        }

        public void AlterInstanceCLSID(UID InstanceCLSID)
        {
            CLSID = InstanceCLSID;
        }

        public void AlterClassExtensionCLSID(UID ClassExtensionCLSID, IPropertySet classExtensionProperties)
        {
            EXTCLSID = ClassExtensionCLSID;
            ExtensionProperties = classExtensionProperties;
        }

        private IFieldEdit FieldEdit(string fieldName)
        {
            int index = _fields.FindField(fieldName);
            if (index < 0)
                throw new System.Runtime.InteropServices.COMException("The field " + fieldName + " does not exist.");
            IFieldEdit edit = _fields.get_Field(index) as IFieldEdit;
            if (edit == null)
                throw new System.Runtime.InteropServices.COMException("The field " + fieldName + " cannot be changed.");
            return edit;
        }

        /// <summary>Adds a global id field; the rows there are get new global ids.</summary>
        public void AddGlobalID(string globalIDFieldName)
        {
            if (HasGlobalID)
                throw new System.Runtime.InteropServices.COMException("The table already has a global id field.");
            FieldClass field = new FieldClass();
            field.Name_2 = globalIDFieldName;
            field.Type_2 = esriFieldType.esriFieldTypeGlobalID;
            AddField(field);
            int index = GlobalIdFieldIndex;
            foreach (object[] values in _rows.Values)
                values[index] = Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        public void DeleteGlobalID()
        {
            int index = GlobalIdFieldIndex;
            if (index >= 0)
                DeleteField(_fields.get_Field(index));
        }

        public bool HasGlobalID
        {
            get { return GlobalIdFieldIndex >= 0; }
        }

        public string GlobalIDFieldName
        {
            get { return HasGlobalID ? _fields.get_Field(GlobalIdFieldIndex).Name : string.Empty; }
        }

        public string CreatorFieldName { get; set; }
        public string CreatedAtFieldName { get; set; }
        public string EditorFieldName { get; set; }
        public string EditedAtFieldName { get; set; }
        public bool IsTimeInUTC { get; set; }

        #endregion

        #region ISubtypes

        public bool HasSubtype
        {
            get { return !string.IsNullOrEmpty(_subtypeFieldName); }
        }

        public string SubtypeFieldName
        {
            get { return _subtypeFieldName ?? string.Empty; }
            set { _subtypeFieldName = value; }
        }

        public int SubtypeFieldIndex
        {
            get { return HasSubtype ? _fields.FindField(_subtypeFieldName) : -1; }
        }

        public int DefaultSubtypeCode { get; set; }

        public IEnumSubtype Subtypes
        {
            get { return new SubtypeEnum(_subtypes.ToList()); }
        }

        public void AddSubtype(int SubtypeCode, string SubtypeName)
        {
            _subtypes[SubtypeCode] = SubtypeName;
        }

        public void DeleteSubtype(int SubtypeCode)
        {
            _subtypes.Remove(SubtypeCode);
        }

        public string get_SubtypeName(int SubtypeCode)
        {
            string name;
            if (!_subtypes.TryGetValue(SubtypeCode, out name))
                throw new System.Runtime.InteropServices.COMException("There is no subtype " + SubtypeCode + ".");
            return name;
        }

        /// <summary>The subtype's own domain for the field, else the field's domain.</summary>
        public IDomain get_Domain(int SubtypeCode, string FieldName)
        {
            IDomain domain;
            if (_subtypeDomains.TryGetValue(SubtypeCode + "|" + FieldName, out domain))
                return domain;
            int index = _fields.FindField(FieldName);
            return index < 0 ? null : _fields.get_Field(index).Domain;
        }

        public IndexedProperty<int, string, IDomain> Domain
        {
            get { return new IndexedProperty<int, string, IDomain>(get_Domain); }
        }

        public void set_Domain(int SubtypeCode, string FieldName, IDomain Domain)
        {
            _subtypeDomains[SubtypeCode + "|" + FieldName] = Domain;
        }

        public object get_DefaultValue(int SubtypeCode, string FieldName)
        {
            object value;
            if (_subtypeDefaults.TryGetValue(SubtypeCode + "|" + FieldName, out value))
                return value;
            int index = _fields.FindField(FieldName);
            return index < 0 ? null : _fields.get_Field(index).DefaultValue;
        }

        public void set_DefaultValue(int SubtypeCode, string FieldName, object Value)
        {
            _subtypeDefaults[SubtypeCode + "|" + FieldName] = Value;
        }

        private class SubtypeEnum : IEnumSubtype
        {
            private readonly List<KeyValuePair<int, string>> _items;
            private int _next;

            public SubtypeEnum(List<KeyValuePair<int, string>> items)
            {
                _items = items;
            }

            public string Next(out int SubtypeCode)
            {
                if (_next >= _items.Count)
                {
                    SubtypeCode = 0;
                    return null;
                }
                KeyValuePair<int, string> item = _items[_next++];
                SubtypeCode = item.Key;
                return item.Value;
            }

            public void Reset()
            {
                _next = 0;
            }
        }

        #endregion
        /// <summary>An in-memory class stands directly in its workspace, never in a feature dataset.</summary>
        public IFeatureDataset FeatureDataset { get { return null; } }
    }
}
