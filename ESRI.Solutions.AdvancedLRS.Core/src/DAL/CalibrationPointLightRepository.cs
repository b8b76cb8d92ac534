/*
 * Reads the calibration points of an LRS network from the geodatabase into light
 * CalibrationPointLight records that hold X, Y, an optional Z and the measure M. The constructor
 * looks up the field names, field indexes, route id quoting and database type once, and both query
 * methods share them. Each query builds a where clause from the network id, plus the route id or
 * an extra clause. It then passes that clause through AddDateTimeFilter and
 * AddCalibrationPointsFilter, so the final clause nests as ((ids) and dates) and the id exclusion.
 * Each method walks a recycling cursor, copies values out of each feature and skips rows that fail
 * its checks; errors on a single feature are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using Geodatabase = ESRI.ArcGIS.Geodatabase;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    // Declared inside the namespace so that it is not hidden by ESRI.Solutions.AdvancedLRS.Core.Geometry.
    using Geometry = ESRI.ArcGIS.Geometry;

    /// <summary>
    /// Defines an LRS Calibration Point repository
    /// </summary>
    internal class CalibrationPointLightRepository
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The point feature class every query searches; it is never null after construction,
        /// because the constructor throws otherwise.
        /// </summary>
        private readonly Geodatabase.IFeatureClass _calibrationPointFC;

        private readonly string _networkIdFieldName;
        private readonly string _routeIdFieldName;
        private readonly string _shapeFieldName;
        private readonly string _measureFieldName;
        private readonly string _fromDateFieldName;
        private readonly string _toDateFieldName;

        /// <summary>
        /// Field indexes found once and used to read feature values; FindField gives -1 for an
        /// absent name, and only the measure index is checked for that.
        /// </summary>
        private readonly int _ixMeasure;
        private readonly int _ixRouteId;
        private readonly int _ixFromDate;
        private readonly int _ixToDate;

        /// <summary>
        /// Types of the two date fields, passed with _dbmsType to FormatDateTime so each date
        /// literal in the where clause suits its column and database; they keep the enum default
        /// when the field is not found.
        /// </summary>
        private readonly IdFieldType _fromDateFieldType;
        private readonly IdFieldType _toDateFieldType;

        /// <summary>
        /// Stays Unknown when the LRS workspace cannot be cast to IWorkspace.
        /// </summary>
        private readonly DBMSType _dbmsType = DBMSType.Unknown;

        /// <summary>
        /// Delimiter around the route id value in where clauses: a single quote for text ids and
        /// empty for numeric ids, so route 42 gives RouteId=42 rather than RouteId='42'.
        /// </summary>
        private readonly string _quote = "'";

        /// <summary>
        /// Default constructor; Creates an instance of the class
        /// </summary>
        /// <param name="lrs">LRS whose calibration point feature class is used</param>
        public CalibrationPointLightRepository(Lrs lrs)
        {
            if (lrs == null)
            {
                throw new ArgumentNullException("lrs");
            }
            _calibrationPointFC = lrs.CalibrationPointFeatureClass;
            if (_calibrationPointFC == null)
            {
                throw new LrsException(Resources.CannotAccessCaliabrationPoint);
            }

            _networkIdFieldName = lrs.FieldNames.CalibrationPoint.NetworkId;
            _routeIdFieldName = lrs.FieldNames.CalibrationPoint.RouteId;
            _fromDateFieldName = lrs.FieldNames.CalibrationPoint.FromDate;
            _toDateFieldName = lrs.FieldNames.CalibrationPoint.ToDate;
            _shapeFieldName = lrs.CalibrationPointFeatureClass.ShapeFieldName;
            _measureFieldName = lrs.FieldNames.CalibrationPoint.Measure;
            _ixMeasure = _calibrationPointFC.Fields.FindField(_measureFieldName);
            // The network id, route id and date fields are only checked for non-empty names, while
            // the measure field must actually exist in the feature class; any failure stops
            // construction.
            if (string.IsNullOrEmpty(_networkIdFieldName) || string.IsNullOrEmpty(_routeIdFieldName) ||
                string.IsNullOrEmpty(_fromDateFieldName) || string.IsNullOrEmpty(_toDateFieldName) ||
                _ixMeasure == -1 || string.IsNullOrEmpty(_shapeFieldName))
            {
                throw new LrsException(Resources.FieldsNotSetupProperly);
            }
            _ixRouteId = _calibrationPointFC.Fields.FindField(_routeIdFieldName);
            if (_ixRouteId > -1)
            {
                // The route id field type decides the quoting; if the field is missing, the
                // default single quote is kept.
                IdFieldType fieldType = _calibrationPointFC.Fields.FieldType(_ixRouteId);
                _quote = fieldType == IdFieldType.Numeric ? "" : "'";
            }

            Geodatabase.IWorkspace workspace = lrs.FeatureWorkspace as Geodatabase.IWorkspace;
            if (workspace != null)
            {
                _dbmsType = workspace.GetDBMSType();
            }
            _ixFromDate = _calibrationPointFC.Fields.FindField(_fromDateFieldName);
            if (_ixFromDate > -1)
            {
                _fromDateFieldType = lrs.CalibrationPointFeatureClass.Fields.FieldType(_ixFromDate);
            }
            _ixToDate = _calibrationPointFC.Fields.FindField(_toDateFieldName);
            if (_ixToDate > -1)
            {
                _toDateFieldType = lrs.CalibrationPointFeatureClass.Fields.FieldType(_ixToDate);
            }
        }

        /// <summary>
        /// Get multiple CalibrationPoint objects as a list
        /// </summary>
        public List<CalibrationPointLight> GetMultipleAsList(int networkId, string routeId, DateTime? temporalViewDate = null, List<int> excludedCalibrationPoints = null, bool routeHasSameFromToDates = false)
        {
            if (_calibrationPointFC == null)
            {
                string message = Resources.CalibrationPointFeatureClassIsNotSetUpProperly;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }

            // Quotes in the route id are escaped before the value is concatenated between the
            // _quote delimiters.
            routeId = routeId.EscapeSingleQuotes();
            // Every COM object passed to ManageLifetime is released when this block ends, even on
            // an exception, so the returned list must hold only copied values.
            using (var comReleaser = new ComReleaser())
            {
                Geodatabase.IQueryFilter queryFilter = new Geodatabase.QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);

                // Only the fields read below are fetched; the route id is not among them because
                // the where clause already fixes it.
                queryFilter.SubFields = _shapeFieldName + "," + _measureFieldName + "," + _fromDateFieldName + "," + _toDateFieldName;
                queryFilter.WhereClause = _networkIdFieldName + "=" + networkId + " and " +
                                          _routeIdFieldName + "=" + _quote + routeId + _quote;

                // A null temporalViewDate makes the date filter use the current time.
                AddDateTimeFilter(queryFilter, temporalViewDate);

                AddCalibrationPointsFilter(queryFilter, excludedCalibrationPoints);

                // The second argument asks for a recycling cursor, which reuses one feature object
                // across NextFeature calls, so every value is copied into a new item before the
                // next call.
                Geodatabase.IFeatureCursor cursor = _calibrationPointFC.Search(queryFilter, true);

                comReleaser.ManageLifetime(cursor);
                if (cursor == null)
                {
                    string message = Resources.SearchMethodForDataObjectReturnedEmptyCursor;
                    Logger.Error(message);
                    throw new LrsException(message);
                }

                List<CalibrationPointLight> items = new List<CalibrationPointLight>();
                Geodatabase.IFeature feature;

                while ((feature = cursor.NextFeature()) != null)
                {
                    try
                    {
                        CalibrationPointLight item = new CalibrationPointLight();

                        Geometry.IPoint shape = feature.Shape as Geometry.IPoint;
                        item.X = shape.X;
                        item.Y = shape.Y;
                        // Z is assigned only when the point carries a real number for it.
                        if (!double.IsNaN(shape.Z))
                        {
                            item.Z = shape.Z;
                        }

                        // A row with a null measure is skipped before its dates are looked at.
                        object valueMeasure = feature.Value[_ixMeasure];
                        if (valueMeasure == null || valueMeasure == DBNull.Value)
                        {
                            //Old calibration point without measure
                            continue;
                        }
                        DateTime? fromDate = feature.Value[_ixFromDate].ToNullableDateTime();
                        DateTime? toDate = feature.Value[_ixToDate].ToNullableDateTime();
                        // If the route's from and to dates are equal, a point is dropped when its
                        // from date equals the view date and it is still open. With view date V,
                        // from = V and no to date, the point is dropped; with a from date before
                        // V, it is kept. In the other mode, only points with equal, non-null from
                        // and to dates are dropped.
                        if (routeHasSameFromToDates)
                        {
                            if (temporalViewDate != null && fromDate != null && fromDate == temporalViewDate &&
                                (toDate == null || toDate > temporalViewDate))
                                continue;
                        }
                        else
                        {
                            // if fromDate has a value and it is different that toDate, it means calbration point is historical
                            // if fromDate has a value and it is equal toDate, it means there is an error
                            if (fromDate != null && toDate != null && fromDate == toDate)
                                continue;
                        }

                        // A measure whose text does not parse as a double leaves the point out
                        // without any log entry.
                        if (double.TryParse(valueMeasure.ToString(), out item.M))
                        {
                            items.Add(item);
                        }
                    }
                    catch (Exception exc)
                    {
                        string message = @"Cannot create a CalibrationPointLight object from IFeature. " + exc.Message;
                        Logger.ErrorException(message, exc);
                    }
                }

                return items;
            }
        }

        /// <summary>
        /// Get all CalibrationPoint objects as a dictionary, with dictionary key the Route Id and list of points 
        /// for each Route Id key
        /// </summary>
        public Dictionary<string, List<CalibrationPointLight>> GetAllAsDictionaryList(int networkId, DateTime? temporalViewDate = null, List<int> excludedCalibrationPoints = null, string optionalWhereClause = null)
        {
            if (_calibrationPointFC == null)
            {
                string message = Resources.CalibrationPointFeatureClassIsNotSetUpProperly;
                Logger.Error(message);
                throw new LrsConfigurationException(message);
            }
            using (var comReleaser = new ComReleaser())
            {
                Geodatabase.IQueryFilter queryFilter = new Geodatabase.QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);

                // The route id is fetched because it becomes the dictionary key; the date fields
                // are not fetched, since dates are only filtered in the where clause.
                queryFilter.SubFields = _shapeFieldName + "," + _measureFieldName+ "," + _routeIdFieldName;

                // optionalWhereClause is added verbatim inside parentheses, so it must be valid
                // SQL for this workspace and use its field names.
                queryFilter.WhereClause = "(" + _networkIdFieldName + "=" + networkId + ")";
                if (!string.IsNullOrEmpty(optionalWhereClause))
                {
                    queryFilter.WhereClause += " and (" + optionalWhereClause + ")";
                }

                AddDateTimeFilter(queryFilter, temporalViewDate);

                AddCalibrationPointsFilter(queryFilter, excludedCalibrationPoints);

                Geodatabase.IFeatureCursor cursor = _calibrationPointFC.Search(queryFilter, true);

                comReleaser.ManageLifetime(cursor);
                if (cursor == null)
                {
                    string message = Resources.SearchMethodForDataObjectReturnedEmptyCursor;
                    Logger.Error(message);
                    throw new LrsException(message);
                }

                Dictionary<string, List<CalibrationPointLight>> items = new Dictionary<string, List<CalibrationPointLight>>();
                Geodatabase.IFeature feature;

                while ((feature = cursor.NextFeature()) != null)
                {
                    try
                    {
                        CalibrationPointLight item = new CalibrationPointLight();

                        Geometry.IPoint shape = feature.Shape as Geometry.IPoint;
                        // Null or empty points are skipped here instead of failing in the catch
                        // block.
                        if (shape.IsNullOrEmpty())
                        {
                            continue;
                        }
                        item.X = shape.X;
                        item.Y = shape.Y;
                        if (!double.IsNaN(shape.Z))
                        {
                            item.Z = shape.Z;
                        }
                        if (double.IsNaN(item.X) || double.IsNaN(item.X))
                        {
                            continue;
                        }

                        // A point is added only if it has a shape, a non-null measure that parses
                        // to a non-NaN double, and a non-empty route id; failing any of these
                        // skips it without a log entry.
                        object valueMeasure = feature.Value[_ixMeasure];
                        if (valueMeasure == null || valueMeasure == DBNull.Value)
                        {
                            //Old calibration point without measure
                            continue;
                        }

                        if (!double.TryParse(valueMeasure.ToString(), out item.M))
                        {
                            continue;
                        }
                        
                        if (double.IsNaN(item.M))
                        {
                            continue;
                        }
                        string key = feature.Value[_ixRouteId].ToNullableString();

                        if (string.IsNullOrEmpty(key))
                        {
                            continue;
                        }
                        // Points are grouped by route id in cursor order and are not sorted by
                        // measure. Two points on route A give items["A"] with two entries.
                        if (!items.ContainsKey(key))
                        {
                            items[key] = new List<CalibrationPointLight>() {item};
                        }
                        else
                        {
                            items[key].Add(item);
                        }
                    }
                    catch (Exception exc)
                    {
                        string message = @"Cannot create a CalibrationPointLight object from IFeature. " +
                                             exc.Message;
                        Logger.ErrorException(message, exc);

                    }
                }

                return items;
            }
        }

        /// <summary>
        /// Adds date/time filter to attribute query filter
        /// </summary>
        /// <param name="queryFilter">Query filter</param>
        private void AddDateTimeFilter(Geodatabase.IQueryFilter queryFilter,
            DateTime? temporalViewDate = null)
        {
            if (queryFilter != null)
            {
                string fromDateText, toDateText, dateTimeFilter;
                // Without a view date, the current time, rounded by the Round extension, is used,
                // so the results can differ between calls.
                DateTime taskCalculationDateTime = temporalViewDate ?? DateTime.Now.Round();
                // The same instant is formatted separately for each date field because the two
                // fields can have different types.
                fromDateText = taskCalculationDateTime.FormatDateTime(_fromDateFieldType, _dbmsType);
                toDateText = taskCalculationDateTime.FormatDateTime(_toDateFieldType, _dbmsType);
                // A point is active at time T when its from date is null or not after T, and its
                // to date is null or after T. The to date is exclusive: a point whose to date is
                // exactly T is left out.
                dateTimeFilter = " (" + _fromDateFieldName + " is null or ";
                dateTimeFilter += _fromDateFieldName + "<=" + fromDateText + ") and (";
                dateTimeFilter += _toDateFieldName + " is null or ";
                dateTimeFilter += _toDateFieldName + ">" + toDateText + ")";

                // The existing clause is put in parentheses so that any "or" terms in it cannot
                // bind to the date terms.
                if (string.IsNullOrWhiteSpace(queryFilter.WhereClause))
                {
                    queryFilter.WhereClause = dateTimeFilter;
                }
                else
                {
                    queryFilter.WhereClause = "(" + queryFilter.WhereClause + ") and " + dateTimeFilter;
                }
            }
        }

        /// <summary>
        /// Adds calibration points filter to attribute query filter
        /// </summary>
        /// <param name="queryFilter">Query filter</param>
        /// <param name="excludedCalibrationPoints">List of calibration point oids to be excluded from results</param>
        private void AddCalibrationPointsFilter(Geodatabase.IQueryFilter queryFilter,
            List<int> excludedCalibrationPoints)
        {
            // A null or empty exclusion list leaves the clause unchanged, so an empty "not in ()"
            // is never written.
            if (queryFilter == null || excludedCalibrationPoints == null ||
                excludedCalibrationPoints.Count == 0)
            {
                return;
            }

            // "ObjectId" is used only when the feature class reports no OID field name.
            string oidFieldName = "ObjectId";
            if (_calibrationPointFC != null &&
                !string.IsNullOrEmpty(_calibrationPointFC.OIDFieldName))
            {
                oidFieldName = _calibrationPointFC.OIDFieldName;
            }
            StringBuilder sbCalibrationPointFilter =
                new StringBuilder(oidFieldName + " not in (");
            foreach (int oid in excludedCalibrationPoints)
            {
                sbCalibrationPointFilter.Append(oid.ToString()).Append(",");
            }
            // Every id is followed by a comma, so the last comma is overwritten with the closing
            // parenthesis: ids 3 and 7 give "ObjectId not in (3,7)".
            sbCalibrationPointFilter[sbCalibrationPointFilter.Length - 1] = ')';

            if (string.IsNullOrEmpty(queryFilter.WhereClause))
            {
                queryFilter.WhereClause = sbCalibrationPointFilter.ToString();
            }
            else
            {
                queryFilter.WhereClause = "(" + queryFilter.WhereClause +
                                          ") and " + sbCalibrationPointFilter;
            }
        }
    }
}
