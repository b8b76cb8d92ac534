/*
 * Maps the rows of a linear referencing point event table or feature class to PointEvent objects
 * and back. The constructor checks the field names configured on the EventTable and stores them in
 * FieldInfo holders. FindFieldsIndices resolves those names against the table's fields.
 * CreateObjectFromRow and UpdateRow then read and write values through the same holders.
 * AddDateTimeFilter narrows queries to events that are active at the temporal view date.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;


namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// Point event repository class.
    /// </summary>
    [ComVisible(false)]
    public class PointEventRepository : TableBasedRepository<PointEvent>
    {
        #region Private members

        /// <summary>
        /// Each holder gets its name in the constructor and its index in FindFieldsIndices, and
        /// reads, writes and the date filter all share it.
        /// </summary>
        private readonly FieldInfo _fieldRouteId = new FieldInfo();
        private readonly FieldInfo _fieldRouteName = new FieldInfo();
        private readonly FieldInfo _fieldEventId = new FieldInfo();
        private readonly FieldInfo _fieldMeasure = new FieldInfo();
        private readonly FieldInfo _fieldFromDate = new FieldInfo();
        private readonly FieldInfo _fieldToDate = new FieldInfo();
        private readonly FieldInfo _fieldLocError = new FieldInfo();
        private readonly FieldInfo _fieldXCoord = new FieldInfo();
        private readonly FieldInfo _fieldYCoord = new FieldInfo();
        private readonly FieldInfo _fieldOffset = new FieldInfo();
        private readonly FieldInfo _fieldReferenceId = new FieldInfo();

        private readonly static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Throws MissingEventFieldException when the route id or event id field name is empty, and
        /// when the measure field name is empty while the reference offset type is Auto or Station.
        /// Other offset types accept an empty measure field.
        /// </summary>
        public PointEventRepository(ITable eventTable, EventTable lrsEventTable,
            DateTime temporalViewDate, bool useAllAttributes = false)
            : base(eventTable, useAllAttributes)
        {
            if (string.IsNullOrEmpty(lrsEventTable.RouteIdFieldName))
            {
                Logger.Error(Properties.Resources.EventsFieldIsNotSet, "RouteID");
                throw new MissingEventFieldException("RouteId", null, null, null);
            }

            if (string.IsNullOrEmpty(lrsEventTable.EventIdFieldName))
            {
                Logger.Error(Properties.Resources.EventsFieldIsNotSet, "EventID");
                throw new MissingEventFieldException("EventId", null, null, null);
            }

            if (string.IsNullOrEmpty(lrsEventTable.FromMeasureFieldName) &&
                (lrsEventTable.ReferenceOffsetType == EventReferenceOffsetType.Auto ||
                 lrsEventTable.ReferenceOffsetType == EventReferenceOffsetType.Station))
            {
                Logger.Error(Properties.Resources.EventsFieldIsNotSet, "Measure");
                throw new MissingEventFieldException("Measure", null, null, null);
            }

            // Missing date field names are only logged, not thrown. AddDateTimeFilter applies no
            // date filter unless both date fields have an index above -1.
            if (string.IsNullOrEmpty(lrsEventTable.FromDateFieldName))
            {
                Logger.Error(Properties.Resources.EventsFieldIsNotSet, "FromDate");
            }

            if (string.IsNullOrEmpty(lrsEventTable.ToDateFieldName))
            {
                Logger.Error(Properties.Resources.EventsFieldIsNotSet, "ToDate");
            }

            _fieldRouteId.Name = lrsEventTable.RouteIdFieldName;
            _fieldRouteName.Name = lrsEventTable.RouteNameFieldName;
            _fieldEventId.Name = lrsEventTable.EventIdFieldName;
            _fieldMeasure.Name = lrsEventTable.FromMeasureFieldName;
            _fieldFromDate.Name = lrsEventTable.FromDateFieldName;
            _fieldToDate.Name = lrsEventTable.ToDateFieldName;
            _fieldLocError.Name = lrsEventTable.LocErrorFieldName;
            _fieldXCoord.Name = lrsEventTable.ReferenceOffsetXCoordFieldName;
            _fieldYCoord.Name = lrsEventTable.ReferenceOffsetYCoordFieldName;
            _fieldOffset.Name = lrsEventTable.GPSReferenceOffsetFieldName;
            _fieldReferenceId.Name = lrsEventTable.ReferenceOffsetEventIdFieldName;


            // The base class keeps TemporalViewDate, and AddDateTimeFilter reads it as the moment
            // that events must be active at.
            TemporalViewDate = temporalViewDate;

            // True when the table is a feature class. Only then do rows carry a point shape that
            // is read and written.
            IsEventFeaturized = eventTable is IFeatureClass;
        }

        private PointEventRepository()
        {
        }

        #endregion

        public bool IsEventFeaturized { get; private set; }

        #region Overrides of TableBasedRepository<PointEvent>

        /// <summary>
        /// Finds field indices.
        /// </summary>
        /// <param name="fields">The fields.</param>
        protected override void FindFieldsIndices(IFields fields)
        {
            _fieldRouteId.SetFieldInfo(fields);
            _fieldRouteName.SetFieldInfo(fields);
            _fieldEventId.SetFieldInfo(fields);
            _fieldMeasure.SetFieldInfo(fields);
            _fieldFromDate.SetFieldInfo(fields);
            _fieldToDate.SetFieldInfo(fields);
            _fieldLocError.SetFieldInfo(fields);
            _fieldXCoord.SetFieldInfo(fields);
            _fieldYCoord.SetFieldInfo(fields);
            _fieldOffset.SetFieldInfo(fields);
            _fieldReferenceId.SetFieldInfo(fields);

            // Only route id, event id, measure and the two date fields count as required; route
            // name, location error, coordinates, offset and reference id are optional. A missing
            // required field produces a warning here, not an exception.
            var missingFields =
                FieldInfo.GetMissingFields(_fieldRouteId, _fieldEventId, _fieldMeasure, _fieldFromDate, _fieldToDate);

            if (!string.IsNullOrEmpty(missingFields))
            {
                var error = Properties.Resources.EventTableIsNotSetUpProperly + Environment.NewLine;
                error += string.Format(Properties.Resources.CannotFindFields, missingFields);
                Logger.Warn(error);
            }

            // Set even when required fields are missing, because missing fields are reported only
            // as a warning.
            _isFieldsIndicesFound = true;
        }

        /// <summary>
        /// Creates the object from row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>The point event.</returns>
        protected override PointEvent CreateObjectFromRow(IRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            var obj = new PointEvent();

            obj.ObjectId = row.OID;

            // Each column is converted to a nullable value, so database nulls become null
            // properties rather than defaults.
            obj.RouteId = row.GetValue(_fieldRouteId).ToNullableString();
            obj.RouteName = row.GetValue(_fieldRouteName).ToNullableString();
            obj.EventId = row.GetValue(_fieldEventId).ToNullableString();
            obj.Measure = row.GetValue(_fieldMeasure).ToNullableDouble();
            obj.FromDate = row.GetValue(_fieldFromDate).ToNullableDateTime();
            obj.ToDate = row.GetValue(_fieldToDate).ToNullableDateTime();
            obj.LocError = row.GetValue(_fieldLocError).ToNullableString();
            obj.XCoordinate = row.GetValue(_fieldXCoord).ToNullableDouble();
            obj.YCoordinate = row.GetValue(_fieldYCoord).ToNullableDouble();
            obj.Offset = row.GetValue(_fieldOffset).ToNullableDouble();
            obj.ReferenceEventId = row.GetValue(_fieldReferenceId).ToNullableString();

            // Check if the row is feature
            var feature = row as IFeature;

            // Plain table rows leave Shape unset. ShapeCopy gives the event its own geometry,
            // separate from the row, and the cast yields null if the shape is not a point.
            if (feature != null)
            {
                if (feature.Shape != null)
                {
                    obj.Shape = feature.ShapeCopy as IPoint;
                }
            }

            return obj;
        }

        /// <summary>
        /// Updates the row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="pointEvent">The point event.</param>
        /// <exception cref="System.ArgumentNullException">row</exception>
        protected override void UpdateRow(IRow row, PointEvent pointEvent)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // The event id is not written here, so the row keeps whatever id it already has.
            row.SetValue(_fieldRouteId, pointEvent.RouteId);
            row.SetValue(_fieldRouteName, pointEvent.RouteName);
            row.SetValue(_fieldMeasure, pointEvent.Measure);
            row.SetValue(_fieldFromDate, pointEvent.FromDate);
            row.SetValue(_fieldToDate, pointEvent.ToDate);

            var feature = row as IFeature;

            if (feature != null)
            {
                try
                {
                    // Project changes pointEvent.Shape in place, so the caller's object ends up in
                    // the table's spatial reference after the save.
                    if (pointEvent.Shape != null)
                    {
                        var gDs = row.Table as IGeoDataset;
                        if (gDs != null)
                        {
                            var eventSr = gDs.SpatialReference;
                            pointEvent.Shape.Project(eventSr);
                        }
                    }

                    // A null Shape clears the feature geometry.
                    feature.Shape = pointEvent.Shape;
                }
                catch (Exception ex)
                {
                    // On a projection or assignment failure the geometry is cleared, and LocError
                    // is set to the enum name, which the lookup below then turns into a message.
                    Logger.ErrorException("Error saving point event shape", ex);
                    feature.Shape = null;
                    pointEvent.LocError = LocatingError.LOCATING_E_CANT_FIND_LOCATION.ToString();

                }
            }
            
            // A non-empty LocError is treated as a resource key. If a resource with that name
            // exists, its text is stored; otherwise the raw LocError text is stored, and a null or
            // empty LocError writes null. For example, LOCATING_E_CANT_FIND_LOCATION stores the
            // matching resource string if there is one.
            var error = default(string);
            if (!string.IsNullOrEmpty(pointEvent.LocError))
            {
                error = Properties.Resources.ResourceManager.GetString(pointEvent.LocError);
                if (string.IsNullOrWhiteSpace(error))
                    error = pointEvent.LocError;
            }

            // Written after the shape block, so an error set in the catch is saved with this row.
            row.SetValue(_fieldLocError, error);
            row.SetValue(_fieldXCoord, pointEvent.XCoordinate);
            row.SetValue(_fieldYCoord, pointEvent.YCoordinate);
            row.SetValue(_fieldOffset, pointEvent.Offset);
            row.SetValue(_fieldReferenceId, pointEvent.ReferenceEventId);
        }

        /// <summary>
        /// Adds the date time filer into query filter.
        /// </summary>
        /// <param name="queryFilter">The query filter.</param>
        protected override void AddDateTimeFilter(IQueryFilter queryFilter)
        {
            if (queryFilter != null && _fieldFromDate.Index > -1 && _fieldToDate.Index > -1)
            {
                // With no temporal view date, the current time passed through Round is used
                // instead.
                var dateToUse = TemporalViewDate ?? DateTime.Now.Round();

                // Without a dataset or workspace the date literal cannot be formatted, so the
                // filter is skipped and the query stays unfiltered.
                var ds = _table as IDataset;
                if (ds == null)
                    return;

                var workspace = ds.Workspace;
                if (workspace == null)
                    return;

                // The date is formatted with the workspace and the target field, so the literal
                // can follow the data source's SQL date syntax.
                var fromDateString = dateToUse.FormatDateTime(workspace, _table.Fields, _fieldFromDate.Index);
                var toDateString = dateToUse.FormatDateTime(workspace, _table.Fields, _fieldToDate.Index);

                // For fields FromDate and ToDate and a date D this builds "(FromDate is null or
                // FromDate<=D) and (ToDate is null or ToDate>D)". That selects events that start
                // on or before D and end after it, with a null bound treated as open.
                var dateString = "(" + _fieldFromDate.Name + " is null or ";
                dateString += _fieldFromDate.Name + "<=" + fromDateString + ") and (";
                dateString += _fieldToDate.Name + " is null or ";
                dateString += _fieldToDate.Name + ">" + toDateString + ")";

                if (string.IsNullOrEmpty(queryFilter.WhereClause))
                {
                    queryFilter.WhereClause = dateString;
                }
                else
                {
                    // The existing clause is wrapped in parentheses so an OR inside it cannot bind
                    // with the date condition. For example, "A or B" becomes "(A or B) and (...)".
                    queryFilter.WhereClause = "(" + queryFilter.WhereClause + ") and " + dateString;
                }
            }
        }

        #endregion
    }
}
