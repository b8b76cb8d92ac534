/*
 * Reads and writes centerline features and picks the ones that belong to a linear referencing
 * route. Route lookups first fetch the route's centerline sequences and turn their roadway GUIDs
 * into a quoted "in" list for an attribute query run through the base data object. The
 * measure-range overload also locates the route polyline, finds the roadway at each end measure
 * and keeps centerlines whose midpoints project between those two points. The protected overrides
 * supply field lookups, subfield lists and row conversion. SetSubFields sets _isShapeRequested,
 * which CreateObjectFromRow reads, so shapes are copied only when the shape field was requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
	internal class CenterlineData : BaseGdbDataObject<Centerline>
	{
		/// <summary>
		/// Class-wide NLog logger, used for timing traces and field-setup messages.
		/// </summary>
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly string _shapeFieldName;
		private readonly Lrs _lrs;

		private readonly FieldInfo _fieldObjectId = new FieldInfo();
		private readonly FieldInfo _fieldRoadwayId = new FieldInfo();

		/// <summary>
		/// Defaults to true so shapes are read until SetSubFields narrows the requested fields.
		/// </summary>
		private bool _isShapeRequested = true;

		/// <summary>
		/// Parameterless construction leaves _lrs null, which the LrsIsNotSet checks in the select
		/// methods guard against.
		/// </summary>
		private CenterlineData() { }

		internal CenterlineData(Lrs lrs)
		{
			_lrs = lrs;
			if (_lrs == null)
			{
				throw new ArgumentNullException("lrs");
			}
			_shapeFieldName = _lrs.CenterlineFeatureClass.ShapeFieldName;
			_fieldObjectId.Name = _lrs.FieldNames.Centerline.ObjectId;
			_fieldRoadwayId.Name = _lrs.FieldNames.Centerline.RoadwayId;
		}

		/// <summary>
		/// The record identity is the roadway GUID field, not the object id.
		/// </summary>
		protected override string IdFieldName
		{
			get { return _lrs.FieldNames.Centerline.RoadwayId; }
		}

		internal List<Centerline> SelectAllByRouteId(int networkId, string routeId, IQueryFilter queryOrSpatialFilter, Action callback, int minimumProcessingTime)
		{
			if (_lrs == null)
			{
				throw new LrsConfigurationException(Resources.LrsIsNotSet);
			}
			if (routeId == null)
			{
				throw new ArgumentNullException("routeId");
			}
			// Sequences are read with this object's TemporalViewDate, so the roadway list matches
			// the same point in time as the centerline query.
			var centerlineSequences = new CenterlineSequenceRepository(_lrs, false) { TemporalViewDate = TemporalViewDate }.GetMultipleByRouteId(networkId, routeId, true, null, 100);
			if (centerlineSequences == null || centerlineSequences.Count == 0)
			{
				return null;
			}
			// Builds a list such as '{A...}','{B...}', with GUIDs in bracketed upper case to match
			// the stored text; sequences without a roadway id are skipped.
			var roadwayIds = new StringBuilder();
			foreach (var roadwayId in centerlineSequences)
			{
				if (roadwayId.RoadwayId != null)
				{
					roadwayIds.Append("'").Append(roadwayId.RoadwayId.Value.ToBracketedUpperCaseString()).Append("',");
				}
			}
			// If no sequence had a roadway id there is nothing to query, so null is returned
			// rather than an empty list.
			if (roadwayIds.Length == 0)
			{
				return null;
			}
			// Drops the trailing comma left by the loop.
			roadwayIds.Remove(roadwayIds.Length - 1, 1);
			using (var releaser = new ComReleaser())
			{
				// Works on a clone (or a default filter) so the caller's filter keeps its original
				// where clause.
				var queryFilter = queryOrSpatialFilter.GetCloneOrDefault();
				releaser.ManageLifetime(queryFilter);
				// An existing where clause is kept and ANDed with the roadway condition, which is
				// wrapped in parentheses so an OR in the caller's clause cannot widen it.
				if (!string.IsNullOrWhiteSpace(queryFilter.WhereClause))
				{
					queryFilter.WhereClause += " and ";
				}
				queryFilter.WhereClause += "(" + _lrs.FieldNames.Centerline.RoadwayId + " in (" + roadwayIds + "))";
				return ((IGdbDataObject<Centerline>)this).SelectAllAsList(queryFilter, true, callback, minimumProcessingTime);
			}
		}

		/// <summary>
		/// Same "in" query as the route lookup, but built from sequences the caller already has,
		/// with a fresh filter and a caller-chosen temporal setting.
		/// </summary>
		internal List<Centerline> SelectAllByCenterlineSequencesAsList(List<CenterlineSequence> centerlineSequences, bool applyTemporalViewDate, Action callback, int minimumProcessingTime)
		{
			if (_lrs == null)
			{
				throw new LrsConfigurationException(Resources.LrsIsNotSet);
			}
			if (centerlineSequences == null || centerlineSequences.Count == 0)
			{
				return null;
			}
			var roadwayIds = new StringBuilder();
			foreach (var centerlineSequence in centerlineSequences)
			{
				if (centerlineSequence.RoadwayId != null)
				{
					roadwayIds.Append("'").Append(centerlineSequence.RoadwayId.Value.ToBracketedUpperCaseString()).Append("',");
				}
			}

			using (var releaser = new ComReleaser())
			{
				IQueryFilter queryFilter = new QueryFilterClass();
				releaser.ManageLifetime(queryFilter);

				if (roadwayIds.Length > 0)
				{
					roadwayIds.Remove(roadwayIds.Length - 1, 1);

					queryFilter.WhereClause = _lrs.FieldNames.Centerline.RoadwayId + " in (" + roadwayIds + ")";
				}

				// Returns null when no sequence had a roadway id, so an unfiltered query is never
				// run.
				if (string.IsNullOrEmpty(queryFilter.WhereClause))
				{
					return null;
				}
				return ((IGdbDataObject<Centerline>)this).SelectAllAsList(queryFilter, applyTemporalViewDate, callback, minimumProcessingTime);
			}
		}

		/// <summary>
		/// Get multiple Centerline objects from feature class by Route ID (LrsKey) using RouteGeometry to get centerline objects
		/// </summary>
		/// <param name="networkId">Permanent route network identifier</param>
		/// <param name="routeId">LRS route ID (LrsKey)</param>
		/// <param name="callback">Background thread callback function (without parameters and no return value)</param>
		/// <param name="minimumProcessingTime">Background thread process time</param>
		/// <returns>A List of Centerline objects</returns>
		internal List<Centerline> SelectAllByRouteId(int networkId, string routeId, double fromMeasure, double toMeasure, Action callback, int minimumProcessingTime)
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			// With no route or no usable measure there is nothing to bound, so an empty list is
			// returned; one NaN measure is allowed and handled below.
			if (string.IsNullOrEmpty(routeId) || (double.IsNaN(fromMeasure) && double.IsNaN(toMeasure)))
			{
				return new List<Centerline>();
			}
			var centerlineSequences = new CenterlineSequenceRepository(_lrs, false) { TemporalViewDate = TemporalViewDate }.GetMultipleByRouteId(networkId, routeId, true, null, 100);
			stopwatch.Stop();
			Logger.Trace("CenterlineData.SelectAllByRouteId. Obtaining centerline sequencies time: {0}sec", stopwatch.ElapsedMilliseconds / 1000.0);
			stopwatch.Restart();
			// Null from the filter overload means the route has no roadways; it is turned into an
			// empty list for callers of this overload.
			List<Centerline> objs = SelectAllByRouteId(networkId, routeId, (IQueryFilter)null, callback, minimumProcessingTime);
			if (objs == null)
			{
				return new List<Centerline>();
			}
			stopwatch.Stop();
			Logger.Trace("CenterlineData.SelectAllByRouteId. Executing internal SelectAllByRouteId time: {0}sec", stopwatch.ElapsedMilliseconds / 1000.0);
			stopwatch.Restart();
			IPolyline routePolyline = RouteGeometry.Locate(this._lrs, networkId, routeId, TemporalViewDate, null, false);
			stopwatch.Stop();
			Logger.Trace("CenterlineData.SelectAllByRouteId. RouteGeometry.Locate time: {0}sec", stopwatch.ElapsedMilliseconds / 1000.0);
			stopwatch.Restart();
			Guid startRoadwayId = getRoadwayIdAtMeasure(routePolyline, fromMeasure, centerlineSequences);
			Guid endRoadwayId = getRoadwayIdAtMeasure(routePolyline, toMeasure, centerlineSequences);
			// When only one end resolves to a roadway, or both ends fall on the same roadway, the
			// result is that single centerline.
			if (startRoadwayId == Guid.Empty)
			{
				if (endRoadwayId == Guid.Empty)
				{
					return new List<Centerline>();
				}
				else
				{
					return new List<Centerline>() { objs.First(obj => obj.RoadwayId == endRoadwayId) };
				}
			}
			else if (endRoadwayId == Guid.Empty)
			{
				return new List<Centerline>() { objs.First(obj => obj.RoadwayId == startRoadwayId) };
			}
			else if (startRoadwayId == endRoadwayId)
			{
				return new List<Centerline>() { objs.First(obj => obj.RoadwayId == startRoadwayId) };
			}

			// Maps each centerline to the distance along the route polyline of its midpoint; these
			// distances, not M values, are sorted and compared below.
			var centerlines = new Dictionary<Centerline, double>();
			double startMeasure = -1, endMeasure = -1;
			var iPoint = new PointClass();
			var subPoint = new PointClass();
			double distanceAlongCurve = 0, distanceFromCurve = 0;
			bool offsetAtLeft = true;
			foreach (var centerline in objs)
			{
				var lineCenterline = centerline.Shape as IPolyline;
				if (lineCenterline != null)
				{
					iPoint.SetEmpty();
					// Takes the point halfway along the centerline (ratio 0.5), then projects it
					// onto the route to get its distance from the route start.
					lineCenterline.QueryPoint(esriSegmentExtension.esriNoExtension, 0.5, true, iPoint);
					routePolyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, iPoint, false,
					subPoint, ref distanceAlongCurve, ref distanceFromCurve, ref offsetAtLeft);
					centerlines.Add(centerline, distanceAlongCurve);
					if (centerline.RoadwayId.HasValue)
					{
						if (centerline.RoadwayId.Equals(startRoadwayId))
						{
							startMeasure = distanceAlongCurve;
						}
					}
					if (centerline.RoadwayId.HasValue)
					{
						if (centerline.RoadwayId.Equals(endRoadwayId))
						{
							endMeasure = distanceAlongCurve;
						}
					}
				}
				else
				{
					// Centerlines without a polyline shape get -1, so they sort first and fall
					// below any valid start distance.
					centerlines.Add(centerline, -1);
				}
			}
			var objsSorted = centerlines.OrderBy(item => item.Value);
			// If an end roadway's centerline had no shape, the range opens to the first or last
			// sorted distance.
			if (startMeasure < 0)
			{
				startMeasure = objsSorted.First().Value;
			}
			if (endMeasure < 0)
			{
				endMeasure = objsSorted.Last().Value;
			}
			// The from and to measures may run against the route's digitized direction, so the
			// range is put in ascending order. Example: midpoints at 10, 40, 70 and 100 with start
			// at 70 and end at 10 become 10..70, which keeps the first three.
			if (startMeasure > endMeasure)
			{
				double temp = startMeasure;
				startMeasure = endMeasure;
				endMeasure = temp;
			}
			List<Centerline> result = new List<Centerline>();
			foreach (var itemSorted in objsSorted)
			{
				if (itemSorted.Value >= startMeasure && itemSorted.Value <= endMeasure)
				{
					result.Add(itemSorted.Key);
				}
			}
			stopwatch.Stop();
			Logger.Trace("CenterlineData.SelectAllByRouteId. Looping through centerlines time: {0}sec", stopwatch.ElapsedMilliseconds / 1000.0);
			return result;
		}

		/// <summary>
		/// Empty GUID is rejected as a missing argument; the first non-null match is returned, or
		/// null if none.
		/// </summary>
		internal Centerline SelectSingleByRoadwayId(Guid roadwayId)
		{
			if (_lrs == null)
			{
				throw new LrsConfigurationException(Resources.LrsIsNotSet);
			}
			if (roadwayId == Guid.Empty)
			{
				throw new ArgumentNullException("roadwayId");
			}
			using (var releaser = new ComReleaser())
			{
				IQueryFilter queryFilter = new QueryFilterClass();
				releaser.ManageLifetime(queryFilter);
				queryFilter.WhereClause = _lrs.FieldNames.Centerline.RoadwayId + "='" + roadwayId.ToBracketedUpperCaseString() + "'";
				foreach (var centerline in ((IGdbDataObject<Centerline>)this).SelectAll(queryFilter, true))
				{
					if (centerline != null)
					{
						return centerline;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the roadway under the point at the given M on the route, or Guid.Empty when it
		/// cannot.
		/// </summary>
		private Guid getRoadwayIdAtMeasure(IPolyline routePolyline, double measure, IEnumerable<CenterlineSequence> centerlineSequenceList)
		{
			if (double.IsNaN(measure) || routePolyline.IsNullOrEmpty())
			{
				return Guid.Empty;
			}
			IPoint point = null;
			var multipoint = routePolyline as IMSegmentation3;
			// Uses the first point the route returns at this M.
			var points = multipoint.GetPointsAtM(measure, 0) as IPointCollection;
			if ((points != null) && (points.PointCount > 0))
			{
				point = points.Point[0];
			}
			// If no point lies at this M, for example in a gap between parts, each path's M range
			// is checked instead.
			if (point.IsNullOrEmpty())
			{
				var polylineSegments = routePolyline as IGeometryCollection;
				IPolyline partialPolyline = routePolyline.Clone();
				double LastMeasure = double.MaxValue;
				double nMaxPath = double.MinValue;
				IPoint ToPointLarge = null;
				for (var i = 0; i < polylineSegments.GeometryCount; i++)
				{
					partialPolyline.SetEmpty();
					var segPath = polylineSegments.Geometry[i] as IPath;
					(partialPolyline as IGeometryCollection).AddGeometry(segPath);
					(partialPolyline as IMSegmentation3).QueryFirstLastM(out var fr, out var to);
					if (!((double.IsNaN(fr) && double.IsNaN(to))))
					{
						// A path with only an end M uses it for both ends, and ranges are ordered
						// low to high so reversed paths compare alike.
						if (double.IsNaN(fr)) { fr = to; }
						if (!double.IsNaN(fr) && !double.IsNaN(to))
						{
							if (fr > to)
							{
								var tmp = fr;
								fr = to;
								to = tmp;
							}
						}
						// Picks the path whose lower M is the nearest at or above the measure and
						// uses its start point. Example: measure 5 with paths 0..3 and 8..12 picks
						// the start of the 8..12 path.
						if (fr >= measure && (fr - measure) <= (LastMeasure - measure))
						{
							LastMeasure = fr;
							point = segPath.FromPoint;
						}
						// Tracks the end point of the path with the highest M as a fallback, used
						// when the measure is beyond every path, such as 20 in the example above.
						if (nMaxPath < to)
						{
							nMaxPath = to;
							ToPointLarge = segPath.ToPoint;
						}
					}
				}
				if (point.IsNullOrEmpty())
				{
					if (ToPointLarge != null)
					{
						point = ToPointLarge;
					}
					else
					{
						return Guid.Empty;
					}
				}
			}
			var spatialReference = point.SpatialReference;
			IGeometry geometry = point;
			if (spatialReference != null)
			{
				var srTol = spatialReference as ISpatialReferenceTolerance;
				if (srTol.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
				{
					// Buffers the point by twice the XY tolerance so centerlines that only touch
					// it within tolerance still intersect.
					geometry = (point as ITopologicalOperator).Buffer(srTol.XYTolerance * 2);
				}
			}
			var spatialFilter = new SpatialFilterClass();
			spatialFilter.Geometry = geometry;
			spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
			var centerlineSequence = new CenterlineRepository(_lrs, false) { TemporalViewDate = TemporalViewDate }.GetMultipleAsList(spatialFilter);
			// Only centerlines whose roadway is in this route's sequences are kept, dropping
			// crossing roads of other routes.
			centerlineSequence.RemoveAll(obj => !centerlineSequenceList.Any(a => a.RoadwayId.Equals(obj.RoadwayId)));
			// Where the point sits at a junction of two route centerlines, the last one returned
			// by the query is used.
			if (centerlineSequence.Count > 1)
			{
				return centerlineSequence[centerlineSequence.Count - 1].RoadwayId.Value;
			}
			else if (centerlineSequence.Count == 1)
			{
				return centerlineSequence[0].RoadwayId.Value;
			}
			return Guid.Empty;
		}

		protected override Centerline CreateObjectFromRow(IRow row)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			var feature = row as IFeature;

			var centerline = new Centerline();
			centerline.ObjectId = feature.GetValue(_fieldObjectId).ToInt();
			// The shape is skipped when SetSubFields found the shape field was not requested; a
			// COMException from ShapeCopy leaves Shape null instead of failing the read.
			if (_isShapeRequested && feature != null)
			{
				// For some reason row.GetValue(_fieldShape) can throw "Unspecified error".
				// As a workaround use IFeature.ShapeCopy which works fine.
				try
				{
					centerline.Shape = feature.ShapeCopy;
				}
				catch (COMException)
				{
					// IGNORE THIS EXCEPTION AS WE WILL JUST SET THE SHAPE AS NULL.
				}
			}
			centerline.RoadwayId = feature.GetValue(_fieldRoadwayId).ToNullableGuid();

			return centerline;
		}

		/// <summary>
		/// Writes the shape and roadway id only; the object id is left to the geodatabase.
		/// </summary>
		protected override void UpdateRow(IRow row, Centerline centerline)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			var feature = row as IFeature;
			if (feature != null)
			{
				feature.Shape = centerline.Shape;
			}
			feature.SetValue(_fieldRoadwayId, centerline.RoadwayId);
		}

		protected override void FindFieldsIndices(IFields fields)
		{
			// A missing object id field is fatal and throws, while a missing roadway id field is
			// only logged as a warning.
			_fieldObjectId.SetFieldInfo(fields);
			if (_fieldObjectId.Index == -1)
			{
				var msg = string.Format(Resources.FeatureClassIsNotSetUpProperly, _lrs.CenterlineFCName) + Environment.NewLine;
				msg += string.Format(Resources.CannotFindField, _fieldObjectId.Name);
				Logger.Error(msg);
				throw new LrsException(msg);
			}

			_fieldRoadwayId.SetFieldInfo(fields);
			var missingFields = FieldInfo.GetMissingFields(_fieldRoadwayId);
			if (!String.IsNullOrEmpty(missingFields))
			{
				var msg = string.Format(Resources.FeatureClassIsNotSetUpProperly, _lrs.CenterlineFCName) + Environment.NewLine;
				msg += string.Format(Resources.CannotFindFields, missingFields);
				Logger.Warn(msg);
			}
		}

		/// <summary>
		/// Joins the present attribute fields with the shape field name, comma separated, adding
		/// the comma only when attributes came first.
		/// </summary>
		protected override string GetSubFields()
		{
			string subFields = FieldInfo.GetPresentFields(_fieldObjectId, _fieldRoadwayId);

			if (!string.IsNullOrWhiteSpace(_shapeFieldName))
			{
				if (!string.IsNullOrEmpty(subFields))
				{
					subFields += ",";
				}
				subFields += _shapeFieldName;
			}
			return subFields;
		}

		protected override void SetSubFields(string subFields)
		{
			// Empty or "*" requests every field, shape included.
			if (string.IsNullOrWhiteSpace(subFields) || subFields.Trim() == "*")
			{
				_isShapeRequested = true;
				return;
			}

			var requestedFields = subFields.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
			// Field names are trimmed and compared case-insensitively, so " shape" matches a SHAPE
			// field; any other list turns shape reading off.
			if (requestedFields.Any(fieldName => _shapeFieldName.IsEqual(fieldName.Trim(), StringComparison.OrdinalIgnoreCase)))
			{
				_isShapeRequested = true;
				return;
			}
			_isShapeRequested = false;
		}
	}
}
