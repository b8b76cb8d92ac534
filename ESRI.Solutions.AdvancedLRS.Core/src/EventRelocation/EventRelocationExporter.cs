/*
 * Writes relocated event records to a comma-separated text file, a JSON feature set or a new
 * geodatabase feature class. The constructor validates the destination and binds three per-format
 * delegates for starting, adding and finishing. The internal StartExport, AddRecord and
 * FinishExport methods wrap those delegates and must be called in that order, with AddRecord
 * called once per record. StartExport stores the network feature class, the point/line flag, the
 * invocation time and the measure precision, which the format writers read later. AddRecord
 * projects shapes when shapes are included and counts records, and the JSON writer uses that count
 * to place separators; Dispose closes the text writer and releases the insert cursor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using FieldInfo = ESRI.Solutions.AdvancedLRS.Core.DAL.FieldInfo;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    public class EventRelocationExporter : IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Per-format steps chosen once in the constructor; they rely on state set up by
        /// StartExport, so they must not be called before it.
        /// </summary>
        private readonly StartExportImpl _startExportImpl;
        private readonly AddRecordImpl _addRecordImpl;
        private readonly FinishExportImpl _finishExportImpl;

        private EventRelocationExportFormat _format;
        private readonly bool _includeEventShape;
        /// <summary>
        /// Target spatial reference for shapes; when null, shapes keep the network's spatial
        /// reference and the JSON header falls back to it.
        /// </summary>
        private ISpatialReference _outSR = null;

        /// <summary>
        /// Set by StartExport; chooses point or polyline geometry in the JSON header and in the
        /// output feature class shape definition.
        /// </summary>
        private bool _isPointEvent;
        /// <summary>
        /// Source of the shape field definition that is cloned, and of the Z/M flags and spatial
        /// reference written to JSON.
        /// </summary>
        private IFeatureClass _networkFC;

        /// <summary>
        /// Written to the JSON header as UTC milliseconds, or as null when absent.
        /// </summary>
        private DateTime? _invokedTime;
        /// <summary>
        /// Incremented only after a record has been written, so while a record is being written it
        /// equals the number of records already written; the JSON writer uses this to decide
        /// whether a comma is needed.
        /// </summary>
        private int _recordCount = 0;

        internal bool IncludeEventShape { get { return _includeEventShape; } }

        #region CSV

        private readonly string _exportFile;
        /// <summary>
        /// Shared by the CSV and JSON writers; it is created in their start step and closed in
        /// FinishExport.
        /// </summary>
        private StreamWriter _dataWriter;

        /// <summary>
        /// Column names shared by all three formats, so CSV headers, JSON attribute keys and
        /// feature class fields stay identical.
        /// </summary>
        private const string EVENT_ID_FIELD_NAME = "EVENT_ID";
        private const string ROUTE_ID_FIELD_NAME = "NEW_ROUTE_ID";
        private const string FROM_DATE_FIELD_NAME = "NEW_START_DATE";
        private const string TO_DATE_FIELD_NAME = "NEW_END_DATE";
        private const string FROM_MEASURE_FIELD_NAME = "NEW_FROM_MEASURE";
        private const string TO_MEASURE_FIELD_NAME = "NEW_TO_MEASURE";
        private const string PREVIOUS_ROUTE_ID_FIELD_NAME = "PREVIOUS_ROUTE_ID";
        private const string PREVIOUS_FROM_DATE_FIELD_NAME = "PREVIOUS_START_DATE";
        private const string PREVIOUS_TO_DATE_FIELD_NAME = "PREVIOUS_END_DATE";
        private const string PREVIOUS_FROM_MEASURE_FIELD_NAME = "PREVIOUS_FROM_MEASURE";
        private const string PREVIOUS_TO_MEASURE_FIELD_NAME = "PREVIOUS_TO_MEASURE";
        /// <summary>
        /// Present in JSON only when shapes are included; always created in the feature class,
        /// where it is left empty when shapes are excluded.
        /// </summary>
        private const string LOC_ERROR_FIELD_NAME = "LOC_ERROR";

        #endregion

        #region Feature Class

        private IWorkspace _outputWorkspace;
        private readonly string _outputFCName;
        private IFeatureClass _outputFC = null;

        /// <summary>
        /// The insert cursor and feature buffer are created together in StartExportFeatureClass;
        /// one buffer is reused for every inserted record.
        /// </summary>
        private IFeatureCursor _insertCursor = null;
        private IFeatureBuffer _insertBuffer = null;

        /// <summary>
        /// Field lookups resolved once against the created feature class, so that each inserted
        /// record does not search for its fields again.
        /// </summary>
        private FieldInfo _eventIdField = null;
        private FieldInfo _routeIdField = null;
        private FieldInfo _fromDateField = null;
        private FieldInfo _toDateField = null;
        private FieldInfo _fromMeasureField = null;
        private FieldInfo _toMeasureField = null;
        private FieldInfo _previousRouteIdField = null;
        private FieldInfo _previousFromDateField = null;
        private FieldInfo _previousToDateField = null;
        private FieldInfo _previousFromMeasureField = null;
        private FieldInfo _previousToMeasureField = null;
        private FieldInfo _locErrorField = null;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="format">Export file format</param>
        /// <param name="includeEventShape">True to include full event shapes in the export</param>
        /// <param name="exportFile">Output file path for delimited text export</param>
        /// <param name="outputWorkspace">Output workspace for feature class export</param>
        /// <param name="outputFeatureClassName">Output feature class name for feature class export</param>
        /// <param name="outSR">Output spatial reference</param>
        public EventRelocationExporter(EventRelocationExportFormat format, bool includeEventShape = false,
            string exportFile = null, IWorkspace outputWorkspace = null, string outputFeatureClassName = null,
            ISpatialReference outSR = null)
        {
            // With no export format, shapes are never included.
            if (format == EventRelocationExportFormat.None)
                includeEventShape = false;

            // The JSON format, and None, need a file path, and the FeatureClass format needs a
            // workspace and a class name; a missing value throws before any field is assigned.
            if (format == EventRelocationExportFormat.None ||
                format == EventRelocationExportFormat.JSON)
            {
                if (String.IsNullOrEmpty(exportFile))
                    throw new Exception(Resources.OutputPathNotSpecified);
            }

            if (format == EventRelocationExportFormat.FeatureClass)
            {
                if (outputWorkspace == null || String.IsNullOrEmpty(outputFeatureClassName))
                    throw new Exception(Resources.OutputFeatureClassNotSpecified);
            }

            _format = format;
            _includeEventShape = includeEventShape;

            _exportFile = exportFile;

            _outputWorkspace = outputWorkspace;
            _outputFCName = outputFeatureClassName;

            _outSR = outSR;

            // Binds the start/add/finish triple for the format; any format other than CSV, JSON or
            // FeatureClass throws NotImplementedException.
            switch (format)
            {
                case EventRelocationExportFormat.CSV:
                    _startExportImpl = StartExportCsv;
                    _addRecordImpl = AddRecordCsv;
                    _finishExportImpl = FinishExportCsv;
                    break;
                case EventRelocationExportFormat.JSON:
                    _startExportImpl = StartExportJson;
                    _addRecordImpl = AddRecordJson;
                    _finishExportImpl = FinishExportJson;
                    break;
                case EventRelocationExportFormat.FeatureClass:
                    _startExportImpl = StartExportFeatureClass;
                    _addRecordImpl = AddRecordFeatureClass;
                    _finishExportImpl = FinishExportFeatureClass;
                    break;
                default:
                    throw new NotImplementedException(Resources.OutputFormatNotSpecified);
            }
        }

        /// <summary>
        /// Standard dispose pattern: an explicit Dispose also releases the managed writer and
        /// suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path skips the managed writer but still releases the COM insert cursor.
        /// </summary>
        ~EventRelocationExporter()
        {
            Dispose(false);
        }

        /// <summary>
        /// The writer is only touched when disposing is true, because on the finalizer thread it
        /// may already have been finalized; the COM cursor is released on both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose text file stream
            if (disposing)
                if (_dataWriter != null)
                {
                    _dataWriter.Dispose();
                    _dataWriter = null;
                }

            // Release geodatabase interfaces
            if (_insertCursor != null)
            {
                // Failures while releasing the cursor are swallowed so that disposal always
                // reaches the lines that clear the references.
                try
                {
                    ComReleaser.ReleaseCOMObject(_insertCursor);
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch { }
            }
            // Clearing every reference lets a second Dispose call pass through without doing
            // anything.
            _insertCursor = null;
            _insertBuffer = null;

            _outputFC = null;
            _outputWorkspace = null;
            _networkFC = null;
            _outSR = null;
        }

        /// <summary>
        /// Must run before any AddRecord call: it records the context the writers need, prepares
        /// the output path and then runs the format's start step.
        /// </summary>
        internal void StartExport(IFeatureClass networkFC, bool isPointEvent, DateTime? invokedTime)
        {
            _networkFC = networkFC;
            _isPointEvent = isPointEvent;
            _invokedTime = invokedTime;

            // Replaces the default of 8 digits, so CSV and JSON measures use the network's measure
            // display precision.
            _decimalPrecision = networkFC.GetMeasuresDisplayPrecision();

            // Only when a file path was given; the feature class export may leave it empty and
            // then skips file handling.
            if (!String.IsNullOrEmpty(_exportFile))
            {
                // Delete existing file
                FileInfo fileInfo = new FileInfo(_exportFile);
                // The old file is deleted up front, so a failed export does not leave previous
                // results behind.
                if (fileInfo.Exists)
                    fileInfo.Delete();

                // Make sure folder structure exists.
                DirectoryInfo folder = fileInfo.Directory;
                // Missing parent folders are created; a failure is logged with details and
                // rethrown as a localized message.
                if (folder != null && !folder.Exists)
                {
                    try { Directory.CreateDirectory(folder.FullName); }
                    catch (Exception ex)
                    {
                        Logger.ErrorException("Unable to create directory structure for export file.", ex);
                        throw new Exception(Resources.OutputDirectoryNotExist);
                    }
                }
            }

            _startExportImpl();
        }

        /// <summary>
        /// Projection happens before the format writer runs, so every format receives geometry in
        /// the output spatial reference; a null shape is left as it is.
        /// </summary>
        internal void AddRecord(EventRecord record)
        {
            // Reproject event shape
            if (_includeEventShape && _outSR != null && record.Shape != null)
                record.Shape.ProjectWithBestTransformation(_outSR);

            // Export record
            _addRecordImpl(record);

            // Increment record count
            _recordCount++;
        }

        /// <summary>
        /// Runs the format's finish step first, for example closing the JSON array, and only then
        /// closes the text writer so that the final bytes are written.
        /// </summary>
        internal void FinishExport()
        {
            _finishExportImpl();

            if (_dataWriter != null)
                _dataWriter.Close();
        }

        #region CSV

        /// <summary>
        /// The header has 11 columns; unlike JSON and the feature class, CSV never carries
        /// LOC_ERROR or shapes.
        /// </summary>
        private void StartExportCsv()
        {
            // Create / overwrite file and writer
            _dataWriter = File.CreateText(_exportFile);

            // Write header
            string header = String.Join(",",
                new[]
                {
                    EVENT_ID_FIELD_NAME,
                    ROUTE_ID_FIELD_NAME,
                    FROM_DATE_FIELD_NAME,
                    TO_DATE_FIELD_NAME,
                    FROM_MEASURE_FIELD_NAME,
                    TO_MEASURE_FIELD_NAME,
                    PREVIOUS_ROUTE_ID_FIELD_NAME,
                    PREVIOUS_FROM_DATE_FIELD_NAME,
                    PREVIOUS_TO_DATE_FIELD_NAME,
                    PREVIOUS_FROM_MEASURE_FIELD_NAME,
                    PREVIOUS_TO_MEASURE_FIELD_NAME
                });

            _dataWriter.WriteLine(header);
        }

        /// <summary>
        /// Writes one row in the header's column order; point events leave both to-measure columns
        /// empty, and nulls, NaN and infinite values also become empty cells.
        /// </summary>
        private void AddRecordCsv(EventRecord record)
        {
            string data = String.Join(",", new[]
            {
                FormatCsvString(record.EventId),
                FormatCsvString(record.RouteId),
                FormatCsvDate(record.FromDate),
                FormatCsvDate(record.ToDate),
                FormatCsvNumber(record.FromMeasure),
                record.IsPointEvent ? "" : FormatCsvNumber(record.ToMeasure),
                FormatCsvString(record.OriginalRouteId),
                FormatCsvDate(record.OriginalFromDate),
                FormatCsvDate(record.OriginalToDate),
                FormatCsvNumber(record.OriginalFromMeasure),
                record.IsPointEvent ? "" : FormatCsvNumber(record.OriginalToMeasure),
            });

            _dataWriter.WriteLine(data);
        }

        private void FinishExportCsv()
        {
        }

        /// <summary>
        /// Quotes a value only when it contains a quote, comma or line break, and doubles its inner
        /// quotes; for example, a,"b becomes "a,""b".
        /// </summary>
        private static string FormatCsvString(string str)
        {
            if (str == null)
                return "";

            if (str.IndexOfAny(new[] { '"', ',', '\n', '\r' }) != -1)
                str = "\"" + str.Replace("\"", "\"\"") + "\"";

            return str;
        }

        /// <summary>
        /// Dates are written as the numeric value of ToUtcMilliseconds rather than as text, and a
        /// missing date becomes an empty cell.
        /// </summary>
        private static string FormatCsvDate(DateTime? date)
        {
            return date == null ? "" : date.Value.ToUtcMilliseconds().ToString();
        }

        /// <summary>
        /// Measure precision in digits; it is reassigned in StartExport before any record is
        /// written.
        /// </summary>
        private int _decimalPrecision = 8;

        /// <summary>
        /// NaN and infinite measures become empty cells; other values are written in fixed-point
        /// form with _decimalPrecision passed as the precision.
        /// </summary>
        private string FormatCsvNumber(double value)
        {
            return value.IsNaNOrInfinity() ? "" : value.ToFixedPointString(_decimalPrecision);
        }
        #endregion 

        #region JSON

        /// <summary>
        /// Opens a JSON object with the display field, the field list, optional geometry metadata
        /// and the invocation time, then leaves the features array open for AddRecordJson and
        /// FinishExportJson.
        /// </summary>
        private void StartExportJson()
        {
            // Create / overwrite file and writer
            _dataWriter = File.CreateText(_exportFile);

            // Write summary information
            _dataWriter.Write("{{\"displayFieldName\":\"{0}\"", EVENT_ID_FIELD_NAME);
            // The doubled braces in the previous format string produce a literal opening brace;
            // this line appends the field array built by BuildJsonFieldArray.
            _dataWriter.Write(",\"fields\":{0}", BuildJsonFieldArray());

            if (_includeEventShape)
            {
                        // Uses the output spatial reference if one was given, otherwise the
                        // network's; a null conversion result is written as the JSON literal null.
                        IJSONObject crs = (_outSR ?? _networkFC.GetSpatialReference()).ToJson();

                _dataWriter.Write(",\"geometryType\":\"{0}\"", _isPointEvent ? "esriGeometryPoint" : "esriGeometryPolyline");
                _dataWriter.Write(",\"spatialReference\":{0}",
                    (crs == null) ? "null" : crs.ToJSONString(null));
                // The Z and M flags come from the network feature class and not from the
                // individual shapes.
                _dataWriter.Write(",\"hasZ\":{0}", _networkFC.HasZs() ? "true" : "false");
                _dataWriter.Write(",\"hasM\":{0}", _networkFC.HasMs() ? "true" : "false");
            }

            // The features array opened here stays open until FinishExportJson appends the closing
            // bracket and brace.
            _dataWriter.Write(",\"invokedTime\":{0}", FormatJsonDate(_invokedTime));
            _dataWriter.Write(",\"features\":[");
        }

        /// <summary>
        /// Builds one feature object per record; the key order matches the field list written in
        /// the header.
        /// </summary>
        private void AddRecordJson(EventRecord record)
        {
            // Build JSON output
            IJSONObject attributes = new JSONObjectClass();

            attributes.AddString(EVENT_ID_FIELD_NAME, record.EventId);
            attributes.AddString(ROUTE_ID_FIELD_NAME, record.RouteId);
            attributes.AddDateEx(FROM_DATE_FIELD_NAME, record.FromDate);
            attributes.AddDateEx(TO_DATE_FIELD_NAME, record.ToDate);
            attributes.AddDoubleEx2(FROM_MEASURE_FIELD_NAME, record.FromMeasure, _decimalPrecision);
            // Point events get a null to-measure, matching the empty CSV cell and the null feature
            // class value.
            attributes.AddDoubleEx2(TO_MEASURE_FIELD_NAME, record.IsPointEvent ? (double?) null : record.ToMeasure, _decimalPrecision);
            attributes.AddString(PREVIOUS_ROUTE_ID_FIELD_NAME, record.OriginalRouteId);
            attributes.AddDateEx(PREVIOUS_FROM_DATE_FIELD_NAME, record.OriginalFromDate);
            attributes.AddDateEx(PREVIOUS_TO_DATE_FIELD_NAME, record.OriginalToDate);
            attributes.AddDoubleEx2(PREVIOUS_FROM_MEASURE_FIELD_NAME, record.OriginalFromMeasure, _decimalPrecision);
            attributes.AddDoubleEx2(PREVIOUS_TO_MEASURE_FIELD_NAME, record.IsPointEvent ? (double?) null : record.OriginalToMeasure, _decimalPrecision);

            // LOC_ERROR is looked up in the resources by the name of the error value;
            // ResourceManager returns null when no entry exists for that name.
            if (_includeEventShape)
            {
                // Get error status as a localized string
                string errorString = Resources.ResourceManager.GetString((record.LocError).ToString());
                attributes.AddString(LOC_ERROR_FIELD_NAME, errorString);
            }

            // Write extra comma if not first record
            if (_recordCount != 0)
                _dataWriter.Write(",");

            // The comma is written only when at least one record came before; for example, two
            // records produce {...},{...} with no leading or trailing comma.
            _dataWriter.Write("{{\"attributes\":{0}", attributes.ToJSONString(null));

            // Geometry is written only with shapes included, and it assumes the record has a shape
            // at that point.
            if (_includeEventShape)
                _dataWriter.Write(",\"geometry\":{0}", record.Shape.ToJsonString(false));

            // Closes this feature object; the surrounding array stays open for the next record.
            _dataWriter.Write("}");
        }

        /// <summary>
        /// Closes the features array and the top-level object opened in StartExportJson; without
        /// this call the file is not valid JSON.
        /// </summary>
        private void FinishExportJson()
        {
            _dataWriter.Write("]}");
        }

        /// <summary>
        /// Unlike the CSV date helper, a missing date becomes the JSON literal null instead of an
        /// empty string.
        /// </summary>
        private static string FormatJsonDate(DateTime? date)
        {
            return date == null ? "null" : date.Value.ToUtcMilliseconds().ToString();
        }

        /// <summary>
        /// Builds a JSON field description of the given type and returns it as text.
        /// </summary>
        private static string BuildJsonField(string name, esriFieldType type)
        {
            return name.ToJsonField(type, null, 0).ToJSONString(null);
        }

        /// <summary>
        /// The field types listed here must stay in step with the attribute keys written by
        /// AddRecordJson; LOC_ERROR is appended only with shapes, matching the attribute added
        /// there.
        /// </summary>
        private string BuildJsonFieldArray()
        {
            IList<string> fields = new List<string>
            {
                // DisplayField
                BuildJsonField(EVENT_ID_FIELD_NAME, esriFieldType.esriFieldTypeString),
                // Fields
                BuildJsonField(EVENT_ID_FIELD_NAME, esriFieldType.esriFieldTypeString),
                BuildJsonField(ROUTE_ID_FIELD_NAME, esriFieldType.esriFieldTypeString),
                BuildJsonField(FROM_DATE_FIELD_NAME, esriFieldType.esriFieldTypeDate),
                BuildJsonField(TO_DATE_FIELD_NAME, esriFieldType.esriFieldTypeDate),
                BuildJsonField(FROM_MEASURE_FIELD_NAME, esriFieldType.esriFieldTypeDouble),
                BuildJsonField(TO_MEASURE_FIELD_NAME, esriFieldType.esriFieldTypeDouble),
                BuildJsonField(PREVIOUS_ROUTE_ID_FIELD_NAME, esriFieldType.esriFieldTypeString),
                BuildJsonField(PREVIOUS_FROM_DATE_FIELD_NAME, esriFieldType.esriFieldTypeDate),
                BuildJsonField(PREVIOUS_TO_DATE_FIELD_NAME, esriFieldType.esriFieldTypeDate),
                BuildJsonField(PREVIOUS_FROM_MEASURE_FIELD_NAME, esriFieldType.esriFieldTypeDouble),
                BuildJsonField(PREVIOUS_TO_MEASURE_FIELD_NAME, esriFieldType.esriFieldTypeDouble)
            };

            if (_includeEventShape)
            {
                fields.Add(BuildJsonField(LOC_ERROR_FIELD_NAME, esriFieldType.esriFieldTypeString));
            }

            // Joins the field descriptions into a JSON array literal.
            return "[" + String.Join(",", fields.ToArray()) + "]";
        }

        #endregion

        #region Feature Class

        /// <summary>
        /// Builds the schema from the description's required fields plus 12 event fields, replaces
        /// any class with the same name, then opens a buffered insert cursor for
        /// AddRecordFeatureClass.
        /// </summary>
        private void StartExportFeatureClass()
        {
            // Create class description
            IObjectClassDescription ocDesc = new FeatureClassDescriptionClass();
            // The required fields come from the feature class description and include its geometry
            // field, which is found and adjusted below.
            IFieldsEdit fieldsEdit = (IFieldsEdit) ocDesc.RequiredFields;
            fieldsEdit.AddField(CreateField(EVENT_ID_FIELD_NAME, esriFieldType.esriFieldTypeString));
            fieldsEdit.AddField(CreateField(ROUTE_ID_FIELD_NAME, esriFieldType.esriFieldTypeString));
            fieldsEdit.AddField(CreateField(FROM_DATE_FIELD_NAME, esriFieldType.esriFieldTypeDate));
            fieldsEdit.AddField(CreateField(TO_DATE_FIELD_NAME, esriFieldType.esriFieldTypeDate));
            fieldsEdit.AddField(CreateField(FROM_MEASURE_FIELD_NAME, esriFieldType.esriFieldTypeDouble));
            fieldsEdit.AddField(CreateField(TO_MEASURE_FIELD_NAME, esriFieldType.esriFieldTypeDouble));
            fieldsEdit.AddField(CreateField(PREVIOUS_ROUTE_ID_FIELD_NAME, esriFieldType.esriFieldTypeString));
            fieldsEdit.AddField(CreateField(PREVIOUS_FROM_DATE_FIELD_NAME, esriFieldType.esriFieldTypeDate));
            fieldsEdit.AddField(CreateField(PREVIOUS_TO_DATE_FIELD_NAME, esriFieldType.esriFieldTypeDate));
            fieldsEdit.AddField(CreateField(PREVIOUS_FROM_MEASURE_FIELD_NAME, esriFieldType.esriFieldTypeDouble));
            fieldsEdit.AddField(CreateField(PREVIOUS_TO_MEASURE_FIELD_NAME, esriFieldType.esriFieldTypeDouble));
            // LOC_ERROR is always added here, whether or not shapes are included, so the schema
            // does not depend on that option.
            fieldsEdit.AddField(CreateField(LOC_ERROR_FIELD_NAME, esriFieldType.esriFieldTypeString));

            // CreateFeatureClass expectes existing shape field name
            string shapeFieldName = "";
            // If there is no geometry field, the shape field name stays empty when it is passed to
            // CreateFeatureClass.
            IField shapeField = fieldsEdit.FindGeometryField();
            if (shapeField != null)
            {
                // Clone event shape definition
                shapeFieldName = shapeField.Name;
                // The network's geometry definition is cloned so that Z/M settings carry over
                // without changing the network's own field.
                IGeometryDefEdit shapeDefClone = (IGeometryDefEdit) ((IClone) _networkFC.Fields.GetField(_networkFC.ShapeFieldName).GeometryDef).Clone();

                // Update geometry type and coord system
                if (_isPointEvent)
                {
                    shapeDefClone.GeometryType_2 = esriGeometryType.esriGeometryPoint;
                    shapeDefClone.AvgNumPoints_2 = 1;
                }

                if (_outSR != null)
                {
                    shapeDefClone.SpatialReference_2 = _outSR;
                }

                // Apply new definition
                shapeDefClone.GridCount_2 = 1;
                // Sets one spatial index grid of size 0.
                shapeDefClone.set_GridSize(0, 0);
                ((IFieldEdit)shapeField).GeometryDef_2 = (IGeometryDef) shapeDefClone;
            }

            // The workspace must support feature creation; the cast throws if it does not.
            IFeatureWorkspace fWs = (IFeatureWorkspace)_outputWorkspace;

            // An existing class with the same name is deleted first; if it cannot be deleted,
            // CanDelete returns false, nothing is deleted, and the later create call runs against
            // the existing name.
            if (((IWorkspace2)_outputWorkspace).get_NameExists(esriDatasetType.esriDTFeatureClass, _outputFCName))
            {
                try
                {
                    // Any failure while opening or deleting is logged and rethrown as a localized
                    // message about overwriting.
                    IDataset oldFc = fWs.OpenFeatureClass(_outputFCName) as IDataset;

                    if (oldFc != null)
                        if (oldFc.CanDelete())
                            oldFc.Delete();
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Unable to overwrite existing output feature class " +
                        _outputFCName, ex);
                    throw new Exception(Resources.UnableToOverwriteExistingOutput);
                }
            }

            // Create feature class and insert resources
            _outputFC = fWs.CreateFeatureClass(
            _outputFCName,
            (IFields) fieldsEdit,
            ocDesc.InstanceCLSID,
            null,
            esriFeatureType.esriFTSimple,
            shapeFieldName,
            "");

            // Fields are resolved from the created class rather than from fieldsEdit, so they
            // match what the workspace actually stored.
            IFields fields = _outputFC.Fields;

            _eventIdField = new FieldInfo(EVENT_ID_FIELD_NAME, fields);
            _routeIdField = new FieldInfo(ROUTE_ID_FIELD_NAME, fields);
            _fromDateField = new FieldInfo(FROM_DATE_FIELD_NAME, fields);
            _toDateField = new FieldInfo(TO_DATE_FIELD_NAME, fields);
            _fromMeasureField = new FieldInfo(FROM_MEASURE_FIELD_NAME, fields);
            _toMeasureField = new FieldInfo(TO_MEASURE_FIELD_NAME, fields);
            _previousRouteIdField = new FieldInfo(PREVIOUS_ROUTE_ID_FIELD_NAME, fields);
            _previousFromDateField = new FieldInfo(PREVIOUS_FROM_DATE_FIELD_NAME, fields);
            _previousToDateField = new FieldInfo(PREVIOUS_TO_DATE_FIELD_NAME, fields);
            _previousFromMeasureField = new FieldInfo(PREVIOUS_FROM_MEASURE_FIELD_NAME, fields);
            _previousToMeasureField = new FieldInfo(PREVIOUS_TO_MEASURE_FIELD_NAME, fields);
            _locErrorField = new FieldInfo(LOC_ERROR_FIELD_NAME, fields);

            // Create cursor and feature buffer
            _insertCursor = _outputFC.Insert(true);
            // Insert(true) buffers inserts, so rows may stay in memory until
            // FinishExportFeatureClass flushes them.
            _insertBuffer = _outputFC.CreateFeatureBuffer();
        }

        /// <summary>
        /// Every field is assigned on each call because the same buffer is reused; a skipped field
        /// would carry over the previous record's value.
        /// </summary>
        private void AddRecordFeatureClass(EventRecord record)
        {
            // Write record to destination fc
            _insertBuffer.SetValue(_eventIdField, record.EventId);
            _insertBuffer.SetValue(_routeIdField, record.RouteId);
            _insertBuffer.SetValue(_fromDateField, record.FromDate);
            _insertBuffer.SetValue(_toDateField, record.ToDate);
            // The cast selects the nullable-double SetValue overload used for the measure fields.
            _insertBuffer.SetValue(_fromMeasureField, (double?) record.FromMeasure);
            // Point events store null in both to-measure fields.
            _insertBuffer.SetValue(_toMeasureField, record.IsPointEvent ? (double?) null : record.ToMeasure);
            _insertBuffer.SetValue(_previousRouteIdField, record.OriginalRouteId);
            _insertBuffer.SetValue(_previousFromDateField, record.OriginalFromDate);
            _insertBuffer.SetValue(_previousToDateField, record.OriginalToDate);
            _insertBuffer.SetValue(_previousFromMeasureField, (double?) record.OriginalFromMeasure);
            _insertBuffer.SetValue(_previousToMeasureField, record.IsPointEvent ? (double?) null : record.OriginalToMeasure);

            // With shapes included, the localized error text and the record's geometry are stored;
            // otherwise both are cleared so that nothing remains from an earlier record.
            if (_includeEventShape)
            {
                // Get error status as a localized string
                string errorString = Resources.ResourceManager.GetString((record.LocError).ToString());
                _insertBuffer.SetValue(_locErrorField, errorString);

                _insertBuffer.Shape = record.Shape;
            }
            else
            {
                _insertBuffer.SetValue(_locErrorField, "");
                _insertBuffer.Shape = null;
            }

            // The buffer's current values are copied into a new row, so the buffer can be refilled
            // for the next record.
            _insertCursor.InsertFeature(_insertBuffer);
        }

        /// <summary>
        /// Writes any buffered inserts to the feature class; if it is skipped, rows can be lost
        /// when the cursor is released in Dispose.
        /// </summary>
        private void FinishExportFeatureClass()
        {
            _insertCursor.Flush();
        }

        /// <summary>
        /// Length applies only to string fields, with a default of 255 characters; other types
        /// ignore it.
        /// </summary>
        private static IField CreateField(string name, esriFieldType type, int length = 255)
        {
            IFieldEdit f = new FieldClass();
            f.Name_2 = name;
            f.Type_2 = type;

            if (type == esriFieldType.esriFieldTypeString)
                f.Length_2 = length;

            return (IField) f;
        }

        #endregion

        /// <summary>
        /// Signatures of the per-format steps bound in the constructor.
        /// </summary>
        private delegate void AddRecordImpl(EventRecord record);
        private delegate void FinishExportImpl();
        private delegate void StartExportImpl();
    }
}
