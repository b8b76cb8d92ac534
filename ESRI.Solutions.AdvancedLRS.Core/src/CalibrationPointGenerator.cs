/*
 * Generates linear-referencing calibration points. For each requested route ID it queries the
 * matching polylines and groups them by distinct from/to date pairs. For each group it uses the
 * single polyline as is or a union of several, and places a point at the start and end of every
 * path. Measures come from cumulative geometry length plus gap handling, from the line's own M
 * values, or from per-feature from/to measure fields interpolated along the line. Both public
 * entry points set the shared method and source-class fields before any geometry is read, because
 * getGeometries and the measure helpers branch on that field. Each public call runs one edit
 * session, writes points route by route, and saves only if the user did not cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Keeps the progress, cancel and message hooks passed to the constructor, plus three fields
    /// that each public call resets. Two runs on one instance at the same time would therefore
    /// overwrite each other's method and source class.
    /// </summary>
    public class CalibrationPointGenerator
    {
        #region Private Members

        /// <summary>
        /// Class-wide NLog logger; most warnings written here are paired with a geoprocessing
        /// message sent through _gpMessages.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Optional; when null the cancel check is skipped and processing runs to the end.
        /// </summary>
        private readonly ITrackCancel _trackCancel;
        /// <summary>
        /// Optional; when set, Position receives the zero-based route index and Message the text
        /// for the route being processed.
        /// </summary>
        private readonly IStepProgressor _stepProgressor;
        /// <summary>
        /// Receives user-facing messages for rejected input, skipped routes, time overlaps, NaN
        /// measures and write errors.
        /// </summary>
        private readonly IGPMessages _gpMessages;

        /// <summary>
        /// The constructor value is overwritten by each public method before any work starts.
        /// getGeometries, calculateMeasure, CreateCalibrationPointsToProcessOnARoute and
        /// PostProcessSelfclosingLoop all branch on it.
        /// </summary>
        private EnumCalibrationPointMeasureCalculationMethod _calculationMethod;
        /// <summary>
        /// Set by each public method to the polyline class that method processes.
        /// </summary>
        private IFeatureClass _sourcePolylineFeatureClass;
        /// <summary>
        /// M tolerance of the calibration point class, expressed in the output unit of measure;
        /// only CreateCalibrationPointsUsingGeometryLengthOrMs assigns it.
        /// </summary>
        private double _mTolerance;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="trackCancel">TrackCancel</param>
        /// <param name="stepProgressor">StepProgressor</param>
        /// <param name="messages">IGPMessages</param>
        /// <param name="calculationMethod">EnumCalibrationPointMeasureCalculationMethod Enum</param>
        public CalibrationPointGenerator(ITrackCancel trackCancel = null, IStepProgressor stepProgressor = null, IGPMessages messages = null, EnumCalibrationPointMeasureCalculationMethod calculationMethod = EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D)
        {
            // The hooks are stored as given; the tracker and progressor are checked for null
            // before each use.
            _trackCancel = trackCancel;
            _stepProgressor = stepProgressor;
            _gpMessages = messages;
            _calculationMethod = calculationMethod;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Create calibration points and/or insert into calibrationPointFeatureClass with LRMMeasure calculated as specified by method.
        /// </summary>
        /// <param name="method">Calibration point measure calculation method</param>
        /// <param name="polylineFeatureClass">Polyline feature class.</param>
        /// <param name="calibrationPointFeatureClass">Point feature class for calibration points.</param>
        /// <param name="routeIdFieldName">RouteID field name in polyline feature class.</param>
        /// <param name="fromDateFieldName">Temporal FromDate field name in polyline feature class.</param>
        /// <param name="toDateFieldName">Temporal ToDate field name in polyline feature class.</param>
        /// <param name="routeIdsToProcess">List of RouteIDs that needs to be processed.</param>
        /// <param name="routeWhereClause">Where clause to query a specific set of polylines.</param>
        /// <param name="inUnitOfMeasure">Unit of measure in which the input geometry length values are measured.</param>
        /// <param name="outUnitOfMeasure">Desired unit of measure for generated LRMMeasure values.</param>
        /// <param name="calibrationDirection">Digitized or Measure direction.</param>
        /// <param name="gapCalibrationType">GapCalibrationType Enum</param>
        /// <param name="gapLengthPrecision">Gap length precision (number of decimal places)</param>
        /// <param name="gapIncrement">Increment value for GapCalibrationType.SteppingIncrement</param>
        public void CreateCalibrationPointsUsingGeometryLengthOrMs(EnumCalibrationPointMeasureCalculationMethod method, IFeatureClass polylineFeatureClass, IFeatureClass calibrationPointFeatureClass,
                                                                   string routeIdFieldName, string fromDateFieldName, string toDateFieldName, List<string> routeIdsToProcess, string routeWhereClause,
                                                                   esriUnits inUnitOfMeasure, esriUnits outUnitOfMeasure, EnumCalibrationDirection calibrationDirection, GapCalibrationType gapCalibrationType, int gapLengthPrecision, double gapIncrement)
        {
            // Null classes or a blank route ID field end the run with an error before any edit
            // session opens.
            if (polylineFeatureClass is null || calibrationPointFeatureClass is null || routeIdFieldName.IsNullOrWhiteSpace())
            {
                Logger.Warn("Polyline featureclass is null or calibrationPoint featureclass is null or routeIdFieldName is not valid.");
                _gpMessages.LogGPMessage(Properties.Resources.PolylineOrCalibrationPointIsNullOrInvalidRouteIDField, MessageType.Error);
                return;
            }
            // An empty route list is reported as information only, not as an error, and nothing is
            // edited.
            if (routeIdsToProcess.IsEmpty())
            {
                Logger.Warn("Source featureclass does not have any routeIds.");
                _gpMessages.LogGPMessage(Properties.Resources.SourceFeatureClassMissingRouteIDs, MessageType.Info);
                return;
            }
            // The attribute-field and interpolate methods are rejected here; attribute-field
            // measures are produced by CreateCalibrationPointsUsingTwoFields instead.
            if (method == EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_2D ||
                method == EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_3D ||
                method == EnumCalibrationPointMeasureCalculationMethod.INTERPOLATE_EXISTING)
            {
                _gpMessages.LogGPMessage(Properties.Resources.MethodNotSupported, MessageType.Error);
                return;
            }

            // The M methods always take their direction from the M values, so a digitized
            // direction passed in is replaced.
            if (method == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_2D ||
                method == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D)
            {
                calibrationDirection = EnumCalibrationDirection.MEASURE_DIRECTION;
            }

            // Must be set before getGeometries runs, because that field decides how each fetched
            // polyline is simplified.
            _calculationMethod = method;
            _sourcePolylineFeatureClass = polylineFeatureClass;

            // A result of zero is treated as 1, so later divisions by unitsPerMeter stay finite;
            // lengths are then read as if the spatial reference unit were the meter.
            double unitsPerMeter = CalibrationPointUpdater.GetUnitsPerMeter(polylineFeatureClass.AsGeoDataset().SpatialReference);
            unitsPerMeter = unitsPerMeter == 0 ? 1 : unitsPerMeter;
            // The tolerance in spatial-reference units divided by units per meter gives meters,
            // which are then converted into outUnitOfMeasure, the same unit as the generated
            // measures.
            _mTolerance = calibrationPointFeatureClass.GetMTolerance() / unitsPerMeter;
            _mTolerance = _mTolerance.ConvertUnits(esriUnits.esriMeters, outUnitOfMeasure);

            // True only when both date field names are given; the out indexes stay -1 otherwise
            // and are then never read.
            bool useTemporalRanges = ValidateDateFields(polylineFeatureClass, fromDateFieldName, toDateFieldName, out int idxFromDate, out int idxToDate);

            // Passed to Enquote for each route so the where clause matches the type of the route
            // ID field.
            bool routeIdIsString = polylineFeatureClass.Fields.IsStringFieldType(routeIdFieldName);

            // Edits go to the workspace of the calibration point class, not to the workspace of
            // the polyline class.
            WorkspaceEditing workspaceEditor = new WorkspaceEditing(((IDataset)calibrationPointFeatureClass).Workspace as IWorkspaceEdit2);
            // Becomes false only on cancel, which makes the outer finally stop editing without
            // keeping the session's edits.
            bool saveEdits = true;

            try
            {
                // The session and its single edit operation span every route; the outer finally
                // closes both even when an exception escapes the loop.
                workspaceEditor.StartEditing(false);
                workspaceEditor.StartEditOperation();

                // The progressor gets idx before the increment, so Position is zero-based while
                // the log and message text show the one-based count.
                int idx = 0;
                // Reused for every route and cleared per route, so the inner finally writes only
                // the points produced for the current route.
                var calibrationPointsToUpdate = new List<CalibrationPoint>();
                foreach (string routeId in routeIdsToProcess)
                {
                    if (_stepProgressor != null) { _stepProgressor.Position = idx; }
                    idx++;

                    try
                    {
                        // Checked before each route; returning here still runs the inner finally
                        // and then the outer finally, which is told not to save.
                        if (_trackCancel != null && !_trackCancel.Continue())
                        {
                            saveEdits = false;
                            Logger.Warn("User pressed the Cancel button. The process of generating calibration points was not fully completed.");
                            _gpMessages.LogGPMessage(Properties.Resources.CalibrationPointsGenerationNotCompleted, MessageType.Info);
                            return;
                        }

                        Logger.Info($"{Environment.NewLine}Processing route {idx} out of {routeIdsToProcess.Count.ToString()} route(s). RouteId: {routeId}");
                        if (_stepProgressor != null) { _stepProgressor.Message = $"{Environment.NewLine}" + string.Format(Properties.Resources.ProcessingRouteOutOfRoutes, idx, routeIdsToProcess.Count.ToString(), routeId); }
                        // The route filter and the optional caller filter are each parenthesised
                        // and joined with AND, so an OR inside routeWhereClause cannot widen the
                        // selection beyond this route.
                        string whereClause = $"({routeIdFieldName} = {routeId.Enquote(routeIdIsString)})";
                        if (!string.IsNullOrEmpty(routeWhereClause))
                        {
                            whereClause += $" AND ({routeWhereClause})";
                        }

                        // Keys are field indexes. getGeometries fills each value with that field's
                        // values from all fetched features, comma-joined in the same order as the
                        // geometries it returns.
                        Dictionary<int, string> routeAttributes = null;
                        if (useTemporalRanges)
                        {
                            routeAttributes = new Dictionary<int, string>();
                            routeAttributes.Add(idxFromDate, "");
                            routeAttributes.Add(idxToDate, "");
                        }
                        
                        List<IPolyline> routeGeometries = getGeometries(polylineFeatureClass, whereClause, routeAttributes);

                        // Clearing before continue keeps the finally from writing anything for a
                        // route without geometry.
                        if (routeGeometries is null || routeGeometries.Count == 0)
                        {
                            Logger.Warn("No geometry found for route:" + routeId);
                            _gpMessages.LogGPMessage(string.Format(Properties.Resources.GeometryNotFound, routeId), MessageType.Info);
                            calibrationPointsToUpdate.Clear();
                            continue;
                        }

                        List<DateTime?> fromDates = null;
                        List<DateTime?> toDates = null;
                        if (useTemporalRanges)
                        {
                            // Convert string attribute values to date time values:
                            fromDates = routeAttributes[idxFromDate].Split(',').ToList().ConvertAll(obj => obj.ToNullableDateTime());
                            // Splitting on commas restores one entry per fetched geometry, so
                            // fromDates[i] and toDates[i] belong to routeGeometries[i]; a feature
                            // with a null date contributes an empty text entry.
                            toDates = routeAttributes[idxToDate].Split(',').ToList().ConvertAll(obj => obj.ToNullableDateTime());
                        }

                        // Create temporal ranges from the \"splits\"; an unduplicated version of the temporal ranges, that does not contain time overlaps
                        List<TemporalRange> temporalRanges = GenerateUniqueTemporalRanges(routeId, fromDates, toDates);

                        // Without date fields fromDates is null and a single open range comes
                        // back, so the loop below runs once over all geometries.
                        calibrationPointsToUpdate.Clear();
                        foreach (TemporalRange tr in temporalRanges)
                        {
                            // Adjust nulls (DateTime.MinValue and DateTime.MaxValue) to \"Empty\" range values.
                            DateTime? fromDate = null;
                            // Open range ends are held as DateTime.MinValue and DateTime.MaxValue;
                            // mapping them back to null lets the equality test below match the
                            // null entries parsed from the attributes.
                            if (tr.FromDate != DateTime.MinValue)
                            {
                                fromDate = tr.FromDate;
                            }
                            DateTime? toDate = null;
                            if (tr.ToDate != DateTime.MaxValue)
                            {
                                toDate = tr.ToDate;
                            }

                            List<IPolyline> routeGeometriesToProcess;
                            if (useTemporalRanges)
                            {
                                // Only process geometries relevant for the current temporal range
                                routeGeometriesToProcess = new List<IPolyline>();
                                // A geometry belongs to the range only when both of its dates
                                // equal the range ends exactly; nullable equality makes null equal
                                // null.
                                for (int i = 0; i < fromDates.Count; i++)
                                {
                                    if (fromDate == fromDates[i] && toDate == toDates[i])
                                    {
                                        routeGeometriesToProcess.Add(routeGeometries[i]);
                                    }
                                }
                            }
                            else
                            {
                                // Process all geometries
                                routeGeometriesToProcess = routeGeometries;
                            }

                            IPolyline routePolyline;
                            // One geometry is used as is. Several are merged by UnionPolylinesFast
                            // in the polyline class's spatial reference, and the parts of the
                            // result are then walked one by one.
                            if (routeGeometriesToProcess.Count == 1)
                            {
                                routePolyline = routeGeometriesToProcess[0];
                            }
                            else
                            {
                                routePolyline = RouteGeometry.UnionPolylinesFast(routeGeometriesToProcess, polylineFeatureClass.AsGeoDataset().SpatialReference, true, true);
                            }
                            
                            // Returns points for every path of routePolyline, stamped with this
                            // range's dates; the points of all ranges are collected before the
                            // finally writes them.
                            List<CalibrationPoint> calibrationPointsToUpdateTemporal = CreateCalibrationPointsToProcessOnARoute(routeId, fromDate, toDate,
                                routePolyline, calibrationDirection, unitsPerMeter, inUnitOfMeasure, outUnitOfMeasure,
                                gapCalibrationType, gapLengthPrecision, gapIncrement);
                            calibrationPointsToUpdate.AddRange(calibrationPointsToUpdateTemporal);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure only stops the rest of this route. Points already gathered for
                        // its earlier ranges are still written by the finally, and the loop moves
                        // on to the next route.
                        Logger.Warn("Error occured generating calibration points for route:" + routeId + Environment.NewLine + e.Message);
                        _gpMessages.LogGPMessage(string.Format(Properties.Resources.GenerateForRouteError, routeId) + Environment.NewLine + e.Message, MessageType.Error);
                    }
                    finally
                    {
                        // Make sure what is collected is written
                        writeCalibrationPointsToDB(calibrationPointFeatureClass, calibrationPointsToUpdate);
                    }
                }
            }
            finally
            {
                // Stop editing
                if (workspaceEditor != null)
                {
                    // Closes the operation and session opened before the loop; edits are kept
                    // unless a cancel set saveEdits to false.
                    workspaceEditor.StopEditOperation();
                    workspaceEditor.StopEditing(saveEdits);
                }
            }
        }

        /// <summary>
        /// Builds calibration points whose measures come from per-feature from/to measure fields.
        /// Points are placed as in the geometry method; each point is then projected onto its line,
        /// and its measure is interpolated between that feature's from and to values. Session
        /// handling, cancel checks and the per-route write follow the same pattern as
        /// CreateCalibrationPointsUsingGeometryLengthOrMs.
        /// </summary>
        public void CreateCalibrationPointsUsingTwoFields(IFeatureClass polylineFeatureClass, 
                                                          IFeatureClass calibrationPointFeatureClass, string routeIdFieldName,
                                                          string fromDateFieldName, string toDateFieldName,
                                                          string fromMeasureFieldName, string toMeasureFieldName,
                                                          List<string> routeIdsToProcess, 
                                                          string routeWhereClause, bool use3D)
        {
            // All five inputs are required; if any is missing the run ends with an error before an
            // edit session opens.
            if (polylineFeatureClass is null || calibrationPointFeatureClass is null || routeIdFieldName.IsNullOrWhiteSpace() ||
                fromMeasureFieldName.IsNullOrWhiteSpace() || toMeasureFieldName.IsNullOrWhiteSpace())
            {
                Logger.Warn("calibrationPointFeatureClass is null or polyline featureclass is null or routeIdFieldName is not valid or FromMeasure field is not valid or ToMeasure field is not valid.");
                _gpMessages.LogGPMessage(Properties.Resources.FeatureClassIsNullOrFieldNotValid, MessageType.Error);
                return;
            }
            // With an attribute-field method, calculateMeasure returns NaN for every point, so the
            // measures set later in this method are the ones written. It also makes getGeometries
            // simplify with respectMs true.
            _calculationMethod = use3D ? EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_3D : EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_2D;
            _sourcePolylineFeatureClass = polylineFeatureClass;

            bool useTemporalRanges = ValidateDateFields(polylineFeatureClass, fromDateFieldName, toDateFieldName, out int idxFromDate, out int idxToDate);
            // These indexes also serve as the keys under which getGeometries returns the joined
            // measure values.
            int idxFromMeasure = polylineFeatureClass.Fields.FieldIndex(fromMeasureFieldName);
            int idxToMeasure = polylineFeatureClass.Fields.FieldIndex(toMeasureFieldName);
            if (idxFromMeasure < 0 || idxToMeasure < 0)
            {
                Logger.Warn("FromMeasure field is not valid or ToMeasure field is not valid.");
                _gpMessages.LogGPMessage(Properties.Resources.FromOrToMeasureFieldNotValid, MessageType.Error);
            }

            if (routeIdsToProcess.IsEmpty())
            {
                // Do not report anything if no routeIds are found
                return;
            }

            bool routeIdIsString = polylineFeatureClass.Fields.IsStringFieldType(routeIdFieldName);
            bool saveEdits = true;
            // Edits go to the workspace of the calibration point class, as in the geometry method.
            WorkspaceEditing workspaceEditor = new WorkspaceEditing(((IDataset)calibrationPointFeatureClass).Workspace as IWorkspaceEdit2);

            try
            {
                workspaceEditor.StartEditing(false);
                workspaceEditor.StartEditOperation();
                // One point object serves every projection. It is emptied before each query, so
                // IsNullOrEmpty afterwards tells whether that query produced a point.
                IPoint closestPoint = new PointClass();
                int idx = 0;
                var calibrationPointsToUpdate = new List<CalibrationPoint>();
                foreach (string routeId in routeIdsToProcess)
                {
                    if (_stepProgressor != null) { _stepProgressor.Position = idx; }
                    idx++;

                    try
                    {
                        // Measure fields are always fetched; date fields are fetched only when
                        // both date names were given.
                        Dictionary<int, string> routeAttributes = new Dictionary<int, string>();
                        routeAttributes.Add(idxFromMeasure, "");
                        routeAttributes.Add(idxToMeasure, "");
                        if (useTemporalRanges)
                        {
                            routeAttributes.Add(idxFromDate, "");
                            routeAttributes.Add(idxToDate, "");
                        }

                        // Checked before each route; returning runs the inner finally and then the
                        // outer finally, which stops editing without saving.
                        if (_trackCancel != null && !_trackCancel.Continue())
                        {
                            saveEdits = false;
                            Logger.Warn("User pressed the Cancel button. The process of generating calibration points was not fully completed.");
                            _gpMessages.LogGPMessage(Properties.Resources.CalibrationPointsGenerationNotCompleted, MessageType.Info);
                            return;
                        }

                        Logger.Info($"{Environment.NewLine}Processing route {idx} out of {routeIdsToProcess.Count.ToString()} route(s). RouteId: {routeId}");
                        if (_stepProgressor != null) { _stepProgressor.Message = $"{Environment.NewLine}" + string.Format(Properties.Resources.ProcessingRouteOutOfRoutes, idx, routeIdsToProcess.Count.ToString(), routeId); }
                        string whereClause = $"({routeIdFieldName} = {routeId.Enquote(routeIdIsString)})";
                        if (!string.IsNullOrEmpty(routeWhereClause))
                        {
                            whereClause += $" AND ({routeWhereClause})";
                        }

                        List<IPolyline> routeGeometries = getGeometries(polylineFeatureClass, whereClause, routeAttributes);

                        // Same skip as in the geometry method, except that it is reported as a
                        // warning.
                        if (routeGeometries is null || routeGeometries.Count == 0)
                        {
                            Logger.Warn("No polyline found for route:" + routeId);
                            _gpMessages.LogGPMessage(string.Format(Properties.Resources.PolylineNotFound, routeId), MessageType.Warning);
                            calibrationPointsToUpdate.Clear();
                            continue;
                        }

                        // Convert string attribute values to double values:
                        List<double> fromMeasures = routeAttributes[idxFromMeasure].Split(',').ToList().ConvertAll(obj => obj.ToDouble());
                        // Split restores one value per fetched feature, aligned by index with
                        // routeGeometries and with the date lists.
                        List<double> toMeasures = routeAttributes[idxToMeasure].Split(',').ToList().ConvertAll(obj => obj.ToDouble());
                        // Convert string attribute values to date time values:
                        List<DateTime?> fromDates = null;
                        List<DateTime?> toDates = null;
                        if (useTemporalRanges)
                        {
                            fromDates = routeAttributes[idxFromDate].Split(',').ToList().ConvertAll(obj => obj.ToNullableDateTime());
                            toDates = routeAttributes[idxToDate].Split(',').ToList().ConvertAll(obj => obj.ToNullableDateTime());
                        }

                        // Create temporal ranges from the \"splits\"; an unduplicated version of the temporal ranges, that does not contain time overlaps
                        List<TemporalRange> temporalRanges = GenerateUniqueTemporalRanges(routeId, fromDates, toDates);

                        // Cleared so the inner finally writes only this route's points.
                        calibrationPointsToUpdate.Clear();
                        foreach (TemporalRange tr in temporalRanges)
                        {
                            // Adjust nulls (DateTime.MinValue and DateTime.MaxValue) to \"Empty\" range values.
                            DateTime? fromDate = null;
                            if (tr.FromDate != DateTime.MinValue)
                            {
                                fromDate = tr.FromDate;
                            }
                            DateTime? toDate = null;
                            if (tr.ToDate != DateTime.MaxValue)
                            {
                                toDate = tr.ToDate;
                            }

                            // Only process geometries relevant for the current temporal range
                            List<IPolyline> routeGeometriesToProcess;
                            if (useTemporalRanges)
                            {
                                routeGeometriesToProcess = new List<IPolyline>();
                                for (int i = 0; i < fromDates.Count; i++)
                                {
                                    // Same exact date-pair match as in the geometry method; null
                                    // equals null.
                                    if (fromDate == fromDates[i] && toDate == toDates[i])
                                    {
                                        routeGeometriesToProcess.Add(routeGeometries[i]);
                                    }
                                }
                            }
                            else
                            {
                                routeGeometriesToProcess = routeGeometries;
                            }

                            // Decides between two cases: the whole line takes the first feature's
                            // measures, or each point looks up its nearest source feature.
                            bool isSingleGeometry = routeGeometriesToProcess.Count == 1;
                            IPolyline routePolyline;
                            if(routeGeometriesToProcess.Count == 1)
                            {
                                routePolyline = routeGeometriesToProcess[0];
                            }
                            else
                            {
                                routePolyline = RouteGeometry.UnionPolylinesFast(routeGeometriesToProcess, polylineFeatureClass.AsGeoDataset().SpatialReference, true, true);
                            }

                            // 3D projection requires both the use3D request and Z support on the
                            // possibly merged line.
                            bool use3DMethod = use3D && routePolyline.Supports3D();

                            // Point placement reuses the geometry routine with fixed direction,
                            // unit and gap arguments. Digitized direction keeps vertex order. With
                            // an attribute-field method the unit and gap arguments only feed a
                            // running length that never reaches these measures.
                            var calibrationPointsToUpdateTemporal = CreateCalibrationPointsToProcessOnARoute(routeId, fromDate, toDate,
                                routePolyline, EnumCalibrationDirection.DIGITIZED_DIRECTION,
                                1, esriUnits.esriMiles, esriUnits.esriMiles, GapCalibrationType.AddingIncrement, 3, 0);
                                // The list holds the same point objects, so the measures assigned
                                // below still reach the writer.
                                calibrationPointsToUpdate.AddRange(calibrationPointsToUpdateTemporal);

                            foreach (CalibrationPoint cp in calibrationPointsToUpdateTemporal)
                            {
                                // Starts as NaN, which the writer stores as null when no measure
                                // can be derived.
                                cp.LRMMeasure = double.NaN;
                                if (isSingleGeometry)
                                {
                                    double fromMeasure;
                                    // A missing, NaN or equal from/to pair makes the value NaN,
                                    // and NaN then carries through the formula below. For example,
                                    // from 5 and to 5 gives NaN, not a constant 5.
                                    if(fromMeasures.IsEmpty() || double.IsNaN(fromMeasures[0]) || fromMeasures[0].Equals(toMeasures[0]))
                                    {
                                        fromMeasure = double.NaN;
                                    }
                                    else
                                    {
                                        fromMeasure = fromMeasures[0];
                                    }
                                    double toMeasure;
                                    if (toMeasures.IsEmpty() || double.IsNaN(toMeasures[0]) || fromMeasures[0].Equals(toMeasures[0]))
                                    {
                                        toMeasure = double.NaN;
                                    }
                                    else
                                    {
                                        toMeasure = toMeasures[0];
                                    }

                                    closestPoint.SetEmpty();
                                    double distanceAlong = 0;
                                    double distanceFromCurve = 0;
                                    bool dummy = false;
                                    // With asRatio true, distanceAlong is a fraction of the line
                                    // length from 0 to 1. The 3D query is used only when the point
                                    // also has a Z value.
                                    if (use3DMethod && !double.IsNaN(((IPoint)cp.Shape).Z))
                                    {
                                        ((ICurve3D)routePolyline).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, (IPoint)cp.Shape, true, closestPoint, ref distanceAlong, ref distanceFromCurve);
                                    }
                                    else
                                    {
                                        routePolyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, (IPoint)cp.Shape, true, closestPoint, ref distanceAlong, ref distanceFromCurve, ref dummy);
                                    }

                                    // An empty closest point means the query found nothing, so the
                                    // measure stays NaN.
                                    if (!closestPoint.IsNullOrEmpty())
                                    {
                                        // Linear interpolation by fraction. Example: from 10, to
                                        // 30, and a point halfway along gives 10 + 0.5 * 20 = 20.
                                        cp.LRMMeasure = fromMeasure + (distanceAlong * (toMeasure - fromMeasure));
                                    }
                                }
                                else
                                {
                                    // With several source lines, the line nearest to the point by
                                    // distance from curve supplies both the measures and the line
                                    // to project onto.
                                    int indexOfClosestRoutePolyline = getClosestPolyline(routeGeometriesToProcess, (IPoint)cp.Shape);
                                    // An out-of-range index, a NaN measure or equal from/to values
                                    // leave this point's measure NaN. That case is reported as
                                    // information, and the loop goes on to the next point.
                                    if (indexOfClosestRoutePolyline < 0 || indexOfClosestRoutePolyline >= fromMeasures.Count || indexOfClosestRoutePolyline >= toMeasures.Count ||
                                        double.IsNaN(fromMeasures[indexOfClosestRoutePolyline]) || double.IsNaN(toMeasures[indexOfClosestRoutePolyline]) ||
                                        fromMeasures[indexOfClosestRoutePolyline].Equals(toMeasures[indexOfClosestRoutePolyline]))
                                    {
                                        Logger.Warn("Measure is NaN.");
                                        _gpMessages.LogGPMessage(Properties.Resources.NaNMeasure, MessageType.Info);
                                        continue;
                                    }
                                    closestPoint.SetEmpty();
                                    double distanceAlong = 0;
                                    double distanceFromCurve = 0;
                                    bool dummy = false;
                                    // Here 3D support is checked on the individual source line,
                                    // not on the merged routePolyline.
                                    if (use3D && routeGeometriesToProcess[indexOfClosestRoutePolyline].Supports3D() && !double.IsNaN(((IPoint)cp.Shape).Z))
                                    {
                                        ((ICurve3D)routeGeometriesToProcess[indexOfClosestRoutePolyline]).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, (IPoint)cp.Shape, true, closestPoint, ref distanceAlong, ref distanceFromCurve);
                                    }
                                    else
                                    {
                                        routeGeometriesToProcess[indexOfClosestRoutePolyline].QueryPointAndDistance(esriSegmentExtension.esriNoExtension, (IPoint)cp.Shape, true, closestPoint, ref distanceAlong, ref distanceFromCurve, ref dummy);
                                    }

                                    if (!closestPoint.IsNullOrEmpty())
                                    {
                                        // Same fraction-based interpolation, but along the nearest
                                        // source line. A point on the shared end of two lines
                                        // takes the line listed first, because only a strictly
                                        // smaller distance replaces the current choice.
                                        cp.LRMMeasure = fromMeasures[indexOfClosestRoutePolyline] + (distanceAlong * (toMeasures[indexOfClosestRoutePolyline] - fromMeasures[indexOfClosestRoutePolyline]));
                                    }
                                }
                            }

                            // Special handling for self-closing poly lines: Add the LRMMeasure generated from the measure start to the calibration point start
                            if (LollipopUtils.IsSelfclosingLoop(routePolyline) && calibrationPointsToUpdateTemporal.Count == 2)
                            {
                                // A closed loop starts and ends at one location, so projection
                                // gives both points the same fraction. With exactly two points,
                                // the first takes fromMeasures[0] and the second toMeasures[0]
                                // directly, provided both are valid and differ.
                                if (!fromMeasures.IsEmpty() && !double.IsNaN(fromMeasures[0]) &&
                                    !toMeasures.IsEmpty() && !double.IsNaN(toMeasures[0]))
                                {
                                    if (!fromMeasures[0].Equals(toMeasures[0]))
                                    {
                                        calibrationPointsToUpdateTemporal[0].LRMMeasure = fromMeasures[0];
                                        calibrationPointsToUpdateTemporal[1].LRMMeasure = toMeasures[0];
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // As in the geometry method, a failure stops this route only, and its
                        // gathered points are still written.
                        Logger.Warn("Error occured generating calibration points for route:" + routeId + Environment.NewLine + e.Message);
                        _gpMessages.LogGPMessage(string.Format(Properties.Resources.GenerateForRouteError, routeId) + Environment.NewLine + e.Message, MessageType.Error);
                    }
                    finally
                    {
                        // Make sure what is collected is written
                        writeCalibrationPointsToDB(calibrationPointFeatureClass, calibrationPointsToUpdate);
                    }
                }
            }
            finally
            {
                // Stop editing
                if (workspaceEditor != null)
                {
                    // Closes the operation and session; edits are kept unless a cancel set
                    // saveEdits to false.
                    workspaceEditor.StopEditOperation();
                    workspaceEditor.StopEditing(saveEdits);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The result depends only on the names: true when both are non-empty, false with a warning
        /// when just one is given. A name that matches no field is reported as an error and leaves
        /// its index at -1.
        /// </summary>
        private bool ValidateDateFields(IFeatureClass polylineFeatureClass, string fromDateFieldName, string toDateFieldName, out int idxFromDate, out int idxToDate)
        {
            idxFromDate = -1;
            idxToDate = -1;

            bool fromDatePassed = !string.IsNullOrEmpty(fromDateFieldName);
            bool toDatePassed = !string.IsNullOrEmpty(toDateFieldName);
            if (fromDatePassed && !toDatePassed || !fromDatePassed && toDatePassed)
            {
                Logger.Warn($"In order to set temporal values in the CalibrationPoint FC both FromDate and ToDate fields must be defined.");
                _gpMessages.LogGPMessage(Properties.Resources.CalibrationPointTemporalValues, MessageType.Warning);
            }

            if (fromDatePassed && toDatePassed)
            {
                idxFromDate = polylineFeatureClass.Fields.FieldIndex(fromDateFieldName);
                idxToDate = polylineFeatureClass.Fields.FieldIndex(toDateFieldName);
                if (idxFromDate < 0 || idxToDate < 0)
                {
                    Logger.Warn(@"FromDate field is not valid or ToDate field is not valid.");
                    _gpMessages.LogGPMessage(Properties.Resources.FromOrToDateFieldNotValid, MessageType.Error);
                }
            }

            return (fromDatePassed && toDatePassed);
        }

        /// <summary>
        /// Turns the parallel date lists into distinct ranges sorted by TemporalRange's own
        /// ordering, then warns about each sorted neighbour pair that overlaps. When either list is
        /// null or empty, one range with both ends null is returned, which the callers treat as
        /// having no dates.
        /// </summary>
        private List<TemporalRange> GenerateUniqueTemporalRanges(string routeId, List<DateTime?> fromDates, List<DateTime?> toDates)
        {
            List<TemporalRange> tmpRanges = new List<TemporalRange>();

            if(fromDates is null || fromDates.Count == 0 || toDates is null || toDates.Count == 0)
            {
                tmpRanges.Add(new TemporalRange(null, null));
            } 
            else
            {
                // Create temporal ranges from the \"splits\"
                for (int i = 0; i < fromDates.Count; i++)
                {
                    TemporalRange tr = new TemporalRange(fromDates[i], toDates[i]);

                    // Contains relies on TemporalRange equality, so features that share a date
                    // pair yield one range.
                    if (!tmpRanges.Contains(tr))
                    {
                        tmpRanges.Add(tr);
                    }
                }

                // Sort sequentially using the custom comparer
                tmpRanges.Sort();

                // Warn if we end with overlapping temporal ranges (i.e. multiple representations for the same time periods)
                for (int i = 1; i < tmpRanges.Count; i++)
                {
                    // Only neighbours are compared. Example: day 1 to day 10 followed by day 5 to
                    // day 15 warns because 10 > 5; a range starting on day 10 does not, since
                    // touching bounds are not an overlap.
                    if (tmpRanges[i - 1].ToDate > tmpRanges[i].FromDate)
                    {
                        // Open ends are shown with the localized Null text instead of MinValue or
                        // MaxValue.
                        string strFromDate1 = tmpRanges[i - 1].FromDate == DateTime.MinValue ? Properties.Resources.Null : tmpRanges[i - 1].FromDate.ToString();
                        string strToDate1 = tmpRanges[i - 1].ToDate == DateTime.MaxValue ? Properties.Resources.Null : tmpRanges[i - 1].ToDate.ToString();
                        string strFromDate2 = tmpRanges[i].FromDate == DateTime.MinValue ? Properties.Resources.Null : tmpRanges[i].FromDate.ToString();
                        string strToDate2 = tmpRanges[i].ToDate == DateTime.MaxValue ? Properties.Resources.Null : tmpRanges[i].ToDate.ToString();
                        Logger.Warn($@"Route {routeId} contains multiple representations for the same time periods (""time overlaps""). Time range 1: from {strFromDate1} to {strToDate1}. Time range 2: from {strFromDate2} to {strToDate2}.");
                        _gpMessages.LogGPMessage(string.Format(Properties.Resources.RouteContainsMultipleRepresentations, routeId, strFromDate1, strToDate1, strFromDate2, strToDate2), MessageType.Warning);
                    }
                }
            }

            return tmpRanges;
        }

        /// <summary>
        /// Appends the points through one buffered insert cursor; nothing is updated or deleted.
        /// Fields are found by the fixed names RouteId, Measure, FromDate and ToDate, and a missing
        /// one is left out of every row. A null class or empty list does nothing; an exception is
        /// logged and reported and does not reach the route loop.
        /// </summary>
        private void writeCalibrationPointsToDB(IFeatureClass calibrationPointFeatureClass, List<CalibrationPoint> calibrationPointsToUpdate)
        {
            if (calibrationPointFeatureClass is null || calibrationPointsToUpdate.IsEmpty())
            {
                return;
            }

            try
            {
                int idxRouteId = calibrationPointFeatureClass.Fields.FieldIndex("RouteId");
                int idxMeasure = calibrationPointFeatureClass.Fields.FieldIndex("Measure");
                int idxFromDate = calibrationPointFeatureClass.Fields.FieldIndex("FromDate");
                int idxToDate = calibrationPointFeatureClass.Fields.FieldIndex("ToDate");
                // Nullability is read once per batch, so GetDBValue knows whether a missing value
                // may be stored as DBNull.
                bool measureAcceptsDbNull = idxMeasure > -1 && calibrationPointFeatureClass.Fields.Field[idxMeasure].IsNullable;
                bool fromDateAcceptsDbNull = idxFromDate > -1 && calibrationPointFeatureClass.Fields.Field[idxFromDate].IsNullable;
                bool toDateAcceptsDbNull = idxToDate > -1 && calibrationPointFeatureClass.Fields.Field[idxToDate].IsNullable;

                using (var releaser = new ComReleaser())
                {
                    // One buffer is filled and inserted for every point, so each row receives the
                    // values set just before its insert.
                    IFeatureBuffer pFeatureBuffer = calibrationPointFeatureClass.CreateFeatureBuffer();
                    releaser.ManageLifetime(pFeatureBuffer);
                    IFeature pFeature = (IFeature)pFeatureBuffer;

                    // Insert(true) requests a buffering cursor, so rows may wait in its buffer
                    // until the Flush below.
                    IFeatureCursor insertCursor = calibrationPointFeatureClass.Insert(true);
                    releaser.ManageLifetime(insertCursor);
                    foreach (var calibrationPoint in calibrationPointsToUpdate)
                    {

                        #region Set feature values

                        //set geometry
                        pFeature.Shape = calibrationPoint.Shape;

                        //required parameters
                        if (idxRouteId > -1)
                        {
                            // Route ID and shape are always written when the field exists, with no
                            // conversion.
                            pFeature.Value[idxRouteId] = calibrationPoint.RouteId;
                        }

                        if (idxMeasure > -1)
                        {
                            // NaN is treated the same as a missing measure.
                            double? measure = !calibrationPoint.LRMMeasure.HasValue || double.IsNaN(calibrationPoint.LRMMeasure.Value) ? null : calibrationPoint.LRMMeasure;
                            pFeature.Value[idxMeasure] = measure.GetDBValue(measureAcceptsDbNull);
                        }

                        if (idxFromDate > -1)
                        {
                            // MinValue and MaxValue mark open range ends and are written as
                            // missing values, like null.
                            DateTime? fromDate = !calibrationPoint.FromDate.HasValue || calibrationPoint.FromDate.Value == DateTime.MinValue || calibrationPoint.FromDate.Value == DateTime.MaxValue ? null : calibrationPoint.FromDate;
                            pFeature.Value[idxFromDate] = fromDate.GetDBValue(fromDateAcceptsDbNull);
                        }

                        if (idxToDate > -1)
                        {
                            DateTime? toDate = !calibrationPoint.ToDate.HasValue || calibrationPoint.ToDate.Value == DateTime.MinValue || calibrationPoint.ToDate.Value == DateTime.MaxValue ? null : calibrationPoint.ToDate;
                            pFeature.Value[idxToDate] = toDate.GetDBValue(toDateAcceptsDbNull);
                        }

                        #endregion

                        insertCursor.InsertFeature(pFeatureBuffer);
                    }
                    // Pushes any buffered rows to the table before the releaser frees the cursor.
                    insertCursor.Flush();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception occured writing records to the database: " + e.Message);
                _gpMessages.LogGPMessage(string.Format(Properties.Resources.WritingRecordsException, e.Message), MessageType.Error);
            }
        }
      
        /// <summary>
        /// Returns a path's start or end measure without offsets; the caller adds prior-part and
        /// gap amounts. Geometry-length methods give 0 for the start and the path length for the
        /// end. M methods use the point's own M converted from inUnitOfMeasure, and any other
        /// method gives NaN.
        /// </summary>
        private double calculateMeasure(IPath routePolylinePath, CalibrationPoint calibrationPoint, bool isBegin, bool use3D, double unitsPerMeter, esriUnits inUnitOfMeasure, esriUnits outUnitOfMeasure)
        {
            double measureValue;
            if (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D ||
                _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D)
            {
                if (isBegin)
                {
                    // The measure of the start point is always 0.0, independent of the m-value in the feature.
                    measureValue = 0.0;
                }
                else
                {
                    // Length is measured in 3D only when use3D is set. Example: a path 2000 units
                    // long with 2 units per meter is 1000 meters, which is then converted into
                    // outUnitOfMeasure.
                    measureValue = (use3D ? ((ICurve3D)routePolylinePath).Length3D : routePolylinePath.Length) / unitsPerMeter;
                    measureValue = measureValue.ConvertUnits(esriUnits.esriMeters, outUnitOfMeasure);
                }
            }
            else if (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_2D ||
                     _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D)
            {
                // Reads the M already on the point; a NaN M is returned unchanged rather than
                // converted.
                double mvalue = ((IPoint)calibrationPoint.Shape).M;
                measureValue = mvalue;
                if (!double.IsNaN(mvalue))
                {
                    measureValue = mvalue.ConvertUnits(inUnitOfMeasure, outUnitOfMeasure);
                }
            }
            else
            {
                measureValue = double.NaN;
            }
            return measureValue;
        }

        /// <summary>
        /// Returns the index of the line nearest to point by distanceFromCurve, skipping null
        /// entries and empty query results, or -1 when no line qualifies. On equal distances the
        /// earlier index wins.
        /// </summary>
        private static int getClosestPolyline(List<IPolyline> routeGeometries, IPoint point)
        {
            var closestPoint = new PointClass();
            int idx = -1;
            double minDist = double.MaxValue;
            for (int i = 0; i < routeGeometries.Count; i++)
            {
                if (routeGeometries[i] is null)
                {
                    continue;
                }
                closestPoint.SetEmpty();
                double distanceAlong = 0;
                double distanceFromCurve = 0;
                bool dummy = false;
                // Only distanceFromCurve is read here; the along-distance is ignored.
                routeGeometries[i].QueryPointAndDistance(esriSegmentExtension.esriNoExtension, point, true, closestPoint, ref distanceAlong, ref distanceFromCurve, ref dummy);

                if (!closestPoint.IsNullOrEmpty())
                {
                    if (distanceFromCurve < minDist)
                    {
                        idx = i;
                        minDist = distanceFromCurve;
                    }
                }
            }

            return idx;
        }

        /// <summary>
        /// Fetches non-empty shapes matching whereClause in cursor order. When routeAttributes has
        /// keys, it also appends each requested field's value as text, so the nth comma-separated
        /// value belongs to the nth returned geometry. Null values become empty text, and features
        /// with empty shapes add neither a geometry nor a value.
        /// </summary>
        private List<IPolyline> getGeometries(IFeatureClass featureClass, string whereClause, Dictionary<int, string> routeAttributes = null)
        {
            List<IPolyline> geomsList = new List<IPolyline>();
            using (ComReleaser comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);

                queryFilter.WhereClause = whereClause;
                // When no attributes are wanted, only the shape field is requested.
                bool getAttributes = !(routeAttributes is null) && routeAttributes.Count > 0;
                if (!getAttributes)
                {
                    queryFilter.SubFields = featureClass.ShapeFieldName;
                }
                // This is a recycling cursor, so the feature object is reused by NextFeature;
                // ShapeCopy below gives a geometry that outlives the next fetch.
                IFeatureCursor searchCursor = featureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(searchCursor);

                IFeature feature;
                bool isFirstFeature = true;

                while ((feature = searchCursor.NextFeature()) != null)
                {
                    if (!feature.Shape.IsNullOrEmpty())
                    {
                        IPolyline routeGeometry = (IPolyline)feature.ShapeCopy;

                        // A self-closing loop is replaced by the polyline that IsSelfclosingLoop
                        // returns and is not simplified. Any other line is simplified with
                        // respectMs false only for the M methods, which depends on
                        // _calculationMethod being set first.
                        if (routeGeometry.IsSelfclosingLoop(out IPolyline selfclosingPolyline))
                        {
                            routeGeometry = selfclosingPolyline;
                        }
                        else
                        {
                            bool respectMs = _calculationMethod != EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_2D && _calculationMethod != EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D;
                            routeGeometry.Simplify(respectMs, false);
                        }

                        geomsList.Add(routeGeometry);

                        if (getAttributes)
                        {
                            foreach (int key in routeAttributes.Keys.ToList())
                            {
                                object value = feature.Value[key];
                                if (value.IsNullOrDBNull())
                                {
                                    value = string.Empty;
                                }
                                // The first kept feature replaces the placeholder, and later ones
                                // append after a comma. Example: three features with values A,
                                // null and C give A,,C.
                                if (isFirstFeature)
                                {
                                    routeAttributes[key] = value.ToString();
                                }
                                else
                                {
                                    routeAttributes[key] += "," + value.ToString();
                                }
                            }
                        }

                        // Set only after a kept feature, so features with empty shapes do not
                        // shift the alignment.
                        isFirstFeature = false;
                    }
                }
                return geomsList;
            }
        }

        #endregion

        #region Internal Methods used for manual testing

        /// <summary>
        /// Create calibration points at (max) the beginning and end of a route
        /// </summary>
        /// <param name="routeId">RouteID</param>
        /// <param name="fromDate">Temporal FromDate</param>
        /// <param name="toDate">Temporal ToDate</param>
        /// <param name="routePolyline">Route geometry</param>
        /// <param name="calibrationDirection">Digitized or Measure direction.</param>
        /// <param name="unitsPerMeter">Number of spatial reference units per meter.</param>
        /// <param name="inUnitOfMeasure">Unit of measure in which the input geometry length values are measured.</param>
        /// <param name="outUnitOfMeasure">Desired unit of measure for generated LRMMeasure values.</param>
        /// <param name="gapCalibrationType">GapCalibrationType Enum</param>
        /// <param name="gapLengthPrecision">Gap length precision (number of decimal places)</param>
        /// <param name="gapIncrement">Increment value for GapCalibrationType.SteppingIncrement</param>
        /// <returns>List of CalibrationPoints</returns>
        internal List<CalibrationPoint> CreateCalibrationPointsToProcessOnARoute(string routeId, DateTime? fromDate, DateTime? toDate, IPolyline routePolyline,
                                                                                 EnumCalibrationDirection calibrationDirection, double unitsPerMeter, esriUnits inUnitOfMeasure, esriUnits outUnitOfMeasure,
                                                                                 GapCalibrationType gapCalibrationType, int gapLengthPrecision, double gapIncrement)
        {
            // Places a start and an end point on each path of routePolyline in part order and
            // gives each a measure according to _calculationMethod. Loop and lollipop
            // post-processing then add or remove points. A null or empty polyline gives an empty
            // list with a warning.
            List<CalibrationPoint> calibrationPointsToProcess = new List<CalibrationPoint>();
            if (routePolyline.IsNullOrEmpty())
            {
                _gpMessages.LogGPMessage(string.Format(Properties.Resources.EmptyRouteGeometry, routeId), MessageType.Warning);
                Logger.Warn("Route geometry for route:" + routeId + " is empty.");
                return calibrationPointsToProcess;
            }

            // 3D length and distance are used only for a 3D method on a line that supports Z.
            bool use3D = (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D ||
                _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D ||
                _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_3D) &&
                routePolyline.Supports3D();
            var m = routePolyline as IMAware;
            bool isMAware = m != null && m.MAware;

            // OrientByMs below changes routePolyline itself, so this untouched copy keeps the
            // digitized direction for PostProcessSelfclosingLoop.
            var originalRoutePolyline = routePolyline.Clone<IPolyline>();
            // Only M-aware lines in measure direction are reoriented; in every other case vertex
            // order decides start and end.
            if (calibrationDirection == EnumCalibrationDirection.MEASURE_DIRECTION & isMAware)
            {
                ((IMSegmentation4)routePolyline).OrientByMs();
            }
            IGeometryCollection routeParts = routePolyline as IGeometryCollection;

            // Running measure offset for later parts: each finished part adds its length, and gaps
            // add per gapCalibrationType. It grows for every method but is added to measures only
            // for geometry-length methods.
            double importantMeasure = 0;
            IPoint lastToPoint = null;
            for (int i = 0; i < routeParts.GeometryCount; i++)
            {
                IPath routePolylinePath = (IPath)routeParts.Geometry[i];

                bool isReversed = false;
                if (calibrationDirection == EnumCalibrationDirection.MEASURE_DIRECTION & isMAware)
                {
                    double fromM = routePolylinePath.FromPoint.M;
                    double toM = routePolylinePath.ToPoint.M;
                    // A part whose start M exceeds its end M swaps its start and end points, so
                    // each pair begins at its lower-M end; NaN Ms keep the digitized order.
                    if (!double.IsNaN(fromM) && !double.IsNaN(toM) && (fromM > toM))
                    {
                        isReversed = true;
                    }
                }
                IPoint fromPoint = !isReversed ? routePolylinePath.FromPoint : routePolylinePath.ToPoint;
                IPoint toPoint = !isReversed ? routePolylinePath.ToPoint : routePolylinePath.FromPoint;

                // Gaps count only between parts, never before the first one, and only for
                // geometry-length measures.
                if (i > 0 && (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D || _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D))
                {
                    switch (gapCalibrationType)
                    {
                        case GapCalibrationType.SteppingIncrement:
                            // The increment is only added to the start point of the part.
                            break;
                        case GapCalibrationType.AddingEuclideanDistance:
                            double dist = 0;
                            if(use3D)
                            {
                                // Euclidean gap from the previous part's end to this part's start.
                                // Example: a 2-unit gap with 1 unit per meter, output in meters
                                // and precision 3 adds 2.000 to the running total.
                                dist = ((IProximityOperator3D)fromPoint).ReturnDistance3D(lastToPoint);
                            }
                            else
                            {
                                dist = ((IProximityOperator)fromPoint).ReturnDistance(lastToPoint);
                            }
                            dist = (dist / unitsPerMeter).ConvertUnits(esriUnits.esriMeters, outUnitOfMeasure);
                            importantMeasure += Math.Round(dist, gapLengthPrecision);
                            break;
                        case GapCalibrationType.AddingIncrement:
                            // Added to the running total, so this part's start and end and every
                            // later part shift by gapIncrement.
                            importantMeasure += gapIncrement;
                            break;
                        default:
                            break;
                    }
                }
                // Kept for the next part's Euclidean gap calculation.
                lastToPoint = toPoint;

                // Create the FromPoint a calibration point:
                CalibrationPoint cp1 = new CalibrationPoint
                {
                    RouteId = routeId,
                    Shape = fromPoint,
                    FromDate = fromDate,
                    ToDate = toDate,
                };
                // A point from a non-M-aware line is made M-aware so the measure can be stored as
                // its M.
                if (!isMAware)
                {
                    ((IMAware)cp1.Shape).MAware = true;
                }
                cp1.LRMMeasure = calculateMeasure(routePolylinePath, cp1, true, use3D, unitsPerMeter, inUnitOfMeasure, outUnitOfMeasure);
                if (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D || _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D)
                {
                    cp1.LRMMeasure += importantMeasure;
                    // Worked example with parts 10 and 5 output units long and an increment of 1.
                    // AddingIncrement gives 0 and 10, then 11 and 16. SteppingIncrement gives 0
                    // and 10, then 11 and 15, since the step is added only to this start point and
                    // not to the running total.
                    if(gapCalibrationType == GapCalibrationType.SteppingIncrement && i > 0)
                    {
                        cp1.LRMMeasure += gapIncrement;
                    }
                }
                ((IPoint)cp1.Shape).M = (double)cp1.LRMMeasure;
                calibrationPointsToProcess.Add(cp1);

                // Create the ToPoint a calibration point:
                CalibrationPoint cp2 = new CalibrationPoint
                {
                    RouteId = routeId,
                    Shape = toPoint,
                    FromDate = fromDate,
                    ToDate = toDate,
                };
                if (!isMAware)
                {
                    ((IMAware)cp2.Shape).MAware = true;
                }
                // The end point gets the same offset as the start but no stepping increment.
                cp2.LRMMeasure = calculateMeasure(routePolylinePath, cp2, false, use3D, unitsPerMeter, inUnitOfMeasure, outUnitOfMeasure);
                if (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D || _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D)
                {
                    cp2.LRMMeasure += importantMeasure;
                }
                ((IPoint)cp2.Shape).M = (double)cp2.LRMMeasure;
                calibrationPointsToProcess.Add(cp2);

                // Update distance accumulated for next part, only required for GEOMETRY_LENGTH_2D or GEOMETRY_LENGTH_3D.
                double shapeLength = (use3D ? ((ICurve3D)routePolylinePath).Length3D : routePolylinePath.Length) / unitsPerMeter;
                // Adds this part's length in output units; gap amounts for the next part are added
                // when that part starts.
                importantMeasure += shapeLength.ConvertUnits(esriUnits.esriMeters, outUnitOfMeasure); 
            }

            // Receives the copy taken before reorientation, so it can test the digitized direction
            // of the Ms.
            PostProcessSelfclosingLoop(originalRoutePolyline, calibrationPointsToProcess, calibrationDirection, routeId,
                fromDate, toDate, isMAware, use3D, unitsPerMeter, inUnitOfMeasure, outUnitOfMeasure);
            // Receives the possibly reoriented line, whose part order matches the points just
            // created.
            PostProcessLollipop(routePolyline, calibrationPointsToProcess);

            return calibrationPointsToProcess;
        }

        /// <summary>
        /// Adds two intermediate points on a self-closing loop whose Ms fall in digitized order;
        /// their positions come from GetIntermediatePointsForSelfclosingLoop on a reversed copy.
        /// Nothing happens for attribute methods, digitized direction with a length method,
        /// non-M-aware lines, rising or NaN Ms, or lines that are not loops. Exceptions are logged
        /// and swallowed, so existing points are kept.
        /// </summary>
        private void PostProcessSelfclosingLoop(IPolyline routePolyline, List<CalibrationPoint> calibrationPoints, EnumCalibrationDirection calibrationDirection, string routeId,
                                                DateTime? fromDate, DateTime? toDate,
                                                bool isMAware, bool use3D,
                                                double unitsPerMeter, esriUnits inUnitOfMeasure, esriUnits outUnitOfMeasure)
        {
            try
            {
                // Nothing to do for the attribute field methods
                if (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_2D ||
                    _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_3D)
                {
                    return;
                }

                bool isReversed = false;
                if ((_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_2D || _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D))
                {
                    // Matches the public method: the M methods always work in measure direction.
                    calibrationDirection = EnumCalibrationDirection.MEASURE_DIRECTION;
                }
                if (calibrationDirection == EnumCalibrationDirection.MEASURE_DIRECTION & isMAware)
                {
                    // Tested on the whole line's first and last points, not per part.
                    if (!double.IsNaN(routePolyline.FromPoint.M) && !double.IsNaN(routePolyline.ToPoint.M) &&
                        routePolyline.FromPoint.M > routePolyline.ToPoint.M)
                    {
                        isReversed = true;
                    }
                }

                if (!isReversed)
                {
                    return;
                }

                if (!routePolyline.IsSelfclosingLoop())
                {
                    return;
                }

                // Reversed and self-closing:
                // Calculate the intermediate points of the loop and add them as additional calibration points
                routePolyline = routePolyline.Clone<IPolyline>();
                // Reversing a copy makes the Ms rise from start to end without changing the
                // caller's line.
                routePolyline.ReverseOrientation();
                routePolyline.GetIntermediatePointsForSelfclosingLoop(use3D, out IPoint cp1Shape, out IPoint cp2Shape, out double curDist, out double nextDist, out double lineLength);

                double fromLRMMeasure;
                double toLRMMeasure;
                if (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D || _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D)
                {
                    // Geometry-length methods use the distances from the loop start as measures,
                    // converted through meters into the output unit.
                    fromLRMMeasure = (curDist / unitsPerMeter).ConvertUnits(esriUnits.esriMeters, outUnitOfMeasure);
                    toLRMMeasure = (nextDist / unitsPerMeter).ConvertUnits(esriUnits.esriMeters, outUnitOfMeasure);
                }
                else if (_calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_2D || _calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D)
                {
                    // Interpolate the measure based on the proportion of the distances over the line:
                    fromLRMMeasure = routePolyline.FromPoint.M + ((routePolyline.ToPoint.M - routePolyline.FromPoint.M) * (curDist / lineLength));
                    // Interpolates linearly by distance fraction. Example: reversed Ms from 0 to
                    // 100, lineLength 200 and curDist 50 give 0 + 100 * 0.25 = 25.
                    toLRMMeasure = routePolyline.FromPoint.M + ((routePolyline.ToPoint.M - routePolyline.FromPoint.M) * (nextDist / lineLength));
                }
                else
                {
                    // No way to compute LRMMeasure for other methods
                    return;
                }

                // Add the new calibration points to list:
                CalibrationPoint cp1 = new CalibrationPoint
                {
                    RouteId = routeId,
                    Shape = cp1Shape,
                    FromDate = fromDate,
                    ToDate = toDate,
                    LRMMeasure = fromLRMMeasure
                };
                // Same M-aware handling as the regular points, so M can carry the measure.
                if (!isMAware)
                {
                    ((IMAware)cp1.Shape).MAware = true;
                }
                ((IPoint)cp1.Shape).M = (double)cp1.LRMMeasure;

                CalibrationPoint cp2 = new CalibrationPoint
                {
                    RouteId = routeId,
                    Shape = cp2Shape,
                    FromDate = fromDate,
                    ToDate = toDate,
                    LRMMeasure = toLRMMeasure
                };
                if (!isMAware)
                {
                    ((IMAware)cp2.Shape).MAware = true;
                }
                ((IPoint)cp2.Shape).M = (double)cp2.LRMMeasure;

                // Appended after the path end points; nothing sorts the list afterwards.
                calibrationPoints.Add(cp1);
                calibrationPoints.Add(cp2);
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// If the last part of a multipart line is closed and the last three points share a
        /// location, the two points before the last are dropped. Otherwise, if the first part is
        /// closed and the first three points coincide, the second and third are dropped. At least
        /// two parts and four points are required, and errors are logged and swallowed.
        /// </summary>
        private void PostProcessLollipop(IPolyline routePolyline, List<CalibrationPoint> calibrationPoints)
        {
            // Remove superfluous calibration points added if the first or last polypath is a lollipop
            try
            {
                var parts = (IGeometryCollection)routePolyline;
                if (parts == null || parts.GeometryCount < 2 || calibrationPoints == null || calibrationPoints.Count < 4)
                {
                    return;
                }

                var firstPart = (IPath)parts.Geometry[0];
                var lastPart = (IPath)parts.Geometry[parts.GeometryCount - 1];

                // Remove the two calibration points before the last one if the last part is closed
                if (lastPart != null && lastPart.IsClosed)
                {
                    // The calibration points to evaluate
                    IRelationalOperator calShape1 = (IRelationalOperator)calibrationPoints[calibrationPoints.Count - 1].Shape;
                    // IRelationalOperator.Equals compares locations, not object identity.
                    if (calShape1.Equals(calibrationPoints[calibrationPoints.Count - 2].Shape) &&
                        calShape1.Equals(calibrationPoints[calibrationPoints.Count - 3].Shape))
                    {
                        // Removing at Count - 2 twice keeps the final point. Example: P, Q, X1,
                        // X2, X3 becomes P, Q, X1, X3 and then P, Q, X3.
                        calibrationPoints.RemoveAt(calibrationPoints.Count - 2);
                        calibrationPoints.RemoveAt(calibrationPoints.Count - 2);
                    }
                }
                // Remove the second and third calibration points if the first part is closed
                else if (firstPart != null && firstPart.IsClosed)
                {
                    // The calibration points to evaluate
                    IRelationalOperator calShape = (IRelationalOperator)calibrationPoints[0].Shape;
                    if (calShape.Equals(calibrationPoints[1].Shape) &&
                        calShape.Equals(calibrationPoints[2].Shape))
                    {
                        // Removing index 1 twice drops the second and third points. Example: X1,
                        // X2, X3, R becomes X1, R.
                        calibrationPoints.RemoveAt(1);
                        calibrationPoints.RemoveAt(1);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        #endregion
    }
}
