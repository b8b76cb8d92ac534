/*
 * Maps features of one LRS network's intersection feature class to IntersectionPoint objects and
 * back. The constructor looks up the network and the intersection class by id, opens the feature
 * class through the lazy FeatureClass property and takes column names from the class
 * configuration. FindFieldsIndices then resolves those names and requires only the object id.
 * GetSubFields and AddDateTimeFilter use only the columns that resolved. Reads copy the shape and
 * attributes; writes set the shape and every attribute column.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ExtensionMethods = ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    #region Local-Use Classes

    /// <summary>
    /// IntersectionPoint data object model
    /// </summary>
    internal class IntersectionPointData : BaseGdbDataObject<IntersectionPoint>
    {
        #region fields

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set only when the feature class opens; otherwise it stays null, which keeps the shape
        /// out of the sub-fields list.
        /// </summary>
        private readonly string _shapeFieldName;
        /// <summary>
        /// Assigned nowhere else in this class, so CreateObjectFromRow always tries to read the
        /// shape.
        /// </summary>
        private bool _isShapeRequested = true;

        private readonly FieldInfo _fieldObjectId = new FieldInfo();
        private readonly FieldInfo _fieldFromDate = new FieldInfo();
        private readonly FieldInfo _fieldToDate = new FieldInfo();
        private readonly FieldInfo _fieldRouteId = new FieldInfo();
        private readonly FieldInfo _fieldFeatureId = new FieldInfo();
        private readonly FieldInfo _fieldIntersectionName = new FieldInfo();
        private readonly FieldInfo _fieldFeatureClassName = new FieldInfo();
        private readonly FieldInfo _fieldIntersectionId = new FieldInfo();
        private readonly FieldInfo _fieldMeasure = new FieldInfo();

        private readonly Lrs _lrs;
        private readonly string _featureClassName;

        /// <summary>
        /// Cached by the FeatureClass property and stays null until an open succeeds.
        /// </summary>
        private IFeatureClass _featureClass;

        #endregion

        #region constructors

        /// <summary>
        /// Checks run in order: null lrs, negative network id, unknown network (an LrsException
        /// naming the id), then unknown intersection class id. Each failure names the argument or
        /// id involved.
        /// </summary>
        internal IntersectionPointData(Lrs lrs, int networkId, Guid intersectionClassId)
        {
            if (lrs == null) throw new ArgumentNullException("lrs");
            _lrs = lrs;
            if (networkId < 0)
                throw new System.ArgumentOutOfRangeException("networkId");
            var network = _lrs.Networks.Find(obj => obj.NetworkId == networkId);
            if (network == null)
            {
                throw new LrsException(string.Format(Resources.CannotFindALRSNetworkWithId, networkId));
            }
            var intPointClassIdx = network.IntersectionClasses.FindIndex(intersection => intersection.IntersectionClassId == intersectionClassId);
            if (intPointClassIdx < 0)
                throw new System.ArgumentOutOfRangeException("intersectionClassId");
            var intPointClass = network.IntersectionClasses[intPointClassIdx];
            _featureClassName = intPointClass.FeatureClassName;
            // Reading the property opens and caches the feature class, and the same object then
            // serves as the table the base class queries.
            IFeatureClass featureClass = FeatureClass;
            DataObjectTable = featureClass as ITable;
            if (featureClass != null)
            {
                _shapeFieldName = featureClass.ShapeFieldName;
            }
            // Column names come from the intersection class configuration; only the object id name
            // is taken from the table itself.
            _fieldObjectId.Name = DataObjectTable.OIDFieldName;
            _fieldFromDate.Name = intPointClass.FromDateFieldName;
            _fieldToDate.Name = intPointClass.ToDateFieldName;
            _fieldRouteId.Name = intPointClass.RouteIdFieldName;
            _fieldFeatureClassName.Name = intPointClass.IntersectingFeatureClassNameFieldName;
            _fieldFeatureId.Name = intPointClass.FeatureIdFieldName;
            _fieldIntersectionName.Name = intPointClass.IntersectionNameFieldName;
            _fieldIntersectionId.Name = intPointClass.IntersectionIdFieldName;
            _fieldMeasure.Name = intPointClass.MeasureFieldName;
        }

        private IntersectionPointData()
        {
        }

        #endregion

        #region public properties
        /// <summary>
        /// Opens the class on first read, using the LRS's user schema prefix. A failure is logged
        /// and null is returned. Because nothing is cached in that case, the next read tries to
        /// open the class again.
        /// </summary>
        public IFeatureClass FeatureClass
        {
            get
            {
                if (_featureClass == null && _lrs != null)
                {
                    try
                    {
                        _featureClass = _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + _featureClassName.GetLocalTableName(true));
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorException(ex.Message, ex);
                    }
                }
                return _featureClass;
            }
        }
        #endregion
        #region overridden baseGrodObject virtual funcitns

        protected override IntersectionPoint CreateObjectFromRow(IRow row)
        {
            if (row == null) throw new ArgumentNullException("row");
            var result = new IntersectionPoint();
            // Rows without an object id keep the default ObjectId.
            if (row.HasOID)
            {
                result.ObjectId = row.OID;
            }
            if (_isShapeRequested)
            {
                // ShapeCopy hands back a separate geometry, so later changes to the result do not
                // touch the row. A COMException while reading it leaves Shape unset instead of
                // failing the whole row.
                try
                {
                    var feature = row as IFeature;
                    result.Shape = feature.ShapeCopy;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }
            }
            result.RouteId = row.GetValue(_fieldRouteId).ToNullableString();
            result.FromDate = row.GetValue(_fieldFromDate).ToNullableDateTime();
            result.ToDate = row.GetValue(_fieldToDate).ToNullableDateTime();
            result.IntersectionId = row.GetValue(_fieldIntersectionId).ToNullableString();
            result.IntersectionName = row.GetValue(_fieldIntersectionName).ToNullableString();
            result.FeatureId = row.GetValue(_fieldFeatureId).ToNullableString();
            result.FeatureClassName = row.GetValue(_fieldFeatureClassName).ToNullableString();
            result.Measure = row.GetValue(_fieldMeasure).ToNullableDouble();
            return result;
        }

        /// <summary>
        /// The row is used as an IFeature, and the shape is written before the attribute columns.
        /// </summary>
        protected override void UpdateRow(IRow row, IntersectionPoint intersectionPoint)
        {
            if (row == null) throw new ArgumentNullException("row");
            var feature = row as IFeature;
            feature.Shape = intersectionPoint.Shape;
            row.SetValue(_fieldRouteId, intersectionPoint.RouteId);
            row.SetValue(_fieldFromDate, intersectionPoint.FromDate);
            row.SetValue(_fieldToDate, intersectionPoint.ToDate);
            row.SetValue(_fieldIntersectionId, intersectionPoint.IntersectionId);
            row.SetValue(_fieldIntersectionName, intersectionPoint.IntersectionName);
            row.SetValue(_fieldFeatureId, intersectionPoint.FeatureId);
            row.SetValue(_fieldFeatureClassName, intersectionPoint.FeatureClassName);
            row.SetValue(_fieldMeasure, intersectionPoint.Measure);
        }

        /// <summary>
        /// A missing object id column throws. The other columns only produce a warning naming the
        /// absent ones, and their Index stays -1, so GetSubFields and AddDateTimeFilter skip them.
        /// </summary>
        protected override void FindFieldsIndices(IFields fields)
        {
            _fieldObjectId.SetFieldInfo(fields);
            if (_fieldObjectId.Index == -1)
            {
                string errorString = string.Format(Resources.FeatureClassIsNotSetUpProperly, _featureClassName) + Environment.NewLine;
                errorString += string.Format(Resources.CannotFindField, _fieldObjectId.Name);
                _logger.Error(errorString);
                throw new LrsException(errorString);

            }
            _fieldRouteId.SetFieldInfo(fields);
            _fieldFromDate.SetFieldInfo(fields);
            _fieldToDate.SetFieldInfo(fields);
            _fieldIntersectionId.SetFieldInfo(fields);
            _fieldIntersectionName.SetFieldInfo(fields);
            _fieldFeatureId.SetFieldInfo(fields);
            _fieldFeatureClassName.SetFieldInfo(fields);
            _fieldMeasure.SetFieldInfo(fields);
            string missingFields = FieldInfo.GetMissingFields(_fieldRouteId, _fieldFromDate, _fieldToDate, _fieldIntersectionId, _fieldIntersectionName, _fieldFeatureId,
                                                           _fieldFeatureClassName, _fieldMeasure);
            if (!string.IsNullOrEmpty(missingFields))
            {
                string errorString = string.Format(Resources.FeatureClassIsNotSetUpProperly, _featureClassName) + Environment.NewLine;
                errorString += string.Format(Resources.CannotFindFields, missingFields);
                _logger.Warn(errorString);
            }
        }

        /// <summary>
        /// Builds the query column list from resolved columns only, then adds the shape field if
        /// one is known. With only the object id and RouteId resolved and a shape field named
        /// Shape, the result is, e.g., "OBJECTID,RouteId,Shape".
        /// </summary>
        protected override string GetSubFields()
        {
            string result = FieldInfo.GetPresentFields(_fieldObjectId, _fieldRouteId, _fieldFromDate, _fieldToDate, _fieldIntersectionId, _fieldIntersectionName,
                                                _fieldFeatureId,
                                                _fieldFeatureClassName, _fieldMeasure);
            if (!string.IsNullOrWhiteSpace(_shapeFieldName))
            {
                // Prevents a leading comma when no attribute column resolved.
                if (!string.IsNullOrEmpty(result))
                {
                    result += ",";
                }
                result += _shapeFieldName;
            }
            return result;
        }

        /// <summary>
        /// Adds a time-slice condition only when both date columns resolved; otherwise the filter
        /// is left as it is.
        /// </summary>
        protected override void AddDateTimeFilter(IQueryFilter queryFilter)
        {
            if (queryFilter != null && _fieldFromDate.Index > -1 && _fieldToDate.Index > -1)
            {
                // Uses the temporal view date if one is set, else the current time passed through
                // Round.
                DateTime dateTime = TemporalViewDate ?? DateTime.Now.Round();
                IFields fields = FeatureClass.Fields;
                // Each literal is formatted for its own column and for the workspace, so the SQL
                // date syntax matches the data source.
                string fromDateLiteral = dateTime.FormatDateTime(_lrs.FeatureWorkspace as IWorkspace, fields, _fieldFromDate.Index);
                string toDateLiteral = dateTime.FormatDateTime(_lrs.FeatureWorkspace as IWorkspace, fields, _fieldToDate.Index);
                // Keeps features valid at the date: FromDate empty or not after it, and ToDate
                // empty or after it. A feature whose ToDate equals the date is excluded, so the
                // valid range is half-open.
                string subClause = "(" + _fieldFromDate.Name + " is null or ";
                subClause += _fieldFromDate.Name + "<=" + fromDateLiteral + ") and (";
                subClause += _fieldToDate.Name + " is null or ";
                subClause += _fieldToDate.Name + ">" + toDateLiteral + ")";
                // The existing clause is wrapped in parentheses so that an OR inside it cannot
                // bind with the added AND.
                if (string.IsNullOrEmpty(queryFilter.WhereClause))
                    queryFilter.WhereClause = subClause;
                else
                    queryFilter.WhereClause = "(" + queryFilter.WhereClause + ") and " + subClause;
            }
        }

        #endregion
    }

    #endregion


}
