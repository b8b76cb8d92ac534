/*
 * Static helpers for ArcGIS geodatabase schema work: adding fields and indexes to tables, copying
 * and comparing attribute domains between workspaces, choosing free table and domain names, and
 * reading schema-qualified dataset names. Every field addition passes through AddFieldToTable,
 * which validates the new field against the table's workspace and may change its name. The
 * field-adding methods therefore hand the final name back through a ref parameter, and
 * AddGuidFieldAndIndex builds its index from that returned name. Schema changes take an exclusive
 * schema lock and then return it to shared, either up front or as a retry after a plain call
 * fails. Most domain and naming helpers catch their own exceptions, log them, and return a neutral
 * result such as false, an empty list or an empty string instead of throwing.
 */
namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geodatabase;
    using Utils;
    using ExtensionMethods;
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using NLog;

    /// <summary>
    /// Holds no instance state; the logger is the only shared member, so each method works only
    /// from its arguments.
    /// </summary>
    public static class GdbUtil
    {
        /// <summary>
        /// Class-wide NLog logger used by the catch blocks and argument checks that record
        /// failures.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates a nullable GUID field, adds it, then indexes it. Example: a table named
        /// gisdb.owner.Routes and a field EventId give the index IX_Routes_EventId. When the table
        /// is not a dataset, AddFieldToTable adds nothing, so AddIndexToTable then throws
        /// ArgumentException unless a field of that name already exists.
        /// </summary>
        public static void AddGuidFieldAndIndex(ITable table, ref string fieldName)
        {
            IField gFld = new FieldClass();
            IFieldEdit fldEdit = (IFieldEdit)gFld;
            fldEdit.Name_2 = fieldName;
            fldEdit.Type_2 = esriFieldType.esriFieldTypeGUID;
            fldEdit.IsNullable_2 = true;

            AddFieldToTable(table, ref gFld);

            // Read back from gFld because AddFieldToTable replaced it with the validated field,
            // whose name may differ from the requested one; the index below must use that real
            // name.
            fieldName = gFld.Name;

            IDataset ds = table as IDataset;
            string indexName;
            if (ds != null)
            {
                string dsName = ds.Name;
                // Keeps only the part after the last dot, dropping database and owner qualifiers
                // so they do not end up inside the index name.
                if (dsName.LastIndexOf(".") > -1)
                    dsName = dsName.Substring(dsName.LastIndexOf(".") + 1);

                indexName = "IX_" + dsName + "_" + fieldName;
            }
            else
            {
                // The "N" format gives 32 hex digits with no hyphens, so the name holds only
                // letters, digits and underscores.
                indexName = "IX_" + Guid.NewGuid().ToString("N");
            }

            AddIndexToTable(table, fieldName, indexName);
        }

        /// <summary>
        /// Validates a new field against the table's workspace and adds it. Validation runs on a
        /// copy of the whole schema, with the existing fields first and the new field last, so the
        /// checker sees the new field next to the current names. The last validated field then
        /// replaces the caller's field through ref. Returns without adding anything when the table
        /// is not an IDataset, because validation needs its workspace.
        /// </summary>
        public static void AddFieldToTable(ITable table, ref IField field)
        {
            IDataset ds = table as IDataset;
            if (ds == null) return;

            // Validate the new field
            IFields tempFields = new FieldsClass();
            IFieldsEdit tempFieldsEdit = (IFieldsEdit)tempFields;

            // Add the existing fields to the temp collection 
            for (int i = 0; i < table.Fields.FieldCount; i++)
            {
                IField tempField = table.Fields.get_Field(i);
                tempFieldsEdit.AddField(tempField);
            }

            // Add the new field to the new temp collection
            tempFieldsEdit.AddField(field);

            // Validate the new Fields collection
            IFieldChecker fieldChecker = new FieldCheckerClass();
            // Set the validate workspace so defaults and domains are loaded in the field checker
            // since shapefiles do not support domains there is no point in checking with a FGDB for example
            fieldChecker.ValidateWorkspace = ds.Workspace;
            IFields validatedFields;
            IEnumFieldError fieldErrors;
            fieldChecker.Validate(tempFields, out fieldErrors, out validatedFields);

            // The new field was added last, so it is the last entry of the validated copy; its
            // name or properties may differ from the input.
            field = validatedFields.get_Field(validatedFields.FieldCount - 1);

            try
            {
                // Add the field using the Table AddField method
                table.AddField(field);
            }
            catch
            {
                // The first AddField failed, so it is retried under an exclusive schema lock. If
                // the lock cannot be taken or the retry throws, that exception reaches the caller,
                // but the finally block still asks to drop back to a shared lock.
                ISchemaLock schemaLock = (ISchemaLock)table;
                try
                {
                    schemaLock.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);

                    // Add the field using the Table AddField method
                    table.AddField(field);
                }
                finally
                {
                    schemaLock.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
                }
            }
        }

        /// <summary>
        /// Resolves fieldName to an existing field and wraps it in a one-field collection for the
        /// overload that builds the index. A missing field is logged and rejected with
        /// ArgumentException, since an index cannot name an absent column.
        /// </summary>
        public static void AddIndexToTable(ITable table, string fieldName, string indexName)
        {
            if (table == null) throw new ArgumentNullException("table");
            if (string.IsNullOrEmpty(fieldName)) throw new ArgumentNullException("fieldName");

            int fieldIndex = table.FindField(fieldName);
            if (fieldIndex == -1)
            {
                string error = "The field '" + fieldName + "' does not exist in the table.";
                Logger.Error(error);
                throw new ArgumentException(error);
            }

            IField field = table.Fields.get_Field(fieldIndex);

            IFields fields = new FieldsClass();
            IFieldsEdit fieldsEdit = (IFieldsEdit)fields;
            // Sizes the collection to a single slot, which set_Field then fills with the found
            // field.
            fieldsEdit.FieldCount_2 = 1;
            fieldsEdit.set_Field(0, field);

            AddIndexToTable(table, fields, indexName);
        }

        /// <summary>
        /// Builds an ascending, non-unique index over the given fields and adds it under an
        /// exclusive schema lock. If the lock is refused, the error is logged and AddIndex is still
        /// attempted from the finally block. An AddIndex error is also only logged, so the method
        /// returns normally whether or not the index was created.
        /// </summary>
        public static void AddIndexToTable(ITable table, IFields fields, string indexName)
        {
            if (table == null) throw new ArgumentNullException("table");
            if (string.IsNullOrEmpty(indexName)) throw new ArgumentNullException("indexName");
            if (fields == null || fields.FieldCount == 0)
            {
                Logger.Error("The index field collection cannot be empty.");
                throw new ArgumentException("The index field collection cannot be empty.");
            }

            IIndex index = new IndexClass();
            IIndexEdit indexEdit = (IIndexEdit)index;
            indexEdit.Fields_2 = fields;
            indexEdit.IsAscending_2 = true;
            indexEdit.IsUnique_2 = false;
            indexEdit.Name_2 = indexName;

            ISchemaLock schemaLock = (ISchemaLock)table;
            try
            {
                schemaLock.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
            finally
            {
                try
                {
                    table.AddIndex(index);      
                }    
                catch (Exception ex)
                {
                    Logger.ErrorException(ex.Message, ex);
                }

                // Runs whether or not the index was added and returns the table to a shared lock;
                // an exception thrown here does reach the caller.
                schemaLock.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
            }
        }

        /// <summary>
        /// Returns true only if some index on fieldName has exactly one field. Composite indexes
        /// are skipped, so a field that appears only in a two-field index yields false.
        /// </summary>
        public static bool IndexExists(ITable table, string fieldName)
        {
            if (table == null) throw new ArgumentNullException("table");
            if (string.IsNullOrEmpty(fieldName)) throw new ArgumentNullException("fieldName");

            IIndex index;
            IEnumIndex enumIndex = table.Indexes.FindIndexesByFieldName(fieldName);
            enumIndex.Reset();
            while ((index = enumIndex.Next()) != null)
            {
                if (index.Fields.FieldCount == 1)
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Attaches an existing workspace domain to a field that has none. Returns silently when
        /// the field is missing, the field already has a domain, or the domain does not exist in
        /// the table's workspace. Other exceptions, including one from the locked retry, are caught
        /// and logged at Info level, so they do not reach the caller.
        /// </summary>
        public static void AssignDomainToField(ITable table, string fieldName, string domainName)
        {
            try
            {
                int index = table.FindField(fieldName);
                if (index < 0) return;

                IField field = table.Fields.get_Field(index);
                // An existing domain is left in place; this method never replaces one.
                if (field.Domain != null) return;

                // if target workspace does not have the desired domain return
                DomainManager dm = new DomainManager(table.GetFeatureWorkspace());

                if (!dm.IsDomainExists(domainName)) return;

                IDomain domain = dm.GetDomain(domainName);

                IClassSchemaEdit schemaEdit = table as IClassSchemaEdit;

                // if some fields are missing in dest workspace then the AlterDomain call may fail
                // in this case the workspace should be made writable (schema should be modifiable) explicitly
                try
                {
                    schemaEdit.AlterDomain(fieldName, domain);
                }
                catch
                {
                    // usually fails for non-versioned databases when a table is opened for Read
                    ISchemaLock schemaLock = table as ISchemaLock;
                    try
                    {
                        schemaLock.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);
                        schemaEdit.AlterDomain(fieldName, domain);
                    }
                    finally
                    {
                        schemaLock.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
                    }
                }                    
            }
            catch (Exception ex)
            {
                Logger.InfoException("AssignDomainToField() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies the named source domains into the destination workspace under their original
        /// names. Returns without doing anything if either workspace does not expose
        /// IWorkspaceDomains.
        /// </summary>
        public static void CopyDomains(IWorkspace srcWorkspace, IWorkspace destWorkspace,
            List<string> domainNames)
        {
            IWorkspaceDomains srcWorkspaceDomains = srcWorkspace as IWorkspaceDomains;
            IWorkspaceDomains destWorkspaceDomains = destWorkspace as IWorkspaceDomains;
            if (srcWorkspaceDomains == null || destWorkspaceDomains == null)
                return;

            try
            {
                IEnumDomain enumDomains = srcWorkspaceDomains.Domains;
                enumDomains.Reset();
                IDomain domain;
                while ((domain = enumDomains.Next()) != null)
                {
                    // Names are matched without regard to case. A domain whose name already exists
                    // in the destination makes AddDomain throw. That failure is logged and the
                    // loop goes on with the remaining domains.
                    if (domainNames.Exists(name => name.IsEqual(domain.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        var newDomain = domain.Clone();
                        try
                        {
                            destWorkspaceDomains.AddDomain(newDomain);
                        }
                        catch (Exception addEx)
                        {
                            Logger.InfoException("CopyDomains() failed: " + addEx.Message, addEx);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.InfoException("CopyDomains() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Works like the list overload, but the dictionary maps each source domain name to the
        /// name it gets in the destination. For example, an entry Status → Status_2 copies Status
        /// as Status_2. Keys are matched with the dictionary's own comparer. Here an AddDomain
        /// failure is caught only outside the loop, so the first failing domain ends the copy and
        /// later matches are not added.
        /// </summary>
        public static void CopyDomains(IWorkspace srcWorkspace, IWorkspace destWorkspace,
            Dictionary<string, string> domainNamesMap)
        {
            IWorkspaceDomains srcWorkspaceDomains = srcWorkspace as IWorkspaceDomains;
            IWorkspaceDomains destWorkspaceDomains = destWorkspace as IWorkspaceDomains;
            if (srcWorkspaceDomains == null || destWorkspaceDomains == null)
                return;

            try
            {
                IEnumDomain enumDomains = srcWorkspaceDomains.Domains;
                enumDomains.Reset();
                IDomain domain;
                while ((domain = enumDomains.Next()) != null)
                {
                    if (domainNamesMap.ContainsKey(domain.Name))
                    {
                        var newDomain = domain.Clone();

                        newDomain.Name = domainNamesMap[domain.Name];
                        destWorkspaceDomains.AddDomain(newDomain);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.InfoException("CopyDomains() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Collects the names of the domains used by the table, both at field level and per
        /// subtype. The HashSet drops repeats, so a domain shared by several fields or subtypes is
        /// listed once. Any exception throws away the names gathered so far and yields an empty
        /// list.
        /// </summary>
        public static List<string> GetDomainNamesAssociatedWithTable(ITable table)
        {
            try
            {
                HashSet<string> domainNames = new HashSet<string>();
                for (int i = 0; i < table.Fields.FieldCount; i++)
                {
                    var field = table.Fields.get_Field(i);
                    if (field.Domain != null)
                        domainNames.Add(field.Domain.Name);
                }

                // handle sub-type specific domains
                ISubtypes subtypes = table as ISubtypes;
                if (subtypes != null && subtypes.HasSubtype)
                {
                    IEnumSubtype enumSubtype = subtypes.Subtypes;
                    enumSubtype.Reset();
                    int code;
                    string name;
                    // Next returns the subtype name and hands back its code; the loop ends when
                    // the name comes back null.
                    while ((name = enumSubtype.Next(out code)) != null)
                    {
                        for (int i = 0; i < table.Fields.FieldCount; i++)
                        {
                            var field = table.Fields.get_Field(i);
                            // Looks up each field's domain for this subtype code, which can differ
                            // from the field-level domain read above.
                            var subtypeSpecificDomain = subtypes.get_Domain(code, field.Name);
                            if (subtypeSpecificDomain != null)
                                domainNames.Add(subtypeSpecificDomain.Name);
                        }
                    }
                }

                return domainNames.ToList();
            }
            catch (Exception ex)
            {
                Logger.InfoException("GetDomainNamesAssociatedWithTable() failed: " + ex.Message, ex);
            }
            return new List<string>();
        }
        
        /// <summary>
        /// Reports whether a domain of this name exists in both workspaces with the same content.
        /// Coded-value domains must share the field type, the code count, and for each source code
        /// a destination code with the same string form and the same name. Range domains must share
        /// the field type, minimum and maximum. Any other pairing, a missing domain, or an
        /// exception gives false.
        /// </summary>
        public static bool DomainsEqual(IWorkspace srcWorkspace, IWorkspace destWorkspace, string domainName)
        {
            try
            {
                // The same workspace reference holds the same domain, so the lookups are skipped.
                if (destWorkspace == srcWorkspace) return true;
                
                DomainManager srcDomainManager = new DomainManager(srcWorkspace as IFeatureWorkspace);
                DomainManager dstDomainManager = new DomainManager(destWorkspace as IFeatureWorkspace);

                if (!srcDomainManager.IsDomainExists(domainName) || !dstDomainManager.IsDomainExists(domainName))
                    return false;

                var srcDomain = srcDomainManager.GetDomain(domainName);
                var dstDomain = dstDomainManager.GetDomain(domainName);

                if (srcDomain is ICodedValueDomain && dstDomain is ICodedValueDomain &&
                    srcDomain.FieldType == dstDomain.FieldType)
                {
                    ICodedValueDomain srcCodedDomain = srcDomain as ICodedValueDomain;
                    ICodedValueDomain dstCodedDomain = dstDomain as ICodedValueDomain;
                    if (srcCodedDomain.CodeCount != dstCodedDomain.CodeCount)
                        return false;

                    var srcCodedValues = srcDomainManager.GetCodedValueDomain(domainName);
                    var dstCodedValues = dstDomainManager.GetCodedValueDomain(domainName);

                    bool result = true;
                    for (int i = 0; i < srcCodedValues.Count; i++)
                    {
                        // Codes are matched by their ToString form, so a short 1 and an int 1
                        // count as the same code. Because the counts were already checked equal,
                        // finding every source code means the code sets agree as long as codes are
                        // distinct.
                        CodedValue cv = dstCodedValues.Find(v => v.Value.ToString() == srcCodedValues[i].Value.ToString());
                        if (cv == null || cv.Name != srcCodedValues[i].Name)
                        {
                            result = false;
                            break;
                        }
                    }
                    return result;
                }
                else if (srcDomain is IRangeDomain && dstDomain is IRangeDomain &&
                         srcDomain.FieldType == dstDomain.FieldType)
                {
                    IRangeDomain srcRangeDomain = srcDomain as IRangeDomain;
                    IRangeDomain dstRangeDomain = dstDomain as IRangeDomain;
                    // The static object.Equals compares the boxed limits by value and type, so an
                    // int 0 and a double 0 count as different.
                    if (Equals(srcRangeDomain.MinValue, dstRangeDomain.MinValue) &&
                        Equals(srcRangeDomain.MaxValue, dstRangeDomain.MaxValue))
                        return true;
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.InfoException("DomainsEqual() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns domainName unchanged if the workspace lacks it; otherwise returns the first free
        /// name of the form base_N. A trailing number is split off and the search starts there: if
        /// Status_3 is taken, the base becomes Status and the search tries Status_3, then Status_4,
        /// and so on. With no underscore the search starts at 1, so Status gives Status_1 if that
        /// is free. An underscore followed by non-digits makes TryParse set suffix to 0, so
        /// Road_Type tries Road_Type_0 first. After 1000 tries, or on an exception, string.Empty is
        /// returned.
        /// </summary>
        public static string ValidateDomainName(IWorkspace workspace, string domainName)
        {
            try
            {
                DomainManager domainManager = new DomainManager(workspace as IFeatureWorkspace);

                if (!domainManager.IsDomainExists(domainName))
                    return domainName;

                int suffix = 1;
                int underscoreIndex = domainName.LastIndexOf("_");
                if (underscoreIndex > -1 && underscoreIndex < domainName.Length - 1 &&
                    int.TryParse(domainName.Substring(underscoreIndex + 1, domainName.Length - underscoreIndex - 1),
                                 out suffix))
                {
                    domainName = domainName.Substring(0, underscoreIndex);
                }

                for (int i = suffix; i < suffix + 1000; i++)
                {
                    if (!domainManager.IsDomainExists(domainName + "_" + i))
                    {
                        return domainName + "_" + i;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.InfoException("ValidateDomainName() failed: " + ex.Message, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds one date field named dateFieldName and writes back the name that validation
        /// actually gave it. The argument checks throw before anything is added. Apart from name
        /// and type, the field keeps FieldClass defaults.
        /// </summary>
        public static void AddDateFieldsToTable(ITable table, ref string dateFieldName)
        {
            if (table == null) throw new ArgumentNullException("table");
            if (string.IsNullOrEmpty(dateFieldName)) throw new ArgumentNullException("dateFieldName");

            IField field = new FieldClass();
            IFieldEdit dateFieldEdit = field as IFieldEdit;
            dateFieldEdit.Name_2 = dateFieldName;
            dateFieldEdit.Type_2 = esriFieldType.esriFieldTypeDate;

            AddFieldToTable(table, ref field);
            
            dateFieldName = field.Name;
        }

        /// <summary>
        /// Finds a table or feature class name that is free in the workspace. Returns true with
        /// fixedTableName set, or false with errorMsg set. Candidates are the prefix, then a
        /// counter that is left out the first time, then the cleaned name: prefix LRS_ and name
        /// Events try LRS_Events, LRS_1Events and so on up to LRS_99Events. Each candidate is
        /// normalized by workspace validation before it is checked against both tables and feature
        /// classes.
        /// </summary>
        public static bool ValidateTableOrFeatureClassName(IFeatureWorkspace featureWorkspace,
            string tableName, string prefix, out string fixedTableName, out string errorMsg)
        {
            fixedTableName = "";
            errorMsg = "";

            try
            {
                if (featureWorkspace == null)
                {
                    errorMsg = Properties.Resources.UnableToValidate;
                    return false;
                }

                tableName = tableName.StripSpecialCharacters();
              
                // A whitespace-only result becomes empty, so each candidate is just the prefix and
                // the counter.
                if (string.IsNullOrWhiteSpace(tableName))
                    tableName = "";

                // Cast to IWorkspace2 for get_NameExists. If the cast yields null, the calls below
                // throw and the catch reports the error through errorMsg.
                IWorkspace2 workspace = featureWorkspace as IWorkspace2;

                int n = 0;
                while (n < 100)
                {
                    string name = prefix + (n == 0 ? "" : n.ToString()) + tableName;

                    string validTableName;
                    ValidateTableOrFeatureClassName(workspace as IWorkspace, name, out validTableName);

                    if (!(workspace.get_NameExists(esriDatasetType.esriDTTable, validTableName) ||
                        workspace.get_NameExists(esriDatasetType.esriDTFeatureClass, validTableName)))
                    {
                        fixedTableName = validTableName;
                        return true;
                    }
                    n++;
                }
                errorMsg = string.Format(Properties.Resources.UnableToGetName, tableName);
            }
            catch (Exception ex)
            {
                errorMsg = string.Format(Properties.Resources.UnableToValidateName, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Cuts names longer than 30 characters to 30 on Oracle connections, then lets the field
        /// checker correct the name for the workspace. For example, a 35-character name on Oracle
        /// reaches the checker as its first 30 characters, while other databases pass the full name
        /// through.
        /// </summary>
        private static int ValidateTableOrFeatureClassName(IWorkspace workspace, 
            string tableName, out string validatedTableName)
        {
            if (workspace == null) throw new ArgumentNullException("workspace");

            if (tableName.Length > 30)
            {
                DBMSType dbmsType = workspace.GetDBMSType();
                if (dbmsType == DBMSType.SDE_Oracle || dbmsType == DBMSType.OLEDB_Oracle)
                    tableName = tableName.Substring(0, 30);
            }

            FieldCheckerClass fieldChecker = new FieldCheckerClass();
            fieldChecker.ValidateWorkspace = workspace;
            return fieldChecker.ValidateTableName(tableName, out validatedTableName);
        }

        /// <summary>
        /// Lists every dataset of the given type whose unqualified name equals entityName ignoring
        /// case, one entry per schema. For entityName Routes, gis.owner.ROUTES and gis.other.Routes
        /// both match, giving the prefixes gis.owner. and gis.other.; a name without a dot never
        /// matches. Each entry keeps entityName as passed, the dataset's IName, and its SQL
        /// privileges when the name exposes them. The elapsed time is logged at Debug level.
        /// </summary>
        internal static List<SDEDatasetProperties> QualifyDatasetNameForAllSchemas(IWorkspace workspace,
           ESRI.ArcGIS.Geodatabase.esriDatasetType datasetType, string entityName)
        {
            if (workspace == null) throw new ArgumentNullException("workspace");
            if (string.IsNullOrEmpty(entityName)) throw new ArgumentNullException("entityName");

            DateTime start = DateTime.Now;

            IEnumDatasetName enumDatasetName = workspace.get_DatasetNames(datasetType);
            enumDatasetName.Reset();

            IDatasetName datasetName;
            List<SDEDatasetProperties> names = new List<SDEDatasetProperties>();
            while ((datasetName = enumDatasetName.Next()) != null)
            {
                string name = datasetName.Name;
                if (string.IsNullOrEmpty(name)) continue;

                int index = name.LastIndexOf('.');
                if (index > -1 && string.Compare(name.Substring(index + 1), entityName, true) == 0)
                {
                    SDEDatasetProperties newItem = new SDEDatasetProperties
                    {
                        DatasetIName = datasetName as IName,
                        DatasetName = entityName,
                        UserSchemaPrefix = name.Substring(0, index + 1)
                    };

                    ISQLPrivilege srcSQLPrivilege = datasetName as ISQLPrivilege;
                    if (srcSQLPrivilege != null)
                    {
                        newItem.SQLPrivileges = srcSQLPrivilege.SQLPrivileges;
                    }
                    names.Add(newItem);
                }
            }
            double executionTime = (DateTime.Now - start).TotalSeconds;
            Logger.Debug("QualifyDatasetNameForAllSchemas time=" + executionTime.ToString());
            return names;
        }

        /// <summary>
        /// Builds the database.user. qualifier for the current connection and leaves out empty
        /// parts. Database gis and user editor give gis.editor., the user alone gives editor., and
        /// neither gives an empty string. Returns null instead when the workspace has no connection
        /// info, so callers can tell the two cases apart.
        /// </summary>
        public static string GetCurrentUserSchemaPrefix(IWorkspace workspace)
        {
            if (workspace == null) throw new ArgumentNullException("workspace");

            IDatabaseConnectionInfo2 ci2 = workspace as IDatabaseConnectionInfo2;
            if (ci2 == null)
            {
                return null;
            }
            string qualifierPrefix = "";
            if (!string.IsNullOrEmpty(ci2.ConnectedDatabase))
            {
                qualifierPrefix = ci2.ConnectedDatabase + ".";
            }
            if (!string.IsNullOrEmpty(ci2.ConnectedUser))
            {
                qualifierPrefix += ci2.ConnectedUser + ".";
            }
            return qualifierPrefix;
        }

        /// <summary>
        /// Derives the qualifier from the dataset's own name rather than the connection: the
        /// workspace parses gisdb.owner.Routes into gisdb.owner. A null dataset, or a workspace
        /// without ISQLSyntax, yields an empty string.
        /// </summary>
        public static string GetUserSchemaPrefix(IDataset dataset)
        {
            string qualifierPrefix = "";
            if (dataset != null)
            {
                ISQLSyntax syntax = dataset.Workspace as ISQLSyntax;
                if (syntax != null)
                {
                    string dbName;
                    string ownerName;
                    string tableName;
                    syntax.ParseTableName(dataset.Name, out dbName, out ownerName, out tableName);
                    if (!string.IsNullOrEmpty(dbName))
                    {
                        qualifierPrefix = dbName + ".";
                    }
                    if (!string.IsNullOrEmpty(ownerName))
                    {
                        qualifierPrefix += ownerName + ".";
                    }
                }
            }
            return qualifierPrefix;
        }

        /// <summary>
        /// Parses the dataset name into database, owner and table parts and writes them to the
        /// console. Returns nothing, and throws if the dataset is null or its workspace is not an
        /// ISQLSyntax.
        /// </summary>
        public static void ISQLSyntax__ParseTableName(IDataset dataset)
        {
            string dbName, ownerName, tableName;
            string datasetName = dataset.Name;
            ((ISQLSyntax)dataset.Workspace).ParseTableName(datasetName, out dbName, out ownerName, out tableName);
            Console.WriteLine("The database name is {0}", dbName);
            Console.WriteLine("The owner name is {0}", ownerName);
            Console.WriteLine("The table name is {0}", tableName);
        }

        /// <summary>
        /// Uses the database connection's current time when the workspace provides it. Falls back
        /// to this machine's local time when there is no connection info or the converted value is
        /// null.
        /// </summary>
        public static DateTime GetDatabaseCurrentTime(IWorkspace workspace)
        {
            IDatabaseConnectionInfo2 ci2 = workspace as IDatabaseConnectionInfo2;
            if (ci2 != null)
            {
                DateTime? dbTime = ci2.ConnectionCurrentDateTime.ToNullableDateTime();
                if (dbTime.HasValue)
                    return dbTime.Value;
            }
            return DateTime.Now;
        }
    }
}
