/*
 * Maps rows of an ArcObjects table to business objects of type T and writes them back, as a base
 * class that derived repositories complete. Reads go through a cursor from a query filter, a
 * single object ID, or a row the caller supplies; each row is turned into T by
 * CreateObjectFromRow, after FindFieldsIndices has been run once the field indices are still
 * unresolved. Writes create or fetch a row, copy the generic Values array into the editable
 * fields, let UpdateRow write the typed properties, and then store the row. The copy methods
 * duplicate an existing row's editable, non-ID fields into new rows, cloning geometries. COM
 * objects created along the way are handed to a ComReleaser scoped to each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// T must derive from BaseGdbObject, which supplies the ObjectId and Values members that this
    /// class reads and writes.
    /// </summary>
    [ComVisible(false)]
    public abstract class TableBasedRepository<T> : IRepository<T>
        where T : BaseGdbObject
    {
        #region Private Fields

        /// <summary>
        /// Shared by all instances and all closed generic types; errors are logged here before the
        /// matching exception is thrown.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Protected Primitives

        /// <summary>
        /// Null only when the parameterless constructor was used, which is why nearly every public
        /// method checks it and throws LrsConfigurationException.
        /// </summary>
        protected readonly ITable _table;
        /// <summary>
        /// This class only reads the flag before calling FindFieldsIndices; setting it once indices
        /// are resolved is left to the derived class, otherwise the lookup runs again on every
        /// call.
        /// </summary>
        protected bool _isFieldsIndicesFound;
        /// <summary>
        /// When true, every read fills T.Values with one entry per table field and every write
        /// copies those entries back into the editable fields.
        /// </summary>
        protected readonly bool _useAllAttributes;

        #endregion

        #region Private Fields

        /// <summary>
        /// Lazily built cache, indexed by table field position, marking which fields are editable;
        /// built from the table schema on first write and never rebuilt.
        /// </summary>
        private BitArray _editableFields;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called with the field set of the table or of the row at hand, before the first
        /// CreateObjectFromRow or UpdateRow call that needs the indices.
        /// </summary>
        protected abstract void FindFieldsIndices(IFields fields);

        /// <summary>
        /// The row may come from a recycling cursor, so the returned object must copy what it needs
        /// rather than keep the row.
        /// </summary>
        protected abstract T CreateObjectFromRow(IRow row);

        /// <summary>
        /// Runs after PopulateRowFromValues, so values written here take precedence over the
        /// generic Values copy for the same field; the row is stored only after this returns.
        /// </summary>
        protected abstract void UpdateRow(IRow row, T businessObject);

        /// <summary>
        /// Default does nothing; overrides receive the cloned filter, so narrowing it here leaves
        /// the caller's filter unchanged. Only called when applyTemporalViewDate is true.
        /// </summary>
        protected virtual void AddDateTimeFilter(IQueryFilter queryFilter)
        {
        }

        #endregion

        #region Constructor

        /// <summary>
        /// A null table is logged and rejected at once, so instances built through this constructor
        /// always have a table.
        /// </summary>
        protected TableBasedRepository(ITable table, bool useAllAttributes)
        {
            if (table == null)
            {
                Logger.Error(Resources.TableIsNotSet);
                throw new ArgumentNullException("table");
            }

            _table = table;
            _useAllAttributes = useAllAttributes;
        }

        #endregion

        #region IRepository<T> Members

        /// <summary>
        /// Leaves _table null and _useAllAttributes false; calls that reach the table then fail
        /// with LrsConfigurationException.
        /// </summary>
        protected TableBasedRepository()
        {
        }

        #region IRepositoryRaed<T> Members

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts: the table check and the
        /// search happen on the first MoveNext, and the ComReleaser releases the filter and cursor
        /// only when enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<T> GetMultiple(IQueryFilter queryOrSpatialFilter = null, bool applyTemporalViewDate = true)
        {
            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            using (var lifetimeProcessor = new ComReleaser())
            {
                // Resolves indices from the table schema on first use.
                if (!_isFieldsIndicesFound)
                    FindFieldsIndices(_table.Fields);

                // NOTE: filter must be cloned so that referenced geometries are not disposed 
                // automatically while processing the request (reference counter would drop to zero).
                var filter = queryOrSpatialFilter.GetCloneOrDefault();
                // The clone is registered for release so that it is freed when the using block
                // ends.
                lifetimeProcessor.ManageLifetime(filter);

                if (applyTemporalViewDate)
                {
                    AddDateTimeFilter(filter);
                }

                // NOTE: DO NOT MARK recycling cursor with "using" statement. 
                // It should not be disposed at any time.
                ICursor cursor = _table.Search(filter, true);
                // Registered before the null check; the check then throws if Search gave nothing
                // back.
                lifetimeProcessor.ManageLifetime(cursor);
                if (cursor == null)
                {
                    Logger.Error("Search() method for Table returned empty cursor.");
                    throw new LrsException("Search() method for Table returned empty cursor.");
                }

                IRow row;
                // Loops until the helper returns null. With a recycling cursor the same row object
                // is refilled on each step, so each object is built and populated before the next
                // call.
                while ((row = Utils.ExtensionMethods.Next(cursor)) != null)
                {
                    var obj = CreateObjectFromRow(row);
                    PopulateValuesFromRow(obj, row);
                    // The row is reused after this yield, so T and its Values must not depend on
                    // the row staying unchanged.
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Eager variant of GetMultiple that materialises all rows before returning and can report
        /// progress through a throttled callback.
        /// </summary>
        public List<T> GetMultipleAsList(IQueryFilter queryOrSpatialFilter = null, bool applyTemporalViewDate = true,
						Action callback = null, int minimumProcessingTime = 100)
        {
            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

					// Start of the throttle window; reset each time the callback fires.
					DateTime time = DateTime.Now;
					using (var lifetimeProcessor = new ComReleaser())
            {
                if (!_isFieldsIndicesFound)
                    FindFieldsIndices(_table.Fields);

                // NOTE: filter must be cloned so that referenced geometries are not disposed 
                // automatically while processing the request (reference counter would drop to zero).
                var filter = queryOrSpatialFilter.GetCloneOrDefault();
                lifetimeProcessor.ManageLifetime(filter);

                if (applyTemporalViewDate)
                {
                    AddDateTimeFilter(filter);
                }

                // NOTE: DO NOT MARK recycling cursor with "using" statement.
                // It should not be disposed at any time.
                ICursor cursor = _table.Search(filter, true);
                lifetimeProcessor.ManageLifetime(cursor);
                if (cursor == null)
                {
                    Logger.Error("Search() method for Table returned empty cursor.");
                    throw new LrsException("Search() method for Table returned empty cursor.");
                }

                List<T> result = new List<T>();
                IRow row;
									// Counts rows read, so the throttle is tested only every 1000
									// rows.
									int rowCounter = 0;
                while ((row = Utils.ExtensionMethods.Next(cursor)) != null)
                {
											rowCounter++;
                    var obj = CreateObjectFromRow(row);
                    PopulateValuesFromRow(obj, row);
                    result.Add(obj);
                    // Fires at most once per 1000 rows, and only when more than
                    // minimumProcessingTime ms have passed since the start or the last call. With
                    // the default 100 ms: 250 ms elapsed at row 1000 fires and resets the window;
                    // at row 2000 only 80 ms later it does not fire; at row 3000 it is tested
                    // against the same reset time.
                    if (callback != null && rowCounter % 1000 == 0)
                    {
                        var now = DateTime.Now;
                        if ((now - time).TotalMilliseconds > minimumProcessingTime)
                        {
                            callback();
                            time = now;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns default(T) when no row has that object ID, otherwise one fully populated object.
        /// </summary>
        public T GetSingleByObjectId(int objectId)
        {
            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            using (var lifetimeProcessor = new ComReleaser())
            {
                var row = _table.GetRow(objectId);
                if (row == null)
                {
                    // NOTE: GetRow() returns null with no exception if specified OID doesn't exist.
                    return default(T);
                }

                // Registered only after the null check, since a null row has nothing to release.
                lifetimeProcessor.ManageLifetime(row);

                // A row without an object ID cannot be mapped back to BaseGdbObject.ObjectId, so
                // this is treated as a configuration error.
                if (!row.HasOID)
                {
                    string message = Resources.ObjectIdColumnIsNotSetUpProperly;
                    Logger.Error(message);
                    throw new LrsConfigurationException(message);
                }

                if (!_isFieldsIndicesFound)
                {
                    // Uses the row's own field set, because this path does not touch
                    // _table.Fields.
                    FindFieldsIndices(row.Fields);
                }

                var obj = CreateObjectFromRow(row);
                PopulateValuesFromRow(obj, row);
                return obj;
            }
        }

        /// <summary>
        /// Converts a row the caller already holds and does not release it, since ownership stays
        /// with the caller; null input yields default(T).
        /// </summary>
        public T GetSingleFromRow(IRow row)
        {
            if (row == null)
            {
                return default(T);
            }

            if (!row.HasOID)
            {
                string message = Resources.ObjectIdColumnIsNotSetUpProperly;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            if (!_isFieldsIndicesFound)
            {
                FindFieldsIndices(row.Fields);
            }

            var obj = CreateObjectFromRow(row);
            PopulateValuesFromRow(obj, row);
            return obj;
        }

        #endregion

        #region IRepositoryWrite<T> Members

        /// <summary>
        /// Single insert via CreateRow and Store; the new object ID is written back to entity.
        /// </summary>
        public bool Add(T entity)
        {
            return InsertOrUpdate(entity, true);
        }

        /// <summary>
        /// Bulk insert through a buffered insert cursor: one row buffer is filled and inserted per
        /// entity, and Flush writes the buffered rows at the end. Null or empty input returns true
        /// without touching the table.
        /// </summary>
        public bool Add(ICollection<T> entities, Action<string> callback = null, int minimumProcessingTime = 100)
        {
            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            if (entities == null || entities.Count == 0)
                return true;

					DateTime time = DateTime.Now;
					using (var lifetimeProcessor = new ComReleaser())
            {
                // This one buffer is reused for every entity, so PopulateRowFromValues and
                // UpdateRow must set every field they own on each pass, or values from the
                // previous entity stay in it.
                IRowBuffer rowBuffer = _table.CreateRowBuffer();
                lifetimeProcessor.ManageLifetime(rowBuffer);
                // The buffer is viewed as IRow so that the shared row-filling helpers can write
                // into it.
                IRow row = rowBuffer as IRow; // for further population process
                ICursor cursor = _table.Insert(true);
                lifetimeProcessor.ManageLifetime(cursor);

                if (!_isFieldsIndicesFound && row != null)
                    FindFieldsIndices(row.Fields);

                // Counts null entries too, so the progress numbers refer to positions in the input
                // collection.
                int entitiesCounter = 0;
                foreach (var entity in entities)
                {
										entitiesCounter++;
                    if (entity != null)
                    {
                        // own properties can be set here
                        PopulateRowFromValues(entity, row);
                        UpdateRow(row, entity);

                        // InsertRow returns the new object ID as an object; it is parsed through
                        // its string form and assigned to the entity right away.
                        object objectId = cursor.InsertRow(rowBuffer);
                        entity.ObjectId = int.Parse(objectId.ToString());
                    }

                    // Same throttle as GetMultipleAsList; the message is "position,total", e.g.
                    // "3000,5200".
                    if (callback != null && entitiesCounter % 1000 == 0)
                    {
                        var now = DateTime.Now;
                        if ((now - time).TotalMilliseconds > minimumProcessingTime)
                        {
                            callback(entitiesCounter + "," + entities.Count);
                            time = now;
                        }
                    }
                }

                // Sends rows still held in the insert cursor's buffer to the table; without it the
                // last batch might not be written.
                cursor.Flush();
            }

            return true;
        }

        /// <summary>
        /// Creates one new row from the stored state of entity's row and optionally updates the
        /// base row from entity. Returns default(T) without updating anything when the base row is
        /// missing.
        /// </summary>
        public T AddCopy(T entity, bool isUpdateBase = true)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            using (var lifetimeProcessor = new ComReleaser())
            {
                var baseRow = _table.GetRow(entity.ObjectId);
                if (baseRow == null)
                {
                    // NOTE: GetRow() returns null with no exception if specified OID doesn't exist.
                    return default(T);
                }

                lifetimeProcessor.ManageLifetime(baseRow);

                var copyRow = _table.CreateRow();
                lifetimeProcessor.ManageLifetime(copyRow);

                // Only editable fields are copied; OID and GlobalID are skipped so that the new
                // row keeps the identifiers it was created with.
                for (int i = 0; i < baseRow.Fields.FieldCount; i++)
                {
                    var fld = baseRow.Fields.Field[i];

                    if (fld.Editable)
                    {
                        switch (fld.Type)
                        {
                            case esriFieldType.esriFieldTypeOID:
                            case esriFieldType.esriFieldTypeGlobalID:
                                break;
                            case esriFieldType.esriFieldTypeGeometry:
                                // Geometries are cloned so that the copy does not share a geometry
                                // object with the base row; a null geometry leaves the copy's
                                // field unset.
                                var baseValue = baseRow.Value[i] as ESRI.ArcGIS.esriSystem.IClone;
                                if (baseValue == null)
                                    break;
                                else
                                    copyRow.Value[i] = baseValue.Clone();
                                break;
                            default:
                                copyRow.Value[i] = baseRow.Value[i];
                                break;
                        }
                    }
                }

                // update base object
                if (isUpdateBase)
                    Update(entity);

                // Stored after the base update, so the base row is written before the copy.
                copyRow.Store();

                if (!_isFieldsIndicesFound)
                    FindFieldsIndices(copyRow.Fields);

                // The returned object is built from the new row only; PopulateValuesFromRow is not
                // called, so its Values are not filled here.
                return CreateObjectFromRow(copyRow);
            }
        }

        /// <summary>
        /// Same steps as AddCopy; updateBase chooses whether entity is written back to its own row.
        /// </summary>
        public T AddCopyAndUpdateBase(T entity, bool updateBase = true)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            using (var lifetimeProcessor = new ComReleaser())
            {
                var baseRow = _table.GetRow(entity.ObjectId);
                if (baseRow == null)
                {
                    // NOTE: GetRow() returns null with no exception if specified OID doesn't exist.
                    return default(T);
                }

                lifetimeProcessor.ManageLifetime(baseRow);

                var copyRow = _table.CreateRow();
                lifetimeProcessor.ManageLifetime(copyRow);

                for (int i = 0; i < baseRow.Fields.FieldCount; i++)
                {
                    var fld = baseRow.Fields.Field[i];

                    if (fld.Editable)
                    {
                        switch (fld.Type)
                        {
                            case esriFieldType.esriFieldTypeOID:
                            case esriFieldType.esriFieldTypeGlobalID:
                                break;
                            case esriFieldType.esriFieldTypeGeometry:
                                var baseValue = baseRow.Value[i] as ESRI.ArcGIS.esriSystem.IClone;
                                if (baseValue == null)
                                    break;
                                else
                                    copyRow.Value[i] = baseValue.Clone();
                                break;
                            default:
                                copyRow.Value[i] = baseRow.Value[i];
                                break;
                        }
                    }
                }

                // update base object
                if (updateBase)
                    Update(entity);

                copyRow.Store();

                if (!_isFieldsIndicesFound)
                    FindFieldsIndices(copyRow.Fields);

                return CreateObjectFromRow(copyRow);
            }
        }

        /// <summary>
        /// Like AddCopyAndUpdateBase but creates two copies in one pass over the base row's fields;
        /// both outputs are default(T) when the base row is missing, and the base is then not
        /// updated.
        /// </summary>
        public void Add2CopiesAndUpdateBase(T entity, out T copy1, out T copy2, bool updateBase = true)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            using (var lifetimeProcessor = new ComReleaser())
            {
                var baseRow = _table.GetRow(entity.ObjectId);
                if (baseRow == null)
                {
                    // NOTE: GetRow() returns null with no exception if specified OID doesn't exist.
                    copy1 = default(T);
                    copy2 = default(T);
                    return;
                }

                lifetimeProcessor.ManageLifetime(baseRow);

                var copyRow1 = _table.CreateRow();
                lifetimeProcessor.ManageLifetime(copyRow1);

                var copyRow2 = _table.CreateRow();
                lifetimeProcessor.ManageLifetime(copyRow2);

                for (int i = 0; i < baseRow.Fields.FieldCount; i++)
                {
                    var fld = baseRow.Fields.Field[i];

                    if (fld.Editable)
                    {
                        switch (fld.Type)
                        {
                            case esriFieldType.esriFieldTypeOID:
                            case esriFieldType.esriFieldTypeGlobalID:
                                break;
                            case esriFieldType.esriFieldTypeGeometry:
                                var baseValue = baseRow.Value[i] as ESRI.ArcGIS.esriSystem.IClone;
                                if (baseValue == null)
                                    break;
                                else
                                {
                                    // Each copy gets its own clone so the two new rows never share
                                    // a geometry instance.
                                    copyRow1.Value[i] = baseValue.Clone();
                                    copyRow2.Value[i] = baseValue.Clone();
                                }
                                break;
                            default:
                                copyRow1.Value[i] = baseRow.Value[i];
                                copyRow2.Value[i] = baseRow.Value[i];
                                break;
                        }
                    }
                }

                // update base object
                if (updateBase)
                    Update(entity);

                // Both copies are stored after the base update, in order.
                copyRow1.Store();
                copyRow2.Store();

                if (!_isFieldsIndicesFound)
                    FindFieldsIndices(copyRow1.Fields);

                copy1 = CreateObjectFromRow(copyRow1);
                copy2 = CreateObjectFromRow(copyRow2);
            }
        }

        /// <summary>
        /// Three-copy form of the same steps; each copy receives its own geometry clone, and all
        /// outputs are default(T) when the base row is missing.
        /// </summary>
        public void Add3CopiesAndUpdateBase(T entity, out T copy1, out T copy2, out T copy3, bool updateBase = true)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            using (var lifetimeProcessor = new ComReleaser())
            {
                var baseRow = _table.GetRow(entity.ObjectId);
                if (baseRow == null)
                {
                    // NOTE: GetRow() returns null with no exception if specified OID doesn't exist.

                    copy1 = default(T);
                    copy2 = default(T);
                    copy3 = default(T);
                    return;
                }

                lifetimeProcessor.ManageLifetime(baseRow);

                var copyRow1 = _table.CreateRow();
                lifetimeProcessor.ManageLifetime(copyRow1);

                var copyRow2 = _table.CreateRow();
                lifetimeProcessor.ManageLifetime(copyRow2);

                var copyRow3 = _table.CreateRow();
                lifetimeProcessor.ManageLifetime(copyRow3);

                for (int i = 0; i < baseRow.Fields.FieldCount; i++)
                {
                    var fld = baseRow.Fields.Field[i];

                    if (fld.Editable)
                    {
                        switch (fld.Type)
                        {
                            case esriFieldType.esriFieldTypeOID:
                            case esriFieldType.esriFieldTypeGlobalID:
                                break;
                            case esriFieldType.esriFieldTypeGeometry:
                                var baseValue = baseRow.Value[i] as ESRI.ArcGIS.esriSystem.IClone;
                                if (baseValue == null)
                                    break;
                                else
                                {
                                    copyRow1.Value[i] = baseValue.Clone();
                                    copyRow2.Value[i] = baseValue.Clone();
                                    copyRow3.Value[i] = baseValue.Clone();
                                }
                                break;
                            default:
                                copyRow1.Value[i] = baseRow.Value[i];
                                copyRow2.Value[i] = baseRow.Value[i];
                                copyRow3.Value[i] = baseRow.Value[i];
                                break;
                        }
                    }
                }

                // update base object
                if (updateBase)
                    Update(entity);

                // Stored in order after the base update; CreateObjectFromRow runs only after all
                // three are stored.
                copyRow1.Store();
                copyRow2.Store();
                copyRow3.Store();

                if (!_isFieldsIndicesFound)
                    FindFieldsIndices(copyRow1.Fields);

                copy1 = this.CreateObjectFromRow(copyRow1);
                copy2 = this.CreateObjectFromRow(copyRow2);
                copy3 = this.CreateObjectFromRow(copyRow3);
            }
        }

        /// <summary>
        /// isCreateCopy and copies are parallel arrays and copies must be at least as long; only
        /// slots flagged true are written, the others are left as they were. The base row itself is
        /// never updated here.
        /// </summary>
        public void AddMultipleCopies(int baseObjectId, bool[] isCreateCopy, T[] copies)
        {
            // Object IDs start at 1, so zero or negative IDs are rejected before any table access.
            if (baseObjectId <= 0)
                throw new ArgumentOutOfRangeException("baseObjectId", "ObjectID of the existing record must be bigger than 0");

            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            using (var lifetimeProcessor = new ComReleaser())
            {
                var baseRow = _table.GetRow(baseObjectId);
                if (baseRow == null)
                {
                    // NOTE: GetRow() returns null with no exception if specified OID doesn't exist.
                    for (int cnt = 0; cnt < isCreateCopy.Length; cnt++)
                    {
                        if (isCreateCopy[cnt])
                            copies[cnt] = default(T);
                    }
                    return;
                }

                lifetimeProcessor.ManageLifetime(baseRow);

                // Resolved once from the base row before the loop, so CreateObjectFromRow can use
                // the indices for every copy.
                if (!_isFieldsIndicesFound)
                    FindFieldsIndices(baseRow.Fields);

                for (int cnt = 0; cnt < isCreateCopy.Length; cnt++)
                {
                    if (isCreateCopy[cnt])
                    {
                        var copyRow = _table.CreateRow();
                        lifetimeProcessor.ManageLifetime(copyRow);

                        for (int i = 0; i < baseRow.Fields.FieldCount; i++)
                        {
                            var fld = baseRow.Fields.Field[i];

                            if (fld.Editable)
                            {
                                switch (fld.Type)
                                {
                                    case esriFieldType.esriFieldTypeOID:
                                    case esriFieldType.esriFieldTypeGlobalID:
                                        break;
                                    case esriFieldType.esriFieldTypeGeometry:
                                        var baseValue = baseRow.Value[i] as ESRI.ArcGIS.esriSystem.IClone;
                                        if (baseValue == null)
                                            break;
                                        else
                                            copyRow.Value[i] = baseValue.Clone();
                                        break;
                                    default:
                                        copyRow.Value[i] = baseRow.Value[i];
                                        break;
                                }
                            }
                        }

                        // Each copy is stored as soon as its fields are filled, so copies made
                        // earlier in the loop stay in the table even if a later one fails.
                        copyRow.Store();

                        copies[cnt] = CreateObjectFromRow(copyRow);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the stored row by entity.ObjectId; returns false when that row no longer exists.
        /// </summary>
        public bool Update(T entity)
        {
            return InsertOrUpdate(entity, false);
        }

        /// <summary>
        /// Updates each non-null entity one by one; per-entity results from InsertOrUpdate are
        /// ignored, so true is returned even when some rows were not found.
        /// </summary>
        public bool Update(ICollection<T> entities)
        {
            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            if (entities == null || entities.Count == 0)
                return true;

            foreach (var obj in entities)
            {
                if (obj != null)
                    InsertOrUpdate(obj, false);
            }

            return true;
        }

        /// <summary>
        /// A null entity counts as success; a missing row returns false. The row is deleted without
        /// first converting or validating it.
        /// </summary>
        public bool Delete(T entity)
        {
            if (entity == null)
            {
                return true;
            }

            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            var row = _table.GetRow(entity.ObjectId);
            if (row == null)
                return false;

            row.Delete();
            return true;
        }

        /// <summary>
        /// Unlike the other collection methods, empty input throws ArgumentNullException instead of
        /// returning true.
        /// </summary>
        public bool Delete(ICollection<T> entities)
        {
            if (entities == null || entities.Count == 0)
                throw new ArgumentNullException("entities");

            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            // Builds a single IN clause over the OID field, e.g. "OBJECTID in (3,7,12)", so all
            // rows are removed in one DeleteSearchedRows call.
            var whereClause = new StringBuilder(_table.OIDFieldName).Append(" in (");
            var first = true;
            foreach (T obj in entities)
            {
                if (first)
                    first = false;
                else
                    whereClause.Append(",");

                // Invariant culture keeps the numbers free of locale-specific digits or separators
                // in the SQL text.
                whereClause.Append(obj.ObjectId.ToString(CultureInfo.InvariantCulture));
            }
            whereClause.Append(")");

            var filter = new QueryFilterClass();
            filter.WhereClause = whereClause.ToString();
            return Delete(filter);
        }

        /// <summary>
        /// Always returns true; a failure inside DeleteSearchedRows surfaces as an exception, not
        /// as false.
        /// </summary>
        public bool Delete(IQueryFilter queryOrSpatialFilter)
        {
            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            _table.DeleteSearchedRows(queryOrSpatialFilter);
            return true;
        }

        #endregion

        /// <summary>
        /// Not read by this class itself; derived classes can use it.
        /// </summary>
        public DateTime? TemporalViewDate { get; set; }

        #endregion

        #region Private Members

        /// <summary>
        /// Shared path for single insert and update: gets a row, fills it from Values, then from
        /// the typed properties, then stores it. Returns true for a null object and false when the
        /// row to update is missing.
        /// </summary>
        private bool InsertOrUpdate(T businessObject, bool isInsert)
        {
            if (businessObject == null)
                return true;

            if (_table == null)
            {
                string message = Resources.TableIsNotSet;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            var row = (isInsert) ? _table.CreateRow() : _table.GetRow(businessObject.ObjectId);
            if (row == null)
            {
                return false;
            }
            // Resolved before the row is filled, since UpdateRow depends on the indices.
            if (!_isFieldsIndicesFound)
            {
                FindFieldsIndices(row.Fields);
            }

            // Order matters: the generic Values copy runs first, so UpdateRow can overwrite any
            // field it also sets.
            PopulateRowFromValues(businessObject, row);
            UpdateRow(row, businessObject);
            row.Store();

            // The OID is read after Store, when the new row has been written.
            if (isInsert)
                businessObject.ObjectId = row.OID;

            return true;
        }

        /// <summary>
        /// Takes a full snapshot of the row into Values, indexed by table field position; does
        /// nothing unless _useAllAttributes is set.
        /// </summary>
        private void PopulateValuesFromRow(T businessObject, IRow row)
        {
            if (_useAllAttributes && businessObject != null && row != null)
            {
                // Sized from the table's schema, so a row with a different field layout would not
                // line up with these indices.
                businessObject.Values = new object[_table.Fields.FieldCount];
                for (int i = 0; i < _table.Fields.FieldCount; i++)
                {
                    if (_table.Fields.Field[i].Type == esriFieldType.esriFieldTypeGeometry)
                    {
                        // Geometries are cloned so the snapshot stays valid after a recycling
                        // cursor refills the row; a null geometry leaves a null slot.
                        var baseValue = row.Value[i] as ESRI.ArcGIS.esriSystem.IClone;
                        if (baseValue != null)
                            businessObject.Values[i] = baseValue.Clone();
                    }
                    else
                        businessObject.Values[i] = row.Value[i];
                }
            }
        }

        /// <summary>
        /// Writes Values back into the row's editable fields; does nothing unless _useAllAttributes
        /// is set and Values is present.
        /// </summary>
        private void PopulateRowFromValues(T businessObject, IRow row)
        {
            if (_useAllAttributes && businessObject != null && businessObject.Values != null && row != null)
            {
                // Built once per instance from the table schema; later calls reuse it on the
                // assumption that the schema has not changed.
                if (_editableFields == null)
                {
                    int count = _table.Fields.FieldCount;
                    _editableFields = new BitArray(count);
                    for (int i = 0; i < count; i++)
                        _editableFields[i] = _table.Fields.Field[i].Editable;
                }

                for (int i = 0; i < _table.Fields.FieldCount; i++)
                {
                    // Non-editable fields such as OID or shape-derived fields are skipped, because
                    // writing them would fail.
                    if (_editableFields[i])
                    {
                        try
                        {
                            // Comparison of the two values as objects; the row is written whenever
                            // the check sees them as different.
                            if (row.Value[i] != businessObject.Values[i])
                                row.Value[i] = businessObject.Values[i];
                        }
                        catch (Exception e)
                        {
                            // Exceptions are logged and swallowed, and the loop continues with the
                            // next field, so a bad value leaves that field unchanged without
                            // stopping the write.
                            Logger.ErrorException(e.Message, e);
                            string message = "PopulateRowFromValues error at field index #" + (i.ToString()) +
                                             Environment.NewLine;

                            message += "Field values:" + Environment.NewLine;
                            for (int j = 0; j < _table.Fields.FieldCount; j++)
                            {
                                var fld = _table.Fields.Field[j];
                                // Each line reads name[index,editable]={value}, e.g.
                                // "LENGTH[4,1]={12.5}", so that the failing field can be found in
                                // the dump.
                                message += fld.Name + "[" + j + "," + (fld.Editable ? "1" : "0") + "]={" +
                                           businessObject.Values[j] + "}" + Environment.NewLine;
                            }
                            Logger.Error(message);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
