// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// A workspace whose tables and domains live in memory only, as long as the process. The one
    /// named "in_memory" is the geoprocessing scratch workspace; the workspace factory makes others
    /// (one per path). Edit sessions keep the changes made since StartEditing, so StopEditing(false)
    /// and AbortEditOperation put the rows back as they were.
    /// </summary>
    public class InMemoryWorkspace : IWorkspace, IFeatureWorkspace, IWorkspace2, IWorkspaceEdit2, IWorkspaceDomains2, IDataset, ISQLSyntax
    {
        private readonly string _pathName;
        private readonly List<InMemoryTable> _tables = new List<InMemoryTable>();
        private readonly List<IDomain> _domains = new List<IDomain>();
        private int _nextDomainId = 1;
        private bool _isBeingEdited;
        private bool _isInEditOperation;
        // Rows as they were before the session (or operation) first changed them: table, object id -> values (null: the row did not exist).
        private Dictionary<Tuple<InMemoryTable, int>, object[]> _sessionChanges;
        private Dictionary<Tuple<InMemoryTable, int>, object[]> _operationChanges;
        private int _restores;

        public InMemoryWorkspace()
            : this("in_memory")
        {
        }

        public InMemoryWorkspace(string pathName)
        {
            _pathName = pathName;
            ConnectionProperties = new PropertySetClass();
            ConnectionProperties.SetProperty("DATABASE", pathName);
        }

        public string PathName
        {
            get { return _pathName; }
        }

        #region IWorkspace

        public IPropertySet ConnectionProperties { get; private set; }

        public esriWorkspaceType Type
        {
            get { return esriWorkspaceType.esriLocalDatabaseWorkspace; }
        }

        public IWorkspaceFactory WorkspaceFactory
        {
            get { return new InMemoryWorkspaceFactoryClass(); }
        }

        public IEnumDatasetName get_DatasetNames(esriDatasetType DatasetType)
        {
            return new DatasetNameEnum(TablesOf(DatasetType).Select(t => (IDatasetName)t.FullName).ToList());
        }

        public IEnumDataset get_Datasets(esriDatasetType DatasetType)
        {
            return new DatasetEnum(TablesOf(DatasetType).Cast<IDataset>().ToList());
        }

        private IEnumerable<InMemoryTable> TablesOf(esriDatasetType type)
        {
            return _tables.Where(t => type == esriDatasetType.esriDTAny || t.Type == type).ToList();
        }

        public void ExecuteSQL(string sqlStmt)
        {
            throw new NotSupportedException("The in-memory workspace runs no SQL statements.");
        }

        public bool Exists()
        {
            // Fixed at true in this stub. ArcObjects checks that the workspace's data source still
            // exists.
            return true;
        }

        public bool IsDirectory()
        {
            return false;
        }

        #endregion

        #region tables

        private InMemoryTable Find(string name)
        {
            string shortName = name == null ? null : name.Substring(name.LastIndexOf('.') + 1);
            return _tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                   ?? _tables.FirstOrDefault(t => string.Equals(t.Name, shortName, StringComparison.OrdinalIgnoreCase));
        }

        public ITable OpenTable(string Name)
        {
            InMemoryTable table = Find(Name);
            if (table == null)
                throw new COMException("The table " + Name + " was not found.", unchecked((int)0x80040351));
            return table;
        }

        public IFeatureClass OpenFeatureClass(string Name)
        {
            InMemoryTable table = Find(Name);
            if (table == null || table.Type != esriDatasetType.esriDTFeatureClass)
                throw new COMException("The feature class " + Name + " was not found.", unchecked((int)0x80040351));
            return table;
        }

        public ITable CreateTable(string Name, IFields Fields, UID CLSID, UID EXTCLSID, string ConfigKeyword)
        {
            return Create(Name, Fields, CLSID, EXTCLSID, esriFeatureType.esriFTSimple, null);
        }

        public IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID, esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword)
        {
            return Create(Name, Fields, CLSID, EXTCLSID, FeatureType, ShapeFieldName);
        }

        private InMemoryTable Create(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("Name");
            if (fields == null)
                throw new ArgumentNullException("Fields");
            if (Find(name) != null && string.Equals(Find(name).Name, name, StringComparison.OrdinalIgnoreCase))
                throw new COMException("The table " + name + " already exists.", unchecked((int)0x80040352));
            InMemoryTable table = new InMemoryTable(this, name, fields, clsid, extClsid, featureType, shapeFieldName);
            _tables.Add(table);
            return table;
        }

        public bool get_NameExists(esriDatasetType Type, string Name)
        {
            return _tables.Any(t => string.Equals(t.Name, Name, StringComparison.OrdinalIgnoreCase) &&
                                    (Type == esriDatasetType.esriDTAny || t.Type == Type));
        }

        internal void RemoveTable(InMemoryTable table)
        {
            _tables.Remove(table);
        }

        internal void RenameTable(InMemoryTable table, string name)
        {
            if (_tables.Any(t => t != table && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new COMException("The name " + name + " is already in use.", unchecked((int)0x80040352));
        }

        #endregion

        #region IWorkspaceEdit

        /// <summary>
        /// The withUndoRedo argument is ignored in this stub. In ArcObjects it decides whether the
        /// session's edit operations can later be undone and redone.
        /// </summary>
        public void StartEditing(bool withUndoRedo)
        {
            if (_isBeingEdited)
                throw new COMException("The workspace is already being edited.", unchecked((int)0x80040355));
            _isBeingEdited = true;
            _sessionChanges = new Dictionary<Tuple<InMemoryTable, int>, object[]>();
        }

        public void StopEditing(bool saveEdits)
        {
            if (!_isBeingEdited)
                throw new COMException("The workspace is not being edited.", unchecked((int)0x80040356));
            if (_isInEditOperation)
                AbortEditOperation();
            if (!saveEdits)
                Restore(_sessionChanges);
            _sessionChanges = null;
            _isBeingEdited = false;
        }

        public void StartEditOperation()
        {
            if (_isInEditOperation)
                throw new COMException("An edit operation is already in progress.", unchecked((int)0x80040357));
            _isInEditOperation = true;
            _operationChanges = new Dictionary<Tuple<InMemoryTable, int>, object[]>();
        }

        public void StopEditOperation()
        {
            _isInEditOperation = false;
            _operationChanges = null;
        }

        public void AbortEditOperation()
        {
            if (_isInEditOperation)
                Restore(_operationChanges);
            _isInEditOperation = false;
            _operationChanges = null;
        }

        public bool IsBeingEdited()
        {
            return _isBeingEdited;
        }

        public bool IsInEditOperation
        {
            get { return _isInEditOperation; }
        }

        /// <summary>The changes of the current edit session (none outside a session); an IDataChangesEx.</summary>
        public object get_EditDataChanges(esriEditDataChangesType editChangeType)
        {
            var changes = editChangeType == esriEditDataChangesType.esriEditDataChangesWithinOperation ? _operationChanges : _sessionChanges;
            return new InMemoryDataChanges(changes);
        }

        /// <summary>Only aborting is supported: there is no undo history in memory.</summary>
        public void UndoEditOperation()
        {
            // Undo always throws in this stub, whatever StartEditing was given. ArcObjects undoes
            // the last completed edit operation when the session was started with undo and redo.
            throw new NotSupportedException("The in-memory workspace keeps no undo history.");
        }

        public void RedoEditOperation()
        {
            // Redo likewise always throws here. ArcObjects redoes the last undone operation in a
            // session started with undo and redo.
            throw new NotSupportedException("The in-memory workspace keeps no redo history.");
        }

        public void HasEdits(ref bool pHasEdits)
        {
            pHasEdits = _sessionChanges != null && _sessionChanges.Count > 0;
        }

        public void HasUndos(ref bool pHasUndos)
        {
            // Fixed at false in this stub. ArcObjects reports whether there is an edit operation
            // that can be undone.
            pHasUndos = false;
        }

        public void HasRedos(ref bool pHasRedos)
        {
            // Fixed at false in this stub. ArcObjects reports whether there is an undone operation
            // that can be redone.
            pHasRedos = false;
        }

        /// <summary>
        /// Empty in this stub, unlike ArcObjects, where this turns undo and redo on for the edit
        /// session.
        /// </summary>
        public void EnableUndoRedo()
        {
        }

        /// <summary>
        /// Empty in this stub, unlike ArcObjects, where this turns undo and redo off for the edit
        /// session.
        /// </summary>
        public void DisableUndoRedo()
        {
        }

        /// <summary>
        /// Raised while the workspace is being edited, during Store and Delete, once the table is
        /// written: a row created (Insert, with its new object id), changed (UpdateNoChange) or
        /// deleted (DeleteNoChange). The host's editor listens to it.
        /// </summary>
        public event Action<IRow, esriDifferenceType> RowEdited;

        /// <summary>Raises RowEdited; false when the listeners put rows back (aborted the operation).</summary>
        internal bool OnRowEdited(IRow row, esriDifferenceType change)
        {
            int restores = _restores;
            if (_isBeingEdited && RowEdited != null)
                RowEdited(row, change);
            return restores == _restores;
        }

        /// <summary>Called by a table before it changes a row: keeps the row's first state for the session and the operation.</summary>
        internal void RecordChange(InMemoryTable table, int oid, object[] before)
        {
            Tuple<InMemoryTable, int> key = Tuple.Create(table, oid);
            if (_sessionChanges != null && !_sessionChanges.ContainsKey(key))
                _sessionChanges[key] = before;
            if (_operationChanges != null && !_operationChanges.ContainsKey(key))
                _operationChanges[key] = before;
        }

        private void Restore(Dictionary<Tuple<InMemoryTable, int>, object[]> changes)
        {
            _restores++;
            if (changes == null)
                return;
            foreach (KeyValuePair<Tuple<InMemoryTable, int>, object[]> change in changes)
            {
                change.Key.Item1.RestoreRow(change.Key.Item2, change.Value);
                // What the session remembered for a row the operation had put in place stays right.
                if (_sessionChanges != null && changes != _sessionChanges && _sessionChanges.ContainsKey(change.Key) &&
                    _sessionChanges[change.Key] == change.Value)
                    _sessionChanges.Remove(change.Key);
            }
        }

        #endregion

        #region IWorkspaceDomains

        public IEnumDomain Domains
        {
            get { return new DomainEnum(_domains.ToList()); }
        }

        public IndexedProperty<string, IDomain> DomainByName
        {
            get { return new IndexedProperty<string, IDomain>(get_DomainByName); }
        }

        /// <summary>Null when there is no domain of that name.</summary>
        public IDomain get_DomainByName(string Name)
        {
            return _domains.FirstOrDefault(d => string.Equals(d.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumDomain get_DomainsByFieldType(esriFieldType Type)
        {
            return new DomainEnum(_domains.Where(d => d.FieldType == Type).ToList());
        }

        public int AddDomain(IDomain Domain)
        {
            if (Domain == null || string.IsNullOrEmpty(Domain.Name))
                throw new COMException("A domain needs a name.");
            if (get_DomainByName(Domain.Name) != null)
                throw new COMException("The domain " + Domain.Name + " already exists.", unchecked((int)0x80040358));
            int id = _nextDomainId++;
            if (Domain is DomainBase domainBase)
                domainBase.DomainID = id;
            _domains.Add(Domain);
            return id;
        }

        public void DeleteDomain(string Name)
        {
            if (!get_CanDeleteDomain(Name))
                throw new COMException("The domain " + Name + " is in use or does not exist.", unchecked((int)0x80040359));
            _domains.Remove(get_DomainByName(Name));
        }

        public IndexedProperty<string, bool> CanDeleteDomain
        {
            get { return new IndexedProperty<string, bool>(get_CanDeleteDomain); }
        }

        /// <summary>A domain that a field uses cannot be deleted.</summary>
        public bool get_CanDeleteDomain(string Name)
        {
            IDomain domain = get_DomainByName(Name);
            if (domain == null)
                return false;
            foreach (InMemoryTable table in _tables)
                for (int i = 0; i < table.Fields.FieldCount; i++)
                    if (table.Fields.get_Field(i).Domain == domain)
                        return false;
            return true;
        }

        public void AlterDomain(IDomain Domain)
        {
            IDomain existing = get_DomainByName(Domain.Name);
            if (existing == null)
                throw new COMException("The domain " + Domain.Name + " does not exist.");
            _domains[_domains.IndexOf(existing)] = Domain;
        }

        #endregion

        #region IDataset

        public string BrowseName
        {
            get { return _pathName; }
            // The setter ignores its value in this stub, so BrowseName always stays the path name.
            // In ArcObjects it sets the name shown for the dataset.
            set { }
        }

        public bool CanCopy()
        {
            return false;
        }

        public bool CanDelete()
        {
            return false;
        }

        public bool CanRename()
        {
            return false;
        }

        public string Category
        {
            get { return "In Memory Workspace"; }
        }

        public IDataset Copy(string copyName, IWorkspace copyWorkspace)
        {
            throw new NotSupportedException("The in-memory workspace cannot be copied.");
        }

        public void Delete()
        {
            throw new NotSupportedException("The in-memory workspace cannot be deleted.");
        }

        public IName FullName
        {
            get
            {
                WorkspaceNameClass name = new WorkspaceNameClass();
                name.WorkspaceFactoryProgID = InMemoryWorkspaceFactoryClass.ProgID;
                name.PathName = _pathName;
                name.ConnectionProperties = ConnectionProperties;
                return name;
            }
        }

        public string Name
        {
            get { return _pathName; }
        }

        public IPropertySet PropertySet
        {
            get { return ConnectionProperties; }
        }

        public void Rename(string Name)
        {
            throw new NotSupportedException("The in-memory workspace cannot be renamed.");
        }

        public IEnumDataset Subsets
        {
            get { return get_Datasets(esriDatasetType.esriDTAny); }
        }

        esriDatasetType IDataset.Type
        {
            get { return esriDatasetType.esriDTContainer; }
        }

        public IWorkspace Workspace
        {
            get { return this; }
        }

        #endregion

        #region ISQLSyntax

        /// <summary>Splits "database.owner.table" (the leading parts may be missing).</summary>
        public void ParseTableName(string FullName, out string dbName, out string ownerName, out string TableName)
        {
            string[] parts = (FullName ?? string.Empty).Split('.');
            TableName = parts[parts.Length - 1];
            ownerName = parts.Length > 1 ? parts[parts.Length - 2] : string.Empty;
            dbName = parts.Length > 2 ? parts[parts.Length - 3] : string.Empty;
        }

        public string QualifyTableName(string dbName, string ownerName, string TableName)
        {
            return string.Join(".", new[] { dbName, ownerName, TableName }.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>Splits "database.owner.table.column" (the leading parts may be missing).</summary>
        public void ParseColumnName(string FullName, out string dbName, out string ownerName, out string TableName, out string columnName)
        {
            string[] parts = (FullName ?? string.Empty).Split('.');
            columnName = parts[parts.Length - 1];
            TableName = parts.Length > 1 ? parts[parts.Length - 2] : string.Empty;
            ownerName = parts.Length > 2 ? parts[parts.Length - 3] : string.Empty;
            dbName = parts.Length > 3 ? parts[parts.Length - 4] : string.Empty;
        }

        /// <summary>"table.column", or the column alone without a table name.</summary>
        public string QualifyColumnName(string TableName, string ColumnName)
        {
            return string.IsNullOrEmpty(TableName) ? ColumnName : TableName + "." + ColumnName;
        }

        /// <summary>Queries of the in-memory workspace take DISTINCT prefixes and ORDER BY postfixes.</summary>
        public int GetSupportedClauses()
        {
            // A fixed pair of clauses in this stub. ArcObjects reports the clauses that the
            // workspace's database supports.
            return (int)esriSQLClauses.esriSQLClause_Distinct | (int)esriSQLClauses.esriSQLClause_OrderBy;
        }

        /// <summary>Standard SQL wildcards and identifier quotes.</summary>
        public string GetSpecialCharacter(esriSQLSpecialCharacters sqlSC)
        {
            switch (sqlSC)
            {
                case esriSQLSpecialCharacters.esriSQL_WildcardManyMatch:
                    return "%";
                case esriSQLSpecialCharacters.esriSQL_WildcardSingleMatch:
                    return "_";
                case esriSQLSpecialCharacters.esriSQL_DelimitedIdentifierPrefix:
                case esriSQLSpecialCharacters.esriSQL_DelimitedIdentifierSuffix:
                    return "\"";
                default:
                    return string.Empty;
            }
        }

        public string GetFunctionName(esriSQLFunctionName sqlFunc)
        {
            switch (sqlFunc)
            {
                case esriSQLFunctionName.esriSQL_UPPER:
                    return "UPPER";
                case esriSQLFunctionName.esriSQL_LOWER:
                    return "LOWER";
                default:
                    // Functions other than UPPER and LOWER give an empty string in this stub.
                    // ArcObjects gives the name the database uses for each function it supports.
                    return string.Empty;
            }
        }

        #endregion

        #region enumerations

        internal class DatasetEnum : IEnumDataset
        {
            private readonly List<IDataset> _items;
            private int _next;

            public DatasetEnum(List<IDataset> items)
            {
                _items = items;
            }

            public IDataset Next()
            {
                return _next < _items.Count ? _items[_next++] : null;
            }

            public void Reset()
            {
                _next = 0;
            }
        }

        private class DatasetNameEnum : IEnumDatasetName
        {
            private readonly List<IDatasetName> _items;
            private int _next;

            public DatasetNameEnum(List<IDatasetName> items)
            {
                _items = items;
            }

            public IDatasetName Next()
            {
                return _next < _items.Count ? _items[_next++] : null;
            }

            public void Reset()
            {
                _next = 0;
            }
        }

        private class DomainEnum : IEnumDomain
        {
            private readonly List<IDomain> _items;
            private int _next;

            public DomainEnum(List<IDomain> items)
            {
                _items = items;
            }

            public IDomain Next()
            {
                return _next < _items.Count ? _items[_next++] : null;
            }

            public void Reset()
            {
                _next = 0;
            }
        }

        #endregion
        public IndexedProperty<esriDatasetType, IEnumDatasetName> DatasetNames { get { return new IndexedProperty<esriDatasetType, IEnumDatasetName>(get_DatasetNames); } }
        public IndexedProperty<esriDatasetType, IEnumDataset> Datasets { get { return new IndexedProperty<esriDatasetType, IEnumDataset>(get_Datasets); } }
        public IndexedProperty<esriDatasetType, string, bool> NameExists { get { return new IndexedProperty<esriDatasetType, string, bool>(get_NameExists); } }
    }
}
