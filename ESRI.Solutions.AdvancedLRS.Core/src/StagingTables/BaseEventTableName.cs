/*
 * Names one event table of a linear referencing system by LRS id, network id and event id,
 * together with a workspace name, and opens it as a cached BaseEventTable wrapper. Open calls
 * GetBaseEventTable, which finds the LRS through LrsRepository, picks the network and event
 * entries, opens the database table and records that table's own name object. Most dataset,
 * metadata, model, native type and privilege members forward to that recorded name, so they return
 * defaults or do nothing until a lookup has succeeded. Save and Load write and read the
 * identifying properties as a positional stream, and Clone and Assign copy them, sharing the
 * cached table between copies. ChangeVersion and changed connection properties force the next Open
 * to rebuild the wrapper.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.StagingTables
{
    /// <summary>
    /// Represents the first step into opening the base event table.
    /// </summary>
    [Guid("C91E7A9D-81DF-4376-B6B0-CAC9F0B30DA1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.Core.StagingTables.BaseEventTableName")]
    [ComVisible(true)]
    public class BaseEventTableName : IDatasetName, IName, IPersist, IPersistStream, ISupportErrorInfo, ITableName, IObjectClassName, IMetadata, 
        IMetadataEdit, IModelInfo, INativeTypeInfo, ISQLPrivilege, INameChangeVersionImpl, IClone
    {
        /// <summary>
        /// Shared by all instances; Load and Save both log failures here.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private DateTime? _temporalViewDate;
        /// <summary>
        /// Cached wrapper returned by Open; Assign copies the reference, so a clone and its source
        /// can hand out the same object.
        /// </summary>
        private BaseEventTable _baseMergedTable;
        /// <summary>
        /// Set by ChangeVersion and cleared by Open, so exactly the first Open after a version
        /// switch skips the cache.
        /// </summary>
        private bool _versionChanged = false;
        /// <summary>
        /// Written as the first stream value by Save; Load reads the user schema prefix only when
        /// the stored value is above 1.
        /// </summary>
        private int CurrentVersion = 2;

        /// <summary>
        /// These are the properties that work with Clone, Assign and IsEqual.
        /// 
        /// These are serialized via the IPersistStream members of this class.
        /// </summary>
        public Guid LrsId { get; set; }
        public int NetworkId { get; set; }
        public Guid EventId { get; set; }
        public string FromDateFieldName { get; set; }
        public string ToDateFieldName { get; set; }
        public string UserSchemaPrefix { get; set; }
        public DateTime? TemporalViewDate
        {
            get { return _temporalViewDate; }
            set
            {
                // Nullable Equals treats null and null as equal, so setting an unchanged date,
                // null included, keeps the cache; any real change calls EmptyCache on the open
                // wrapper.
                if (_temporalViewDate.Equals(value))
                    return;

                _temporalViewDate = value;
                if (_baseMergedTable != null)
                    _baseMergedTable.EmptyCache();
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        private ITableName _databaseTableName { get; set; }

        public BaseEventTableName()
        {
        }

        #region IDatasetName Members

        /// <summary>
        /// Before GetBaseEventTable has succeeded the database name is null, so this getter yields
        /// an empty string and the setter does nothing; the other forwarding members below follow
        /// the same rule.
        /// </summary>
        public string Category
        {
            get { return (_databaseTableName as IDatasetName)?.Category ?? string.Empty; }
            set
            {
                if (_databaseTableName is IDatasetName datasetName)
                    datasetName.Category = value;
            }
        }

        public string Name
        {
            get { return (_databaseTableName as IDatasetName)?.Name ?? string.Empty; }
            set
            {
                if (_databaseTableName is IDatasetName datasetName)
                    datasetName.Name = value;
            }
        }

        public IEnumDatasetName SubsetNames
        {
            get
            {
                return (_databaseTableName as IDatasetName).IfNotNull(datasetName => datasetName.SubsetNames);
            }
        }

        public esriDatasetType Type
        {
            get
            {
                // ReSharper disable once SuspiciousTypeConversion.Global
                return (_databaseTableName as IDatasetName)?.Type ?? esriDatasetType.esriDTTable;
            }
        }

        /// <summary>
        /// Stored here rather than forwarded; GetBaseEventTable casts it to IName and opens it, so
        /// it must be set before Open is called.
        /// </summary>
        public IWorkspaceName WorkspaceName { get; set; }

        #endregion

        #region IName Members

        public string NameString
        {
            get { return (_databaseTableName as IName)?.NameString ?? string.Empty; }
            set
            {
                if (_databaseTableName is IName name)
                    name.NameString = value;
            }
        }

        /// <summary>
        /// The cache is reused only when a wrapper exists, a workspace name is set, no
        /// ChangeVersion has happened since the last open and hasVersionChanged finds matching
        /// connection properties. When the event cannot be resolved it returns null and leaves the
        /// earlier wrapper in the field.
        /// </summary>
        public object Open()
        {
            // ReSharper disable once InvertIf
            if (_baseMergedTable != null && WorkspaceName != null && !_versionChanged && !hasVersionChanged())
                return _baseMergedTable;

            _versionChanged = false;
            var baseEventTable = GetBaseEventTable();

            if (baseEventTable != null)
            {
                _baseMergedTable = new BaseEventTable(baseEventTable, this);

                // Copying the opened table's workspace connection properties into WorkspaceName
                // makes the next hasVersionChanged call see matching properties, so later opens
                // hit the cache until the connection actually changes.
                WorkspaceName.ConnectionProperties = (baseEventTable as IDataset).Workspace.ConnectionProperties;

                return _baseMergedTable;
            }
            return null;
        }
        #endregion

        #region IPersistStream Members

        public void GetClassID(out Guid pClassID)
        {
            // Returns the Guid attribute declared on the class, which COM uses to recreate the
            // object before calling Load.
            pClassID = GetType().GUID;
        }

        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            // Reports a zero size through the default value.
            pcbSize = default(_ULARGE_INTEGER);
        }

        public void IsDirty()
        {
        }

        /// <summary>
        /// Unlike Save, failures are logged and swallowed, so an object can be left with only the
        /// fields read before the error.
        /// </summary>
        public void Load(IStream pstm)
        {
            try
            {
                var stream = (System.Runtime.InteropServices.ComTypes.IStream) pstm;

                object data = null;

                // The first stream value is the version written by Save; it tells whether the
                // user schema prefix follows (version 2 on), and a stream without it leaves every
                // property unchanged.
                data = PersistStream.Load(stream);
                if (data == null) return;

                int objectStreamVersion;
                // A value that is not a number leaves the version at 0, which is treated like
                // version 1, so the prefix is not read.
                int.TryParse(data.ToString(), out objectStreamVersion);

                ObjectStreamClass stInfo = new ObjectStreamClass();
                ((IObjectStream) stInfo).Stream = pstm;
                object obj = null;
                Guid blank = new Guid("00000000-0000-0000-C000-000000000046");
                // Reads back the workspace name object that Save wrote with SaveObject at the same
                // stream position.
                obj = ((IObjectStream) stInfo).LoadObject(ref blank, null);

                // ReSharper disable once SuspiciousTypeConversion.Global
                WorkspaceName = obj as IWorkspaceName;

                // The reads must follow the exact order Save writes: version, workspace name,
                // LrsId, NetworkId, EventId, from-date field, to-date field, view date, user schema
                // prefix. Adding or reordering a field needs a matching change in both methods and
                // a new CurrentVersion.
                data = PersistStream.Load(stream);
                LrsId = data.ToGuid();

                data = PersistStream.Load(stream);
                NetworkId = data.ToInt();

                data = PersistStream.Load(stream);
                EventId = data.ToGuid();

                data = PersistStream.Load(stream);
                FromDateFieldName = data.ToString();

                data = PersistStream.Load(stream);
                ToDateFieldName = data.ToString();

                data = PersistStream.Load(stream);
                // Save writes DateTime.MinValue for a missing date, so that value is skipped and
                // TemporalViewDate keeps its current value, null on a fresh object.
                if (DateTime.TryParse(data.ToString(), out DateTime temporalViewDate) && temporalViewDate != DateTime.MinValue)
                    TemporalViewDate = temporalViewDate;

                // Version 1 streams end before the prefix; an empty one is read back as no prefix.
                if (objectStreamVersion > 1)
                {
                    data = PersistStream.Load(stream);
                    if (!string.IsNullOrEmpty(data?.ToString()))
                        UserSchemaPrefix = data.ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Every slot is always written, with empty strings for missing names and DateTime.MinValue
        /// for a missing date, because Load reads purely by position. Errors are logged and
        /// rethrown.
        /// </summary>
        public void Save(IStream pstm, int fClearDirty)
        {
            try
            {
                var stream = (System.Runtime.InteropServices.ComTypes.IStream) pstm;
                PersistStream.Save(stream, CurrentVersion);

                // Save WorkspaceName for future opens
                ObjectStreamClass saveStream = new ObjectStreamClass();
                ((IObjectStream) saveStream).Stream = pstm;
                ((IObjectStream) saveStream).SaveObject(WorkspaceName);

                PersistStream.Save(stream, LrsId);
                PersistStream.Save(stream, NetworkId);
                PersistStream.Save(stream, EventId);

                // A null field name is stored as an empty string, so after a save and load it
                // comes back as "" rather than null.
                if (string.IsNullOrEmpty(FromDateFieldName))
                    PersistStream.Save(stream, "");
                else
                    PersistStream.Save(stream, FromDateFieldName);

                if (string.IsNullOrEmpty(ToDateFieldName))
                    PersistStream.Save(stream, "");
                else
                    PersistStream.Save(stream, ToDateFieldName);

                if (TemporalViewDate != null)
                    PersistStream.Save(stream, TemporalViewDate.Value);
                else
                    PersistStream.Save(stream, DateTime.MinValue);

                // Always written, which makes the stream a version 2 layout whatever the prefix
                // holds.
                PersistStream.Save(stream, UserSchemaPrefix ?? "");
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw;
            }
        }

        #endregion


        #region ISupportErrorInfo Members
        /// <summary>
        /// Empty body, so any interface id is accepted without error.
        /// </summary>
        public void InterfaceSupportsErrorInfo(ref Guid riid)
        {
        }

        #endregion

        #region INameChangeVersionImpl Members

        public void ChangeVersion(IVersion originalVersion, IVersion targetVersion)
        {
            // The flag is set before the checks, so the next Open rebuilds even when the call is
            // not passed on to the workspace name.
            _versionChanged = true;

            var targetVersionable = targetVersion as IDataset;

            // Forwarded only when the workspace name implements the same interface and the target
            // version is also a dataset.
            if (WorkspaceName is INameChangeVersionImpl nameChangeVersionImpl && targetVersionable != null)
                nameChangeVersionImpl.ChangeVersion(originalVersion, targetVersion);
        }

        #endregion

        #region IObjectClassName implementation

        public int ObjectClassID
        {
            get
            {
                // ReSharper disable once SuspiciousTypeConversion.Global
                if (_databaseTableName is IObjectClassName objectClassName)
                    return objectClassName.ObjectClassID;

                // -1 marks a name whose table has not been resolved.
                return -1;
            }
        }

        #endregion

        /// <summary>
        /// This is called by Open to locate and open the database table of the configured event.
        /// </summary>
        /// <returns></returns>
        internal ITable GetBaseEventTable()
        {
            // First open the workspace
            var workspaceFactory = ((IName)WorkspaceName).Open() as IFeatureWorkspace;

            // The LRS is looked up in up to three steps: a repository built with this object's
            // UserSchemaPrefix, then one built with the dataset's CurrentUserSchemaPrefix, then
            // the static lookup. A repository constructor that throws is ignored and the next step
            // is tried.
            LrsRepository repo = null;
            Lrs lrs = null;

            try
            {
                repo = new LrsRepository(workspaceFactory, UserSchemaPrefix);
            }
            catch {}

            if (repo != null)
                lrs = repo.GetSingleByObjectId(LrsId);

            if (lrs == null)
            {
                AdvancedLrsDataset dataset = new AdvancedLrsDataset(workspaceFactory);
                try
                {
                    repo = new LrsRepository(workspaceFactory, dataset.CurrentUserSchemaPrefix);
                }
                catch
                {
                }

                if (repo != null)
                    lrs = repo.GetSingleByObjectId(LrsId);
            }

            if (lrs == null)
            {
                lrs = LrsRepository.GetSingleByObjectId(workspaceFactory, LrsId);
            }

            if (lrs != null && lrs.Networks != null)
            {
                // Any miss, whether LRS, network or event, ends in a null return rather than an
                // exception.
                int networkIndex = lrs.Networks.FindIndex(obj => obj.NetworkId == NetworkId);
                if (networkIndex > -1)
                {
                    Network currentNetwork = lrs.Networks[networkIndex];
                    var tableIndex = currentNetwork.EventTables.FindIndex(obj => obj.EventId == EventId);
                    if (tableIndex > -1)
                    {
                        // The prefix added when opening is the one on the resolved LRS, not the
                        // UserSchemaPrefix property; a prefix "P" and local name "EVT" open
                        // "PEVT".
                        string tableName = currentNetwork.EventTables[tableIndex].TableName.GetLocalTableName(true);
                        ITable aTable = null;
                        try
                        {
                            aTable = workspaceFactory.OpenTable(lrs.UserSchemaPrefix + tableName);
                        }
                        catch (Exception exc)
                        {
                            // The exception carries the unprefixed local table name and the
                            // workspace, and wraps the original error.
                            throw new TableOpenException(tableName, workspaceFactory as IWorkspace, exc);
                        }

                        if (aTable != null)
                            _databaseTableName = ((IDataset) aTable).FullName as ITableName;
                        return aTable;
                    }
                }
            }
            return null;
        }

        #region IMetadata Members

        public IPropertySet Metadata
        {
            get
            {
                // Returns the database table's metadata once resolved; setting it before then has
                // no effect.
                return (_databaseTableName as IMetadata).IfNotNull(metadata => metadata.Metadata);
            }
            set
            {
                if (_databaseTableName is IMetadata metadata)
                    metadata.Metadata = value;
            }
        }

        public void Synchronize(esriMetadataSyncAction action, int interval)
        {
            if (_databaseTableName is IMetadata metadata)
                metadata.Synchronize(action, interval);
        }

        #endregion

        #region IMetadataEdit Members

        public bool CanEditMetadata
        {
            get
            {
                var metaDataEdit = _databaseTableName as IMetadataEdit;
                // False until a table has been resolved.
                return metaDataEdit != null && metaDataEdit.CanEditMetadata;
            }
        }

        #endregion

        #region IModelInfo Members

        public string ModelName
        {
            get
            {
                // Forwards the model name; setting it before a table is resolved has no effect.
                return (_databaseTableName as IModelInfo).IfNotNull(modelInfo => modelInfo.ModelName);
            }
            set
            {
                if (_databaseTableName is IModelInfo modelInfo)
                    modelInfo.ModelName = value;
            }
        }

        #endregion

        #region INativeTypeInfo Members

        public INativeType NativeType
        {
            get
            {
                // Forwards the native type of the resolved table.
                return (_databaseTableName as INativeTypeInfo).IfNotNull(nativeTypeInfo => nativeTypeInfo.NativeType);
            }
        }

        #endregion

        #region ISQLPrivilege Members

        public void Grant(string UserName, int privileges, bool withGrant)
        {
            // Grant and Revoke are silently ignored until a table has been resolved.
            if (_databaseTableName is ISQLPrivilege privilege)
                privilege.Grant(UserName, privileges, withGrant);
        }

        public void Revoke(string UserName, int privileges)
        {
            if (_databaseTableName is ISQLPrivilege privilege)
                privilege.Revoke(UserName, privileges);
        }

        public int SQLPrivileges
        {
            get
            {
                // ReSharper disable once SuspiciousTypeConversion.Global
                if (_databaseTableName is ISQLPrivilege privilege)
                    return privilege.SQLPrivileges;

                // -1 when no table has been resolved or it does not report privileges.
                return -1;
            }
        }

        #endregion

        /// <summary>
        /// Compares the <c>WorkspaceName</c> ConnectionProperties with the <c>_baseMergedTable</c> ConnectionProperties to see if
        /// they are identical... The enumeration of propertyset names and the values are compared.
        /// </summary>
        /// <returns>True if the properties are different</returns>
        private bool hasVersionChanged()
        {
            // ReSharper disable once InvertIf
            if (WorkspaceName != null && 
                _baseMergedTable != null && 
                _baseMergedTable.Workspace is IVersionedWorkspace &&
                !WorkspaceName.ConnectionProperties.IsEqual(_baseMergedTable.Workspace.ConnectionProperties))
            {
                // Only versioned workspaces are checked. A change is reported only when both the
                // property set's IsEqual and the helper Compare, which walks names and values,
                // find a difference, so a mismatch seen by just one of them keeps the cache.
                if (!Utils.ExtensionMethods.Compare(WorkspaceName.ConnectionProperties, _baseMergedTable.Workspace.ConnectionProperties))
                    return true;
            }

            return false;
        }

        #region IClone and the non-CA2231 IEquals Members

        /// <summary>
        /// A source of any other type leaves this object unchanged. Values and references are
        /// copied, not deep clones, and _versionChanged is not copied.
        /// </summary>
        public void Assign(IClone src)
        {
            if (!(src is BaseEventTableName t))
                return;

            WorkspaceName = t.WorkspaceName;
            LrsId = t.LrsId;
            UserSchemaPrefix = t.UserSchemaPrefix;
            NetworkId = t.NetworkId;
            EventId = t.EventId;
            FromDateFieldName = t.FromDateFieldName;
            ToDateFieldName = t.ToDateFieldName;
            // This runs through the property setter before _baseMergedTable is replaced, so a date
            // change empties this object's earlier cached wrapper, not the source's.
            TemporalViewDate = t.TemporalViewDate;

            _databaseTableName = t._databaseTableName;
            _baseMergedTable = t._baseMergedTable;
        }

        public IClone Clone()
        {
            // A fresh object has no cache yet, so assigning the date in Assign empties nothing
            // before the source's wrapper is shared.
            var newClone = new BaseEventTableName();
            newClone.Assign(this);

            return newClone;
        }

        /// <summary>
        /// Compares the identifying properties and the workspace connection properties of both names.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsEqual(IClone other)
        {
            // ReSharper disable once InvertIf
            if (!(other is BaseEventTableName t))
                return false;

            // The prefix and ids must match exactly, while the date field names compare ignoring
            // case.
            if (LrsId != t.LrsId)
                return false;

            if (UserSchemaPrefix != t.UserSchemaPrefix)
                return false;

            if (NetworkId != t.NetworkId)
                return false;

            if (EventId != t.EventId)
                return false;

            if (!FromDateFieldName.IsEqual(t.FromDateFieldName, StringComparison.OrdinalIgnoreCase))
                return false;

            if (!ToDateFieldName.IsEqual(t.ToDateFieldName, StringComparison.OrdinalIgnoreCase))
                return false;

            if (TemporalViewDate != t.TemporalViewDate)
                return false;

            // A missing workspace name on either side gives false, so two names without one, or a
            // name compared to itself, are never equal.
            if ((WorkspaceName == null) || (t.WorkspaceName == null))
                return false;

            return WorkspaceName.ConnectionProperties.IsEqual(t.WorkspaceName.ConnectionProperties);
        }

        /// <summary>
        /// True only when other is this same instance; equal values in a different object give
        /// false.
        /// </summary>
        public bool IsIdentical(IClone other)
        {
            if (!(other is BaseEventTableName))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return false;
        }

        #endregion
    }
}
