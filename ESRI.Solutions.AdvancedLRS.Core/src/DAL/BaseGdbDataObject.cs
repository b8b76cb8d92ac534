using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
	// ReSharper disable InconsistentNaming
	internal abstract class BaseGdbDataObject<T> : IGdbDataObject<T> where T : BaseGdbObject
	{
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Field indices are looked up once, on the first table or row seen, and then reused for
		/// every later call on this instance.
		/// </summary>
		private bool _isFieldsIndicesFound;

		public ITable DataObjectTable { get; set; }
		protected abstract void FindFieldsIndices(IFields iFields);
		protected abstract T CreateObjectFromRow(IRow row);
		protected virtual string IdFieldName { get { return ""; } }
		protected abstract void UpdateRow(IRow row, T businessObject);
		protected virtual void AfterDelete(T businessObject) { }
		protected virtual void BeforeInsert(T businessObject) { }
		protected virtual string GetSubFields() { return ""; }
		protected virtual void SetSubFields(string subFields) { }
		protected virtual void AddDateTimeFilter(IQueryFilter queryFilter) { }
		/// <summary>
		/// When set, every field is copied raw into Values on read and every editable field is
		/// written back from Values on insert and update.
		/// </summary>
		private bool _useAllAttributes; // determines whether to read all attributes raw from and writing all attributes raw back to the database
		internal bool UseAllAttributes
		{
			get => _useAllAttributes;
			set => _useAllAttributes = value;
		}

		/// <summary>
		/// Selecting IGdbDataObjects from a featureClass using a query or spatial filter. An empty cursor returns no data
		/// </summary>
		/// <param name="queryOrSpatialFilter">A filter that can be used for both, a query and a spatial query</param>
		/// <param name="applyTemporalViewDate">Determines whether to filter objects using a temporal view date</param>
		/// <returns>A list of IGdbDataObjects</returns>
		IEnumerable<T> IGdbDataObject<T>.SelectAll(IQueryFilter queryOrSpatialFilter, bool applyTemporalViewDate)
		{
			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			// Disposing the releaser frees the filter clone and the cursor. In SelectAll that
			// happens only once the caller finishes or abandons the enumeration.
			using (ComReleaser comReleaser = new ComReleaser())
			{
				if (_isFieldsIndicesFound == false)
				{
					FindFieldsIndices(DataObjectTable.Fields);
					_isFieldsIndicesFound = true;
				}

				// Clone the given filter so the original filter is not manipulated.
				IQueryFilter queryFilter = queryOrSpatialFilter.GetCloneOrDefault();
				comReleaser.ManageLifetime(queryFilter);    // This manages this clone only and not queryOrSpatialFilter

				// UseAllAttributes overrides any SubFields on the given filter. Otherwise a
				// caller's explicit SubFields list is kept, and only an empty or "*" list is
				// narrowed to GetSubFields().
				if (UseAllAttributes)
				{
					// the properties must be set hereafter the BaseGdbObject constructor has been called
					queryFilter.SubFields = "*";  // just read all attributes raw
				}
				else if (String.IsNullOrEmpty(queryFilter.SubFields) || queryFilter.SubFields == "*")
				{
					queryFilter.SubFields = GetSubFields();
				}

				SetSubFields(queryFilter.SubFields);

				if (applyTemporalViewDate)
				{
					AddDateTimeFilter(queryFilter);
				}

				// The cursor is recycling, so each row object is reused between calls to Next. A
				// row must not be held past its iteration, which is why it is released in the
				// finally block below.
				ICursor cursor = DataObjectTable.Search(queryFilter, true);
				comReleaser.ManageLifetime(cursor);

				if (cursor == null)
				{
					string errMsg = Properties.Resources.SearchMethodForDataObjectReturnedEmptyCursor;
					Logger.Error(errMsg);
					throw new LrsException(errMsg);
				}

				IRow row;
				// This method is an iterator, so none of this body, including the null-table check
				// above, runs until the caller starts enumerating.
				while ((row = Utils.ExtensionMethods.Next(cursor)) != null)
				{
					T item = null;
					try
					{
						item = CreateObjectFromRow(row);
						PopulateValuesFromRow(item, row);
					}
					catch (Exception ex)
					{
						string errMsg = Properties.Resources.CannotCreateAnObjectFromIRow;
						Logger.ErrorException(errMsg, ex);
					}
					finally
					{
						// this is the member IRow row
						System.Runtime.InteropServices.Marshal.ReleaseComObject(row);
					}
					if (item != null)
					{
						yield return item;
					}
				}
			}
		}

		/// <summary>
		/// This is the eager form of SelectAll. It also calls the optional callback at most once
		/// per 1000 rows, and only when more than minimumProcessingTime milliseconds have passed
		/// since the last call.
		/// </summary>
		List<T> IGdbDataObject<T>.SelectAllAsList(IQueryFilter queryOrSpatialFilter, bool applyTemporalViewDate, Action callback, int minimumProcessingTime)
		{
			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			// The first call can come after as little as minimumProcessingTime, because the timer
			// starts before the query runs.
			var nextProgress = DateTime.Now;

			using (ComReleaser comReleaser = new ComReleaser())
			{
				if (_isFieldsIndicesFound == false)
				{
					FindFieldsIndices(DataObjectTable.Fields);
					_isFieldsIndicesFound = true;
				}

				// Clone the given filter so the original filter is not manipulated.
				IQueryFilter queryFilter = queryOrSpatialFilter.GetCloneOrDefault();
				comReleaser.ManageLifetime(queryFilter);    // This manages this clone only and not queryOrSpatialFilter

				if (UseAllAttributes)
				{
					// the properties must be set hereafter the BaseGdbObject constructor has been called
					queryFilter.SubFields = "*";  // just read all attributes raw
				}
				else if (string.IsNullOrEmpty(queryFilter.SubFields) || queryFilter.SubFields == "*")
				{
					queryFilter.SubFields = GetSubFields();
				}

				SetSubFields(queryFilter.SubFields);

				if (applyTemporalViewDate)
				{
					AddDateTimeFilter(queryFilter);
				}

				ICursor cursor = DataObjectTable.Search(queryFilter, true);
				comReleaser.ManageLifetime(cursor);

				if (cursor == null)
				{
					string errMsg = Properties.Resources.SearchMethodForDataObjectReturnedEmptyCursor;
					Logger.Error(errMsg);
					throw new LrsException(errMsg);
				}

				var results = new List<T>();
				IRow row;

				var rowCount = 0;
				while ((row = Utils.ExtensionMethods.Next(cursor)) != null)
				{
					rowCount++;

					try
					{
						var item = CreateObjectFromRow(row);
						PopulateValuesFromRow(item, row);
						if (item != null)
						{
							results.Add(item);
						}
					}
					catch (Exception ex)
					{
						string errMsg = Properties.Resources.CannotCreateAnObjectFromIRow;
						Logger.ErrorException(errMsg, ex);
					}

					if (callback != null)
					{
						// The clock is read only every 1000 rows, which keeps the cost of the
						// check low. For example, with minimumProcessingTime 500, rows 1000, 2000
						// and so on are checked, and the callback fires only when the gap exceeds
						// 500 ms.
						if (rowCount % 1000 == 0)
						{
							// try to only run between minimum loops...
							var dateCheck = DateTime.Now;
							var ts = dateCheck - nextProgress;
							if (ts.TotalMilliseconds > minimumProcessingTime)
							{
								callback.Invoke();
								nextProgress = dateCheck;
							}

						}
					}
				}

				return results;
			}
		}

		/// <summary>
		/// Selecting an IGdbDataObjects from a feature class. Use this method instead of the cursor-based method if you only need to select 1 data object.
		/// </summary>
		/// <param name="objectId">The objectId of the object to retrieve.</param>
		/// <returns>Null if the row with the specified id does not exist</returns>
		T IGdbDataObject<T>.SelectByObjectId(int objectId)
		{
			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			using (ComReleaser comReleaser = new ComReleaser())
			{
				IRow row;
				// GetRow throws rather than returning null when the id does not exist, so the
				// exception is mapped to a not-found result.
				try
				{
					row = DataObjectTable.GetRow(objectId);
					comReleaser.ManageLifetime(row);
				}
				catch (System.Runtime.InteropServices.COMException)
				{
					// Object id not found (in LocationTable Feature Class receieved 80040218 error corresponding to 
					// "Operation failed because the matching row or object has been deleted."
					return null;
				}

				if (row == null)
				{
					return null;
				}

				if (row.HasOID == false)
				{
					// Found no ObjectID field
					string errMsg = string.Format(Properties.Resources.FieldIsNotSetUpProperly, "ObjectId");
					Logger.Error(errMsg);
					throw new LrsException(errMsg);
				}

				// The index lookup runs after the HasOID check, so it never caches the indices of
				// a row without an ObjectId.
				if (_isFieldsIndicesFound == false)
				{
					FindFieldsIndices(row.Fields);
					_isFieldsIndicesFound = true;
				}

				try
				{
					T item = CreateObjectFromRow(row);
					PopulateValuesFromRow(item, row);
					return item;
				}
				catch (Exception ex)
				{
					string errMsg = Properties.Resources.CannotCreateAnObjectFromIRow;
					Logger.ErrorException(errMsg, ex);
				}
			}
			return null;
		}

		/// <summary>
		/// Select a i.e. with a guid field.
		/// <remarks>NOTE: This method selects ALL rows matching your objectId. There is NO checking to ensure guids are distinct across rows.</remarks>
		/// </summary>
        /// <param name="objectId">The guid to use in the filter.</param>
		/// <returns>Null if there is no data object with the given id. Does not throw exceptions if cursor is empty or exception is thrown - logs to NLOG</returns>
		T IGdbDataObject<T>.SelectByObjectId(Guid objectId)
		{
			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			if (string.IsNullOrEmpty(IdFieldName))
			{
				string errMsg = Properties.Resources.ThisClassDoesNotSupportGuidsAsObjectIDs;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			using (ComReleaser comReleaser = new ComReleaser())
			{
				IQueryFilter queryFilter = new QueryFilter();
				comReleaser.ManageLifetime(queryFilter);
				// The Guid is written in braced upper-case form, so the stored values must use
				// that same form to match. With applyTemporalViewDate true, rows outside the
				// temporal view are not found.
				queryFilter.WhereClause = IdFieldName + "='" + objectId.ToBracketedUpperCaseString() + "'";
				var items = new List<T>(((IGdbDataObject<T>)this).SelectAll(queryFilter, true));

				if (items.Count == 0)
				{
					return null; // row with objectId is not found in the feature class
				}
				// A duplicate is only logged, and the first match is returned.
				if (items.Count > 1)
				{
					string errMsg = string.Format(Properties.Resources.ThereAreMoreThanOneObjectWithTheSameObjectId, IdFieldName, objectId.ToBracketedUpperCaseString());
					Logger.Error(errMsg);
				}
				return items[0];
			}
		}

		/// <summary>
		/// Selecting an IGdbDataObjects using a IRow
		/// <remarks>Does not throw exceptions, will log via NLOG.</remarks>
		/// </summary>
		/// <param name="row">The row to create the item.</param>
		/// <returns>Null if the row is null</returns>
		T IGdbDataObject<T>.SelectFromRow(IRow row)
		{
			if (row == null)
			{
				return null;
			}

			if (row.HasOID == false)
			{
				// Found no ObjectID field
				string errMsg = string.Format(Properties.Resources.FieldIsNotSetUpProperly, "ObjectId");
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			if (_isFieldsIndicesFound == false)
			{
				FindFieldsIndices(row.Fields);
				_isFieldsIndicesFound = true;
			}

			try
			{
				var item = CreateObjectFromRow(row);
				PopulateValuesFromRow(item, row);
				return item;
			}
			catch (Exception ex)
			{
				string errMsg = Properties.Resources.CannotCreateAnObjectFromIRow;
				Logger.ErrorException(errMsg, ex);
			}
			return null;
		}

		/// <summary>
		/// Selecting objects using the GetSelectionSet method
		/// </summary>
		/// <param name="queryOrSpatialFilter">A filter that can be used for both, a query and a spatial query</param>
		/// <param name="selType"></param>
		/// <param name="selOption"></param>
		/// <returns></returns>
		ISelectionSet IGdbDataObject<T>.GetSelectionSet(IQueryFilter queryOrSpatialFilter, esriSelectionType selType, esriSelectionOption selOption)
		{
			if (DataObjectTable == null)
			{
				var msg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(msg);
				throw new LrsException(msg);
			}
			using (ComReleaser comReleaser = new ComReleaser())
			{
				if (_isFieldsIndicesFound == false)
				{
					FindFieldsIndices(DataObjectTable.Fields);
					_isFieldsIndicesFound = true;
				}

				// Clone the given filter so the original filter is not manipulated.
				IQueryFilter queryFilter = queryOrSpatialFilter.GetCloneOrDefault();
				comReleaser.ManageLifetime(queryFilter);    // This manages this clone only and not queryOrSpatialFilter

				// The temporal filter is always applied here, unlike in the select methods where
				// it is optional.
				AddDateTimeFilter(queryFilter);

				return DataObjectTable.Select(queryFilter, selType, selOption, null);
			}
		}

		/// <summary>
		/// Inserting a new IGdbDataObject into a table.
		/// </summary>
		/// <param name="businessObject">The object to insert</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">The given objectToInsert was null</exception>
		bool IGdbDataObject<T>.Insert(T businessObject)
		{
			return InsertOrUpdate(businessObject, true);
		}

		/// <summary>
		/// Inserting a collection of IGdbDataObject into a table
		/// </summary>
		/// <param name="entities">The collection of objects to insert</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown if entities is null</exception>
		bool IGdbDataObject<T>.Insert(ICollection<T> entities)
		{
			return ((IGdbDataObject<T>) this).Insert(entities, null, 0);

		}

		/// <summary>
		/// Inserting a collection of IGdbDataObject into a table
		/// </summary>
		/// <param name="entities">The collection of objects to insert</param>
		/// <param name="callback">The callback to call after number of records have been processed and time expired</param>
		/// <param name="minimumProcessingTime">Minimum time that should pass before calling the callback</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown if entities is null</exception>
		bool IGdbDataObject<T>.Insert(ICollection<T> entities, Action<string> callback, int minimumProcessingTime)
		{
			if (entities == null)
			{
				throw new ArgumentNullException("entities");
			}

			if (entities.Count == 0)
			{
				return true;
			}

			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			var nextProgress = DateTime.Now;

			using (ComReleaser comReleaser = new ComReleaser())
			{
				// A single buffer is reused for every entity. Each entity overwrites the fields it
				// sets, and fields it does not set keep the previous entity's values.
				IRowBuffer buffer = DataObjectTable.CreateRowBuffer();
				comReleaser.ManageLifetime(buffer);
				// This is a buffered insert cursor, so rows may not reach the table until Flush.
				// An exception before Flush can leave the earlier entities with ObjectIds but not
				// stored.
				ICursor cursor = DataObjectTable.Insert(true);
				comReleaser.ManageLifetime(cursor);

				if (_isFieldsIndicesFound == false)
				{
					FindFieldsIndices(buffer.Fields);
					_isFieldsIndicesFound = true;
				}

				IRow row = buffer as IRow;
				int count = 0;
				foreach (var businessObject in entities)
				{
					count++;
					// Null entries are skipped, but they still count toward progress, so the
					// reported count tracks position in the collection.
					if (businessObject != null)
					{
						BeforeInsert(businessObject);
						PopulateRowFromValues(businessObject, row);
						UpdateRow(row, businessObject);
						object objOid = cursor.InsertRow(buffer);
						businessObject.ObjectId = Int32.Parse(objOid.ToString());
					}

					if (callback != null)
					{
						if (count % 1000 == 0)
						{
							// try to only run between minimum loops...
							var dateCheck = DateTime.Now;
							var ts = dateCheck - nextProgress;
							if (ts.TotalMilliseconds > minimumProcessingTime)
							{
								// The progress text is "done,total", for example "3000,12000".
								callback.Invoke($"{count},{entities.Count}");
								nextProgress = dateCheck;
							}

						}
					}
				}
				cursor.Flush();

				return true;
			}
		}

		/// <summary>
		/// Updating or inserting a IGdbDataObject to a table.
		/// </summary>
		/// <param name="businessObject">The object to be inserted or updated</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">The given businessObject was null</exception>
		bool IGdbDataObject<T>.Update(T businessObject)
		{
			return InsertOrUpdate(businessObject, false);
		}
		
		/// <summary>
		/// Updating a collection of IGdbDataObjects to a table
		/// </summary>
		/// <param name="entities">The collection of objects to be updated</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Thrown if entities is null</exception>
		bool IGdbDataObject<T>.Update(ICollection<T> entities)
		{
			// Each entity is updated through its own GetRow and Store. An entity whose ObjectId
			// has no row is silently skipped, and the method still returns true.
			if (entities == null)
			{
				throw new ArgumentNullException("entities");
			}

			if (entities.Count == 0)
			{
				return true;
			}

			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			foreach (var businessObject in entities)
			{
				if (businessObject != null)
				{
					InsertOrUpdate(businessObject, false);
				}
			}
			return true;
		}

		/// <summary>
		/// Deletes an object from a database table (By using ObjectId internally)
		/// </summary>
		/// <param name="businessObject">The object to delete</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">If businessObject is null</exception>
		bool IGdbDataObject<T>.Delete(T businessObject)
		{
			if (businessObject == null)
			{
				throw new ArgumentNullException("businessObject");
			}

			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			// GetRow raises a COM exception when the id does not exist, so the false return covers
			// only a null result.
			var row = DataObjectTable.GetRow(businessObject.ObjectId);
			if (row == null)
			{
				return false;
			}
			// AfterDelete runs only after the row has been deleted, and it is not called by the
			// objectId overload.
			row.Delete();
			row.ReleaseComObject();
			AfterDelete(businessObject);

			return true;
		}

		/// <summary>
		/// Deletes an object from a database table
		/// </summary>
		/// <param name="objectId">The unique identifier of the object to delete</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException">When the given ObjectId is negative</exception>
		bool IGdbDataObject<T>.Delete(int objectId)
		{
			if (objectId < 0)
			{
				Logger.Error(Properties.Resources.ObjectIdCannotBeNegative);
				throw new ArgumentException("ObjectId");
			}

			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			var row = DataObjectTable.GetRow(objectId);
			if (row == null)
			{
				return false;
			}
			row.Delete();
			row.ReleaseComObject();

			return true;
		}

		/// <summary>
		/// <para>Deletes a collection of IGdbDataObjects from a table.</para>
		/// </summary>
		/// <remarks>
		/// CANNOT use ITable.DeleteRows method because: restrictions of how many deletions can be done in a single transaction apply to the DeleteRows method. 
		/// The number of deletions included in a DeleteRows method call will limit the number of INSERT, UPDATE, and DELETE operations that are possible in the subsequent 
		/// edit session. For example, a geodatabase byte field can hold 255 deleted ObjectIDs. If a table contained more than 255 rows, you might want to call DeleteRows 
		/// several times prior to saving your edits. In this example, you can call DeleteRows twice, each time including 200 ObjectIDs. This will then allow another 
		/// insert, update, or delete of 100 features to occur. (http://help.arcgis.com/FR/sdk/10.0/arcobjects_net/webframe.htm#Deleting_features_from_a_feature_class.htm)
		/// </remarks>
		/// <param name="entities">A collection of objects to delete</param>
		bool IGdbDataObject<T>.Delete(ICollection<T> entities)
		{
			if (entities == null)
			{
				throw new ArgumentNullException("entities");
			}

			if (entities.Count == 0)
			{
				return true;
			}

			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			IQueryFilter queryFilter = new QueryFilter();
			// A null entity throws a NullReferenceException here. Duplicate ids just repeat inside
			// the IN list.
			var objectIDsToDelete = entities.Select(item => item.ObjectId).ToList();

			// The ids are deleted in IN-list chunks of at most 1000. For example, 2500 ids give
			// batches covering 0–999, 1000–1999 and 2000–2499.
			for (int startIndex = 0; startIndex < objectIDsToDelete.Count; startIndex += 1000)
			{
				queryFilter.WhereClause = DataObjectTable.OIDFieldName + " IN (" + objectIDsToDelete.AsCommaSeparatedString(startIndex, Math.Min(startIndex + 1000, objectIDsToDelete.Count)) + ")";
				((IGdbDataObject<T>)this).Delete(queryFilter);
			}

			return true;
		}


		/// <summary>
		/// <para>
		/// Deletes rows from a table (or feature class) based on a query or spatial filter. There is no undo for this method.
		/// </para>
		/// </summary>
		/// <param name="queryOrSpatialFilter"> </param>
		bool IGdbDataObject<T>.Delete(IQueryFilter queryOrSpatialFilter)
		{
			if (queryOrSpatialFilter == null)
			{
				throw new ArgumentNullException("queryOrSpatialFilter");
			}

			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			// No temporal filter is added here, so every row matching the filter is removed.
			DataObjectTable.DeleteSearchedRows(queryOrSpatialFilter);

			return true;
		}

		/// <summary>
		/// If the datetime value is null, the row will not be filtered if ApplyTemporalViewDate is true in the Select method.
		/// </summary>
		public DateTime? TemporalViewDate { get; set; }

		/// <summary>
		/// Inserts or updates the dataobject depending on isInsert. On insert, the new ObjectId is assigned to the dataobject.
		/// </summary>
		/// <param name="businessObject">The object to be inserted or updated</param>
		/// <param name="isInsert">True if insert, false if update</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">The given businessObject was null</exception>
		private bool InsertOrUpdate(T businessObject, bool isInsert)
		{
			if (businessObject == null)
			{
				throw new ArgumentNullException("businessObject");
			}

			if (DataObjectTable == null)
			{
				string errMsg = Properties.Resources.DataObjectsFeatureClassTableIsNull;
				Logger.Error(errMsg);
				throw new LrsException(errMsg);
			}

			IRow row;
			if (isInsert)
			{
				// BeforeInsert runs before the row exists, so it can still change values that are
				// copied into the row below.
				BeforeInsert(businessObject);
				row = DataObjectTable.CreateRow();
			}
			else
			{
				row = DataObjectTable.GetRow(businessObject.ObjectId);
			}

			if (row == null)
			{
				return false;
			}

			if (_isFieldsIndicesFound == false)
			{
				FindFieldsIndices(row.Fields);
				_isFieldsIndicesFound = true;
			}
			// The raw values are written first and UpdateRow second, so the typed properties win
			// over Values for any field both of them set.
			PopulateRowFromValues(businessObject, row);
			UpdateRow(row, businessObject);
			row.Store();
			if (isInsert)
			{
				// The OID is available only after Store, so it is read afterwards.
				businessObject.ObjectId = row.OID;
			}

			// Note: We don't release the row here because the caller might use it.
			return true;
		}

		/// <summary>
		/// Populate the values property (array of objects representing the attributes) based on the value of the UseAllAttributes flag.
		/// </summary>
		private void PopulateValuesFromRow(T businessObject, IRow row)
		{
			if (_useAllAttributes)
			{
				if (businessObject != null && row != null)
				{
					// The Values indices follow the table's field order, which is what
					// PopulateRowFromValues relies on when it writes them back.
					businessObject.Values = new object[DataObjectTable.Fields.FieldCount];
					for (int i = 0; i < DataObjectTable.Fields.FieldCount; i++)
					{
						if (DataObjectTable.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeGeometry)
						{
							var feature = row as IFeature;
							if (feature != null)
							{
								// ShapeCopy is used so the object gets its own geometry and does
								// not share the row's shape.
								businessObject.Values[i] = feature.ShapeCopy;
							}
						}
						else
						{
							businessObject.Values[i] = row.get_Value(i);
						}
					}
				}
			}
		}

		private System.Collections.BitArray _editableFields;
		/// <summary>
		/// Update the value into the database record based on the UseAllAttributes flag.
		/// </summary>
		private void PopulateRowFromValues(T businessObject, IRow row)
		{
			if (_useAllAttributes)
			{
				if (businessObject != null && businessObject.Values != null && row != null)
				{
					// Non-editable fields, such as the ObjectId, are skipped on write. The cached
					// mask assumes the table's schema does not change for the life of this
					// instance.
					if (_editableFields == null)
					{
						// determition of editable fields is expensive, fortunately it doesn't change durring processing
						var fieldCount = DataObjectTable.Fields.FieldCount;
						_editableFields = new System.Collections.BitArray(fieldCount);
						for (int i = 0; i < fieldCount; i++)
						{
							_editableFields[i] = DataObjectTable.Fields.get_Field(i).Editable;
						}
					}
					// setting geometry to null is perfectly fine and avoids the need to manage the property specifically 
					// see https://desktop.arcgis.com/en/arcobjects/latest/net/webframe.htm#IFeature_Shape.htm "Setting this property to null effectively removes the feature's shape."
					for (int i = 0; i < DataObjectTable.Fields.FieldCount; i++)
					{
						if (_editableFields[i])
						{
							row.Value[i] = businessObject.Values[i];
						}
					}
				}
			}
		}
	}
	// ReSharper restore InconsistentNaming
}
