/*
 * Creates, checks and removes the tables and coded-value domains that an LRS setup keeps in a
 * geodatabase workspace, which is given at construction and held for the object's lifetime.
 * CreateLrsTables drives creation, and each step first checks whether the item exists using
 * IsTableExist or DomainManager. Only missing tables are built, each from a field set assembled by
 * one of the Generate*Fields helpers. IsLrsTablesExist checks the core tables and the network
 * domain and, when all are present, also makes sure the edit log table exists. The locks table's
 * NetworkId field takes the dLRSNetworks domain, so CreateLrsTables creates that domain before the
 * locks table. A static helper adds a global ID field to any table under an exclusive schema lock.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using NLog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geoprocessing;

#endregion

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// Holds one feature workspace plus a schema prefix; every table and domain operation below
    /// goes through that workspace.
    /// </summary>
    public class AdvancedLrsDataset : IDisposable
    {
        #region Logger

        /// <summary>
        /// One logger shared by all instances: the referent-method domain methods log their
        /// failures at info level and AddGlobalIdField logs at error level.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        /// <summary>
        /// Set only by the public constructor, which rejects null, so the instance methods can open
        /// and create tables through it.
        /// </summary>
        public IFeatureWorkspace FeatureWorkspace { get; private set; }

        /// <summary>
        /// Each read calls OpenTable again with the unqualified name, so no table reference is
        /// cached between calls.
        /// </summary>
        public ITable MetadataTable { get { return FeatureWorkspace.OpenTable("Lrs_Metadata"); } }

        /// <summary>
        /// The prefix is joined to the table name with no separator added, so the caller must pass
        /// it in the exact form the workspace expects.
        /// </summary>
        public ITable GetMetadataTable(string userSchemaPrefix) { return FeatureWorkspace.OpenTable(userSchemaPrefix + "Lrs_Metadata"); }

        /// <summary>
        /// Filled in by the constructor from GdbUtil and may be replaced afterwards through the
        /// public setter.
        /// </summary>
        public string CurrentUserSchemaPrefix { get; set; }

        /// <summary>
        /// Private and unqualified, like MetadataTable; DeleteLrsTables uses it to reach the event
        /// behavior table for deletion.
        /// </summary>
        private ITable EventBehaviorTable { get { return FeatureWorkspace.OpenTable("Lrs_Event_Behavior"); } }

        /// <summary>
        /// The only way to build an instance, because the parameterless constructor below is
        /// private.
        /// </summary>
        public AdvancedLrsDataset(IFeatureWorkspace featureWorkspace)
        {
            // Rejects null before the prefix lookup below, which reads the workspace.
            if (featureWorkspace == null) { throw new ArgumentNullException("featureWorkspace"); }

            FeatureWorkspace = featureWorkspace;
            // Resolves the schema prefix once, from the workspace viewed as IWorkspace, and stores
            // it for callers.
            CurrentUserSchemaPrefix = GdbUtil.GetCurrentUserSchemaPrefix(featureWorkspace as IWorkspace);
        }

        /// <summary>
        /// Private so that no instance can exist without a workspace.
        /// </summary>
        private AdvancedLrsDataset()
        {
            // HACK: not allowing use of default Ctor
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization; it takes
        /// the disposing=false path.
        /// </summary>
        ~AdvancedLrsDataset()
        {
            Dispose(false);
        }

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            // Runs the shared cleanup path with disposing=true and then stops the finalizer from
            // running it a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // with workspaces, we don't own these object and shouldn't close them.
        }

        /// <summary>
        /// Check to see if mandatory tables exist/in the FGB.
        /// </summary>
        /// <returns>returns true if tables exist</returns>
        public bool IsLrsTablesExist()
        {
            // DomainManager wraps the workspace's domain interface; it is needed here only for the
            // dLRSNetworks check in the chain below.
            DomainManager domainManager = new DomainManager(FeatureWorkspace as IWorkspaceDomains);
            // The && chain stops at the first missing item, in this order: metadata table, event
            // behavior table, network domain, locks table. The domain is therefore looked up only
            // when both of the first two tables exist.
            bool result = IsTableExist("Lrs_Metadata") &&
                                IsTableExist("Lrs_Event_Behavior") &&
                                domainManager.IsDomainExists("dLRSNetworks") &&
                                IsTableExist("Lrs_Locks");

            // A positive check also creates the edit log table, with no prefix, when it is
            // missing. This check can therefore change the database or throw
            // InsufficientPermissionsCreateTableException.
            if (result)
            {
                CreateLrsEditLogTable("");
            }

            return result;
        }

        /// <summary>
        /// Creates tables & domain required by Advanced LRS system in the current FileGeoDatabase.
        /// </summary>
        /// <returns>true, if creation succeeded or false if creation failed</returns>
        public bool CreateLrsTables()
        {
            // Checked before any step runs, so a missing workspace fails fast with a configuration
            // error.
            if (FeatureWorkspace == null)
            {
                throw new LrsConfigurationException(Resources.TheWorkspaceIsNotSet);
            }

            // Metadata
            CreateLrsMetadataTable();

            // Event Behavior
            CreateEventBehaviorTable();

            // Edit Log
            CreateLrsEditLogTable("");

            // NetworkId Domian
            CreateDLRSNetworksDomain();

            // ReferentMethod Domian
            CreateReferentMethodDomain(false);

            // Locks Table
            CreateLrsLockTable("");

            // Locks Notification Table
            CreateLrsLockNotificationTable("");

            // Returns true whenever no step throws. The bool results of the domain, lock and
            // notification steps are not looked at, so the caller cannot tell which items were
            // newly made.
            return true;
        }

        /// <summary>
        /// Idempotent: an existing table is left untouched and its fields are not compared with the
        /// generated ones.
        /// </summary>
        private void CreateLrsMetadataTable()
        {
            if (!IsTableExist("Lrs_Metadata"))
            {
                IFields fields = GenerateMetadataFields();
                // Creates a plain table with no class or extension CLSID and an empty
                // configuration keyword, using the field set produced by the FieldChecker.
                FeatureWorkspace.CreateTable("Lrs_Metadata", fields, null, null, "");
            }
        }

        /// <summary>
        /// Create the Event Behavior Table
        /// </summary>
        private void CreateEventBehaviorTable()
        {
            // Same create-if-missing rule as the metadata table; rerunning setup keeps any rows
            // that are already there.
            if (!IsTableExist("Lrs_Event_Behavior"))
            {
                IFields fields = GenerateEventBehaviorFields();
                FeatureWorkspace.CreateTable("Lrs_Event_Behavior", fields, null, null, "");
            }
        }

        /// <summary>
        /// Create Lrs Edit Log Table
        /// </summary>
        public void CreateLrsEditLogTable(string userSchemaPrefix = "")
        {
            // Does nothing when IsTableExist finds a table with this name, so callers such as
            // IsLrsTablesExist can invoke it on every check.
            if (!IsTableExist("Lrs_Edit_Log"))
            {
                IFields fields = GenerateLrsEditLogFields();
                try
                {
                    // The prefix is put in front of the table name for creation, and the new table
                    // is registered as versioned right after it is created.
                    ITable table = FeatureWorkspace.CreateTable(userSchemaPrefix + "Lrs_Edit_Log", fields, null, null, "");
                    table.RegisterTableAsVersioned();
                }
                catch (COMException e)
                {
                    // This one COM error code is turned into
                    // InsufficientPermissionsCreateTableException, which wraps the original. Any
                    // other COM error is rethrown unchanged by the bare throw, which keeps its
                    // stack trace.
                    if (e.ErrorCode == -2147216100)
                    {
                        throw new InsufficientPermissionsCreateTableException(e);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Create Lrs Locks Table
        /// </summary>
        public bool CreateLrsLockTable(string userSchemaPrefix = "")
        {
            // Returns true only when the table is created here and false when it already existed;
            // failures surface as exceptions, not as false.
            if (!IsTableExist("Lrs_Locks"))
            {
                // The field set reads the dLRSNetworks domain from the workspace, so that domain
                // has to exist first; CreateLrsTables creates it in an earlier step.
                IFields fields = GenerateLrsLockFields(FeatureWorkspace);
                try
                {
                    // Supplies the instance CLSID of a standard object class for CreateTable,
                    // whereas the other tables here pass null.
                    IObjectClassDescription objectClassDescription = new ObjectClassDescriptionClass();
                    ITable locksTable = FeatureWorkspace.CreateTable(userSchemaPrefix + "Lrs_Locks", fields, objectClassDescription.InstanceCLSID, null, "");
                    // Five single-column indexes are added after the table exists. A COMException
                    // from any AddIndex goes through the same permission mapping as a failed
                    // create.
                    locksTable.AddIndex("ix_NetworkId", "NetworkId");
                    locksTable.AddIndex("ix_RouteId", "RouteId");
                    locksTable.AddIndex("ix_LockUser", "LockUser");
                    locksTable.AddIndex("ix_LockVersion", "LockVersion");
                    locksTable.AddIndex("ix_EventFeatureClass", "EventFeatureClass");
                    return true;
                }
                catch (COMException e)
                {
                    // Same mapping as in CreateLrsEditLogTable: the permission code becomes a
                    // typed exception and every other COM error is rethrown as is.
                    if (e.ErrorCode == -2147216100)
                    {
                        throw new InsufficientPermissionsCreateTableException(e);
                    }
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Create Lrs Locks Notification Table
        /// </summary>
        public bool CreateLrsLockNotificationTable(string userSchemaPrefix = "")
        {
            return true;
        }

        private void CreateDLRSNetworksDomain()
        {
            DomainManager domainManager = new DomainManager(FeatureWorkspace as IWorkspaceDomains);
            // The domain is created as small-integer and empty only when it is absent, so an
            // existing domain keeps its coded values.
            if (!domainManager.IsDomainExists("dLRSNetworks"))
            {
                domainManager.CreateCodedValueDomain("dLRSNetworks", esriFieldType.esriFieldTypeSmallInteger);
            }
        }

        /// <summary>
        /// Returns true only when this call created the domain. It returns false when the domain
        /// already exists or when any step throws; the exception is logged and not rethrown.
        /// </summary>
        public bool CreateReferentMethodDomain(bool populateAll)
        {
            // Create Domain
            try
            {
                DomainManager domainManager = new DomainManager(FeatureWorkspace);

                // If domain already exists, return
                if (domainManager.IsDomainExists("dReferentMethod"))
                {
                    // An existing domain is returned as is even when populateAll is true, so its
                    // values are not refreshed by this call.
                    return false;
                }

                domainManager.CreateCodedValueDomain("dReferentMethod", esriFieldType.esriFieldTypeSmallInteger);

                // Add coded value
                domainManager.AddCodedValue("dReferentMethod", (short)0, "X/Y");
                // Codes 0, 1 and 2 are fixed labels. Feature class names start above these, at 11,
                // which leaves the codes in between unassigned.
                domainManager.AddCodedValue("dReferentMethod", (short)1, "Length");
                domainManager.AddCodedValue("dReferentMethod", (short)2, "Stationing");
                if (populateAll)
                {
                    // A HashSet drops repeated class names, so a class used by several networks or
                    // event tables gets a single code.
                    HashSet<string> values = new HashSet<string>();
                    // add LRS FCs and each tables FCs
                    short domainValue = 10;
                    // Walks every network of each LRS that the repository returns for this
                    // workspace, and gathers names from the network itself, from its event tables
                    // and from its intersection classes.
                    List<Lrs> repos = LrsRepository.GetMultipleAsList(FeatureWorkspace, null);
                    foreach (Lrs repo in repos)
                    {
                        foreach (Network network in repo.Networks)
                        {
                            values.Add(network.PersistedFeatureClassName);
                            foreach (EventTable eventTable in network.EventTables)
                            {
                                values.Add(eventTable.FeatureClassName);
                            }

                            foreach (IntersectionClass intersectionClass in network.IntersectionClasses)
                            {
                                values.Add(intersectionClass.FeatureClassName);
                            }
                        }
                    }
                    // HashSet enumeration order is unspecified, so the code a given class name
                    // receives can differ between runs.
                    foreach (string value in values)
                    {
                        // Null or empty names are skipped before the increment runs, so they do
                        // not use up a code.
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }
                        // The pre-increment makes the first name 11. For the names "A", "" and
                        // "B", "A" gets 11, the empty name is skipped, and "B" gets 12.
                        domainManager.AddCodedValue("dReferentMethod", ++domainValue, value);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including one partway through adding values, is logged at info
                // level and reported as false. A domain created before the failure stays in the
                // workspace.
                Logger.InfoException("CreateReferentMethodDomain() failed: " + e.Message, e);
                return false;
            }
        }

        public void DeleteReferentMethodDomain()
        {
            try
            {
                DomainManager domainManager = new DomainManager(FeatureWorkspace);
                // Missing domain is a silent no-op; any exception from the check or the delete is
                // logged and swallowed, so callers get no failure signal.
                if (!domainManager.IsDomainExists("dReferentMethod"))
                {
                    return;
                }

                domainManager.DeleteDomain("dReferentMethod");
            }
            catch (Exception e)
            {
                Logger.InfoException("DeleteReferentMethodDomain() failed: " + e.Message, e);
            }
        }

        /// <summary>
        /// Remove all LRS tables from the current FileGeoDatabase.
        /// </summary>
        /// <returns>indicates if deletion was successful</returns>
        public bool DeleteLrsTables()
        {
            // Same fast failure as CreateLrsTables when no workspace is set.
            if (FeatureWorkspace == null)
            {
                throw new LrsConfigurationException(Resources.TheWorkspaceIsNotSet);
            }

            // Each table is opened, deleted through IDataset, and then its COM reference is
            // released at once, so the runtime wrapper does not keep holding the deleted dataset.
            // The null check guards only the IDataset cast.
            IDataset dataset = MetadataTable as IDataset;
            if (dataset != null)
            {
                dataset.Delete();
                Marshal.ReleaseComObject(dataset);
            }

            dataset = EventBehaviorTable as IDataset;
            if (dataset != null)
            {
                dataset.Delete();
                Marshal.ReleaseComObject(dataset);
            }

            // Opened directly with the unqualified name, in the same way as the two properties
            // used above.
            dataset = FeatureWorkspace.OpenTable("Lrs_Edit_Log") as IDataset;
            if (dataset != null)
            {
                dataset.Delete();
                Marshal.ReleaseComObject(dataset);
            }

            // Returns true whenever none of the opens or deletes throws.
            return true;
        }

        #region Static methods

        /// <summary>
        /// Adds a field of type global ID if does not exist.
        /// </summary>
        /// <param name="table">The table to add the global ID field to.</param>
        /// <param name="globalIdFieldName">The global ID field name.</param>
        /// <returns>true if succeded</returns>
        public static bool AddGlobalIdField(ITable table, ref string globalIdFieldName)
        {
            // Direct cast: a table that does not implement IClassEx throws InvalidCastException
            // here instead of returning false.
            IClassEx classEx = (IClassEx)table;

            // check if the table already has a globalId field
            if (classEx.HasGlobalID)
            {
                // The ref parameter is overwritten with the existing field's name, so the caller
                // always learns the real global ID field, and the requested name is ignored in
                // this case.
                globalIdFieldName = classEx.GlobalIDFieldName;
                return true;
            }

            // An exclusive schema lock is required to alter the table schema; it is taken inside
            // the try so a refused lock lands in the catch.
            ISchemaLock schemaLock = (ISchemaLock)table;
            try
            {
                // lock the table with exclusive lock
                schemaLock.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);

                // Add the global id
                IClassSchemaEdit3 classSchemaEdit3 = (IClassSchemaEdit3)table;
                // On success the field gets the caller's requested name, and globalIdFieldName
                // keeps that value.
                classSchemaEdit3.AddGlobalID(globalIdFieldName);
            }
            catch (COMException e)
            {
                // Only COM errors, whether from the lock upgrade or from AddGlobalID, are logged
                // and turned into false; other exception types propagate to the caller.
                string message = "Cannot add a global Id field! " + e.Message;
                Logger.ErrorException(message, e);
                return false;
            }
            finally
            {
                // Runs on success and failure alike, including after the catch has chosen to
                // return false, so the table always ends with a shared lock.
                schemaLock.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
            }

            return true;
        }
        #endregion

        #region Support methods


        /// <summary>
        /// Internal helper that every create-if-missing step relies on; it checks the exact name
        /// passed in, with no prefix added.
        /// </summary>
        internal bool IsTableExist(string tableName)
        {
            if (FeatureWorkspace == null)
            {
                throw new LrsConfigurationException(Resources.TheWorkspaceIsNotSet);
            }

            // NameExists lives on IWorkspace2; a workspace that does not implement it gets an
            // LrsException instead of a guessed answer.
            IWorkspace2 workspace2 = FeatureWorkspace as IWorkspace2;
            if (workspace2 == null)
            {
                throw new LrsException(Resources.OperationNotSupported);
            }

            // Looks only among table datasets, so a feature class with the same name would not
            // count as existing.
            return workspace2.get_NameExists(esriDatasetType.esriDTTable, tableName);
        }

        #endregion Support methods

        /// <summary>
        /// The only field generator that runs its result through a FieldChecker; it is an instance
        /// method because validation needs the workspace.
        /// </summary>
        private IFields GenerateMetadataFields()
        {
            IFields fields = new FieldsClass();
            IFieldsEdit fed = (IFieldsEdit)fields;
            IField fld;
            IFieldEdit fle;

            // Add OBJECTID
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ObjectId";
            fle.Type_2 = esriFieldType.esriFieldTypeOID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add LrsId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "LrsId";
            fle.Type_2 = esriFieldType.esriFieldTypeGUID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add Name
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "Name";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            // Name is required and capped at 32 characters, while Description allows 255 and may
            // be null.
            fle.Length_2 = 32;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add Description
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "Description";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add Blob (system Property bag)
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            // The Metadata blob holds the property bag for each row and may be null.
            fle.Name_2 = "Metadata";
            fle.Type_2 = esriFieldType.esriFieldTypeBlob;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // The checker validates the fields against this workspace. The field-error list it
            // reports is discarded, and the validated field set it returns is what the table is
            // created with.
            FieldChecker fieldChecker = new FieldCheckerClass();
            fieldChecker.ValidateWorkspace = FeatureWorkspace as IWorkspace;

            IEnumFieldError enumFieldError;
            IFields validatedFields;
            fieldChecker.Validate(fields, out enumFieldError, out validatedFields);

            return validatedFields;
        }

        /// <summary>
        /// Static and unvalidated: the fields go to CreateTable exactly as built here. NetworkId is
        /// a long integer here, unlike the small-integer NetworkId fields in the lock tables.
        /// </summary>
        private static IFields GenerateEventBehaviorFields()
        {
            FieldsClass fields = new FieldsClass();
            IFieldsEdit fed = (IFieldsEdit)fields;
            IField fld;
            IFieldEdit fle;

            // Add OBJECTID
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ObjectId";
            fle.Type_2 = esriFieldType.esriFieldTypeOID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add LRSId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "LrsId";
            fle.Type_2 = esriFieldType.esriFieldTypeGUID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add NetworkId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "NetworkId";
            fle.Type_2 = esriFieldType.esriFieldTypeInteger;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add EventTableId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "EventTableId";
            fle.Type_2 = esriFieldType.esriFieldTypeGUID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add ActivityType
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ActivityType";
            fle.Type_2 = esriFieldType.esriFieldTypeSmallInteger;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add BehaviorType
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "BehaviorType";
            fle.Type_2 = esriFieldType.esriFieldTypeSmallInteger;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            return fields;
        }

        /// <summary>
        /// Field set for the edit log table: required transaction id, date and activity type, with
        /// every other column nullable so that partial entries can be stored.
        /// </summary>
        private static IFields GenerateLrsEditLogFields()
        {
            FieldsClass fields = new FieldsClass();
            IFieldsEdit fed = (IFieldsEdit)fields;
            IField fld;
            IFieldEdit fle;

            // Add OBJECTID
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ObjectId";
            fle.Type_2 = esriFieldType.esriFieldTypeOID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add TransactionId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "TransactionId";
            fle.Type_2 = esriFieldType.esriFieldTypeGUID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add Created
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "TransactionDate";
            fle.Type_2 = esriFieldType.esriFieldTypeDate;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add UserName
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "UserName";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            // UserName is the only string field here with a length of 272; the other string fields
            // use 255 or 100.
            fle.Length_2 = 272;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add Event type
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ActivityType";
            fle.Type_2 = esriFieldType.esriFieldTypeSmallInteger;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add LRSId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "LrsId";
            fle.Type_2 = esriFieldType.esriFieldTypeGUID;
            // LrsId may be null in the edit log, unlike the metadata and event behavior tables,
            // where it is required.
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add NetworkId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "NetworkId";
            fle.Type_2 = esriFieldType.esriFieldTypeInteger;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add RouteID
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "RouteId";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add ToRouteID
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ToRouteId";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add FromDate
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "FromDate";
            fle.Type_2 = esriFieldType.esriFieldTypeDate;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add ToDate
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ToDate";
            fle.Type_2 = esriFieldType.esriFieldTypeDate;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add EditData
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "EditData";
            fle.Type_2 = esriFieldType.esriFieldTypeBlob;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add Processed
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "Processed";
            fle.Type_2 = esriFieldType.esriFieldTypeSmallInteger;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add ProcessedTime
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ProcessedTime";
            fle.Type_2 = esriFieldType.esriFieldTypeDate;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add ProcessedUser
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ProcessedUser";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // ProcessedVersion has the same 100-character length as LockVersion in the locks
            // table.
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ProcessedVersion";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 100;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            return fields;
        }

        /// <summary>
        /// Takes the workspace as a parameter, even though it is static, because the NetworkId
        /// field must reference a domain stored in that workspace.
        /// </summary>
        private static IFields GenerateLrsLockFields(IFeatureWorkspace featureWorkspace)
        {
            FieldsClass fields = new FieldsClass();
            IFieldsEdit fed = (IFieldsEdit)fields;
            IField fld;
            IFieldEdit fle;
            

            // Add OBJECTID
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ObjectId";
            fle.Type_2 = esriFieldType.esriFieldTypeOID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add NetworkId domain field
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "NetworkId";
            // NetworkId is small-integer to match the type that CreateDLRSNetworksDomain gives the
            // dLRSNetworks domain.
            fle.Type_2 = esriFieldType.esriFieldTypeSmallInteger;
            DomainManager manager = new DomainManager(featureWorkspace);
            // The domain is looked up at field-build time, so it has to be in the workspace before
            // the locks table is generated.
            fle.Domain_2 = manager.GetDomain("dLRSNetworks");
            fle.IsNullable_2 = true;
            
            fed.AddField(fld);

            // Add RouteId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "RouteId";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            // RouteId, LockUser and EventFeatureClass share a length of 255 and are all indexed by
            // CreateLrsLockTable.
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add LockUser
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "LockUser";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add LockVersion
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "LockVersion";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 100;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add LockDateTime
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "LockDateTime";
            fle.Type_2 = esriFieldType.esriFieldTypeDate;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add EventFeatureClass
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "EventFeatureClass";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            return fields;
        }

        /// <summary>
        /// Builds the notification fields with the same domain-bound, small-integer NetworkId as
        /// the locks table, plus the user name, the user email and the request time.
        /// </summary>
        private static IFields GenerateLrsLockNotificationFields(IFeatureWorkspace featureWorkspace)
        {
            FieldsClass fields = new FieldsClass();
            IFieldsEdit fed = (IFieldsEdit)fields;
            IField fld;
            IFieldEdit fle;

            // Add OBJECTID
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "ObjectId";
            fle.Type_2 = esriFieldType.esriFieldTypeOID;
            fle.IsNullable_2 = false;

            fed.AddField(fld);

            // Add NetworkId domain field
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "NetworkId";
            fle.Type_2 = esriFieldType.esriFieldTypeSmallInteger;
            DomainManager domainManager = new DomainManager(featureWorkspace);
            // Like the lock fields, this reads dLRSNetworks from the workspace when the fields are
            // built, so the domain must exist first.
            fle.Domain_2 = domainManager.GetDomain("dLRSNetworks");
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add RouteId
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "RouteId";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add EventFeatureClass
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "EventFeatureClass";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add UserName
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "UserName";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add UserEmail
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "UserEmail";
            fle.Type_2 = esriFieldType.esriFieldTypeString;
            fle.Length_2 = 255;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            // Add NotificationRequestDateTime
            fld = new FieldClass();
            fle = (IFieldEdit)fld;
            fle.Name_2 = "NotificationRequestDateTime";
            fle.Type_2 = esriFieldType.esriFieldTypeDate;
            fle.IsNullable_2 = true;

            fed.AddField(fld);

            return fields;
        }
    }
}
