/*
 * Reads and writes calibration point features of a linear referencing system's feature class and
 * turns each row into a CalibrationPoint object. Field names come from the Lrs configuration in
 * the constructor. Their indices are looked up once, on the first route query or when the base
 * class asks. The base class takes the column list from GetSubFields and SetSubFields, which also
 * decide whether geometry is copied. It calls AddDateTimeFilter to keep only rows valid at the
 * temporal view date. SelectAllByRouteIdAsList builds a network-and-route where clause on a copy
 * of the caller's filter, then runs the shared select through the IGdbDataObject interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    internal class CalibrationPointData : BaseGdbDataObject<CalibrationPoint>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _shapeFieldName;
        /// <summary>
        /// Set only after FindFieldsIndices returns. If it throws because the object id field is
        /// missing, the flag stays false and the lookup runs again on the next call.
        /// </summary>
        private bool _isFieldsIndicesFound;
        private readonly Lrs _lrs;
        private readonly FieldInfo _fieldObjectId = new FieldInfo();
        private readonly FieldInfo _fieldNetworkId = new FieldInfo();
        private readonly FieldInfo _fieldRouteId = new FieldInfo();
        private readonly FieldInfo _fieldMeasure = new FieldInfo();
        private readonly FieldInfo _fieldFromDate = new FieldInfo();
        private readonly FieldInfo _fieldToDate = new FieldInfo();
        /// <summary>
        /// Starts true, so rows are copied with geometry until SetSubFields narrows the requested
        /// columns.
        /// </summary>
        private bool _isShapeRequested = true;

        /// <summary>
        /// Only copies field names here; each FieldInfo index is filled later by FindFieldsIndices
        /// against the feature class fields.
        /// </summary>
        public CalibrationPointData(Lrs lrs)
        {
            _lrs = lrs;
            if (_lrs == null) throw new ArgumentNullException("lrs");

            _shapeFieldName = _lrs.CalibrationPointFeatureClass.ShapeFieldName;
            _fieldObjectId.Name = _lrs.FieldNames.CalibrationPoint.ObjectId;
            _fieldNetworkId.Name = _lrs.FieldNames.CalibrationPoint.NetworkId;
            _fieldRouteId.Name = _lrs.FieldNames.CalibrationPoint.RouteId;
            _fieldMeasure.Name = _lrs.FieldNames.CalibrationPoint.Measure;
            _fieldFromDate.Name = _lrs.FieldNames.CalibrationPoint.FromDate;
            _fieldToDate.Name = _lrs.FieldNames.CalibrationPoint.ToDate;
        }

        private CalibrationPointData()
        {
        }

        /// <summary>
        /// Returns the points of one route in one network. Both the network and route fields must
        /// exist, or a configuration exception is thrown; other missing fields only produced a
        /// warning earlier.
        /// </summary>
        internal List<CalibrationPoint> SelectAllByRouteIdAsList(int networkId, string routeId, IQueryFilter queryOrSpatialFilter, bool applyTemporalViewDate, Action callback, int minimumProcessingTime)
        {
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");
            if (_lrs == null) throw new LrsConfigurationException(Resources.LrsIsNotSet);

            var featureClass = _lrs.CalibrationPointFeatureClass;
            if (featureClass == null)
                throw new LrsConfigurationException(string.Format(Resources.LrsIsNotSetUpProperly_CannotAccessFeatureClass, "CalibrationPoint"));

            if (!_isFieldsIndicesFound)
            {
                FindFieldsIndices(featureClass.Fields);
                _isFieldsIndicesFound = true;
            }

            #region Check Mandatory Attributes

            if (_fieldNetworkId.Index == -1)
            {
                var s = string.Format(Resources.FeatureClassIsNotSetUpProperly, _lrs.CalibrationPointFCName) + Environment.NewLine;
                s += string.Format(Resources.CannotFindField, _fieldNetworkId.Name);
                Logger.Error(s);
                throw new LrsConfigurationException(s);
            }

            if (_fieldRouteId.Index == -1)
            {
                var s = string.Format(Resources.FeatureClassIsNotSetUpProperly, _lrs.CalibrationPointFCName) + Environment.NewLine;
                s += string.Format(Resources.CannotFindField, _fieldRouteId.Name);
                Logger.Error(s);
                throw new LrsConfigurationException(s);
            }
            #endregion

            #region create query parameters

            // A non-numeric route id field needs the value as a quoted string literal. For network
            // 3 and route R7 on a text field, the clause gains (<network field>=3 and <route
            // field>='R7').
            var owQuote = featureClass.Fields.FieldType(_fieldRouteId.Index) != IdFieldType.Numeric ? "'" : "";
            
            var queryCopy = queryOrSpatialFilter.GetCloneOrDefault();
            
            // The caller's clause is wrapped in parentheses so an OR inside it cannot bind to the
            // appended route condition.
            if (!string.IsNullOrWhiteSpace(queryCopy.WhereClause))
            {
                queryCopy.WhereClause = "(" + queryCopy.WhereClause + ") and ";
            }

            // Single quotes in the route id are escaped so the value cannot end the quoted literal
            // early.
            routeId = routeId.EscapeSingleQuotes();

            queryCopy.WhereClause += "(" + _fieldNetworkId.Name + "=" + networkId + " and " + _fieldRouteId.Name + "=" + owQuote + routeId + owQuote + ")";

            #endregion

            var results = ((IGdbDataObject<CalibrationPoint>)this).SelectAllAsList(queryCopy, applyTemporalViewDate, callback, minimumProcessingTime);
            // The copy is released once the results are materialised into the list.
            queryCopy.FinalReleaseComObject();
            return results;
        }

        protected override CalibrationPoint CreateObjectFromRow(IRow row)
        {
            if (row == null) throw new ArgumentNullException("row");

            var dataObject = new CalibrationPoint { ObjectId = row.OID };
            // When geometry was left out of the requested columns, Shape is left unset rather than
            // read.
            if (_isShapeRequested)
            {
                try
                {
                    var feature = row as IFeature;
                    if (feature != null)
                    {
                        dataObject.Shape = feature.ShapeCopy;
                    }
                }
                catch (COMException)
                {
                }
            }

            // Each value goes through a nullable conversion, so a database null becomes a null
            // property rather than an exception.
            dataObject.NetworkId = row.GetValue(_fieldNetworkId).ToNullableInt();
            dataObject.RouteId = row.GetValue(_fieldRouteId).ToNullableString();
            dataObject.LRMMeasure = row.GetValue(_fieldMeasure).ToNullableDouble();
            dataObject.FromDate = row.GetValue(_fieldFromDate).ToNullableDateTime();
            dataObject.ToDate = row.GetValue(_fieldToDate).ToNullableDateTime();

            return dataObject;
        }

        protected override void UpdateRow(IRow row, CalibrationPoint calibrationPoint)
        {
            if (row == null) throw new ArgumentNullException("row");

            var feature = row as IFeature;
            if (feature != null)
            {
                feature.Shape = calibrationPoint.Shape;
            }
            feature.SetValue(_fieldNetworkId, calibrationPoint.NetworkId);
            feature.SetValue(_fieldRouteId, calibrationPoint.RouteId);
            feature.SetValue(_fieldMeasure, calibrationPoint.LRMMeasure);
            feature.SetValue(_fieldFromDate, calibrationPoint.FromDate);
            feature.SetValue(_fieldToDate, calibrationPoint.ToDate);
        }

        /// <summary>
        /// Only the object id field is mandatory here and throws if absent. The other fields only
        /// log a warning, so reading can go on with whichever fields exist.
        /// </summary>
        protected override void FindFieldsIndices(IFields fields)
        {
            _fieldObjectId.SetFieldInfo(fields);
            if (_fieldObjectId.Index == -1)
            {
                var s = string.Format(Resources.FeatureClassIsNotSetUpProperly, _lrs.CalibrationPointFCName) + Environment.NewLine;
                s += string.Format(Resources.CannotFindField, _fieldObjectId.Name);
                Logger.Error(s);
                throw new LrsException(s);
            }

            _fieldNetworkId.SetFieldInfo(fields);
            _fieldRouteId.SetFieldInfo(fields);
            _fieldMeasure.SetFieldInfo(fields);
            _fieldFromDate.SetFieldInfo(fields);
            _fieldToDate.SetFieldInfo(fields);

            var missingFields = FieldInfo.GetMissingFields(new[] { _fieldNetworkId, _fieldRouteId, _fieldMeasure, _fieldFromDate, _fieldToDate});
            if (!string.IsNullOrEmpty(missingFields))
            {
                var s = string.Format(Resources.FeatureClassIsNotSetUpProperly, _lrs.CalibrationPointFCName) + Environment.NewLine;
                s += string.Format(Resources.CannotFindFields, missingFields);
                Logger.Warn(s);
            }
        }

        /// <summary>
        /// Builds the column list from the fields that were found, with the shape field appended
        /// after a comma when it is configured, e.g. "OBJECTID,NETWORKID,SHAPE" style output.
        /// </summary>
        protected override string GetSubFields()
        {
            var subFields = FieldInfo.GetPresentFields(new[] { _fieldObjectId, _fieldNetworkId, _fieldRouteId, _fieldMeasure, _fieldFromDate, _fieldToDate });
            if (!string.IsNullOrWhiteSpace(_shapeFieldName))
            {
                if (!string.IsNullOrEmpty(subFields)) subFields += ",";
                subFields += _shapeFieldName;
            }
            return subFields;
        }

        protected override void SetSubFields(string subFields)
        {
            // An empty list or "*" means all columns, which includes the shape.
            if (string.IsNullOrWhiteSpace(subFields) || subFields.Trim() == "*")
            {
                _isShapeRequested = true;
                return;
            }
            // Otherwise geometry is copied only if one comma-separated entry matches the shape
            // field name, ignoring case and surrounding spaces.
            if (subFields.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Any(fieldName => _shapeFieldName.IsEqual(fieldName.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                _isShapeRequested = true;
                return;
            }
            _isShapeRequested = false;
        }

        protected override void AddDateTimeFilter(IQueryFilter queryFilter)
        {
            // Without both date fields there is nothing to filter on, so every row passes
            // regardless of date.
            if (queryFilter == null || _fieldFromDate.Index < 0 || _fieldToDate.Index < 0) return;

            // With no temporal view date set, the current time, rounded, is used as the view date.
            var dt = TemporalViewDate.HasValue ? TemporalViewDate.Value : DateTime.Now.Round();

            IWorkspace formattingWorkspace = _lrs.FeatureWorkspace as IWorkspace;

            IFields fields = _lrs.CalibrationPointFeatureClass.Fields;

            // Each literal is formatted for the workspace and the specific field, since the two
            // date fields are formatted separately.
            var viewFromDt = dt.FormatDateTime(formattingWorkspace, fields, _fieldFromDate.Index);
            var viewToDt = dt.FormatDateTime(formattingWorkspace, fields, _fieldToDate.Index);

            // Keeps rows whose interval contains the view date: from is open or on/before it, to
            // is open or strictly after it. A point ending exactly at the view date is excluded.
            var filter = "(" + _fieldFromDate.Name + " is null or " + _fieldFromDate.Name + "<=" + viewFromDt + ")" + " and (" + _fieldToDate.Name + " is null or " + _fieldToDate.Name + ">" + viewToDt + ")";

            if (string.IsNullOrEmpty(queryFilter.WhereClause))
            {
                queryFilter.WhereClause = filter;
            }
            else
            {
                queryFilter.WhereClause = "(" + queryFilter.WhereClause + ") and " + filter;
            }
        }
    }
}
