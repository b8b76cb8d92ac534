/*
 * Reads and writes linear events in an event table whose column names come from an EventTable
 * definition rather than being fixed. The constructor checks that the required names are
 * configured and records them. FindFieldsIndices then resolves those names against the table, only
 * warning about gaps. CreateObjectFromRow and UpdateRow move values between rows and LineEvent
 * objects, including the polyline shape when the table is a feature class. AddDateTimeFilter
 * limits queries to events valid at TemporalViewDate, which the constructor sets.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
	[ComVisible(false)]
	public class LineEventRepository : TableBasedRepository<LineEvent>
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Column mappings filled from the EventTable definition; any of them may hold an empty
		/// name when the definition leaves that column unset.
		/// </summary>
		private readonly FieldInfo _fieldRouteId = new FieldInfo();
		private readonly FieldInfo _fieldRouteName = new FieldInfo();
		private readonly FieldInfo _fieldEventId = new FieldInfo();
		private readonly FieldInfo _fieldFromMeasure = new FieldInfo();
		private readonly FieldInfo _fieldToMeasure = new FieldInfo();
		private readonly FieldInfo _fieldFromDate = new FieldInfo();
		private readonly FieldInfo _fieldToDate = new FieldInfo();
		private readonly FieldInfo _fieldLocError = new FieldInfo();
		private readonly FieldInfo _fieldReferenceFromEventId = new FieldInfo();
		private readonly FieldInfo _fieldReferenceToEventId = new FieldInfo();
		private readonly FieldInfo _fieldFromOffset = new FieldInfo();
		private readonly FieldInfo _fieldToOffset = new FieldInfo();
		private readonly FieldInfo _fieldEventLength = new FieldInfo();

		public LineEventRepository(ITable eventTable, EventTable lrsEvent, DateTime temporalViewDate, bool useAllAttributes = false)
			: base(eventTable, useAllAttributes)
		{
			// RouteId and EventId must always be named. The measure columns are required only for
			// the Single and Station reference offset types, so other offset types may omit them.
			// A missing date column is only logged, not thrown.
			if (String.IsNullOrEmpty(lrsEvent.RouteIdFieldName))
			{
				Logger.Error(Properties.Resources.EventsFieldIsNotSet, "RouteID");
				throw new MissingEventFieldException("RouteId");
			}
			if (String.IsNullOrEmpty(lrsEvent.EventIdFieldName))
			{
				Logger.Error(Properties.Resources.EventsFieldIsNotSet, "EventID");
				throw new MissingEventFieldException("EventId");
			}
			if (String.IsNullOrEmpty(lrsEvent.FromMeasureFieldName) && 
                ((lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Single) || (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)))
			{
				Logger.Error(Properties.Resources.EventsFieldIsNotSet, "FromMeasure");
				throw new MissingEventFieldException("FromMeasure");
			}
			if (String.IsNullOrEmpty(lrsEvent.ToMeasureFieldName) && 
                ((lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Single) || (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)))
			{
				Logger.Error(Properties.Resources.EventsFieldIsNotSet, "ToMeasure");
				throw new MissingEventFieldException("ToMeasure");
			}
			if (String.IsNullOrEmpty(lrsEvent.FromDateFieldName))
			{
				Logger.Error(Properties.Resources.EventsFieldIsNotSet, "FromDate");
			}
			if (String.IsNullOrEmpty(lrsEvent.ToDateFieldName))
			{
				Logger.Error(Properties.Resources.EventsFieldIsNotSet, "ToDate");
			}

			TemporalViewDate = temporalViewDate;
			_fieldRouteId.Name = lrsEvent.RouteIdFieldName;
			_fieldRouteName.Name = lrsEvent.RouteNameFieldName;
			_fieldEventId.Name = lrsEvent.EventIdFieldName;
			_fieldFromMeasure.Name = lrsEvent.FromMeasureFieldName;
			_fieldToMeasure.Name = lrsEvent.ToMeasureFieldName;
			_fieldFromDate.Name = lrsEvent.FromDateFieldName;
			_fieldToDate.Name = lrsEvent.ToDateFieldName;
			_fieldLocError.Name = lrsEvent.LocErrorFieldName;
			_fieldReferenceFromEventId.Name = lrsEvent.ReferenceOffsetEventIdFieldName;
			_fieldReferenceToEventId.Name = lrsEvent.ReferenceOffsetEndEventIdFieldName;
			_fieldFromOffset.Name = lrsEvent.GPSReferenceOffsetFieldName;
			_fieldToOffset.Name = lrsEvent.ReferenceOffsetEndOffsetFieldName;
			_fieldEventLength.Name = lrsEvent.ReferenceOffsetEventLengthFieldName;

			// Records whether the table is a feature class, whose rows carry shapes that the row
			// mapping methods read and write.
			IsEventFeaturized = (eventTable is IFeatureClass);
		}

		private LineEventRepository()
		{
		}

		public bool IsEventFeaturized { get; private set; }

		/// <summary>
		/// Problems found here only produce a warning, so an event table with missing or unnamed
		/// columns still loads.
		/// </summary>
		protected override void FindFieldsIndices(IFields fields)
		{
			_fieldRouteId.SetFieldInfo(fields);
			_fieldRouteName.SetFieldInfo(fields);
			_fieldEventId.SetFieldInfo(fields);
			_fieldFromMeasure.SetFieldInfo(fields);
			_fieldToMeasure.SetFieldInfo(fields);
			_fieldFromDate.SetFieldInfo(fields);
			_fieldToDate.SetFieldInfo(fields);
			_fieldLocError.SetFieldInfo(fields);
			_fieldReferenceFromEventId.SetFieldInfo(fields);
			_fieldReferenceToEventId.SetFieldInfo(fields);
			_fieldFromOffset.SetFieldInfo(fields);
			_fieldToOffset.SetFieldInfo(fields);
			_fieldEventLength.SetFieldInfo(fields);

			// Only the six core columns are checked; route name, location error and the reference
			// offset columns are optional. The measure columns are reported here even for offset
			// types that the constructor allowed to omit them.
			string notFoundFields = FieldInfo.GetMissingFields(_fieldRouteId,
				_fieldEventId, _fieldFromMeasure, _fieldToMeasure, _fieldFromDate, _fieldToDate);
			// Each unnamed column is appended with a leading separator, giving for example ",
			// RouteId, ToDate"; Substring(2) below strips the first ", " to leave "RouteId,
			// ToDate".
			string notSpecifiedFields = "";
			if (String.IsNullOrEmpty(_fieldRouteId.Name))
			{
				notSpecifiedFields += ", RouteId";
			}
			if (String.IsNullOrEmpty(_fieldEventId.Name))
			{
				notSpecifiedFields += ", EventId";
			}
			if (String.IsNullOrEmpty(_fieldFromMeasure.Name))
			{
				notSpecifiedFields += ", FromMeasure";
			}
			if (String.IsNullOrEmpty(_fieldToMeasure.Name))
			{
				notSpecifiedFields += ", ToMeasure";
			}
			if (String.IsNullOrEmpty(_fieldFromDate.Name))
			{
				notSpecifiedFields += ", FromDate";
			}
			if (String.IsNullOrEmpty(_fieldToDate.Name))
			{
				notSpecifiedFields += ", ToDate";
			}

			if (!String.IsNullOrEmpty(notFoundFields) || !String.IsNullOrEmpty(notSpecifiedFields))
			{
				string msg = Properties.Resources.EventTableIsNotSetUpProperly + Environment.NewLine;
				if (!String.IsNullOrEmpty(notFoundFields))
				{
					msg += String.Format(Properties.Resources.CannotFindFields, notFoundFields) + Environment.NewLine;
				}
				if (!String.IsNullOrEmpty(notSpecifiedFields))
				{
					msg += String.Format(Properties.Resources.FieldsNotSpecified,
						notSpecifiedFields.Substring(2)) + Environment.NewLine;
				}
				Logger.Warn(msg);
			}
			// The indices are marked as resolved even when the warning above was issued.
			_isFieldsIndicesFound = true;
		}

		protected override LineEvent CreateObjectFromRow(IRow row)
		{
			if (row == null) throw new ArgumentNullException("row");

			LineEvent obj = new LineEvent();
			obj.ObjectId = row.OID;
			obj.RouteId = row.GetValue(_fieldRouteId).ToNullableString();
			obj.RouteName = row.GetValue(_fieldRouteName).ToNullableString();
			obj.EventId = row.GetValue(_fieldEventId).ToNullableString();
			obj.FromMeasure = row.GetValue(_fieldFromMeasure).ToNullableDouble();
			obj.ToMeasure = row.GetValue(_fieldToMeasure).ToNullableDouble();
			obj.FromDate = row.GetValue(_fieldFromDate).ToNullableDateTime();
			obj.ToDate = row.GetValue(_fieldToDate).ToNullableDateTime();
			obj.LocError = row.GetValue(_fieldLocError).ToNullableString();

			// ShapeCopy gives the event its own geometry, so projecting it later does not touch
			// the row's shape; a shape that is not a polyline becomes null through the as cast.
			var feature = row as IFeature;
			if (feature != null && feature.Shape != null)
			{
				obj.Shape = feature.ShapeCopy as ESRI.ArcGIS.Geometry.IPolyline;
			}

			obj.ReferenceFromEventId = row.GetValue(_fieldReferenceFromEventId).ToNullableString();
			obj.ReferenceToEventId = row.GetValue(_fieldReferenceToEventId).ToNullableString();
			obj.FromOffset = row.GetValue(_fieldFromOffset).ToNullableDouble();
			obj.ToOffset = row.GetValue(_fieldToOffset).ToNullableDouble();
			obj.EventLength = row.GetValue(_fieldEventLength).ToNullableDouble();

			return obj;
		}

		protected override void UpdateRow(IRow row, LineEvent lineEvent)
		{
			if (row == null) throw new ArgumentNullException("row");

			row.SetValue(_fieldRouteId, lineEvent.RouteId);
			row.SetValue(_fieldRouteName, lineEvent.RouteName);
			// Measures and dates are nullable on LineEvent and are passed to the row unchanged.
			row.SetValue(_fieldFromMeasure, lineEvent.FromMeasure);
			row.SetValue(_fieldToMeasure, lineEvent.ToMeasure);
			row.SetValue(_fieldFromDate, lineEvent.FromDate);
			row.SetValue(_fieldToDate, lineEvent.ToDate);

			var feature = row as IFeature;
			if (feature != null)
			{
				// A failure while projecting or assigning the shape is caught. The feature is then
				// saved without geometry and the event is flagged with
				// LOCATING_E_CANT_FIND_LOCATION, so the rest of the row is still written.
				try
				{
					if (lineEvent.Shape != null)
					{
						IGeoDataset geoDs = row.Table as IGeoDataset;
						if (geoDs != null)
						{
							// Project changes lineEvent.Shape in place to the table's spatial
							// reference, so the caller's object holds the projected geometry
							// afterwards.
							lineEvent.Shape.Project(geoDs.SpatialReference);
						}
					}
					feature.Shape = lineEvent.Shape;
				}
				catch (Exception ex)
				{
					Logger.ErrorException("Error saving line event shape", ex);
					feature.Shape = null;
					lineEvent.LocError = LocatingError.LOCATING_E_CANT_FIND_LOCATION.ToString();
				}
			}

			// This runs after the shape step, so a code set in the catch above is also translated.
			// The stored text is the resource string named by the code when the lookup gives
			// non-blank text, otherwise the code itself; an empty code stores null.
			string locError = null;
			if (!String.IsNullOrEmpty(lineEvent.LocError))
			{
			    locError = Properties.Resources.ResourceManager.GetString(lineEvent.LocError);
			    if (locError.IsNullOrWhiteSpace())
			    {
					locError = lineEvent.LocError;
			    }
			}
			row.SetValue(_fieldLocError, locError);
			row.SetValue(_fieldReferenceFromEventId, lineEvent.ReferenceFromEventId);
			row.SetValue(_fieldReferenceToEventId, lineEvent.ReferenceToEventId);
			row.SetValue(_fieldFromOffset, lineEvent.FromOffset);
			row.SetValue(_fieldToOffset, lineEvent.ToOffset);
			row.SetValue(_fieldEventLength, lineEvent.EventLength);
		}

		protected override void AddDateTimeFilter(IQueryFilter queryFilter)
		{
			// as we can't use template tables, we can add events, which are invalid in historical time.
			// Thus we have to filter them out by adding query clause manually
			if (queryFilter != null && _fieldFromDate.Index > -1 && _fieldToDate.Index > -1)
			{
				// Without a temporal view date the current time, rounded, is used.
				DateTime searchDate = TemporalViewDate ?? DateTime.Now.Round();
				var dataSet = _table as IDataset;
			    if (dataSet == null) return;

			    var workspace = dataSet.Workspace;
			    if (workspace == null) return;

				// Each literal is produced for its own column and the table's workspace, rather
				// than sharing one format.
				string dateString1 = searchDate.FormatDateTime(workspace, _table.Fields, _fieldFromDate.Index);
				string dateString2 = searchDate.FormatDateTime(workspace, _table.Fields, _fieldToDate.Index);

				// An event passes when it starts at or before the search date and ends strictly
				// after it, with null meaning open-ended. So an event whose ToDate equals the
				// search date is excluded, while one with both dates null always passes.
				string dateClause = "";
				dateClause += "(" + _fieldFromDate.Name + " is null or ";
				dateClause += _fieldFromDate.Name + "<=" + dateString1 + ") and (";
				dateClause += _fieldToDate.Name + " is null or ";
				dateClause += _fieldToDate.Name + ">" + dateString2 + ")";

				if (String.IsNullOrEmpty(queryFilter.WhereClause))
				{
					queryFilter.WhereClause = dateClause;
				}
				else
				{
					// The existing clause is wrapped in parentheses so an OR inside it cannot bind
					// to the added date terms.
					queryFilter.WhereClause = "(" + queryFilter.WhereClause + ") and " + dateClause;
				}
			}
		}
	}
}
