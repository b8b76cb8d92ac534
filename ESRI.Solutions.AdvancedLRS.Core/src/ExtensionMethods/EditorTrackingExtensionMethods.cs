/*
 * Reads and writes a table's or feature class's editor-tracking settings: which fields hold the
 * creator, creation time, editor and edit time, and whether times are in UTC. Writes go through
 * IClassSchemaEdit4. Reads go through the IDEEditorTracking view returned by
 * GetDataElementDataset, and the field names it stores are turned back into IField objects by
 * looking them up in the dataset's fields. Enabling logs and rethrows any error, disabling
 * swallows errors, and the getters fall back to false or null when tracking is off.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static partial class EditorTrackingExtensionMethods
    {
        /// <summary>
        /// One logger is shared by every method in the class.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Field names are resolved through FindField, so the names stored in the schema are the
        /// dataset's own spellings. A name that is not found, or any other error, is logged and
        /// rethrown to the caller.
        /// </summary>
        public static void EnableEditorTracking(this IDataset dataset, string sCreatorField, string sCreatedField, string sEditorField, string sEditedField, bool isTimeUTC)
        {
            try
            {
                IFields fields = null;
                // Any dataset that is not a feature class is cast to ITable; a dataset that is
                // neither throws InvalidCastException, which the catch logs and rethrows.
                if (dataset.Type == esriDatasetType.esriDTFeatureClass)
                {
                    fields = ((IFeatureClass)dataset).Fields;
                }
                else
                {
                    fields = ((ITable)dataset).Fields;
                }

                int nFieldIdx = fields.FindField(sCreatorField);
                IField creatorField = fields.Field[nFieldIdx];

                nFieldIdx = fields.FindField(sCreatedField);
                IField creationDateField = fields.Field[nFieldIdx];

                nFieldIdx = fields.FindField(sEditorField);
                IField editorField = fields.Field[nFieldIdx];

                nFieldIdx = fields.FindField(sEditedField);
                IField editDateField = fields.Field[nFieldIdx];

                // The dataset must also implement IObjectClass and IClassSchemaEdit4, or the cast
                // throws into the catch.
                IClassSchemaEdit4 classSchemaEdit4 = (IClassSchemaEdit4)((IObjectClass)(dataset));

                // Enable editor tracking
                classSchemaEdit4.CreatorFieldName = creatorField.Name;
                classSchemaEdit4.CreatedAtFieldName = creationDateField.Name;
                classSchemaEdit4.EditorFieldName = editorField.Name;
                classSchemaEdit4.EditedAtFieldName = editDateField.Name;
                // The UTC flag is set last, after all four field names have been assigned.
                classSchemaEdit4.IsTimeInUTC = isTimeUTC;
            }
            catch (Exception ex)
            {
                _logger.Error("EnableEditorTracking: editor tracking was not enabled. " + ex.Message);
                // The bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        public static void DisableEditorTracking(this IDataset dataset)
        {
            try
            {
                // Only the four field names are cleared; IsTimeInUTC keeps its value.
                IClassSchemaEdit4 classSchemaEdit4 = (IClassSchemaEdit4)((IObjectClass)(dataset));

                // Disable editor tracking
                classSchemaEdit4.CreatorFieldName = string.Empty;
                classSchemaEdit4.CreatedAtFieldName = string.Empty;
                classSchemaEdit4.EditorFieldName = string.Empty;
                classSchemaEdit4.EditedAtFieldName = string.Empty;
            }
            catch
            {
            }
        }

        public static bool IsEditorTrackingEnabled(this IDataset dataset)
        {
            // If the data element does not implement IDEEditorTracking, the result is false.
            if (GetDataElementDataset(dataset) is IDEEditorTracking iTracking)
                return iTracking.EditorTrackingEnabled;
            return false;
        }

        public static void GetEditorTrackingInfo(this IDataset dataset, out bool isEditorTrackingEnabled, out IField creatorField,
            out IField creationDateField, out IField editorField, out IField editDateField, out bool isTimeInUTC)
        {
            // All outputs are set to defaults first, so when tracking is off the caller gets false
            // and null fields.
            isEditorTrackingEnabled = false;
            creatorField = null;
            creationDateField = null;
            editorField = null;
            editDateField = null;
            isTimeInUTC = false;

            IFields fields = null;
            // Fields are read from the dataset before tracking is checked, so a dataset that is
            // neither a feature class nor an ITable throws here, even when tracking is off.
            if (dataset.Type == esriDatasetType.esriDTFeatureClass)
            {
                fields = ((IFeatureClass)dataset).Fields;
            }
            else
            {
                fields = ((ITable)dataset).Fields;
            }

            if (GetDataElementDataset(dataset) is IDEEditorTracking iTracking && iTracking.EditorTrackingEnabled)
            {
                isEditorTrackingEnabled = true;
                int nFieldIdx = fields.FindField(iTracking.CreatorFieldName);
                // A stored name that is missing from the fields gives null for that output only;
                // the other fields are still resolved.
                if (nFieldIdx != -1)
                {
                    creatorField = fields.Field[nFieldIdx];
                }
                else
                {
                    creatorField = null;
                }

                nFieldIdx = fields.FindField(iTracking.CreatedAtFieldName);
                if (nFieldIdx != -1)
                {
                    creationDateField = fields.Field[nFieldIdx];
                }
                else
                {
                    creationDateField = null;
                }

                nFieldIdx = fields.FindField(iTracking.EditorFieldName);
                if (nFieldIdx != -1)
                {
                    editorField = fields.Field[nFieldIdx];
                }
                else
                {
                    editorField = null;
                }

                nFieldIdx = fields.FindField(iTracking.EditedAtFieldName);
                if (nFieldIdx != -1)
                {
                    editDateField = fields.Field[nFieldIdx];
                }
                else
                {
                    editDateField = null;
                }

                // isTimeInUTC is set only on this path; when tracking is off it stays false.
                isTimeInUTC = iTracking.IsTimeInUTC;
            }
        }

        /// <summary>
        /// Obtains Editor Tracking Time settings.
        /// </summary>
        /// <param name="dataset"></param>
        /// <returns>True if UTC. False if Local time.</returns>
        /// <remarks>Editor Tracking time is not set individually on each feature class, but is set at the SDE database level.</remarks>
        public static bool GetEditorTrackingTime(this IDataset dataset)
        {
            // False is returned both for local time and when tracking is off, so callers cannot
            // tell these cases apart from the return value.
            if (GetDataElementDataset(dataset) is IDEEditorTracking iTracking && iTracking.EditorTrackingEnabled)
            {
                return iTracking.IsTimeInUTC;
            }
            else
            {
                _logger.Info("GetEditorTrackingTime: Editor tracking is not enabled, time setting was not returned.");
                return false;
            }
        }

        /// <summary>
        /// Sets Editor Tracking Time settings.
        /// </summary>
        /// <param name="dataset"></param>
        /// <param name="bUTC"></param>
        /// <remarks>Editor Tracking time is not set individually on each feature class, but is set at the SDE database level.</remarks>
        public static void SetEditorTrackingTime(this IDataset dataset, bool bUTC)
        {
            if (GetDataElementDataset(dataset) is IDEEditorTracking iTracking && iTracking.EditorTrackingEnabled)
            {
                // The value is changed only when tracking is already enabled.
                iTracking.IsTimeInUTC = bUTC;
            }
            else
            {
                // When tracking is off, nothing is thrown; the request is only logged at Info
                // level.
                _logger.Info("SetEditorTrackingTime: Editor tracking is not enabled, time was not set.");
            }
        }
    }
}
