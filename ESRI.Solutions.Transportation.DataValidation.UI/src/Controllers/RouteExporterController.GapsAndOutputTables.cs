/*
 * Splits route polylines at calibration points or at the ends of intersection parts, finds gaps
 * between route parts and segments, writes LRM translation rows for a translated network in
 * batches, and creates the Route feature class and the Gap and Concurrency tables. The split and
 * gap methods read calibration points from the shared _calibrationPointCache, filtered by network,
 * route and an overlapping date range. The translated-network pass fills _networkFeatureCache one
 * batch at a time through ReadRouteData and hands each feature to ExportLrmTranslationsHelper. It
 * also swaps the shared field indexes to the translated feature class and sets them back
 * afterwards. CreateOutputTables has to run before anything writes to _routeFC, _gapTable or
 * _concurrencyTable, because it is what assigns those fields.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.Core.Utils;
using SystemIO = System.IO;

#endregion

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public partial class RouteExporterController
    {
        #region Route Export

        /// <summary>
        /// Returns a copy of the base route split at every calibration point from both networks
        /// that lies on the base route. The caller's polyline is left as it is.
        /// translatedRoutePolyline is not read here.
        /// </summary>
        private IPolyline SplitRoutePolylineAtCalibrationPoints(IPolyline baseRoutePolyline, IPolyline translatedRoutePolyline,
            int baseNetworkId, string baseRouteId, int translatedNetworkId, string translatedRouteId,
            DateTime? startDate, DateTime? endDate)
        {
            // Splitting happens on this clone, so baseRoutePolyline keeps its original parts.
            var clonePolyline = baseRoutePolyline.Clone() as IPolyline;

            // Picks calibration points of the base network and route whose validity dates overlap
            // the requested range. When startDate and endDate are null, the overlap rule is
            // whatever GenericUtils.TimeSpansOverlap decides.
            var baseCalibrationPoints = (from cp in _calibrationPointCache
                                               where cp.NetworkId.Value == baseNetworkId &&
                                                     cp.RouteId == baseRouteId &&
                                                     GenericUtils.TimeSpansOverlap(cp.FromDate, cp.ToDate, startDate, endDate)
                                             select cp).ToList();
            // A point without an LRM measure, or one that fails TouchesPolyline against the base
            // route, is dropped and causes no split.
            baseCalibrationPoints = (from cp in baseCalibrationPoints
                                     where cp.LRMMeasure != null && (cp.Shape as IPoint).TouchesPolyline(baseRoutePolyline, 0)
                                     select cp).ToList();

            // Applies the same date filter to points of the translated network and route.
            var translatedCalibrationPoints = (from cp in _calibrationPointCache
                                               where cp.NetworkId.Value == translatedNetworkId &&
                                                     cp.RouteId == translatedRouteId &&
                                                     GenericUtils.TimeSpansOverlap(cp.FromDate, cp.ToDate, startDate, endDate)
                                               select cp).ToList();
            // The translated points are also tested against baseRoutePolyline, not the translated
            // polyline, because the split is done on the base geometry.
            translatedCalibrationPoints = (from cp in translatedCalibrationPoints
                                           where cp.LRMMeasure != null && (cp.Shape as IPoint).TouchesPolyline(baseRoutePolyline, 0)
                                           select cp).ToList();

            // When a base point and a translated point sit at the same location, both stay in the
            // list, so the polyline is split twice at that spot.
            List<CalibrationPoint> calibrationPoints = new List<CalibrationPoint>(baseCalibrationPoints);
            calibrationPoints.AddRange(translatedCalibrationPoints);

            foreach (var cp in calibrationPoints)
            {
                bool isPartAdded;
                int newPartIndex;
                int newSegmentIndex;
                // With projectOnto and createPart both true, each point is projected onto the
                // curve and starts a new part there. A split at an existing vertex or at an end
                // can leave an empty part behind.
                clonePolyline.SplitAtPoint(cp.Shape as IPoint, true, true, out isPartAdded, out newPartIndex, out newSegmentIndex);
            }
            // Goes from the last index to the first, so removing part i never shifts parts that
            // have not been checked yet.
            IGeometryCollection geometryCollection = clonePolyline as IGeometryCollection;
            for (int i = geometryCollection.GeometryCount - 1; i >= 0; i--)
            {
                if (geometryCollection.Geometry[i].IsEmpty)
                {
                    geometryCollection.RemoveGeometries(i, 1);
                }
            }
            // Direct removals through IGeometryCollection must be followed by GeometriesChanged so
            // the polyline refreshes its cached state.
            geometryCollection.GeometriesChanged();
            return clonePolyline;
        }

        /// <summary>
        /// Splits the route at the start and end of every part of the intersection geometry. This
        /// edits baseRoutePolyline itself and returns the same instance.
        /// </summary>
        private IPolyline SplitRoutePolylineAtIntersectionPoints(IPolyline baseRoutePolyline, IPolyline intersect)
        {
            IPolyline returnPolyline = baseRoutePolyline;
            // When the intersection is null, empty or not a multipart collection, the route comes
            // back unsplit.
            if (intersect == null || intersect.IsEmpty || !(intersect is IGeometryCollection))
            {
                return returnPolyline;
            }
            var inter_gc = intersect as IGeometryCollection;
            // With a single overlap part there is nothing to split, so the route is returned
            // unchanged.
            if (inter_gc.GeometryCount < 2)
            {
                return returnPolyline;
            }
            // Each part contributes two split points. For example, two parts give four
            // SplitAtPoint calls, so the route breaks at both ends of each overlap.
            for (int j = 0; j < inter_gc.GeometryCount; j++)
            {
                var path = inter_gc.Geometry[j] as IPath;
                bool isPartAdded;
                int newPartIndex;
                int newSegmentIndex;
                returnPolyline.SplitAtPoint(path.FromPoint, true, true, out isPartAdded, out newPartIndex, out newSegmentIndex);
                returnPolyline.SplitAtPoint(path.ToPoint, true, true, out isPartAdded, out newPartIndex, out newSegmentIndex);
            }
            // Clears out the empty parts the splits may have produced, in reverse order, the same
            // way as the calibration-point split.
            IGeometryCollection geometryCollection = returnPolyline as IGeometryCollection;
            for (int i = geometryCollection.GeometryCount - 1; i >= 0; i--)
            {
                if (geometryCollection.Geometry[i].IsEmpty)
                {
                    geometryCollection.RemoveGeometries(i, 1);
                }
            }
            geometryCollection.GeometriesChanged();
            return returnPolyline;
        }


        /// <summary>
        /// Writes LRM translation rows driven by the features of a translated network. It returns
        /// true when it finishes and also when the user cancels. It returns false only if
        /// ExportLrmTranslationsHelper fails for some feature.
        /// </summary>
        private bool ProcessChangesInTranslatedNetwork(ITrackCancel trackCancel, Lrs lrs, Network network, int lrmTranslation,
            ICursor lrmtransInsertCursor, IRowBuffer lrmtransRowBuffer, short? precision)
        {
            var operationStart = DateTime.Now;
            // Looks up the translated network by the id passed in as lrmTranslation.
            var translatedNetwork = lrs.Networks.Find(n => n.NetworkId == lrmTranslation);
            IFeatureClass translatedNetworkFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, translatedNetwork);

            int numberOfRoutes;
            // numberOfRoutes is an out value that is not used afterwards. The batch count is based
            // on routeIds.Count.
            List<string> routeIds = GetRouteIds(translatedNetworkFC, lrs, translatedNetwork, out numberOfRoutes);

            var lrmNetworkIds = new List<int> { network.NetworkId };
            // Sets up the LRM feature classes for the source network only, and the helper below
            // works against those.
            SetupLrmFeatureClasses(lrs, lrmNetworkIds);

            // The shared field indexes are pointed at the translated feature class so that
            // FilterNetworkFeatureByTime and the export helper read the right columns. The date
            // field names come from the source network.
            _networkRouteIdIndex = translatedNetworkFC.FindField(translatedNetwork.PersistedFeatureClassRouteIdFieldName);
            _networkFromDateIndex = translatedNetworkFC.FindField(network.FromDateFieldName);
            _networkToDateIndex = translatedNetworkFC.FindField(network.ToDateFieldName);

            // This is a ceiling division into batches of 500. For example, 1203 route ids give 2
            // full batches plus 1 more for the remaining 203, so 3 reads in total.
            int numRoutesToProcess = routeIds.Count / 500;
            if (routeIds.Count % 500 != 0)
            {
                numRoutesToProcess++;
            }

            for (int numRoutesProcessed = 0; numRoutesProcessed < numRoutesToProcess; numRoutesProcessed++)
            {
                // The loop counter is the batch index. ReadRouteData refills _networkFeatureCache
                // with the routes of that batch.
                ReadRouteData(translatedNetworkFC, lrs, translatedNetwork, lrmNetworkIds, routeIds, 500, numRoutesProcessed);

                foreach (IFeature translatedNetworkFeature in _networkFeatureCache)
                {
                    //  Check for cancel
                    if (null != trackCancel && !trackCancel.Continue())
                    {
                        _gpMessages.AddMessage(Properties.Resources.CancelPressed);
                        // Cancelling is not treated as a failure. The method returns true without
                        // flushing the current batch or restoring the field indexes.
                        return true;
                    }

                    // Skips features that fall outside the export time window.
                    if (!FilterNetworkFeatureByTime(translatedNetworkFeature))
                    {
                        continue;
                    }                    

                    // The final true argument marks these rows as coming from the translated
                    // network.
                    if (!ExportLrmTranslationsHelper(lrmtransInsertCursor, lrmtransRowBuffer, translatedNetworkFeature, lrs, translatedNetwork, lrmNetworkIds, precision, true))
                    {
                        return false;
                    }
                }

                // Flushes buffered inserts once per batch rather than once per row.
                lrmtransInsertCursor.Flush();
            }

            // Restores the indexes to the primary network feature class for later callers that
            // read _networkFC.
            _networkRouteIdIndex = _networkFC.FindField(network.PersistedFeatureClassRouteIdFieldName);
            _networkFromDateIndex = _networkFC.FindField(network.FromDateFieldName);
            _networkToDateIndex = _networkFC.FindField(network.ToDateFieldName);

            // Adds this pass's wall-clock time to a running total.
            _translatedNetworkChangesElapsed += (DateTime.Now - operationStart);
            return true;
        }

        /// <summary>
        /// Builds the gap list for one route polyline and always returns true. If the polyline is
        /// not a geometry collection, the list is empty. Gaps are looked for between the last point
        /// of each part and the first point of the next, and between consecutive segments inside
        /// each part.
        /// </summary>
        private bool GetGaps(IPolyline routePolyline, Lrs lrs, Network network, string routeId, DateTime? routeStartDate, DateTime? routeEndDate, out List<GapInfo> gapInfos)
        {
            gapInfos = new List<GapInfo>();

            var parts = routePolyline as IGeometryCollection;
            if (parts == null)
            {
                return true;
            }

            for (int i = 0; i < parts.GeometryCount; i++)
            {
                IPoint fromPoint;
                IPoint toPoint;

                IPath part = parts.Geometry[i] as IPath;
                var segments = part as ISegmentCollection;

                IPath nextPart = null;
                // The last part has no following part, so no gap between parts is checked for it.
                if (i < parts.GeometryCount - 1)
                {
                    nextPart = parts.Geometry[i + 1] as IPath;
                }

                //  Check for gap between the last segment of this part and the first segment of the next part
                if (nextPart != null)
                {
                    fromPoint = part.ToPoint;
                    toPoint = nextPart.FromPoint;

                    GapType gapType;
                    // Checks between parts only use FindGap. The calibration-point fallback
                    // applies only to gaps between segments.
                    if (FindGap(fromPoint, toPoint, out gapType))
                    {
                        gapInfos.Add(new GapInfo(fromPoint, toPoint, gapType));
                    }
                }

                //  Check for gap between segments of a given part
                for (int j = 0; j < segments.SegmentCount - 1; j++)
                {
                    fromPoint = segments.Segment[j].ToPoint;
                    toPoint = segments.Segment[j + 1].FromPoint;

                    GapType gapType;
                    if (FindGap(fromPoint, toPoint, out gapType))
                    {
                        gapInfos.Add(new GapInfo(fromPoint, toPoint, gapType));
                    }
                    else if (FindMeasureGapWorkaround(lrs, network, routeId, routeStartDate, routeEndDate, segments.Segment[j]))
                    {
                        // In this case the recorded gap spans segment j from its FromPoint to its
                        // ToPoint, because fromPoint holds that segment's ToPoint.
                        gapInfos.Add(new GapInfo(segments.Segment[j].FromPoint, fromPoint, RouteExporterController.GapType.MeasureGap));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares two points that should coincide. A measure gap means the M values differ by
        /// more than the M tolerance, and a physical gap means the points do not touch. Both can be
        /// true at once.
        /// </summary>
        private bool FindGap(IPoint point1, IPoint point2, out GapType gapType)
        {
            // gapType already holds a value when false is returned, so callers must look at it
            // only when the result is true.
            gapType = GapType.MeasureGap;

            // If either M value is NaN, no gap is reported of any type, not even a physical one.
            if (Double.IsNaN(point1.M) || Double.IsNaN(point2.M)) return false;

            var sr = point1.SpatialReference as ISpatialReferenceTolerance;

            //  Compare the measures of the points using the m tolerance
            bool measureGap = Math.Abs(point1.M - point2.M) > sr.MTolerance;

            //  Compare the XYs of the points
            bool physicalGap = (!point1.TouchesPoint(point2));

            // The four outcomes are: not touching with a measure gap gives Both, not touching
            // without one gives PhysicalGap, touching with a measure gap gives MeasureGap, and
            // touching without one gives no gap.
            if (physicalGap)
            {
                if (measureGap)
                {
                    gapType = GapType.Both;
                    return true;
                }
                else
                {
                    gapType = GapType.PhysicalGap;
                    return true;
                }
            }
            else
            {
                if (measureGap)
                {
                    gapType = GapType.MeasureGap;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Flags a very short segment with a real measure change as a measure gap when both of its
        /// end measures match calibration points on the same network, route and dates.
        /// </summary>
        private bool FindMeasureGapWorkaround(Lrs lrs, Network network, string routeId, DateTime? routeStartDate, DateTime? routeEndDate, ISegment segment)
        {
            //  Short circuit the check for long segments, or for segments with little or no measure change.
            //  Note these checks use bit tolerances - they are just an attempt to address the NaN segments.
            var sr = segment.SpatialReference as ISpatialReferenceTolerance;
            // Example: with an XY tolerance of 0.001, any segment longer than 0.005 is skipped. So
            // are segments with a NaN measure at either end and segments whose measure change is
            // within the M tolerance.
            if (segment.Length > 5 * sr.XYTolerance ||
                Double.IsNaN(segment.FromPoint.M)   ||
                Double.IsNaN(segment.ToPoint.M)     ||
                Math.Abs(segment.ToPoint.M - segment.FromPoint.M) <= sr.MTolerance)      
            {
                return false;
            }

            //  Check to see if the From and To measures of the segment also exist as
            //  error calibration points.  If so, there are route errors (NaNs or reversals) involved.
            var curCandidateCalibrationPoints = (from cp in _calibrationPointCache
                                                 where cp.NetworkId.Value == network.NetworkId &&
                                                       cp.RouteId == routeId &&
                                                       GenericUtils.TimeSpansOverlap(cp.FromDate, cp.ToDate, routeStartDate, routeEndDate)
                                                 select cp).ToList();

            // Each end measure must match some calibration point within the M tolerance, and the
            // two matches may come from different points. Calibration points without an LRM
            // measure are ignored.
            if (curCandidateCalibrationPoints.Exists(cp => cp.LRMMeasure != null && Math.Abs(cp.LRMMeasure.Value - segment.FromPoint.M) <= sr.MTolerance) &&
                curCandidateCalibrationPoints.Exists(cp => cp.LRMMeasure != null && Math.Abs(cp.LRMMeasure.Value - segment.ToPoint.M) <= sr.MTolerance))
            {
                return true;
            }
            
            return false;
        }

        #endregion

        #region Output Tables

        /// <summary>
        /// Creates the output objects in a fixed order: Route, Gap, Concurrency, LRM translation,
        /// details, then networks. It stops at the first one that fails and leaves anything already
        /// created in place.
        /// </summary>
        private bool CreateOutputTables(IWorkspace workspace, IGeometryDef geometryDef)
        {
            if (!CreateRouteFC(workspace, geometryDef))
            {
                // Each failing create method has already logged its own error text, so this adds a
                // second, more general error.
                _gpMessages.AddError(0, Properties.Resources.CannotCreateRouteFeatureClass);
                return false;
            }

            if (!CreateGapTable(workspace))
            {
                _gpMessages.AddError(0, Properties.Resources.CannotCreateGapTable);
                return false;
            }

            if (!CreateConcurrencyTable(workspace))
            {
                _gpMessages.AddError(0, Properties.Resources.CannotCreateConcurrencyTable);
                return false;
            }

            if (!CreateLrmTranslationTable(workspace))
            {
                _gpMessages.AddError(0, Properties.Resources.CannotCreateLRMTranslationTable);
                return false;
            }

            if (!CreateDetailsTable(workspace))
            {
                _gpMessages.AddError(0, Properties.Resources.CannotCreateExportDetailsTable);
                return false;
            }

            if (!CreateNetworksTable(workspace))
            {
                _gpMessages.AddError(0, Properties.Resources.CannotCreateNetworksTable);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds the Route feature class from the required feature fields, which include the
        /// object id and shape fields, plus network id, route id, start and end measures and start
        /// and end dates. The new class is stored in _routeFC.
        /// </summary>
        private bool CreateRouteFC(IWorkspace workspace, IGeometryDef geometryDef)
        {
            try
            {
                IObjectClassDescription objectClassDescription = new FeatureClassDescriptionClass();
                IFields fields = objectClassDescription.RequiredFields;
                IFieldsEdit fieldsEdit = fields as IFieldsEdit;

                IField field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = NETWORK_ID_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = ROUTE_ID_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                // Route ids are limited to ROUTE_ID_FIELD_LENGTH characters, and the Gap and
                // Concurrency tables use the same limit.
                fieldEdit.Length_2 = ROUTE_ID_FIELD_LENGTH;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = START_MEASURE_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = END_MEASURE_FIELD_NAME;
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

                // If no geometry field is found, the name stays empty and is passed that way to
                // CreateFeatureClass.
                string shapeFieldName = "";
                // Finds the geometry field among the required fields and gives it the caller's
                // geometry definition, which sets the shape type and spatial reference of the new
                // class.
                for (int i = 0; i < fields.FieldCount; i++)
                {
                    if (fields.Field[i].Type == esriFieldType.esriFieldTypeGeometry)
                    {
                        field = fields.Field[i];
                        shapeFieldName = field.Name;
                        (field as IFieldEdit).GeometryDef_2 = geometryDef;
                        break;
                    }
                }
                var featureWorkspace = workspace as IFeatureWorkspace;
                // If a Route class already exists in the workspace, CreateFeatureClass throws, and
                // the catch below turns that into a false result.
                _routeFC = featureWorkspace.CreateFeatureClass("Route", fields, objectClassDescription.InstanceCLSID, null, esriFeatureType.esriFTSimple, shapeFieldName, "");
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged at info level and also reported to the geoprocessing
                // messages, so the caller sees them even without looking at the log.
                Logger.InfoException("CreateRouteFC() failed: " + e.Message, e);
                _gpMessages.AddError(0, "CreateRouteFC() failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the non-spatial Gap table with route id, start and end measures of the gap, an
        /// integer gap type and start and end dates. The table is stored in _gapTable.
        /// </summary>
        private bool CreateGapTable(IWorkspace workspace)
        {
            try
            {
                IObjectClassDescription objectClassDescription = new ObjectClassDescriptionClass();
                IFields fields = objectClassDescription.RequiredFields;
                IFieldsEdit fieldsEdit = fields as IFieldsEdit;

                IField field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = ROUTE_ID_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                fieldEdit.Length_2 = ROUTE_ID_FIELD_LENGTH;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = GAP_START_MEASURE_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = GAP_END_MEASURE_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = GAP_TYPE_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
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

                var featureWorkspace = workspace as IFeatureWorkspace;
                // Uses plain object class fields and the object class CLSID, so the table has no
                // geometry.
                _gapTable = featureWorkspace.CreateTable("Gap", fields, objectClassDescription.InstanceCLSID, null, "");
                return true;
            }
            catch (Exception e)
            {
                Logger.InfoException("CreateGapTable() failed: " + e.Message, e);
                _gpMessages.AddError(0, String.Format(Properties.Resources.CreateGapTableError, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Creates the Concurrency table. Each row pairs a dominant route id and measure range with
        /// a subordinate route id and measure range, along with start and end dates. The table is
        /// stored in _concurrencyTable.
        /// </summary>
        private bool CreateConcurrencyTable(IWorkspace workspace)
        {
            try
            {
                IObjectClassDescription objectClassDescription = new ObjectClassDescriptionClass();
                IFields fields = objectClassDescription.RequiredFields;
                IFieldsEdit fieldsEdit = fields as IFieldsEdit;

                IField field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = DOMINANT_ROUTE_ID_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                fieldEdit.Length_2 = ROUTE_ID_FIELD_LENGTH;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = DOMINANT_START_MEASURE_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = DOMINANT_END_MEASURE_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = SUBORDINATE_ROUTE_ID_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                fieldEdit.Length_2 = ROUTE_ID_FIELD_LENGTH;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = SUBORDINATE_START_MEASURE_FIELD_NAME;
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                fieldsEdit.AddField(field);

                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = SUBORDINATE_END_MEASURE_FIELD_NAME;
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

                var featureWorkspace = workspace as IFeatureWorkspace;
                _concurrencyTable = featureWorkspace.CreateTable("Concurrency", fields, objectClassDescription.InstanceCLSID, null, "");

                return true;
            }
            catch (Exception e)
            {
                Logger.InfoException("CreateConcurrencyTable() failed: " + e.Message, e);
                // The error text is formatted from a resource string around the exception message,
                // as in CreateGapTable.
                _gpMessages.AddError(0, String.Format(Properties.Resources.CreateConcurrencyTableError, e.Message));
                return false;
            }
        }

        #endregion
    }
}
