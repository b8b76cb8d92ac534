/*
 * Creates three output tables (LRM translation, export details, networks) in a workspace, caches
 * field positions for every table the export uses, gathers the route IDs to export, and finds
 * route measures at event end points, with extra handling for lollipop-shaped routes and gaps. The
 * table builders store their results in _lrmTranslationTable, _detailsTable and _netTable.
 * SetupIndexes reads those fields along with _networkFC, _routeFC, _gapTable and
 * _concurrencyTable, so all of them must be set before it runs. GetM is the entry point for
 * measures: it calls GetOffsetPoint to separate ambiguous lollipop points, then GetMHelper to pick
 * the matching measure. The table builders log errors, add a geoprocessing error and return false;
 * the other methods log errors or return NaN instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.LocationReferencing.Core;

using Ionic.Zip;

using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
	public partial class RouteExporterController
	{
		/// <summary>
		/// Starts from the fields every plain object class requires and appends base and translated
		/// network id, route id and start and end measures, plus start and end dates. The new table
		/// is kept in _lrmTranslationTable for SetupIndexes. Returns true on success; any exception
		/// during field building or table creation yields false.
		/// </summary>
		private bool CreateLrmTranslationTable(IWorkspace workspace)
		{
			try
			{
				IObjectClassDescription objClassDescr = new ObjectClassDescriptionClass();
				// The custom fields below are added to this same RequiredFields collection, so the
				// created table holds both the required fields and the custom ones.
				IFields fields = objClassDescr.RequiredFields;
				IFieldsEdit fieldsEdit = fields as IFieldsEdit;

				IField field = new FieldClass();
				IFieldEdit fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = BASE_NETWORK_ID_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = BASE_ROUTE_ID_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
				// String fields need an explicit length; both route id columns use
				// ROUTE_ID_FIELD_LENGTH, so base and translated ids share the same width limit.
				fieldEdit.Length_2 = ROUTE_ID_FIELD_LENGTH;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = BASE_START_MEASURE_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = BASE_END_MEASURE_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = TRANSLATED_NETWORK_ID_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = TRANSLATED_ROUTE_ID_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
				fieldEdit.Length_2 = ROUTE_ID_FIELD_LENGTH;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = TRANSLATED_START_MEASURE_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = TRANSLATED_END_MEASURE_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = START_DATE_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDate;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = END_DATE_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDate;
				fieldsEdit.AddField(field);

				IFeatureWorkspace featWorkspace = workspace as IFeatureWorkspace;
				// The table is created with no class extension (null) and an empty configuration
				// keyword.
				_lrmTranslationTable = featWorkspace.CreateTable("LrmTranslation", fields, objClassDescr.InstanceCLSID, null, "");

				return true;
			}
			catch (Exception ex)
			{
				// The error is written to the log and also added to _gpMessages, so it shows in
				// the tool's messages; the false return lets the caller stop the export.
				Logger.InfoException("CreateLrmTranslationTable() failed: " + ex.Message, ex);
				_gpMessages.AddError(0, string.Format(Resources.CreateLRMTranslationTableError, ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Builds the single details table: four date columns for LRS and invocation times, integer
		/// WKID and precision columns, and one string column for the LRM translations with its own
		/// length limit. The result goes to _detailsTable; failures are reported the same way as
		/// for the translation table.
		/// </summary>
		private bool CreateDetailsTable(IWorkspace workspace)
		{
			try
			{
				IObjectClassDescription objClassDescr = new ObjectClassDescriptionClass();
				IFields fields = objClassDescr.RequiredFields;
				IFieldsEdit fieldsEdit = fields as IFieldsEdit;

				IField field = new FieldClass();
				IFieldEdit fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = LRS_TIME_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDate;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = LAST_LRS_TIME_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDate;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = INVOKED_TIME_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDate;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = LAST_INVOKED_TIME_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeDate;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = WKID_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = PRECISION_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = LRM_TRANSLATIONS_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
				fieldEdit.Length_2 = LRM_TRANSLATIONS_FIELD_LENGTH;
				fieldsEdit.AddField(field);

				IFeatureWorkspace featWorkspace = workspace as IFeatureWorkspace;
				_detailsTable = featWorkspace.CreateTable("ExportDetails", fields, objClassDescr.InstanceCLSID, null, "");

				return true;
			}
			catch (Exception ex)
			{
				Logger.InfoException("CreateDetailsTable() failed: " + ex.Message, ex);
				_gpMessages.AddError(0, string.Format(Resources.CreateDetailsTableError, ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Builds the networks table with an integer id, a name whose length is set by
		/// NETWORK_NAME_FIELD_LENGTH, and units of measure stored as an integer, and keeps it in
		/// _netTable.
		/// </summary>
		private bool CreateNetworksTable(IWorkspace workspace)
		{
			try
			{
				IObjectClassDescription objClassDescr = new ObjectClassDescriptionClass();
				IFields fields = objClassDescr.RequiredFields;
				IFieldsEdit fieldsEdit = fields as IFieldsEdit;

				IField field = new FieldClass();
				IFieldEdit fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = NETWORK_ID_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = NETWORK_NAME_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
				fieldEdit.Length_2 = NETWORK_NAME_FIELD_LENGTH;
				fieldsEdit.AddField(field);

				field = new FieldClass();
				fieldEdit = field as IFieldEdit;
				fieldEdit.Name_2 = UNITS_OF_MEASURE_FIELD_NAME;
				fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
				fieldsEdit.AddField(field);

				IFeatureWorkspace featWorkspace = workspace as IFeatureWorkspace;
				_netTable = featWorkspace.CreateTable("Networks", fields, objClassDescr.InstanceCLSID, null, "");

				return true;
			}
			catch (Exception ex)
			{
				Logger.InfoException("CreateNetworksTable() failed: " + ex.Message, ex);
				_gpMessages.AddError(0, string.Format(Resources.CreateNetworksTableError, ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Returns a point on the polyline a short distance along the line from the vertex at
		/// index, moved toward the line's interior. The distance of the vertex along the curve
		/// comes from QueryPointAndDistance: its fifth argument receives the distance along the
		/// curve, not an M value, despite the variable name meas. GetM uses the result to tell
		/// apart the two passes of a route through a shared lollipop point.
		/// </summary>
		private IPoint GetOffsetPoint(IPolyline polyline, int index, int pointCount, double xyTolerance)
		{
			IPoint originalPoint = ((IPointCollection) polyline).get_Point(index);

			IPoint point = new PointClass();
			double meas = 0.0, dist = 0.0;
			bool hasMeas = true;

			if (index == 0) // if first point in polyline, definitely use min m value
			{
				meas = 0.0;
			}
			else if ((index == pointCount - 1) || (!LollipopUtils.IsLollipopSharedPoint(polyline, originalPoint)))
			{ // if point is the last point or not on a lollipop, just use standard lookup
				polyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, originalPoint, false, point, ref meas, ref dist, ref hasMeas);
			}
			else // if point is on a lollipop, trim the lollipop and then perform lookup
			{
				// Trimming drops every vertex after index, so the lookup cannot snap to a later
				// pass through the same location. Example: pointCount 6, index 3 removes 2 points
				// (indexes 4 and 5), leaving the original point as the trimmed line's end.
				IPolyline trimmedPolyline = polyline.Clone();
				((IPointCollection) trimmedPolyline).RemovePoints(index + 1, pointCount - index - 1);

				trimmedPolyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, originalPoint, false, point, ref meas, ref dist, ref hasMeas);
			}

			var pathGeometry = polyline as IGeometryCollection;
			int numPaths = pathGeometry.GeometryCount;

			// The shift is twice the XY tolerance, so the offset point lies clearly away from the
			// shared vertex. For a geographic spatial reference, the tolerance is first converted
			// from decimal degrees to meters with ConvertUnits.
			double offset = 2.0 * xyTolerance;

			if (polyline.SpatialReference is IGeographicCoordinateSystem)
			{
				offset = 2.0 * xyTolerance.ConvertUnits(esriUnits.esriDecimalDegrees, esriUnits.esriMeters);
			}

			// At the last vertex, and at a vertex that matches the end of any path in a multipart
			// line, the offset is negated so the point moves back along the line rather than past
			// the end. Example: tolerance 0.001 gives offset 0.002; a last vertex at distance 100
			// is queried at 99.998.
			if (index == pointCount - 1)
			{
				offset = -offset;
			}
			else if (numPaths > 1)
			{
				for (int i = 0; i < numPaths; i++)
				{
					var path = pathGeometry.get_Geometry(i) as IPath;
					IPoint endPoint = path.ToPoint;

					if (GenericUtils.IsCoincident(originalPoint, endPoint, xyTolerance))
					{
						offset = -offset;
						break;
					}
				}
			}

			var offsetPoint = new PointClass();
			// asRatio is false, so meas + offset is read as an absolute distance along the whole
			// polyline.
			polyline.QueryPoint(esriSegmentExtension.esriNoExtension, meas + offset, false, offsetPoint);
			return offsetPoint;
		}

		/// <summary>
		/// Returns the measure on routeShape at an event's from point (isFrom true) or to point.
		/// The measure is adjusted for closed routes, lollipop shared points and gap starts. Any
		/// exception gives NaN, so callers must test for NaN rather than catch.
		/// </summary>
		private double GetM(IPolyline routeShape, IPolyline translatedSegment, IPoint point, List<GapInfo> gapInfos, double xyTolerance, bool isFrom)
		{
			try
			{
				bool isEventRouteEnd = false;
				// A closed route starts and ends at the same point, so one copy of that vertex is
				// dropped from a clone: the last vertex for a from point, the first vertex for a
				// to point. Example: 5 points with the first equal to the last; isFrom removes
				// index 4, otherwise index 0. The caller's geometry is not changed.
				if (routeShape.IsClosed) //we'll define these as the start of the route for interpolation purposes
				{
					// The point is tested against FromPoint before the clone is trimmed; a true
					// value later disables the gap lookup for this point.
					isEventRouteEnd = routeShape.FromPoint.TouchesPoint(point);
					routeShape = routeShape.Clone();
					var wipPointColl = (IPointCollection)routeShape;
					wipPointColl.RemovePoints((isFrom) ? wipPointColl.PointCount - 1 : 0, 1);
				}

				MeasureIdentifier measIdentifier = new MeasureIdentifier(null, 9, false);
				double ptMeas = measIdentifier.GetMAtPoint(routeShape, point);

				IPoint offsetPoint = null;
				// Only when the point lies on a lollipop's shared vertex is an offset point built.
				// It is taken from the first vertex of translatedSegment for a from point and from
				// the last vertex for a to point, so GetMHelper can choose the right pass.
				if (LollipopUtils.IsLollipopSharedPoint(routeShape, point))
				{
					int pointCount = ((IPointCollection)translatedSegment).PointCount;
					offsetPoint = GetOffsetPoint(translatedSegment, isFrom ? 0 : pointCount - 1, pointCount, xyTolerance);
				}

				ptMeas = GetMHelper(routeShape, point, offsetPoint, xyTolerance);

				// When a gap starts at this point, the measure jumps across the gap. Example: gap
				// StartPoint.M 10, EndPoint.M 12; a from point returns 12 and a to point returns
				// 10. Only the first matching gap of type Gap is used.
				if (!gapInfos.IsEmpty() && !isEventRouteEnd)
				{
					GapInfo gapInfo = gapInfos.FirstOrDefault(gi => gi.GapType == GapType.Gap && gi.StartPoint.TouchesPoint(point));
					if (gapInfo != null)
					{
						return isFrom ? gapInfo.EndPoint.M : gapInfo.StartPoint.M;
					}
				}

				return ptMeas;
			}
			catch (Exception)
			{
				return double.NaN;
			}
		}

		/// <summary>
		/// Collects every location on routeShape within xyTolerance of point, with each location's
		/// distance along the curve, and returns NaN when there are none. Without a usable offset
		/// point it returns the M of the first hit whose M is not NaN.
		/// </summary>
		private double GetMHelper(IPolyline routeShape, IPoint point, IPoint offsetPoint, double xyTolerance)
		{
			var distFromStart = new List<double>();
			var polylineIntersectionPts = new List<IPoint>();
			IEnumPointAndDistance pointsAndDists;
			double distFromStartTemp = 0;
			((ICurve3)routeShape).QueryPointsAndDistances(esriSegmentExtension.esriNoExtension, xyTolerance, point, false, ref distFromStartTemp, out pointsAndDists);
			if (pointsAndDists == null)
			{
				return double.NaN;
			}

			// The enumerator is reset before reading. Next yields null when it is exhausted, which
			// ends the loop; both lists stay aligned index by index.
			pointsAndDists.Reset();
			IPoint intersectionPoint;
			int rightOrLeftSidePt;
			int hitEnd;
			pointsAndDists.Next(out intersectionPoint, out rightOrLeftSidePt, out hitEnd);
			while (intersectionPoint != null)
			{
				polylineIntersectionPts.Add(intersectionPoint);
				distFromStart.Add(pointsAndDists.DistanceAlongCurve);
				pointsAndDists.Next(out intersectionPoint, out rightOrLeftSidePt, out hitEnd);
			}

			if (polylineIntersectionPts.Count() == 0)
				return double.NaN;

			double polylineIntersectionMeasure;

			// For a lollipop point, the offset point is projected onto the route to get its
			// distance along it, and the hit whose distance is nearest wins. Example: hits at
			// distances 20 and 80 with the offset projecting to 78 selects the hit at 80 and
			// returns its M.
			if (offsetPoint != null && LollipopUtils.IsLollipopSharedPoint(routeShape, point))
			{
				IPoint testEventPoint = new PointClass();
				double distAlongRoute = 0;
				bool hasMeasure = true;
				// distFromStartTemp is reused here only to receive the distance from the curve;
				// the value is not read afterwards.
				routeShape.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, offsetPoint, false,
												 testEventPoint, ref distAlongRoute, ref distFromStartTemp, ref hasMeasure);

				polylineIntersectionMeasure = double.NaN;
				double minDistFromStart = double.PositiveInfinity;
				for (int i = 0; i < distFromStart.Count(); i++)
				{
					if (Math.Abs(distFromStart[i] - distAlongRoute) < minDistFromStart)
					{
						minDistFromStart = Math.Abs(distFromStart[i] - distAlongRoute);
						polylineIntersectionMeasure = polylineIntersectionPts[i].M;
					}
				}

				return polylineIntersectionMeasure;
			}

			for (int i = 0; i < distFromStart.Count(); i++)
			{
				if (!double.IsNaN(polylineIntersectionPts[i].M))
				{
					polylineIntersectionMeasure = polylineIntersectionPts[i].M;
					return polylineIntersectionMeasure;
				}
			}

			return double.NaN;
		}

		/// <summary>
		/// Sets up the progress bar only when trackCancel also implements IStepProgressor and there
		/// is at least one row. The range runs from 0 to rowCount in steps of 1, starting at
		/// position 0, with the tool name in the message. With zero rows or no progressor, nothing
		/// is shown.
		/// </summary>
		private void InitStepProgressor(ITrackCancel trackCancel, int rowCount, string gpToolName)
		{
			var stepProgressor = trackCancel as IStepProgressor;
			if (stepProgressor != null && rowCount > 0)
			{
				stepProgressor.MinRange = 0;
				stepProgressor.MaxRange = rowCount;

				if (stepProgressor.MaxRange > 0)
					stepProgressor.StepValue = 1;

				stepProgressor.Message = string.Format(Resources.ExecutingName, gpToolName);
				stepProgressor.Position = 0;
				stepProgressor.Show();
			}
		}

		/// <summary>
		/// Rebuilds _lrmFCs as a new list holding one network feature class per id in
		/// lrmTranslations, in the same order. With an empty id list the list stays empty. An
		/// exception is only logged, which can leave the list partly filled. The elapsed time is
		/// logged in the finally block whether or not the setup succeeded.
		/// </summary>
		private void SetupLrmFeatureClasses(Lrs lrs, List<int> lrmTranslations)
		{
			DateTime start = DateTime.Now;

			try
			{
				_lrmFCs = new List<IFeatureClass>();
				if (0 == lrmTranslations.Count)
				{
					return;
				}

				for (int i = 0; i < lrmTranslations.Count; i++)
				{
					// The delegate captures i, which is safe here because Find runs at once inside
					// the same loop pass.
					Network network = lrs.Networks.Find(delegate(Network n) { return n.NetworkId == lrmTranslations[i]; });
					_lrmFCs.Add(DynamicFeatureClass.GetNetworkFeatureClass(lrs, network));
				}
			}
			catch (Exception ex)
			{
				Logger.InfoException("SetupLrmFeatureClasses() failed: " + ex.Message, ex);
			}
			finally
			{
				TimeSpan diff = DateTime.Now - start;
				Logger.Debug("SetupLrmFeatureClasses(): Time Elapsed: " + diff.Hours.ToString("00") + ":" + diff.Minutes.ToString("00") + ":" + diff.Seconds.ToString("00"));
			}
		}

		/// <summary>
		/// Caches field positions for the network, route, gap, concurrency, LRM translation,
		/// details and networks tables, so the row-writing code can use indexes instead of names.
		/// All of these tables must be created or opened before this call. FindField returns -1 for
		/// a missing field.
		/// </summary>
		private void SetupIndexes(Network network)
		{
			_networkRouteIdIndex = _networkFC.Fields.FindField(network.PersistedFeatureClassRouteIdFieldName);
			_networkFromDateIndex = _networkFC.Fields.FindField(network.FromDateFieldName);
			_networkToDateIndex = _networkFC.Fields.FindField(network.ToDateFieldName);

			// Route table
			_routeNetworkIdIndex = _routeFC.Fields.FindField(NETWORK_ID_FIELD_NAME);
			_routeRouteIdIndex = _routeFC.Fields.FindField(ROUTE_ID_FIELD_NAME);
			_routeStartMeasureIndex = _routeFC.Fields.FindField(START_MEASURE_FIELD_NAME);
			_routeEndMeasureIndex = _routeFC.Fields.FindField(END_MEASURE_FIELD_NAME);
			_routeStartDateIndex = _routeFC.Fields.FindField(START_DATE_FIELD_NAME);
			_routeEndDateIndex = _routeFC.Fields.FindField(END_DATE_FIELD_NAME);

			// Gap table
			_gapRouteIdIndex = _gapTable.Fields.FindField(ROUTE_ID_FIELD_NAME);
			_gapGapStartMeasureIndex = _gapTable.Fields.FindField(GAP_START_MEASURE_FIELD_NAME);
			_gapGapEndMeasureIndex = _gapTable.Fields.FindField(GAP_END_MEASURE_FIELD_NAME);
			_gapGapTypeIndex = _gapTable.Fields.FindField(GAP_TYPE_FIELD_NAME);
			_gapStartDateIndex = _gapTable.Fields.FindField(START_DATE_FIELD_NAME);
			_gapEndDateIndex = _gapTable.Fields.FindField(END_DATE_FIELD_NAME);

			// Concurency table
			_concurDominantRouteIdIndex = _concurrencyTable.Fields.FindField(DOMINANT_ROUTE_ID_FIELD_NAME);
			_concurDominantStartMeasureIndex = _concurrencyTable.Fields.FindField(DOMINANT_START_MEASURE_FIELD_NAME);
			_concurDominantEndMeasureIndex = _concurrencyTable.Fields.FindField(DOMINANT_END_MEASURE_FIELD_NAME);
			_concurSubordinateRouteIdIndex = _concurrencyTable.Fields.FindField(SUBORDINATE_ROUTE_ID_FIELD_NAME);
			_concurSubordinateStartMeasureIndex = _concurrencyTable.Fields.FindField(SUBORDINATE_START_MEASURE_FIELD_NAME);
			_concurSubordinateEndMeasureIndex = _concurrencyTable.Fields.FindField(SUBORDINATE_END_MEASURE_FIELD_NAME);
			_concurStartDateIndex = _concurrencyTable.Fields.FindField(START_DATE_FIELD_NAME);
			_concurEndDateIndex = _concurrencyTable.Fields.FindField(END_DATE_FIELD_NAME);

			// LRM Translations table
			_lrmtransBaseNetworkIdIndex = _lrmTranslationTable.Fields.FindField(BASE_NETWORK_ID_FIELD_NAME);
			_lrmtransBaseRouteIdIndex = _lrmTranslationTable.Fields.FindField(BASE_ROUTE_ID_FIELD_NAME);
			_lrmtransBaseStartMeasureIndex = _lrmTranslationTable.Fields.FindField(BASE_START_MEASURE_FIELD_NAME);
			_lrmtransBaseEndMeasureIndex = _lrmTranslationTable.Fields.FindField(BASE_END_MEASURE_FIELD_NAME);
			_lrmtransTranslatedNetworkIdIndex = _lrmTranslationTable.Fields.FindField(TRANSLATED_NETWORK_ID_FIELD_NAME);
			_lrmtransTranslatedRouteIdIndex = _lrmTranslationTable.Fields.FindField(TRANSLATED_ROUTE_ID_FIELD_NAME);
			_lrmtransTranslatedStartMeasureIndex = _lrmTranslationTable.Fields.FindField(TRANSLATED_START_MEASURE_FIELD_NAME);
			_lrmtransTranslatedEndMeasureIndex = _lrmTranslationTable.Fields.FindField(TRANSLATED_END_MEASURE_FIELD_NAME);
			_lrmtransStartDateIndex = _lrmTranslationTable.Fields.FindField(START_DATE_FIELD_NAME);
			_lrmtransEndDateIndex = _lrmTranslationTable.Fields.FindField(END_DATE_FIELD_NAME);

			// Details table
			_detailsLrsTimeIndex = _detailsTable.Fields.FindField(LRS_TIME_FIELD_NAME);
			_detailsLastLrsTimeIndex = _detailsTable.Fields.FindField(LAST_LRS_TIME_FIELD_NAME);
			_detailsInvokedTimeIndex = _detailsTable.Fields.FindField(INVOKED_TIME_FIELD_NAME);
			_detailsLastInvokedTimeIndex = _detailsTable.Fields.FindField(LAST_INVOKED_TIME_FIELD_NAME);
			_detailsWkidIndex = _detailsTable.Fields.FindField(WKID_FIELD_NAME);
			_detailsPrecisionIndex = _detailsTable.Fields.FindField(PRECISION_FIELD_NAME);
			_detailsLrmTranslationsIndex = _detailsTable.Fields.FindField(LRM_TRANSLATIONS_FIELD_NAME);

			// Networks table
			_netNetworkIdIndex = _netTable.Fields.FindField(NETWORK_ID_FIELD_NAME);
			_netNetworkNameIndex = _netTable.Fields.FindField(NETWORK_NAME_FIELD_NAME);
			_netNetworkUomIndex = _netTable.Fields.FindField(UNITS_OF_MEASURE_FIELD_NAME);
		}

		/// <summary>
		/// Returns the distinct route IDs to export, and through featureCount how many IDs were
		/// found before duplicates were removed. In FeatureClassFeatures mode it reads the route id
		/// field of each network feature that matches the filter. In the other mode it reads the
		/// matching edit log entries, adds the new id of any reassigned route, and then appends the
		/// bulk-loaded IDs.
		/// </summary>
		private List<string> GetRouteIds(IFeatureClass networkFC, Lrs lrs, Network network, out int featureCount)
		{
			DateTime start = DateTime.Now;
			var routeIDs = new List<string>();
			featureCount = 0;

			try
			{
				IQueryFilter queryFilter = GetQueryFilterForRouteIds(lrs, network);

				if (_exportMode == ExportMode.FeatureClassFeatures)
				{
					using (ComReleaser comReleaser = new ComReleaser())
					{
						// The cursor is recycling, so each feature object is reused by the next
						// call; the value is read at once, before the next call. ComReleaser
						// releases the cursor when the using block ends.
						IFeatureCursor featureCursor = networkFC.Search(queryFilter, true);
						comReleaser.ManageLifetime(featureCursor);
						int fieldIndex = networkFC.FindField(network.PersistedFeatureClassRouteIdFieldName);

						IFeature networkFeature;
						while ((networkFeature = featureCursor.NextFeature()) != null)
						{
							object value = networkFeature.get_Value(fieldIndex);
							// Null, DBNull and empty route ids are skipped, so features without an
							// id add nothing.
							if ((value != System.DBNull.Value) && (value != null))
							{
								string routeId = value.ToString();
								if (!string.IsNullOrEmpty(routeId))
								{
									routeIDs.Add(routeId);
								}
							}
						}
					}
				}
				else
				{
					var editLogRepository = new EditLogRepository(new AdvancedLrsDataset(lrs.FeatureWorkspace), lrs.UserSchemaPrefix);
					foreach(EditLog editLog in editLogRepository.GetMultiple(queryFilter))
					{
						if (!string.IsNullOrEmpty(editLog.RouteId))
						{
							routeIDs.Add(editLog.RouteId);
						}
						if (editLog.RouteEditModel != null && editLog.RouteEditModel.RouteEditActivity is ReassignRouteInfo)
						{
							var reassignTarget = editLog.RouteEditModel.RouteEditActivity as ReassignRouteInfo;
							if (!string.IsNullOrEmpty(reassignTarget.NewRouteId))
							{
								routeIDs.Add(reassignTarget.NewRouteId);
							}
						}
					}

					// This call is made for its effect on _bulkLoadedRouteIds, which is read on
					// the next line.
					GetBulkLoadedRouteIds(lrs, network);
					routeIDs.AddRange(_bulkLoadedRouteIds);
				}

				// The count is taken before Distinct. Example: IDs A, B, A give featureCount 3 and
				// the returned list [A, B].
				featureCount = routeIDs.Count;

				return routeIDs.Distinct().ToList();
			}
			catch (Exception ex)
			{
				Logger.InfoException("GetRouteIds() failed: " + ex.Message, ex);
			}
			finally
			{
				TimeSpan diff = DateTime.Now - start;
				Logger.Debug("GetRouteIds(): Time Elapsed: " + diff.Hours.ToString("00") + ":" + diff.Minutes.ToString("00") + ":" + diff.Seconds.ToString("00"));
			}

			// Reached only after an exception. The IDs collected so far are returned, may contain
			// duplicates, and featureCount stays 0.
			return routeIDs;
		}
	}
}
