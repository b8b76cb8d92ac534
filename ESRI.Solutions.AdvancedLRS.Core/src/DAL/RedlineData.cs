using System;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using Geometry = ESRI.ArcGIS.Geometry;
using Carto = ESRI.ArcGIS.Carto;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;



namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// Represents Redline m DataObject
    /// </summary>
    internal class RedlineData : BaseGdbDataObject<Redline>
    {
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// shape field name
        /// </summary>
        private readonly string _shapeFieldName;

        /// <summary>
        /// Feature class or table name
        /// </summary>
        private readonly string _redlineFCName;

        /// <summary>
        /// Has information about a table or a feature class field and its index.
        /// </summary>
        private readonly FieldInfo _fieldObjectId = new FieldInfo();

        /// <summary>
        /// Has information about a table or a feature class field and its index.
        /// </summary>
        private readonly FieldInfo _fieldFromMeasure = new FieldInfo();

        /// <summary>
        /// Has information about a table or a feature class field and its index.
        /// </summary>
        private readonly FieldInfo _fieldToMeasure = new FieldInfo();

        /// <summary>
        /// Has information about a table or a feature class field and its index.
        /// </summary>
        private readonly FieldInfo _fieldRouteId = new FieldInfo();

        /// <summary>
        /// Has information about a table or a feature class field and its index.
        /// </summary>
        private readonly FieldInfo _fieldRouteName = new FieldInfo();

        /// <summary>
        /// Has information about a table or a feature class field and its index.
        /// </summary>
        private readonly FieldInfo _fieldEffectiveDate = new FieldInfo();

        /// <summary>
        /// Has information about a table or a feature class field and its index.
        /// </summary>
        private readonly FieldInfo _fieldActivityType = new FieldInfo();

        /// <summary>
        /// Has information about a table or a feature class field and its index.
        /// </summary>
        private readonly FieldInfo _fieldNetworkId = new FieldInfo();

        /// <summary>
        /// True if the shape is requested on GetData or GetObjecs
        /// </summary>
        private bool _isShapeRequested = true;

        /// <summary>
        /// Private default constructor
        /// </summary>
        private RedlineData()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lrs"></param>
        /// <param name="alternateTable">Alternate Redline table in case there is clone</param>
        internal RedlineData(Lrs lrs, ITable alternateTable = null)
        {
            if (lrs == null)
            {
                throw new ArgumentNullException("lrs");
            }
            // An alternate table takes precedence over the LRS redline feature class.
            DataObjectTable = alternateTable ?? lrs.RedlineFeatureClass as ITable;
            _redlineFCName = lrs.RedlineFCName;

            ESRI.Solutions.AdvancedLRS.Core.FieldNames.RedlineFieldNames fieldNames = lrs.FieldNames.Redline;

            // The shape field name is null when the table is not a feature class; GetSubFields
            // then leaves the shape out.
            _shapeFieldName =
                (DataObjectTable as IFeatureClass).IfNotNull(fc => fc.ShapeFieldName);

            _fieldObjectId.Name = fieldNames.ObjectId;
            _fieldFromMeasure.Name = fieldNames.FromMeasure;
            _fieldToMeasure.Name = fieldNames.ToMeasure;
            _fieldRouteId.Name = fieldNames.RouteId;
            _fieldRouteName.Name = fieldNames.RouteName;
            _fieldEffectiveDate.Name = fieldNames.EffectiveDate;
            _fieldActivityType.Name = fieldNames.ActivityType;
            _fieldNetworkId.Name = fieldNames.NetworkId;
            // When no network id field is configured, the first field that uses the LRS network
            // domain is taken as the network id field.
            if (string.IsNullOrEmpty(_fieldNetworkId.Name))
            {
                IFields fields = DataObjectTable.Fields;
                for (int i = 0, count = fields.FieldCount; i < count; i++)
                {
                    IField field = fields.Field[i];

                    IDomain fieldDomain = field.Domain;
                    if (fieldDomain != null && fieldDomain.Name == "dLRSNetworks")
                    {
                        _fieldNetworkId.Name = field.Name;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Update the values of an IRow.
        /// </summary>
        /// <param name="row">IRow instance to be updates</param>
        /// <param name="redline">Data object that contains the Redline values to update</param>
        protected override void UpdateRow(IRow row, Redline redline)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            IFeature feature = row as IFeature;
            if (feature != null)
            {
                feature.Shape = redline.Shape;
            }

            row.SetValue(_fieldFromMeasure, redline.FromMeasure);
            row.SetValue(_fieldToMeasure, redline.ToMeasure);
            row.SetValue(_fieldRouteId, redline.RouteId);
            row.SetValue(_fieldRouteName, redline.RouteName);

            row.SetValue(_fieldEffectiveDate, redline.EffectiveDate);
            row.SetValue(_fieldActivityType, redline.ActivityType);
            row.SetValue(_fieldNetworkId, redline.NetworkId);
        }

        /// <summary>
        /// Create a Redline object from an IRow instance.
        /// </summary>
        /// <param name="row">IRow instance from this Redline object will be created</param>
        /// <returns>Redline object</returns>
        protected override Redline CreateObjectFromRow(IRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            Redline redline = new Redline();
            redline.ObjectId = row.GetValue(_fieldObjectId).ToInt();
            // Only reads the shape when the last search requested it; otherwise Shape stays unset.
            if (_isShapeRequested)
            {
                try
                {
                    IFeature feature = row as IFeature;
                    // ShapeCopy gives the Redline its own geometry rather than the row's shared
                    // instance.
                    redline.Shape = feature.ShapeCopy;
                }
                catch(COMException)
                {
                }
            }
            redline.FromMeasure = row.GetValue(_fieldFromMeasure).ToNullableDouble();
            redline.ToMeasure = row.GetValue(_fieldToMeasure).ToNullableDouble();
            redline.RouteId = row.GetValue(_fieldRouteId).ToNullableString();
            redline.RouteName = row.GetValue(_fieldRouteName).ToNullableString();
            redline.EffectiveDate = row.GetValue(_fieldEffectiveDate).ToNullableDateTime();
            redline.ActivityType = row.GetValue(_fieldActivityType).ToNullableInt();
            redline.NetworkId = row.GetValue(_fieldNetworkId).ToNullableInt();

            return redline;
        }

        /// <summary>
        /// Find field indices.
        /// </summary>
        /// <param name="fields">Fields where the indices will be found</param>
        protected override void FindFieldsIndices(IFields fields)
        {
            _fieldObjectId.SetFieldInfo(fields);
            // Object id is the only required field; every other field is optional and is only
            // reported.
            if (_fieldObjectId.Index == -1)
            {
                string message = string.Format(Resources.FeatureClassIsNotSetUpProperly, _redlineFCName) + Environment.NewLine;
                message += string.Format(Resources.CannotFindField, _fieldObjectId.Name);
                _logger.Error(message);
                throw new LrsException(message);
            }

            _fieldFromMeasure.SetFieldInfo(fields);
            _fieldToMeasure.SetFieldInfo(fields);
            _fieldRouteId.SetFieldInfo(fields);
            _fieldRouteName.SetFieldInfo(fields);
            _fieldEffectiveDate.SetFieldInfo(fields);
            _fieldActivityType.SetFieldInfo(fields);
            _fieldNetworkId.SetFieldInfo(fields);

            // The network id is left out of the missing-field warning, since it may have been
            // found by domain or not exist at all.
            string missingFields = FieldInfo.GetMissingFields(_fieldFromMeasure, _fieldToMeasure,
                _fieldRouteId, _fieldRouteName, _fieldEffectiveDate, _fieldActivityType);
            if (!string.IsNullOrEmpty(missingFields))
            {
                string message = string.Format(Resources.FeatureClassIsNotSetUpProperly, _redlineFCName) + Environment.NewLine;
                message += string.Format(Resources.CannotFindFields, missingFields);
                _logger.Warn(message);
            }
        }

        /// <summary>
        /// Returns all fields that will be loaded.
        /// </summary>
        /// <returns>subfields</returns>
        protected override string GetSubFields()
        {
            // Only fields found in the table are listed, so the query never names a missing
            // column.
            string SubFields = FieldInfo.GetPresentFields(_fieldObjectId, _fieldFromMeasure,
                _fieldToMeasure, _fieldRouteId, _fieldRouteName, _fieldEffectiveDate, _fieldActivityType, _fieldNetworkId);
            if (!_shapeFieldName.IsNullOrWhiteSpace())
            {
                if (!string.IsNullOrEmpty(SubFields))
                {
                    SubFields += ",";
                }
                SubFields += _shapeFieldName;
            }

            return SubFields;
        }

        /// <summary>
        /// Finds if shape field is requested
        /// The method should be called only for search results, so it has to be protected in production
        /// </summary>
        protected override void SetSubFields(string subFields)
        {
            // An empty sub-field list or "*" means all fields, the shape included.
            if (subFields.IsNullOrWhiteSpace() || subFields.Trim() == "*")
            {
                _isShapeRequested = true;
                return;
            }

            foreach (string subField in subFields.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Field names are compared case-insensitively, with the whitespace around each
                // comma-separated entry trimmed.
                if (_shapeFieldName.IsEqual(subField.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    _isShapeRequested = true;
                    return;
                }
            }

            _isShapeRequested = false;
        }

    }
}
