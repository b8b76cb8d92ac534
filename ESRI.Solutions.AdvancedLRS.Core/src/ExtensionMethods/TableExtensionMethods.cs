using System;
using System.Linq;

using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.DAL;

using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
	/// <summary>
	/// Contains {{ITable}} extension methods
	/// </summary>
	public static class TableExtensionMethods
	{
		// Attributes
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Get the workspace the table resides in.
		/// </summary>
		/// <param name="table">{{ITable}} to get the associated {{IWorkspace}} from.</param>
		/// <returns>{{IWorkspace}}.</returns>
		public static IWorkspace GetWorkspace(this ITable table)
		{
			// IDataset is the easiest way to get the workspace.
			var dataset = table as IDataset;
			return (dataset != null) ? dataset.Workspace : null;
		}

		/// <summary>
		/// Get the {{IFeatureWorkspace}} the table resides in.
		/// </summary>
		/// <param name="table">Table residing in an {{IFeatureWorkspace}}.</param>
		/// <returns>{{IFeatureWorkspace}} .</returns>
		public static IFeatureWorkspace GetFeatureWorkspace(this ITable table)
		{
			return GetWorkspace(table) as IFeatureWorkspace;
		}

		/// <summary>
		/// Get the {{IVersionWorkspace}} the table resides in.
		/// </summary>
		/// <param name="table">Table residing in an {{IVersionedWorkspace}}.</param>
		/// <returns>{{IVersionedWorkspace}}.</returns>
		public static IVersionedWorkspace GetVersionedWorkspace(this ITable table)
		{
			return GetWorkspace(table) as IVersionedWorkspace;
		}

		/// <summary>
		/// Get the name of the {{IVersion}} the table resides in.
		/// </summary>
		/// <param name="table">Table to get the version name from.</param>
		/// <returns>{{IVersion}} name.</returns>
		public static string GetVersionName(this ITable table)
		{
			// Tables that are not versioned objects, or that have no version, yield null.
			var versionedObject = table as IVersionedObject;
			if (versionedObject != null)
			{
				IVersion version = versionedObject.Version;
				if (version != null)
					return version.VersionName;
			}

			return null;
		}

		/// <summary>
		/// Register the table as versioned.
		/// </summary>
		/// <param name="table"><see cref="ITable"/></param>
		public static void RegisterTableAsVersioned(this ITable table)
		{
			var theDataset = table as IDataset;
			if(theDataset != null)
				theDataset.RegisterDatasetAsVersioned();
		}

		/// <summary>
		/// Check whether the table is not registered as versioned.
		/// </summary>
		/// <param name="table"><see cref="ITable"/></param>
		/// <returns>True if the table is not registered as versioned; otherwise False.</returns>
		public static bool IsUnversioned(this ITable table)
		{
			var vo3 = table as IVersionedObject3;
			// Tables that do not support IVersionedObject3 are reported as not unversioned.
			return vo3 != null && !vo3.IsRegisteredAsVersioned;
		}

		/// <summary>
		/// Attempt to delete the specified table.
		/// </summary>
		/// <param name="table">Table to delete.</param>
		internal static void Delete(this ITable table)
		{
			if (table == null)
				return;

			IDataset dataset = table as IDataset;
			try
			{
				// The table is deleted only if the dataset reports it can be; otherwise nothing
				// happens and nothing is logged.
				if (dataset != null && dataset.CanDelete())
					dataset.Delete();
			}
			catch (Exception exc)
			{
				if (dataset != null)
					Logger.ErrorException("Unable to delete " + dataset.Name, exc);
			}
		}

		/// <summary>
		/// Truncate (delete rows) from the speficifed data (without removing the associated indexes).
		/// </summary>
		/// <param name="table">Table to delete the rows from.</param>
		/// <param name="queryFilter">Optionally limit the rows deleted with the filter.</param>
		public static void Truncate(this ITable table, IQueryFilter queryFilter=null)
		{
			if (table == null)
				return;

			try
			{
				// A null filter deletes every row.
				table.DeleteSearchedRows(queryFilter);
			}
			catch (Exception exc)
			{
				// Failures are logged as warnings and rethrown, so callers do not go on as if the
				// rows were removed.
				Logger.Warn("Unable to truncate " + ((IDataset)table).Name + Environment.NewLine + exc.Message);
				throw;
			}
		}

		/// <summary>
		/// Create a spatial index on the specified feature class.
		/// </summary>
		/// <param name="tableClass">Feature class to add an index to.</param>
		/// <param name="indexName">Name of the index.</param>
		/// <param name="fieldName">Field to index.</param>
		/// <returns>{{True}} if the index is added; otherwise false.</returns>
		public static bool AddSpatialIndex(this IClass tableClass, string indexName, string fieldName)
		{
			try
			{
				var table = tableClass as ITable;
				if (table == null)
					return false;

				int fieldIndex = table.FindField(fieldName);
				if (fieldIndex == -1)
					return false;

				// An existing index on the field, of any kind, counts as success, and no second
				// index is created.
				if (IndexExists(table, fieldName))
					return true;

				IField field = table.Fields.Field[fieldIndex];
				// The geometry field is cloned so that the grid changes apply only to the index
				// definition, not to the table's own field.
				var edit = ((IClone) field).Clone() as IField;
				var geometryEdit = edit.GeometryDef as IGeometryDefEdit;
				if (geometryEdit == null)
					return false;

				// Three grid levels are set to size 0.
				geometryEdit.GridCount_2 = 3;
				geometryEdit.set_GridSize(0, 0);
				geometryEdit.set_GridSize(1, 0);
				geometryEdit.set_GridSize(2, 0);

				var fields = new Fields();
				var fieldsEdit = (IFieldsEdit) fields;
				fieldsEdit.FieldCount_2 = 1;
				fieldsEdit.set_Field(0, edit);

				var index = new Index();
				var indexEdit = (IIndexEdit) index;
				indexEdit.Fields_2 = fields;
				indexEdit.IsAscending_2 = true;
				indexEdit.IsUnique_2 = false;
				indexEdit.Name_2 = indexName;

				table.AddIndex(index);
				return true;
			}
			catch (Exception exc)
			{
				Logger.ErrorException("Unable to add spatial index", exc);
				return false;
			}
		}

        /// <summary>
        /// Adds an attribute index to the specified feature class.
        /// </summary>
        /// <param name="tableClass"><see cref="IClass"/>.</param>
        /// <param name="indexName">Name of the index to create.</param>
        /// <param name="fieldName">Field name to add the index to.</param>
        /// <returns>True if the index was added.</returns>
        public static bool AddIndex(this IClass tableClass, string indexName, string fieldName)
        {
            try
            {
                var table = tableClass as ITable;
                if (table == null)
                    return false;

                int fieldIndex = table.FindField(fieldName);
                if (fieldIndex == -1)
                    return false;

                // Returns true without checking whether the existing index has the requested name.
                if (IndexExists(table, fieldName))
                    return true;

                var fields = new Fields();
                var fieldsEdit = (IFieldsEdit)fields;
                fieldsEdit.FieldCount_2 = 1;
                // The index field is the table's own field instance, not a copy.
                fieldsEdit.set_Field(0, table.Fields.Field[fieldIndex]);

                var index = new Index();
                var indexEdit = (IIndexEdit)index;
                indexEdit.Fields_2 = fields;
                indexEdit.IsAscending_2 = true;
                indexEdit.IsUnique_2 = false;
                indexEdit.Name_2 = indexName;

                table.AddIndex(index);
                return true;
            }
            catch (Exception exc)
            {
                Logger.ErrorException("Unable to add index", exc);
                return false;
            }
        }

		/// <summary>
		/// Delete an index based upon the field name.
		/// </summary>
		/// <param name="tableClass"><see cref="IClass"/>.</param>
		/// <param name="fieldName">Field name the index is on.</param>
		public static void DeleteIndex(this IClass tableClass, string fieldName)
		{
			try
			{
				var table = tableClass as ITable;
				if (table == null)
					return;

				int fieldIndex = table.FindField(fieldName);
				// Nothing is deleted if the field is missing; all indexes that include the field
				// are removed.
				if (fieldIndex == -1)
					return;

				IEnumIndex enumIndex = table.Indexes.FindIndexesByFieldName(fieldName);
				IIndex index;
				while ((index = enumIndex.Next()) != null)
					table.DeleteIndex(index);
			}
			catch (Exception exc)
			{
				Logger.ErrorException("Unable to delete index", exc);
			}
		}

		/// <summary>
		/// Checks if an index exists on the specified field.
		/// </summary>
		/// <param name="tableClass"><see cref="IClass"/>.</param>
		/// <param name="fieldName">Field containing the index to check for.</param>
		/// <returns>True if the index exists; false otherwise.</returns>
		public static bool IndexExists(this IClass tableClass, string fieldName)
		{
			try
			{
				var table = tableClass as ITable;
				if (table == null)
					return false;

				int fieldIndex = table.FindField(fieldName);
				if (fieldIndex == -1)
					return false;

				IEnumIndex enumIndexes = table.Indexes.FindIndexesByFieldName(fieldName);

				// True if at least one index references the field; errors are logged and treated
				// as "no index".
				if (enumIndexes.Next() != null)
					return true;
			}
			catch (Exception exc)
			{
				Logger.ErrorException("Unable to verify index", exc);
			}

			return false;
		}

		/// <summary>
		/// Try to change the length of the field.
		/// </summary>
		/// <param name="table"><see cref="ITable"/> to change field on - can not have any records.</param>
		/// <param name="field"><see cref="IField"/> to modify.</param>
		/// <param name="newLength">New length of the field.</param>
		/// <param name="trackCancel"><see cref="ITrackCancel"/>.</param>
		/// <returns>True if the geoprocessing tool was able to change the length.</returns>
		public static bool ChangeFieldLength(this ITable table, IField field, int newLength, ITrackCancel trackCancel)
		{
			// Alterations run only on empty tables; a table with any rows returns false without
			// trying.
			if (table == null || table.RowCount(null) > 0)
				return false;

			var geoProcessor = new Geoprocessor();

			// Don't want any outputs added
			bool addOutputToMap = geoProcessor.AddOutputsToMap;
			// The caller's setting is saved and restored in finally, so it is put back even when
			// Execute throws.
			geoProcessor.AddOutputsToMap = false;

			try
			{
				var alterField = new AlterField(table, field);
				alterField.field_length = newLength;
				// Any exception from the tool, including a cancel through trackCancel, is logged
				// and reported as false.
				geoProcessor.Execute(alterField, trackCancel);
			}
			catch (Exception e)
			{
				Logger.ErrorException(e.Message, e);
				return false;
			}
			finally
			{
				geoProcessor.AddOutputsToMap = addOutputToMap;
			}

			
			return true;
		}

		/// <summary>
		/// Try to make the field nullable if it is not.
		/// </summary>
		/// <param name="table"><see cref="ITable"/> to change field on - can not have any records.</param>
		/// <param name="field"><see cref="IField"/> to modify.</param>
		/// <param name="trackCancel"><see cref="ITrackCancel"/>.</param>
		/// <returns>True if the geoprocessing tool was able to change the setting.</returns>
		public static bool MakeFieldNullable(this ITable table, IField field, ITrackCancel trackCancel)
		{
			// As with the length change, this applies only to empty tables.
			if (table == null || table.RowCount(null) > 0)
				return false;

			var geoProcessor = new Geoprocessor();

			// Don't want any outputs added
			bool addOutputToMap = geoProcessor.AddOutputsToMap;
			geoProcessor.AddOutputsToMap = false;

			try
			{
				var alterField = new AlterField(table, field);
				// Setting this when the field is already nullable still runs the tool.
				alterField.field_is_nullable = "NULLABLE";
				geoProcessor.Execute(alterField, trackCancel);
			}
			catch (Exception e)
			{
				Logger.ErrorException(e.Message, e);
				return false;
			}
			finally
			{
				geoProcessor.AddOutputsToMap = addOutputToMap;
			}


			return true;
		}
	}
}
