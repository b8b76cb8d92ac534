/*
 * Maps rows of an LRS network's persisted route feature class to NetworkRoute objects and back.
 * The constructor takes field names from the network configuration and fails early if required
 * ones are missing. It opens the feature class under the user schema prefix unless an alternate
 * table is given. FindFieldsIndices then resolves each name to an index. CreateObjectFromRow and
 * UpdateRow read and write through those fields, GetSubFields limits queries to the fields that
 * were found plus shape, and AddDateTimeFilter keeps only routes active at the temporal view date.
 * SelectByRouteId combines these to look up a single route.
 */
using System;
using NLog;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
	internal class NetworkRouteData : BaseGdbDataObject<NetworkRoute>
	{
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly string _shapeFieldName;
		private readonly string _featureClassName;
		private readonly Lrs _lrs;
		private readonly bool _supportsLines;
		private readonly bool _supportsRouteName;
		/// <summary>
		/// Each FieldInfo holds only a name until SetFieldInfo in FindFieldsIndices fills in its
		/// index, type and nullability.
		/// </summary>
		private readonly FieldInfo _fieldObjectId = new FieldInfo();
		private readonly FieldInfo _fieldFromDate = new FieldInfo();
		private readonly FieldInfo _fieldToDate = new FieldInfo();
		private readonly FieldInfo _fieldRouteId = new FieldInfo();
		private readonly FieldInfo _fieldRouteName = new FieldInfo();
		private readonly FieldInfo _fieldLineId = new FieldInfo();
		private readonly FieldInfo _fieldLineName = new FieldInfo();
		private readonly FieldInfo _fieldLineOrder = new FieldInfo();
		/// <summary>
		/// Holds one entry per route-id component column, in network order. UpdateRow pairs these
		/// by position with RouteColumnValues.
		/// </summary>
		private readonly List<FieldInfo> _routeIds = new List<FieldInfo>();

		internal NetworkRouteData(Lrs lrs, Network network, ITable alternateTable = null)
		{
			if (lrs == null) throw new ArgumentNullException("lrs");
			_lrs = lrs;
			if (network == null) throw new ArgumentNullException("network");
			_supportsLines = network.SupportsLines;
			_supportsRouteName = network.SupportsRouteName;

			if (string.IsNullOrEmpty(network.PersistedFeatureClassRouteIdFieldName) || network.RouteFieldNamesCount == 0)
			{
				throw new LrsException(Resources.RouteIdIsNotSpecified);
			}

			_featureClassName = network.PersistedFeatureClassName;
			// Supplying alternateTable skips opening the network's feature class entirely.
			DataObjectTable = alternateTable ?? (ITable) _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + _featureClassName);
			// The shape field name comes from the table when it is a feature class, and
			// GetSubFields appends it only when it is non-empty.
			_shapeFieldName = (DataObjectTable as IFeatureClass).IfNotNull(fc => fc.ShapeFieldName);
			if (!DataObjectTable.HasOID || string.IsNullOrEmpty(DataObjectTable.OIDFieldName))
			{
				throw new LrsConfigurationException(string.Format(Resources.ObjectIDFieldNotSet, network.Name));
			}
			_fieldObjectId.Name = DataObjectTable.OIDFieldName;
			if (string.IsNullOrEmpty(network.FromDateFieldName))
			{
				throw new LrsConfigurationException(string.Format(Resources.FromDateFieldNotSet, network.Name));
			}
			_fieldFromDate.Name = network.FromDateFieldName;
			if (string.IsNullOrEmpty(network.ToDateFieldName))
			{
				throw new LrsConfigurationException(string.Format(Resources.ToDateFieldNotSet, network.Name));
			}
			_fieldToDate.Name = network.ToDateFieldName;
			if (string.IsNullOrEmpty(network.PersistedFeatureClassRouteIdFieldName))
			{
				throw new LrsConfigurationException(string.Format(Resources.RouteIDFieldNotSet, network.Name));
			}
			_fieldRouteId.Name = network.PersistedFeatureClassRouteIdFieldName;
			// Route name and line field names are set only when the network supports them. The
			// _supports flags also gate reading and writing those fields.
			if (_supportsRouteName)
			{
				_fieldRouteName.Name = network.RouteNameFieldName;
			}
			if (_supportsLines)
			{
				_fieldLineId.Name = network.LineIdFieldName;
				_fieldLineName.Name = network.LineNameFieldName;
				_fieldLineOrder.Name = network.LineOrderFieldName;
			}
			foreach (var routeFieldName in network.GetRouteFieldNames())
			{
				var fieldInfo = new FieldInfo {Name = routeFieldName.Name};
				_routeIds.Add(fieldInfo);
			}
		}

		private NetworkRouteData() { }

		protected override NetworkRoute CreateObjectFromRow(IRow row)
		{
			if (row == null) throw new ArgumentNullException("row");
			var route = new NetworkRoute();
			if (row.HasOID)
			{
				route.ObjectId = row.OID;
			}
			try
			{
				var feature = row as IFeature;
				if (feature != null)
				{
					route.Shape = feature.ShapeCopy;
				}
			}
			catch (COMException) { }
			var routeIdValues = new List<string>();
			// Components whose column was not found are left out, so the list passed to SetRouteId
			// can be shorter than _routeIds.
			foreach (var fieldInfo in _routeIds)
			{
				if (fieldInfo.Index > -1)
				{
					routeIdValues.Add(row.GetValue(fieldInfo).ToNullableString());
				}
			}
			route.SetRouteId(routeIdValues);
			route.RouteId = row.GetValue(_fieldRouteId).ToNullableString();
			if (_supportsRouteName)
			{
				route.RouteName = row.GetValue(_fieldRouteName).ToNullableString();
			}
			route.FromDate = row.GetValue(_fieldFromDate).ToNullableDateTime();
			route.ToDate = row.GetValue(_fieldToDate).ToNullableDateTime();
			if (_supportsLines)
			{
				route.LineId = row.GetValue(_fieldLineId).ToNullableString();
				route.LineName = row.GetValue(_fieldLineName).ToNullableString();
				route.LineOrder = row.GetValue(_fieldLineOrder).ToNullableInt();
			}
			return route;
		}

		/// <summary>
		/// If the route has no id components, nullable component columns are set to DBNull. If the
		/// counts match, the values are written by position. Any other count leaves the component
		/// columns untouched. For example, values ["A", ""] for a string column and an integer
		/// column are written as "A" and null, since an empty string becomes null for non-string
		/// columns.
		/// </summary>
		protected override void UpdateRow(IRow row, NetworkRoute route)
		{
			if (row == null) throw new ArgumentNullException("row");
			if (route.IsRouteIdCollectionEmpty())
			{
				foreach (var fieldInfo in _routeIds)
				{
					if (fieldInfo.Index > -1 && fieldInfo.IsNullable)
					{
						row.Value[fieldInfo.Index] = DBNull.Value;
					}
				}
			}
			else if (route.RouteColumnValues.Count == _routeIds.Count)
			{
				var index = 0;
				foreach (var fieldInfo in _routeIds)
				{
					var value = route.RouteColumnValues[index++];
					if (fieldInfo.Type != esriFieldType.esriFieldTypeString && value == string.Empty)
					{
						value = null;
					}
					row.SetValue(fieldInfo, value);
				}
			}
			var feature = row as IFeature;
			if (feature != null)
			{
				// The shape is assigned even when route.Shape is null.
				feature.Shape = route.Shape;
			}
			row.SetValue(_fieldRouteId, route.RouteId);
			if (_supportsRouteName)
			{
				row.SetValue(_fieldRouteName, route.RouteName);
			}
			row.SetValue(_fieldFromDate, route.FromDate);
			row.SetValue(_fieldToDate, route.ToDate);
			if (_supportsLines)
			{
				row.SetValue(_fieldLineId, route.LineId);
				row.SetValue(_fieldLineName, route.LineName);
				row.SetValue(_fieldLineOrder, route.LineOrder);
			}
		}

		/// <summary>
		/// A missing object id column is fatal and throws. A missing route id, date or component
		/// column only logs a warning. Route name and line fields are not reported at all.
		/// </summary>
		protected override void FindFieldsIndices(IFields fields)
		{
			_fieldObjectId.SetFieldInfo(fields);
			if (_fieldObjectId.Index == -1)
			{
				var s = string.Format(Resources.FeatureClassIsNotSetUpProperly, _featureClassName) + Environment.NewLine;
				s += string.Format(Resources.CannotFindField, _fieldObjectId.Name);
				Logger.Error(s);
				throw new LrsException(s);
			}
			foreach (var fieldInfo in _routeIds)
			{
				fieldInfo.SetFieldInfo(fields);
			}
			_fieldRouteId.SetFieldInfo(fields);
			_fieldRouteName.SetFieldInfo(fields);
			_fieldFromDate.SetFieldInfo(fields);
			_fieldToDate.SetFieldInfo(fields);
			_fieldLineId.SetFieldInfo(fields);
			_fieldLineName.SetFieldInfo(fields);
			_fieldLineOrder.SetFieldInfo(fields);
			var allRouteFields = new List<FieldInfo> { _fieldRouteId, _fieldFromDate, _fieldToDate };
			allRouteFields.AddRange(_routeIds);
			var missingFields = FieldInfo.GetMissingFields(allRouteFields.ToArray());
			if (!string.IsNullOrEmpty(missingFields))
			{
				var s = string.Format(Resources.FeatureClassIsNotSetUpProperly, _featureClassName) + Environment.NewLine;
				s += string.Format(Resources.CannotFindFields, missingFields);
				Logger.Warn(s);
			}
		}

		protected override string GetSubFields()
		{
			// The object id and route id come first, then route name, dates, line fields, and
			// finally the component columns; the shape field is appended last.
			var allRouteFields = new List<FieldInfo> { _fieldObjectId, _fieldRouteId, _fieldRouteName, _fieldFromDate, _fieldToDate, _fieldLineId, _fieldLineName, _fieldLineOrder };
			allRouteFields.AddRange(_routeIds);
			var subFields = FieldInfo.GetPresentFields(allRouteFields.ToArray());
			if (!string.IsNullOrEmpty(_shapeFieldName))
			{
				if (!string.IsNullOrEmpty(subFields))
				{
					subFields += ",";
				}
				subFields += _shapeFieldName;
			}
			return subFields;
		}

		/// <summary>
		/// Keeps routes whose from-date is null or on or before the view date, and whose to-date is
		/// null or after it. A route that ends exactly at the view date is therefore excluded. No
		/// filter is added when either date column is missing.
		/// </summary>
		protected override void AddDateTimeFilter(IQueryFilter queryFilter)
		{
			if (queryFilter != null && _fieldFromDate.Index > -1 && _fieldToDate.Index > -1)
			{
				var fields = DataObjectTable.Fields;
				var viewDate = TemporalViewDate ?? DateTime.Now.Round();
				// Each literal is formatted with the workspace and that field's index, because the
				// date syntax depends on both.
				var fromDate = viewDate.FormatDateTime(_lrs.FeatureWorkspace as IWorkspace, fields, _fieldFromDate.Index);
				var toDate = viewDate.FormatDateTime(_lrs.FeatureWorkspace as IWorkspace, fields, _fieldToDate.Index);
				var where = "(" + _fieldFromDate.Name + " is null or ";
				where += _fieldFromDate.Name + "<=" + fromDate + ") and (";
				where += _fieldToDate.Name + " is null or ";
				where += _fieldToDate.Name + ">" + toDate + ")";
				// The date condition is added to any existing clause with AND, so it narrows
				// rather than replaces the caller's filter.
				queryFilter.AppendWhereClause(where, "AND");
			}
		}

		/// <summary>
		/// Returns the first matching route, or null when none is found. applyTemporalViewDate
		/// controls whether the date filter applies.
		/// </summary>
		internal NetworkRoute SelectByRouteId(string routeId, bool applyTemporalViewDate)
		{
			if (_lrs == null) throw new LrsConfigurationException(Resources.LrsIsNotSet);
			if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");
			if (string.IsNullOrEmpty(_fieldRouteId.Name)) throw new LrsConfigurationException(Resources.RouteIDFieldNotDetermined);
			using (var releaser = new ComReleaser())
			{
				IQueryFilter queryFilter = new QueryFilterClass();
				releaser.ManageLifetime(queryFilter);
				queryFilter.WhereClause = _fieldRouteId.Name + "=" + routeId.EscapeSingleQuotes().Enquote(true);
				var routes = ((IGdbDataObject<NetworkRoute>)this).SelectAllAsList(queryFilter, applyTemporalViewDate, null, 100);
				if (routes == null || routes.Count == 0) return null;
				return routes[0];
			}
		}
	}
}
