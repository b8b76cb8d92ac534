using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Brings the calibration points of an LRS network in line with the routes of a polyline
    /// feature class. For each route the measures at the start and end of every part are worked
    /// out (from the geometry length, the route's own m-values or its from/to measure fields); an
    /// existing calibration point of the route within the search tolerance of such a location is
    /// updated when its measure differs by more than the measure tolerance, and a location with no
    /// calibration point near it gets a new one. The network's stored routes are then rebuilt with
    /// the measures of their calibration points.
    /// </summary>
    public partial class CalibrationPointUpdater
    {
        #region Private Members

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Lrs _lrs;
        private readonly double _searchTolerance;
        private readonly double _measureTolerance;
        private readonly ITrackCancel _trackCancel;
        private readonly IStepProgressor _stepProgressor;
        private readonly IGPMessages _messages;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an updater for the calibration points of the given LRS.
        /// </summary>
        /// <param name="lrs">The LRS whose calibration point feature class is updated.</param>
        /// <param name="searchTolerance">How far (in map units) an existing calibration point may lie from a computed location and still be taken as the point of that location.</param>
        /// <param name="measureTolerance">Measure differences up to this value leave a calibration point unchanged.</param>
        /// <param name="trackCancel">Cancel tracker (may be null).</param>
        /// <param name="stepProgressor">Step progressor, stepped once per route (may be null).</param>
        /// <param name="messages">Tool messages (may be null).</param>
        public CalibrationPointUpdater(Lrs lrs, double searchTolerance, double measureTolerance, ITrackCancel trackCancel, IStepProgressor stepProgressor, IGPMessages messages)
        {
            _lrs = lrs;
            _searchTolerance = searchTolerance;
            _measureTolerance = measureTolerance;
            _trackCancel = trackCancel;
            _stepProgressor = stepProgressor;
            _messages = messages;
        }

        /// <summary>
        /// Creates an updater that reports no tool messages.
        /// </summary>
        public CalibrationPointUpdater(Lrs lrs, double searchTolerance, double measureTolerance, ITrackCancel trackCancel, IStepProgressor stepProgressor)
            : this(lrs, searchTolerance, measureTolerance, trackCancel, stepProgressor, null)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the calibration points of the network for the given routes, then calibrates the
        /// network's stored routes among them with those points.
        /// </summary>
        /// <param name="calculationMethod">How the measures are worked out: M_ON_ROUTE_*, TotalRouteMeasure and TotalCalibratedRouteMeasure read the route's m-values,
        /// ATTRIBUTE_FIELDS_* and Attribute interpolate the from/to measure fields along the route, the others use the route length
        /// (3D for GEOMETRY_LENGTH_3D and TotalMeasuredDistance3D/4D; the *_3D methods also interpolate the fields by 3D length).</param>
        /// <param name="updateMethod">UPDATE_NONE only adds missing points; UPDATE_END_CALIBRATION_POINTS_ONLY works on the route ends only;
        /// UPDATE_ALL_EXISTING_CALIBRATION_POINTS updates measures; MoveFeatures also moves the points onto the computed locations.</param>
        /// <param name="routeFeatureClass">The polylines the measures are taken from.</param>
        /// <param name="network">The network whose calibration points are updated.</param>
        /// <param name="routeIdFieldName">Route id field of the polylines.</param>
        /// <param name="fromDateFieldName">Optional from date field of the polylines.</param>
        /// <param name="toDateFieldName">Optional to date field of the polylines.</param>
        /// <param name="fromMeasureFieldName">From measure field (Attribute method).</param>
        /// <param name="toMeasureFieldName">To measure field (Attribute method).</param>
        /// <param name="routeIdsToProcess">The routes to process.</param>
        /// <param name="temporalDate">When set, only polylines and calibration points active on this date are used; new points start on it,
        /// otherwise on the route's own from date.</param>
        /// <param name="sourceUOM">Unit of the m-values or measure fields read from the polylines; unknown means the network's unit.</param>
        /// <param name="routeWhereClause">Optional filter of the polylines.</param>
        /// <param name="calibrationDirection">ToMeasure measures the route from its last vertex back to its first; MEASURE_DIRECTION runs
        /// each part the way its m-values increase.</param>
        /// <param name="gapCalibrationType">How the length-based measure runs across a gap between parts, as CalibrationPointGenerator does:
        /// AddingEuclideanDistance adds the gap's length, AddingIncrement adds the increment, SteppingIncrement adds the increment to the
        /// start of the next part only, any other type adds nothing.</param>
        /// <param name="gapMeasureIncrement">The increment of AddingIncrement and SteppingIncrement.</param>
        /// <returns>False when the update failed or was cancelled; its edits are then undone (a failure is reported to the messages).</returns>
        /// <param name="measurePrecision">Number of decimals the measures are rounded to.</param>
        public bool UpdateCalibrationPoints(EnumCalibrationPointMeasureCalculationMethod calculationMethod,
                                            EnumCalibrationPointUpdateMethod updateMethod,
                                            IFeatureClass routeFeatureClass,
                                            Network network,
                                            string routeIdFieldName,
                                            string fromDateFieldName,
                                            string toDateFieldName,
                                            string fromMeasureFieldName,
                                            string toMeasureFieldName,
                                            List<string> routeIdsToProcess,
                                            DateTime? temporalDate,
                                            esriUnits sourceUOM,
                                            string routeWhereClause,
                                            EnumCalibrationDirection calibrationDirection,
                                            GapCalibrationType gapCalibrationType,
                                            double gapMeasureIncrement,
                                            int measurePrecision)
        {
            if (_lrs == null || network == null || routeFeatureClass == null || routeIdsToProcess == null || routeIdsToProcess.Count == 0)
            {
                return true;
            }

            IFeatureClass cpFeatureClass = _lrs.CalibrationPointFeatureClass;
            var cpFields = _lrs.FieldNames.CalibrationPoint;
            int idxCpRouteId = cpFeatureClass.Fields.FieldIndex(cpFields.RouteId);
            int idxCpNetworkId = cpFeatureClass.Fields.FieldIndex(cpFields.NetworkId);
            int idxCpMeasure = cpFeatureClass.Fields.FieldIndex(cpFields.Measure);
            int idxCpFromDate = cpFeatureClass.Fields.FieldIndex(cpFields.FromDate);
            int idxCpToDate = cpFeatureClass.Fields.FieldIndex(cpFields.ToDate);
            bool cpRouteIdIsString = cpFeatureClass.Fields.IsStringFieldType(cpFields.RouteId);

            int idxRouteId = routeFeatureClass.Fields.FieldIndex(routeIdFieldName);
            int idxFromDate = string.IsNullOrEmpty(fromDateFieldName) ? -1 : routeFeatureClass.Fields.FieldIndex(fromDateFieldName);
            int idxToDate = string.IsNullOrEmpty(toDateFieldName) ? -1 : routeFeatureClass.Fields.FieldIndex(toDateFieldName);
            int idxFromMeasure = string.IsNullOrEmpty(fromMeasureFieldName) ? -1 : routeFeatureClass.Fields.FieldIndex(fromMeasureFieldName);
            int idxToMeasure = string.IsNullOrEmpty(toMeasureFieldName) ? -1 : routeFeatureClass.Fields.FieldIndex(toMeasureFieldName);
            bool routeIdIsString = routeFeatureClass.Fields.IsStringFieldType(routeIdFieldName);

            if (idxRouteId < 0 || idxCpRouteId < 0 || idxCpNetworkId < 0 || idxCpMeasure < 0)
            {
                Logger.Warn("UpdateCalibrationPoints(): route id, network id or measure field not found.");
                _messages?.LogGPMessage(Properties.Resources.FeatureClassIsNullOrFieldNotValid, MessageType.Error);
                return false;
            }

            bool useFields = calculationMethod == EnumCalibrationPointMeasureCalculationMethod.Attribute ||
                             calculationMethod == EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_2D ||
                             calculationMethod == EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_3D;
            if (useFields && (idxFromMeasure < 0 || idxToMeasure < 0))
            {
                Logger.Warn("UpdateCalibrationPoints(): from or to measure field not found.");
                _messages?.LogGPMessage(Properties.Resources.FromOrToMeasureFieldNotValid, MessageType.Error);
                return false;
            }

            // Lengths are in the units of the route feature class's spatial reference; measures
            // are written in the network's units.
            var networkUnits = (esriUnits)network.UnitsOfMeasure;
            double unitsPerMeter = GetUnitsPerMeter(((IGeoDataset)routeFeatureClass).SpatialReference);
            unitsPerMeter = unitsPerMeter == 0 ? 1 : unitsPerMeter;
            esriUnits readUnits = sourceUOM == esriUnits.esriUnknownUnits ? networkUnits : sourceUOM;

            int inserted = 0, updated = 0, unchanged = 0;
            // An edit session and operation the caller has open are joined, not nested.
            var workspaceEdit = new WorkspaceEditing(((IDataset)cpFeatureClass).Workspace as IWorkspaceEdit2);
            bool saveEdits = false;
            try
            {
                workspaceEdit.StartEditing(false);
                workspaceEdit.StartEditOperation();

                foreach (string routeId in routeIdsToProcess)
                {
                    if (_trackCancel != null && !_trackCancel.Continue())
                    {
                        return false;
                    }

                    // Locations and measures of this route, taken from every active polyline of it.
                    var locations = new List<KeyValuePair<IPoint, double>>();
                    DateTime? routeFromDate = null;
                    IQueryFilter routeFilter = new QueryFilterClass();
                    routeFilter.WhereClause = new List<string> { routeId }.BuildSqlInClause(routeIdFieldName, routeIdIsString);
                    if (!string.IsNullOrEmpty(routeWhereClause))
                    {
                        routeFilter.WhereClause = "(" + routeFilter.WhereClause + ") AND (" + routeWhereClause + ")";
                    }

                    using (var comReleaser = new ComReleaser())
                    {
                        IFeatureCursor routeCursor = routeFeatureClass.Search(routeFilter, false);
                        comReleaser.ManageLifetime(routeCursor);
                        IFeature routeFeature;
                        while ((routeFeature = routeCursor.NextFeature()) != null)
                        {
                            if (!IsActive(routeFeature, idxFromDate, idxToDate, temporalDate))
                            {
                                continue;
                            }

                            var polyline = routeFeature.ShapeCopy as IPolyline;
                            if (polyline == null || polyline.IsEmpty)
                            {
                                continue;
                            }

                            object featureFromDate = idxFromDate >= 0 ? routeFeature.get_Value(idxFromDate) : null;
                            if (featureFromDate is DateTime && (!routeFromDate.HasValue || (DateTime)featureFromDate < routeFromDate.Value))
                            {
                                routeFromDate = (DateTime)featureFromDate;
                            }

                            double? fromMeasure = null, toMeasure = null;
                            if (useFields)
                            {
                                fromMeasure = ToNullableDouble(routeFeature.get_Value(idxFromMeasure));
                                toMeasure = ToNullableDouble(routeFeature.get_Value(idxToMeasure));
                                if (!fromMeasure.HasValue || !toMeasure.HasValue)
                                {
                                    continue;
                                }
                            }

                            foreach (var location in ComputeLocations(polyline, calculationMethod, calibrationDirection, gapCalibrationType, gapMeasureIncrement,
                                                                       fromMeasure, toMeasure, updateMethod == EnumCalibrationPointUpdateMethod.UPDATE_END_CALIBRATION_POINTS_ONLY))
                            {
                                double measure = location.Value;
                                if (UsesMs(calculationMethod) || useFields)
                                {
                                    measure = measure.ConvertUnits(readUnits, networkUnits);
                                }
                                else
                                {
                                    measure = (measure / unitsPerMeter).ConvertUnits(esriUnits.esriMeters, networkUnits);
                                }

                                locations.Add(new KeyValuePair<IPoint, double>(location.Key, Math.Round(measure, Math.Max(0, measurePrecision))));
                            }
                        }
                    }

                    if (locations.Count > 0)
                    {
                        UpdateRoute(cpFeatureClass, routeId, network.NetworkId, cpRouteIdIsString, idxCpRouteId, idxCpNetworkId, idxCpMeasure,
                                    idxCpFromDate, idxCpToDate, cpFields.RouteId, cpFields.NetworkId, temporalDate, temporalDate ?? routeFromDate, locations, updateMethod,
                                    ref inserted, ref updated, ref unchanged);
                    }

                    if (_stepProgressor != null)
                    {
                        _stepProgressor.Step();
                    }
                }

                // The network's stored routes take their measures from the points written (a
                // network without a route feature class has none to calibrate).
                if (!string.IsNullOrEmpty(network.PersistedFeatureClassName))
                {
                    IQueryFilter routesFilter = new QueryFilterClass();
                    routesFilter.WhereClause = routeIdsToProcess.BuildSqlInClause(network.PersistedFeatureClassRouteIdFieldName, true);
                    new NetworkPersistenceManager(_lrs, network).RegenerateRoutesShapes(routesFilter, null, null, _messages);
                }

                saveEdits = true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("UpdateCalibrationPoints() failed: " + ex.Message, ex);
                _messages?.LogGPMessage(ex.Message, MessageType.Error);
            }
            finally
            {
                // Only what was started here is stopped or aborted; a joined operation is left to
                // its owner, who learns of a failure from the result.
                if (saveEdits)
                {
                    workspaceEdit.StopEditOperation();
                }
                else
                {
                    workspaceEdit.AbortEditOperation();
                }

                workspaceEdit.StopEditing(saveEdits);
            }

            Logger.Info("UpdateCalibrationPoints(): {0} inserted, {1} updated, {2} unchanged.", inserted, updated, unchanged);
            return saveEdits;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The location and measure at the start and end of every part of the polyline (only the
        /// first and last vertex when endsOnly), in the order the measures run.
        /// </summary>
        private static IEnumerable<KeyValuePair<IPoint, double>> ComputeLocations(IPolyline polyline,
            EnumCalibrationPointMeasureCalculationMethod calculationMethod, EnumCalibrationDirection calibrationDirection,
            GapCalibrationType gapCalibrationType, double gapMeasureIncrement, double? fromMeasure, double? toMeasure, bool endsOnly)
        {
            // Parts as vertex lists, in the direction the measures run.
            var parts = new List<List<IPoint>>();
            var geometryCollection = polyline as IGeometryCollection;
            int partCount = geometryCollection != null ? geometryCollection.GeometryCount : 1;
            for (int p = 0; p < partCount; p++)
            {
                var pointCollection = (geometryCollection != null ? geometryCollection.get_Geometry(p) : polyline) as IPointCollection;
                if (pointCollection == null || pointCollection.PointCount == 0)
                {
                    continue;
                }

                var vertices = new List<IPoint>();
                for (int v = 0; v < pointCollection.PointCount; v++)
                {
                    vertices.Add(pointCollection.get_Point(v));
                }

                parts.Add(vertices);
            }

            if (parts.Count == 0)
            {
                yield break;
            }

            if (calibrationDirection == EnumCalibrationDirection.ToMeasure)
            {
                parts.Reverse();
                parts.ForEach(part => part.Reverse());
            }
            else if (calibrationDirection == EnumCalibrationDirection.MEASURE_DIRECTION)
            {
                // Each part runs the way its m-values increase, the parts in the order of their
                // start m-values (a NaN m leaves a part as digitized).
                parts.Where(part => part[0].M > part.Last().M).ToList().ForEach(part => part.Reverse());
                if (parts.All(part => !double.IsNaN(part[0].M)))
                {
                    parts = parts.OrderBy(part => part[0].M).ToList();
                }
            }

            bool useZ = (calculationMethod == EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance3D ||
                         calculationMethod == EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance4D ||
                         calculationMethod == EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D ||
                         calculationMethod == EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_3D) &&
                        polyline is IZAware && ((IZAware)polyline).ZAware;
            bool useM = UsesMs(calculationMethod);
            bool byLength = !useM && !fromMeasure.HasValue;

            // Distance along the route at the start and end of each part, gaps included as the
            // gap type says.
            double totalLength = 0;
            var partStart = new double[parts.Count];
            var partEnd = new double[parts.Count];
            for (int p = 0; p < parts.Count; p++)
            {
                if (p > 0 && byLength && gapCalibrationType == GapCalibrationType.AddingEuclideanDistance)
                {
                    totalLength += Distance(parts[p - 1].Last(), parts[p][0], useZ);
                }
                else if (p > 0 && byLength && gapCalibrationType == GapCalibrationType.AddingIncrement)
                {
                    totalLength += gapMeasureIncrement;
                }

                // A stepping increment lifts only the start of the part and is not carried on.
                partStart[p] = totalLength + (p > 0 && byLength && gapCalibrationType == GapCalibrationType.SteppingIncrement ? gapMeasureIncrement : 0);
                for (int v = 1; v < parts[p].Count; v++)
                {
                    totalLength += Distance(parts[p][v - 1], parts[p][v], useZ);
                }

                partEnd[p] = totalLength;
            }

            for (int p = 0; p < parts.Count; p++)
            {
                bool isFirstPart = p == 0;
                bool isLastPart = p == parts.Count - 1;
                if (!endsOnly || isFirstPart)
                {
                    double? measure = MeasureAt(parts[p][0], partStart[p], totalLength, useM, fromMeasure, toMeasure);
                    if (measure.HasValue)
                    {
                        yield return new KeyValuePair<IPoint, double>(parts[p][0], measure.Value);
                    }
                }

                if (!endsOnly || isLastPart)
                {
                    IPoint last = parts[p].Last();
                    double? measure = MeasureAt(last, partEnd[p], totalLength, useM, fromMeasure, toMeasure);
                    if (measure.HasValue)
                    {
                        yield return new KeyValuePair<IPoint, double>(last, measure.Value);
                    }
                }
            }
        }

        /// <summary>
        /// The measure at a vertex: its m-value, the from/to measures interpolated by the distance
        /// along the route, or the distance itself.
        /// </summary>
        private static double? MeasureAt(IPoint vertex, double distance, double totalLength, bool useM, double? fromMeasure, double? toMeasure)
        {
            if (useM)
            {
                return double.IsNaN(vertex.M) ? (double?)null : vertex.M;
            }

            if (fromMeasure.HasValue && toMeasure.HasValue)
            {
                return totalLength > 0
                    ? fromMeasure.Value + (toMeasure.Value - fromMeasure.Value) * distance / totalLength
                    : fromMeasure.Value;
            }

            return distance;
        }

        private static bool UsesMs(EnumCalibrationPointMeasureCalculationMethod calculationMethod)
        {
            return calculationMethod == EnumCalibrationPointMeasureCalculationMethod.TotalRouteMeasure ||
                   calculationMethod == EnumCalibrationPointMeasureCalculationMethod.TotalCalibratedRouteMeasure ||
                   calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_2D ||
                   calculationMethod == EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D;
        }

        private static double Distance(IPoint a, IPoint b, bool useZ)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double dz = useZ && !double.IsNaN(a.Z) && !double.IsNaN(b.Z) ? b.Z - a.Z : 0;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Matches the computed locations of one route with its calibration points on the network
        /// and updates, moves or inserts points as the update method says.
        /// </summary>
        private void UpdateRoute(IFeatureClass cpFeatureClass, string routeId, int networkId, bool cpRouteIdIsString,
                                 int idxCpRouteId, int idxCpNetworkId, int idxCpMeasure, int idxCpFromDate, int idxCpToDate,
                                 string cpRouteIdFieldName, string cpNetworkIdFieldName, DateTime? temporalDate, DateTime? newPointFromDate,
                                 List<KeyValuePair<IPoint, double>> locations, EnumCalibrationPointUpdateMethod updateMethod,
                                 ref int inserted, ref int updated, ref int unchanged)
        {
            // Existing calibration points of the route on this network, active on the date.
            var existing = new List<IFeature>();
            IQueryFilter cpFilter = new QueryFilterClass();
            cpFilter.WhereClause = new List<string> { routeId }.BuildSqlInClause(cpRouteIdFieldName, cpRouteIdIsString) +
                                   " AND " + new List<int> { networkId }.BuildSqlInClause(cpNetworkIdFieldName, false);
            using (var comReleaser = new ComReleaser())
            {
                IFeatureCursor cpCursor = cpFeatureClass.Search(cpFilter, false);
                comReleaser.ManageLifetime(cpCursor);
                IFeature cp;
                while ((cp = cpCursor.NextFeature()) != null)
                {
                    if (IsActive(cp, idxCpFromDate, idxCpToDate, temporalDate))
                    {
                        existing.Add(cp);
                    }
                }
            }

            foreach (var location in locations)
            {
                IPoint point = location.Key;
                double measure = location.Value;

                // The nearest existing point within the search tolerance is the point of this
                // location; each existing point serves one location only.
                IFeature nearest = null;
                double nearestDistance = double.MaxValue;
                foreach (IFeature cp in existing)
                {
                    var cpPoint = cp.Shape as IPoint;
                    if (cpPoint == null || cpPoint.IsEmpty)
                    {
                        continue;
                    }

                    double d = Distance(cpPoint, point, false);
                    if (d <= _searchTolerance && d < nearestDistance)
                    {
                        nearest = cp;
                        nearestDistance = d;
                    }
                }

                if (nearest == null)
                {
                    IFeature newPoint = cpFeatureClass.CreateFeature();
                    IPoint shape = new PointClass();
                    shape.PutCoords(point.X, point.Y);
                    if (newPoint.Shape is IZAware && ((IZAware)newPoint.Shape).ZAware)
                    {
                        ((IZAware)shape).ZAware = true;
                        shape.Z = double.IsNaN(point.Z) ? 0 : point.Z;
                    }

                    ((IMAware)shape).MAware = true;
                    shape.M = measure;
                    newPoint.Shape = shape;
                    newPoint.set_Value(idxCpRouteId, routeId);
                    newPoint.set_Value(idxCpNetworkId, networkId);
                    newPoint.set_Value(idxCpMeasure, measure);
                    if (idxCpFromDate >= 0)
                    {
                        newPoint.set_Value(idxCpFromDate, newPointFromDate.HasValue ? (object)newPointFromDate.Value : DBNull.Value);
                    }

                    newPoint.Store();
                    inserted++;
                    continue;
                }

                existing.Remove(nearest);
                if (updateMethod == EnumCalibrationPointUpdateMethod.UPDATE_NONE)
                {
                    unchanged++;
                    continue;
                }

                double? oldMeasure = ToNullableDouble(nearest.get_Value(idxCpMeasure));
                bool measureChanged = !oldMeasure.HasValue || Math.Abs(oldMeasure.Value - measure) > _measureTolerance;
                bool move = updateMethod == EnumCalibrationPointUpdateMethod.MoveFeatures && nearestDistance > 0;
                if (!measureChanged && !move)
                {
                    unchanged++;
                    continue;
                }

                if (measureChanged)
                {
                    nearest.set_Value(idxCpMeasure, measure);
                }

                if (move)
                {
                    var shape = (IPoint)nearest.ShapeCopy;
                    shape.PutCoords(point.X, point.Y);
                    nearest.Shape = shape;
                }

                nearest.Store();
                updated++;
            }
        }

        /// <summary>
        /// True when the row has no date range, no date is given, or the date lies in
        /// [from date, to date) with a null end counting as open.
        /// </summary>
        private static bool IsActive(IRow row, int idxFromDate, int idxToDate, DateTime? date)
        {
            if (!date.HasValue)
            {
                return true;
            }

            object from = idxFromDate >= 0 ? row.get_Value(idxFromDate) : null;
            object to = idxToDate >= 0 ? row.get_Value(idxToDate) : null;
            if (from is DateTime && (DateTime)from > date.Value)
            {
                return false;
            }

            return !(to is DateTime) || (DateTime)to > date.Value;
        }

        private static double? ToNullableDouble(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }

            return Convert.ToDouble(value);
        }

        #endregion
    }
}
