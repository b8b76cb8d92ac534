using System;
using System.IO;
using NLog;
using System.Collections.Generic;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    /// <summary>
    /// Backs a geoprocessing tool that writes a table's editable, non-system fields to a delimited
    /// text file, one line per row returned by the input query filter.
    /// </summary>
    public class CsvConverterController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly GPUtilities GpUtil = new GPUtilitiesClass();

        // Parameter indices.
        private const int TABLE_PARAM_INDEX = 0;
        private const int CSV_FILE_PARAM_INDEX = 1;
        private const int DELIMITER_INDEX = 2;
        /// <summary>
        /// Default delimiter, used when parameter parsing fails before the delimiter is read or
        /// when the delimiter parameter is left empty.
        /// </summary>
        private const string SEPARATOR = "|";

        #region Public Methods

        /// <summary>
        /// Create the tool's parameter info.
        /// </summary>
        /// <returns>IArray</returns>
        public IArray CreateParameterInfo()
        {
            try
            {
                // Parameter order must match the index constants above, because ParseParameters
                // reads each value by position.
                var parameters = new ArrayClass();

                // 0 - Input Table.
                var gpParameter = DataValidationGpUtilities.CreateTableGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(gpParameter);

                // 1 - Output CSV file location.
                gpParameter = DataValidationGpUtilities.CreateCsvFileGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(gpParameter);

                // 2 - Delimiter.
                gpParameter = DataValidationGpUtilities.CreateDelimiterGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(gpParameter);

                return parameters;
            }
            catch (Exception ex)
            {
                Logger.InfoException(string.Format("CreateParameterInfo() failed: {0}", ex.Message), ex);
                return null;
            }
        }

        /// <summary>
        /// Parse the incoming parameters.
        /// </summary>
        /// <param name="parameters">Parameter array.</param>
        /// <param name="gpMessages">gp messages object</param>
        /// <param name="table">Output: Table in/out parameter.</param>
        /// <param name="qf">Output: Query Filter in/out parameter.</param>
        /// <param name="csvFile">Output: CSV File.</param>
        /// <param name="separator">Output: Delimiter.</param>
        /// <returns>bool</returns>
        public bool ParseParameters(IArray parameters, IGPMessages gpMessages,
                                    out ITable table, out IQueryFilter qf,
                                    out string separator, out string csvFile)
        {
            table = null;
            qf = null;
            // Out values are set first so callers see defined values even when parsing returns
            // false part way through.
            separator = SEPARATOR;
            csvFile = null;

            try
            {
                // Table
                var gpParameter = parameters.Element[TABLE_PARAM_INDEX] as IGPParameter;
                var gpValue = GpUtil.UnpackGPValue(gpParameter);
                // The table view decodes into both the table and any query filter on it, so an
                // export honours the view's filter.
                GpUtil.DecodeTableView(gpValue, out table, out qf);
                if (table == null)
                {
                    gpMessages.AddError(0, string.Format(Resources.InputTableValue, AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }
                gpMessages.AddMessage(string.Format(Resources.InputTableValue, ((IDataset)table).Name));

                // CSV File
                gpParameter = parameters.Element[CSV_FILE_PARAM_INDEX] as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(gpParameter);
                csvFile = gpValue.GetAsText();
                // The extension is forced so the file checked and written is always a .csv, for
                // example "roads" becomes "roads.csv"; the message below still shows the text as
                // entered.
                if (!csvFile.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase))
                {
                    csvFile += ".csv";
                }
                gpMessages.AddMessage(string.Format(Resources.CsvFileValue, gpValue.GetAsText()));

                // Delimiter
                gpParameter = parameters.Element[DELIMITER_INDEX] as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(gpParameter);
                // An optional parameter left empty gives an empty string here, so the default is
                // used instead; an empty separator would be matched by every value in the quoting
                // check of ConvertIntoCsvFile.
                separator = gpValue.GetAsText();
                if (string.IsNullOrEmpty(separator))
                {
                    separator = SEPARATOR;
                }
                gpMessages.AddMessage(string.Format(Resources.DelimiterValue, separator));
                gpMessages.AddMessage(" ");

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException(string.Format("ParseParameters() failed: {0}", ex.Message), ex);
                return false;
            }
        }

        /// <summary>
        /// Convert the input table into  a CSV file.
        /// </summary>
        /// <param name="gpMessages">gp messages object</param>
        /// <param name="trackCancel"></param>
        /// <param name="table">ITable</param>
        /// <param name="qf">IQueryFilter</param>
        /// <param name="separator">Delimiter</param>
        /// <param name="csvFile">CSV file</param>
        /// <returns>bool</returns>
        public bool ConvertIntoCsvFile(IGPMessages gpMessages, ITrackCancel trackCancel, ITable table, IQueryFilter qf, string separator, string csvFile)
        {
            try
            {
                using (var comReleaser = new ComReleaser())
                {
                    // Recycling cursor: each row object is reused, so values are read immediately
                    // within the loop rather than held.
                    var cursor = table.Search(qf, true);
                    comReleaser.ManageLifetime(cursor);

                    List<int> fieldIndices;
                    List<string> fieldNames;

                    // Fails when no field qualifies, so a file is never created holding only an
                    // empty header.
                    if (!GetFieldLists(cursor.Fields, out fieldIndices, out fieldNames) || fieldIndices == null || fieldIndices.Count == 0)
                    {
                        gpMessages.AddError(0, Resources.OutputFieldsNotFound);
                        return false;
                    }
                    var file = new FileInfo(csvFile);
                    StreamWriter writer;
                    // A header is written only for a new file; an existing file is appended to
                    // without a header, so its columns are assumed to match this table's field
                    // list.
                    if (!file.Exists)
                    {
                        writer = file.CreateText();
                        // Writing header.
                        for (var i = 0; i < fieldIndices.Count; i++)
                        {
                            writer.Write(fieldNames[i]);
                            if (i == fieldIndices.Count - 1)
                            {
                                writer.WriteLine();
                            }
                            else
                            {
                                writer.Write(separator);
                            }
                        }
                    }
                    else
                    {
                        writer = file.AppendText();
                    }

                    IRow row;
                    while ((row = cursor.NextRow()) != null)
                    {
                        for (var i = 0; i < fieldIndices.Count; i++)
                        {
                            // A null field value comes back as DBNull, whose ToString gives an
                            // empty string, so null cells are written as empty fields.
                            var fieldValue = row.Value[fieldIndices[i]].ToString();

                            // NOTE: Double Quotes will be added only if there is a chance of data containing delimiter to be written.
                            // If there is a delimiter within the data, that will get interpreted as two fields - which it most
                            // likely should not.
                            // To safeguard again such occurrance, fields containing delimiters will be wrapped in double quotes.
                            if (fieldValue.Contains(separator))
                            {
                                // Quotes inside the value are not doubled, so a value holding both
                                // the delimiter and a quote is written as is between quotes.
                                writer.Write(string.Format("\"{0}\"", fieldValue));
                            }
                            else
                            {
                                writer.Write(fieldValue);
                            }

                            if (i == fieldIndices.Count - 1)
                            {
                                writer.WriteLine();
                            }
                            else
                            {
                                writer.Write(separator);
                            }
                        }
                    }

                    // Close must run for buffered text to reach the file; it is skipped if a write
                    // throws.
                    writer.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException(string.Format("ConvertIntoCsvFile() failed: {0}", ex.Message), ex);
                return false;
            }
        }

        /// <summary>
        /// Get the list of field indices and field names
        /// Eliminate the fields that can not be written to a CSV file.
        /// </summary>
        /// <param name="fields">Fields collection.</param>
        /// <param name="fieldIndices">Output: Field indices.</param>
        /// <param name="fieldNames">Output: Field names.</param>
        /// <returns>bool</returns>
        private bool GetFieldLists(IFields fields, out List<int> fieldIndices, out List<string> fieldNames)
        {
            fieldIndices = new List<int>();
            fieldNames = new List<string>();

            try
            {
                for (var i = 0; i < fields.FieldCount; i++)
                {
                    var f = fields.Field[i];

                    // OID, GlobalID, geometry, blob, raster and XML fields are left out, as are
                    // read-only fields, so only editable attribute columns are written.
                    if (f.Type != esriFieldType.esriFieldTypeBlob &&
                        f.Type != esriFieldType.esriFieldTypeGeometry &&
                        f.Type != esriFieldType.esriFieldTypeOID &&
                        f.Type != esriFieldType.esriFieldTypeRaster &&
                        f.Type != esriFieldType.esriFieldTypeXML &&
                        f.Type != esriFieldType.esriFieldTypeGlobalID &&
                        f.Editable)
                    {
                        fieldIndices.Add(i);
                        // The header uses the alias name while the index is kept for the value, so
                        // both lists stay in step position by position.
                        fieldNames.Add(f.AliasName);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException(string.Format("GetFieldLists() failed: {0}", ex.Message), ex);
                return false;
            }
        }
        #endregion
    }
}
