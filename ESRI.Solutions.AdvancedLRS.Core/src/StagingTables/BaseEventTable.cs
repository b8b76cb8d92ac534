/*
 * Wraps a geodatabase event table in a COM-visible object that implements the same table, dataset,
 * versioning, schema-lock and object-class interfaces, and forwards almost every call to the
 * wrapped ITable. Six query-filter operations (DeleteSearchedRows, RowCount, Search, Select,
 * Update, UpdateSearchedRows) first run the caller's filter through GetCloneOrDefault and pass the
 * result to a TemporalViewDateImplementation, which adds a temporal clause unless
 * SuppressTemporalFilter is set. Before nearly every forwarded call, checkForDisposedTable probes
 * the cached table and reopens it through the BaseEventTableName if its COM object was released.
 * The same name object supplies the date field names, the view date and the FullName, and
 * EmptyCache rebuilds the temporal helper from it.
 */
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.StagingTables
{
    /// <summary>
    /// Registered for COM under a fixed GUID and ProgId; ClassInterfaceType.None means COM clients
    /// reach the object only through the interfaces listed on the class.
    /// </summary>
    [ComVisible(true)]
    [Guid("8B7D6115-9A3E-40AF-930D-DF3ACBC1C38E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.Core.StagingTables.BaseEventTable")]
    public class BaseEventTable: IClass, IDataset, IDatasetEdit, IDatasetEditInfo, ITable, ITableCapabilities,
        IVersionedObject3, IDatasetAnalyze, ISchemaLock, IObjectClass, IObjectClassInfo2, IVersionEvents2
    {
        /// <summary>
        /// Shared by all instances and written to only when checkForDisposedTable catches a
        /// released table.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Not readonly because checkForDisposedTable can swap in a freshly opened table; every
        /// other member reads it after that check.
        /// </summary>
        private ITable _eventTable;
        /// <summary>
        /// Used to reopen the table, to build the temporal helper, and returned as FullName.
        /// </summary>
        private readonly BaseEventTableName _baseEventTableName;
        /// <summary>
        /// Set in the constructor and replaced by EmptyCache; the filtered operations still test it
        /// for null before use.
        /// </summary>
        private TemporalViewDateImplementation _temporalViewDateImplementation;
        /// <summary>
        /// When true, the six filtered operations pass their filter to the table without any
        /// temporal clause; the filter still goes through GetCloneOrDefault and ComReleaser.
        /// </summary>
        public bool SuppressTemporalFilter { get; set; }
        public ITable EventTable
        {//The internal, cached version of the EventTable
            get { return _eventTable; }
        }

        /// <summary>
        /// The table must be non-null and implement IDataset, because its workspace is read here
        /// through a direct cast.
        /// </summary>
        internal BaseEventTable(ITable eventTable, BaseEventTableName baseEventTableName)
        {
            _eventTable = eventTable;
            _baseEventTableName = baseEventTableName;

            // The workspace's DBMS type is handed to the temporal helper along with the name
            // object's from/to date field names and view date.
            var dbType = ((IDataset) _eventTable).Workspace.GetDBMSType();
            _temporalViewDateImplementation =  new TemporalViewDateImplementation(baseEventTableName.FromDateFieldName, baseEventTableName.ToDateFieldName, baseEventTableName.TemporalViewDate, dbType);
            // Temporal filtering starts enabled for every new wrapper.
            SuppressTemporalFilter = false;

        }


        #region IClass Members

        public void AddField(IField Field)
        {
            checkForDisposedTable();
            // The schema calls are forwarded only when a table is cached; otherwise they do
            // nothing and raise no error.
            if (_eventTable != null) _eventTable.AddField(Field);
        }

        public void AddIndex(IIndex Index)
        {
            checkForDisposedTable();
            if (_eventTable != null) _eventTable.AddIndex(Index);
        }

        //need to implement their own version rather than call EventTable (which ignores Type conflict).
        public UID CLSID
        {
            get
            {
                // Built from this class's own Guid attribute, so CLSID names the wrapper rather
                // than the wrapped table; the value is the GUID in braces and upper case.
                return new UIDClass{Value=GetType().GUID.ToBracketedUpperCaseString()};
            }
        }

        public void DeleteField(IField Field)
        {
            checkForDisposedTable();
            if (_eventTable != null) _eventTable.DeleteField(Field);
        }

        public void DeleteIndex(IIndex Index)
        {
            checkForDisposedTable();
            if (_eventTable != null) _eventTable.DeleteIndex(Index);
        }

        public UID EXTCLSID
        {
            get
            {
                checkForDisposedTable();
                return _eventTable.IfNotNull(table => table.EXTCLSID);
            }
        }

        public object Extension
        {
            get
            {
                checkForDisposedTable();
                return _eventTable.IfNotNull(table => table.Extension);
            }
        }

        public IPropertySet ExtensionProperties
        {
            get
            {
                checkForDisposedTable();
                return _eventTable.IfNotNull(table=> table.ExtensionProperties);
            }
        }

        public IFields Fields
        {
            get
            {
                checkForDisposedTable();
                return _eventTable.IfNotNull(table => table.Fields);
            }
            
        }

        public int FindField(string Name)
        {
            checkForDisposedTable();
            // With no table this returns -1, the value FindField also gives for a field that does
            // not exist, so callers need only one "not found" check.
            return _eventTable == null ? -1 : _eventTable.FindField(Name);
        }

        public bool HasOID
        {
            get
            {
                checkForDisposedTable();
                // Reports false when no table is cached.
                return _eventTable != null && _eventTable.HasOID;
            }
        }

        public IIndexes Indexes
        {
            get
            {
                checkForDisposedTable();
                return _eventTable.IfNotNull(table => table.Indexes);
            }
        }

        public string OIDFieldName
        {
            get
            {
                checkForDisposedTable();
                // With no table the OID field name is an empty string, not null.
                return _eventTable == null ? string.Empty : _eventTable.OIDFieldName;
            }
        }

        #endregion

        #region IDataset Members

        public string BrowseName
        {
            get
            {
                checkForDisposedTable();
                // The IDataset members share one pattern: forward when the table implements
                // IDataset, otherwise return an empty string, false, null or a fixed default.
                return _eventTable is IDataset dataset ? dataset.BrowseName : string.Empty;
            }
            set
            {
                // The setter forwards the name without running checkForDisposedTable first, unlike
                // the getter.
                if (_eventTable is IDataset dataset) dataset.BrowseName = value;
            }
        }

        public bool CanCopy()
        {
            checkForDisposedTable();
            return _eventTable is IDataset dataset && dataset.CanCopy();
        }

        public bool CanDelete()
        {
            checkForDisposedTable();
            return _eventTable is IDataset dataset && dataset.CanDelete();
        }

        public bool CanRename()
        {
            checkForDisposedTable();
            return _eventTable is IDataset dataset && dataset.CanRename();
        }

        public string Category
        {
            get
            {
                checkForDisposedTable();
                return _eventTable is IDataset dataset ? dataset.Category : string.Empty;
            }
        }

        public IDataset Copy(string copyName, IWorkspace copyWorkspace)
        {
            checkForDisposedTable();
            return _eventTable is IDataset dataset ? dataset.Copy(copyName, copyWorkspace) : null;
        }

        public void Delete()
        {
            checkForDisposedTable();
            if (_eventTable is IDataset dataset) dataset.Delete();
        }

        public IName FullName
        {
            // Returns the stored name object directly, so this works without touching the table
            // and needs no disposed check.
            get { return _baseEventTableName; }
        } 

        public string Name
        {
            get
            {
                checkForDisposedTable();
                return _eventTable is IDataset dataset ? dataset.Name : string.Empty;
            }
        }

        public IPropertySet PropertySet
        {
            get
            {
                checkForDisposedTable();
                return (_eventTable as IDataset).IfNotNull(dataset => dataset.PropertySet);
            }
        }

        public void Rename(string Name)
        {
            checkForDisposedTable();
            if (_eventTable is IDataset dataset) dataset.Rename(Name);
        }

        public IEnumDataset Subsets
        {
            get
            {
                checkForDisposedTable();
                return (_eventTable as IDataset).IfNotNull(dataset => dataset.Subsets);
            }
            
        }

        public esriDatasetType Type
        {
            get
            {
                checkForDisposedTable();
                // Falls back to esriDTTable when the table is not an IDataset.
                return _eventTable is IDataset dataset ? dataset.Type : esriDatasetType.esriDTTable;
            }
        }

        public IWorkspace Workspace
        {
            get
            {
                checkForDisposedTable();
                return (_eventTable as IDataset).IfNotNull(dataset => dataset.Workspace);
            }

        }

        #endregion

        #region IDatasetEdit Members

        public bool IsBeingEdited()
        {
            checkForDisposedTable();
            return _eventTable is IDatasetEdit datasetEdit && datasetEdit.IsBeingEdited();
        }

        #endregion

        #region IDatasetEditInfo Members

        public bool CanEdit
        {
            get
            {
                checkForDisposedTable();
                return _eventTable is IDatasetEditInfo datasetEditInfo && datasetEditInfo.CanEdit;
            }
        }

        public bool CanRedo
        {
            get
            {
                checkForDisposedTable();
                return _eventTable is IDatasetEditInfo datasetEditInfo && datasetEditInfo.CanRedo;
            }
        }

        public bool CanUndo
        {
            get
            {
                checkForDisposedTable();
                return _eventTable is IDatasetEditInfo datasetEditInfo && datasetEditInfo.CanUndo;
            }
        }

        #endregion

        #region ITable Members

        public IRow CreateRow()
        {
            checkForDisposedTable();
            // Row creation is a plain pass-through; new rows get no temporal treatment here.
            return _eventTable == null ? null : _eventTable.CreateRow();
        }

        public IRowBuffer CreateRowBuffer()
        {
            checkForDisposedTable();
            return _eventTable == null ? null : _eventTable.CreateRowBuffer();
        }

        /// <summary>
        /// The clause added by the temporal helper narrows which rows the table deletes, unless
        /// SuppressTemporalFilter is set.
        /// </summary>
        public void DeleteSearchedRows(IQueryFilter queryFilter)
        {
            checkForDisposedTable();
            using (var cr = new ComReleaser())
            {
                // The temporal clause is added to the filter returned by GetCloneOrDefault, never
                // to the caller's argument, so a caller can reuse its filter across calls.
                var clonedQueryFilter = queryFilter.GetCloneOrDefault();
                // The ComReleaser releases the cloned filter when the using block exits, after the
                // table call has returned.
                cr.ManageLifetime(clonedQueryFilter);

                // Both conditions must hold: a helper must exist and suppression must be off.
                if (_temporalViewDateImplementation != null && !SuppressTemporalFilter)
                {
                    _temporalViewDateImplementation.AddTemporalFilter(clonedQueryFilter,false);
                }

                // With no table, the filter is still cloned and extended, but nothing is deleted.
                if (_eventTable != null) _eventTable.DeleteSearchedRows(clonedQueryFilter);
            }
        }

        public IRow GetRow(int OID)
        {
            checkForDisposedTable();
            // GetRow, GetRows and Insert take no query filter, so they reach the table with no
            // temporal restriction.
            return _eventTable.IfNotNull(table => table.GetRow(OID));
        }

        public ICursor GetRows(object oids, bool recycling)
        {
            checkForDisposedTable();
            return _eventTable.IfNotNull(table => table.GetRows(oids, recycling));
        }

        public ICursor Insert(bool useBuffering)
        {
            checkForDisposedTable();
            return _eventTable.IfNotNull(table => table.Insert(useBuffering));
        }

        /// <summary>
        /// The count covers only rows that pass the temporal clause, so it can differ from the
        /// number of rows stored in the table.
        /// </summary>
        public int RowCount(IQueryFilter queryFilter)
        {
            checkForDisposedTable();
            using (var cr = new ComReleaser())
            {
                var clonedQueryFilter = queryFilter.GetCloneOrDefault();
                cr.ManageLifetime(clonedQueryFilter);

                if (_temporalViewDateImplementation != null && !SuppressTemporalFilter)
                {
                    _temporalViewDateImplementation.AddTemporalFilter(clonedQueryFilter, false);
                }

                // Returns 0 when no table is cached.
                return _eventTable == null ? 0 : _eventTable.RowCount(clonedQueryFilter);
            }
        }

        /// <summary>
        /// The cursor is created inside the using block, so the cloned filter is released only
        /// after the table has built the cursor from it.
        /// </summary>
        public ICursor Search(IQueryFilter queryFilter, bool recycling)
        {
            checkForDisposedTable();
            using (var cr = new ComReleaser())
            {
                var clonedQueryFilter = queryFilter.GetCloneOrDefault();
                cr.ManageLifetime(clonedQueryFilter);

                if (_temporalViewDateImplementation != null && !SuppressTemporalFilter)
                {
                    _temporalViewDateImplementation.AddTemporalFilter(clonedQueryFilter, false);
                }

                return _eventTable.IfNotNull(table => table.Search(clonedQueryFilter, recycling));
            }
        }

        /// <summary>
        /// The selection type, option and container are passed through unchanged; only the filter
        /// is cloned and gets the temporal clause.
        /// </summary>
        public ISelectionSet Select(IQueryFilter queryFilter, esriSelectionType selType,
            esriSelectionOption selOption, IWorkspace selectionContainer)
        {
            checkForDisposedTable();
            using (var cr = new ComReleaser())
            {
                var clonedQueryFilter = queryFilter.GetCloneOrDefault();
                cr.ManageLifetime(clonedQueryFilter);

                if (_temporalViewDateImplementation != null && !SuppressTemporalFilter)
                {
                    _temporalViewDateImplementation.AddTemporalFilter(clonedQueryFilter, false);
                }

                return _eventTable.IfNotNull(
                    table => table.Select(clonedQueryFilter, selType, selOption, selectionContainer));
            }
        }

        /// <summary>
        /// Update cursors get the same temporal clause, so rows outside it cannot be reached
        /// through the returned cursor.
        /// </summary>
        public ICursor Update(IQueryFilter queryFilter, bool Recycling)
        {
            checkForDisposedTable();
            using (var cr = new ComReleaser())
            {
                var clonedQueryFilter = queryFilter.GetCloneOrDefault();
                cr.ManageLifetime(clonedQueryFilter);

                if (_temporalViewDateImplementation != null && !SuppressTemporalFilter)
                {
                    _temporalViewDateImplementation.AddTemporalFilter(clonedQueryFilter, false);
                }

                return _eventTable.IfNotNull(table => table.Update(clonedQueryFilter, Recycling));
            }
        }

        /// <summary>
        /// Only rows that pass the temporal clause receive the buffer's values.
        /// </summary>
        public void UpdateSearchedRows(IQueryFilter queryFilter, IRowBuffer buffer)
        {
            checkForDisposedTable();
            using (var cr = new ComReleaser())
            {
                var clonedQueryFilter = queryFilter.GetCloneOrDefault();
                cr.ManageLifetime(clonedQueryFilter);

                if (_temporalViewDateImplementation != null && !SuppressTemporalFilter)
                {
                    _temporalViewDateImplementation.AddTemporalFilter(clonedQueryFilter, false);
                }

                // With no table, the call does nothing after the filter is prepared.
                if (_eventTable != null) _eventTable.UpdateSearchedRows(clonedQueryFilter, buffer);
            }
        }

        #endregion

        #region ITableCapabilities Members

        public bool CanSelect
        {
            get
            {
                checkForDisposedTable();
                return _eventTable is ITableCapabilities tableCapabilities && tableCapabilities.CanSelect;
            }
        }

        #endregion

        #region IVersionedObject3 Members

        /// <summary>
        /// Both out values must be assigned on every path, so they are set to false when the table
        /// is not an IVersionedObject3.
        /// </summary>
        public void GetVersionRegistrationInfo(out bool isRegistered, out bool isMovingEditsToBase)
        {
            checkForDisposedTable();
            if (_eventTable is IVersionedObject3 versionedObject3)
                versionedObject3.GetVersionRegistrationInfo(out isRegistered, out isMovingEditsToBase);
            else
            {
                isRegistered = false;
                isMovingEditsToBase = false;
            }

        }

        public bool HasUncompressedEdits
        {
            get
            {
                checkForDisposedTable();
                // The version members forward to IVersionedObject3 and report false or do nothing
                // when the table does not implement it.
                return _eventTable is IVersionedObject3 versionedObject3 && versionedObject3.HasUncompressedEdits;
            }
        }

        public bool IsRegisteredAsVersioned
        {
            get
            {
                checkForDisposedTable();
                return _eventTable is IVersionedObject3 versionedObject3 && versionedObject3.IsRegisteredAsVersioned;
            }
        }

        public void RegisterAsVersioned(bool isVersioned)
        {
            checkForDisposedTable();
            if (_eventTable is IVersionedObject3 versionedObject3) versionedObject3.RegisterAsVersioned(isVersioned);
        }

        public void RegisterAsVersioned3(bool moveEditsToBase)
        {
            checkForDisposedTable();
            if (_eventTable is IVersionedObject3 versionedObject3) versionedObject3.RegisterAsVersioned3(moveEditsToBase);
        }

        public bool SupportsMovingEditsToBase()
        {
            checkForDisposedTable();
            return _eventTable is IVersionedObject3 versionedObject3 && versionedObject3.SupportsMovingEditsToBase();
        }

        public void UnRegisterAsVersioned3(bool compressDefault)
        {
            checkForDisposedTable();
            if (_eventTable is IVersionedObject3 versionedObject3) versionedObject3.UnRegisterAsVersioned3(compressDefault);
        }

        public IVersion Version
        {
            get
            {
                checkForDisposedTable();
                // Null when the table is not an IVersionedObject3.
                return (_eventTable as IVersionedObject3).IfNotNull(versionObject3 => 
                    versionObject3.Version);
            }
        }

        /// <summary>
        /// Reading HasOID is a cheap call that fails with InvalidComObjectException once the
        /// runtime wrapper's COM object has been released. That failure is logged and the table is
        /// reopened from the stored name. No other exception is caught, so other errors from the
        /// probe reach the caller.
        /// </summary>
        private void checkForDisposedTable()
        {
            //This accounts for the situation where the BaseEventTable was created by one instance
            //(when reading a serialized TemporalLRS Network), and read/modified by another instance.
            //From experience, the ITable become stale (probably a feat of compact versioning), with the
            //typical error being "This object is in use and cannot be modified.". Safest solution is
            //to just refresh the table when it's costless, and before its first use.
            if (_eventTable == null)  return;
            // Returning early on a null table leaves the callers' null checks to handle that case.
            try
            {
                // The value is discarded; only whether the read throws matters.
                var unused = _eventTable.HasOID;
            }
            catch (InvalidComObjectException ex)
            {
                _logger.ErrorException("BaseEventTable was released! Trying to re-open the table.", ex);
                // The reopened table replaces the cached one, so this call and every later one use
                // it; the temporal helper is not rebuilt here.
                _eventTable = _baseEventTableName.GetBaseEventTable();
            }
        }
        #endregion

        #region IDataSetAnalyze Members

        public int AllowableComponents
        {
            get
            {
                checkForDisposedTable();
                // Returns -1 when the table is not an IDatasetAnalyze.
                return _eventTable is IDatasetAnalyze datasetAnalyze ? datasetAnalyze.AllowableComponents : -1;
            }
        }

        public void Analyze(int tableComponents)
        {
            checkForDisposedTable();
            if (_eventTable is IDatasetAnalyze datasetAnalyze) datasetAnalyze.Analyze(tableComponents);
        }

        #endregion

        #region ISchemaLock Members

        public void ChangeSchemaLock(esriSchemaLock schemaLock)
        {
            checkForDisposedTable();
            // Schema lock changes are forwarded only when the table implements ISchemaLock;
            // otherwise the request is ignored.
            if (_eventTable is ISchemaLock schemaLock1) schemaLock1.ChangeSchemaLock(schemaLock);
        }

        public void GetCurrentSchemaLocks(out IEnumSchemaLockInfo schemaLockInfo)
        {
            checkForDisposedTable();
            // The out value must always be set, so it becomes null when the table is not an
            // ISchemaLock.
            if (_eventTable is ISchemaLock thislock)
                thislock.GetCurrentSchemaLocks(out schemaLockInfo);
            else
                schemaLockInfo = null;
        }

        #endregion

        #region IObjectClass Members

        public string AliasName
        {
            get
            {
                checkForDisposedTable();
                // Empty string when the table is not an IObjectClass.
                return _eventTable is IObjectClass objectClass ? objectClass.AliasName : string.Empty;
            }
            
        }

        public int ObjectClassID
        {
            get
            {
                checkForDisposedTable();
                // Returns -1 when the table is not an IObjectClass.
                return _eventTable is IObjectClass objectClass ? objectClass.ObjectClassID : -1;
            }
        }

        public IEnumRelationshipClass get_RelationshipClasses(esriRelRole Role)
        {
            checkForDisposedTable();
            // Null when the table is not an IObjectClass.
            return (_eventTable as IObjectClass).IfNotNull(objectClass =>  objectClass.get_RelationshipClasses(Role));
        }

        public bool CanBypassEditSession()
        {
            checkForDisposedTable();
            // Both bypass checks report false unless the table implements IObjectClassInfo2 and
            // allows the bypass.
            return _eventTable is IObjectClassInfo2 objectClassInfo2 && objectClassInfo2.CanBypassEditSession();
        }

        public bool CanBypassStoreMethod()
        {
            checkForDisposedTable();
            return _eventTable is IObjectClassInfo2 objectClassInfo2 && objectClassInfo2.CanBypassStoreMethod();
        }

        #endregion

        #region IVersionEvents Members

        public void OnArchiveUpdated(object archiveTransactionTime)
        {
            checkForDisposedTable();
            // Version events are only relayed to the table, and only when it implements
            // IVersionEvents2; the wrapper keeps no state of its own for them.
            if (_eventTable is IVersionEvents2 versionEvents2) versionEvents2.OnArchiveUpdated(archiveTransactionTime);
        }

        public void OnBeginReconcile(string targetVersionName)
        {
            checkForDisposedTable();
            if (_eventTable is IVersionEvents2 versionEvents2) versionEvents2.OnBeginReconcile(targetVersionName);
        }

        public void OnDeleteVersion(string VersionName)
        {
            checkForDisposedTable();
            if (_eventTable is IVersionEvents2 versionEvents2) versionEvents2.OnDeleteVersion(VersionName);
        }

        public void OnPost(string targetVersionName)
        {
            checkForDisposedTable();
            if (_eventTable is IVersionEvents2 versionEvents2) versionEvents2.OnPost(targetVersionName);
        }
        #endregion

        #region custom methods
        /// <summary>
        /// Replaces the temporal helper with one built from the name object's current date field
        /// names and view date, so later filtered calls use values read now rather than those
        /// captured at construction. It casts the cached table to IDataset without running
        /// checkForDisposedTable, so the table must be present and still live.
        /// </summary>
        public void EmptyCache()
        {
            var dbType = ((IDataset)_eventTable).Workspace.GetDBMSType();
            _temporalViewDateImplementation = new TemporalViewDateImplementation(_baseEventTableName.FromDateFieldName,
                _baseEventTableName.ToDateFieldName, _baseEventTableName.TemporalViewDate, dbType);
        }
        #endregion


    }
}
