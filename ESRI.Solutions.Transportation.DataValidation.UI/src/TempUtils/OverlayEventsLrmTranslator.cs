/*
 * Translates route and measure locations from a source network to routes of a target network by
 * overlaying geometry. Translate fetches the source routes for the distinct location route ids,
 * projected into the target network's spatial reference. For each location it builds a point at
 * its measure, a subcurve for its measure range, or the whole route, then searches target routes
 * that intersect it. Point intersections give a single measure, and line intersections give one
 * ascending from/to measure pair per path, all gathered into one list of QryRouteInfo.
 * Cancellation returns null and discards any partial results.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.ArcGIS.esriSystem;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ExtensionMethods = ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Model;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal class OverlayEventsLrmTranslator
    {
        /// <summary>
        /// Supplies the source LRS, network and route id field names used to read input routes.
        /// </summary>
        private NetworkLayerInfo _sourceNetworkLayer;
        private IGPMessages _messages;

        public OverlayEventsLrmTranslator(NetworkLayerInfo sourceNetworkLayer, IGPMessages messages)
        {
            _sourceNetworkLayer = sourceNetworkLayer;
            _messages = messages;
        }

        /// <summary>
        /// Returns one QryRouteInfo per intersection piece, and null if cancelled. Locations whose
        /// route is missing, has an empty shape, or has no Ms produce no entries.
        /// </summary>
        public List<QryRouteInfo> Translate(
            ITrackCancel trackCancel,
            Lrs targetLrs,
            Network targetNetwork,
            QueryAttributeSetParameters qryParams)
        {
            // The distinct ids keep the source route query from repeating a route.
            IList<string> locationRouteIds = qryParams.Locations.Select(x => x.RouteId).Distinct().ToList();

            #region  Input route info

            Lrs sourceLrs = _sourceNetworkLayer.LrsInfo.Lrs;
            Network sourceNetwork = _sourceNetworkLayer.Network;

            #endregion

            List<QryRouteInfo> returnList = new List<QryRouteInfo>();

            using (ComReleaser comReleaser = new ComReleaser())
            {
                IFeatureWorkspace sourceWorkspace = sourceLrs.FeatureWorkspace;
                IFeatureWorkspace targetWorkspace = targetLrs.FeatureWorkspace;

                // Each network feature class is opened by the name its LRS qualifies, in that
                // LRS's own workspace.
                IFeatureClass sourceNetworkFeatureClass = sourceWorkspace.OpenFeatureClass(sourceLrs.GetFullyQualifiedName(sourceNetwork.PersistedFeatureClassName));
                IFeatureClass targetNetworkFeatureClass = targetWorkspace.OpenFeatureClass(targetLrs.GetFullyQualifiedName(targetNetwork.PersistedFeatureClassName));

                // Source routes are queried in this reference so their derived geometries can be
                // intersected directly with target features.
                ISpatialReference outSR = ((IGeoDataset)targetNetworkFeatureClass).SpatialReference;

                // Query route geometries
                IFeatureCursor sourceNetworkCursor = QueryUtil.QueryRoutes(sourceNetworkFeatureClass, _sourceNetworkLayer,
                locationRouteIds, outSR);

                comReleaser.ManageLifetime(sourceNetworkCursor);

                // The source network's route id field, located in the source cursor.
                int targetNetworkRouteIdFieldIndex = sourceNetworkCursor.FindField(_sourceNetworkLayer.Network.PersistedFeatureClassRouteIdFieldName);

                IFeature targetNetworkFeature;

                while ((targetNetworkFeature = sourceNetworkCursor.NextFeature()) != null)
                {
                    IPolyline networkPolyline = targetNetworkFeature.Shape as IPolyline;
                    // A route without Ms cannot place measures, so it is skipped.
                    if (networkPolyline.IsNullOrEmpty() || !networkPolyline.IsMAware())
                    {
                        continue;
                    }

                    string sourceRouteId =
                        targetNetworkFeature.Value[targetNetworkRouteIdFieldIndex].ToNullableString();
                    if (string.IsNullOrEmpty(sourceRouteId))
                    {
                        continue;
                    }

                    // Several locations may sit on one source route, and each one is overlaid
                    // separately.
                    IEnumerable<RouteMeasureLocation> locations = qryParams.Locations.Where(x => x.RouteId == sourceRouteId).ToList();
                    foreach (RouteMeasureLocation location in locations)
                    {
                        IGeometry sourceGeometry = null;

                        if (networkPolyline is IMSegmentation)
                        {
                            IMSegmentation mSegmentation = networkPolyline as IMSegmentation;
                            double? fMeasure = location.FromMeasure;
                            double? tMeasure = location.ToMeasure;

                            // A missing end of a range falls back to the route's extent. For
                            // example, FromMeasure 5 with no ToMeasure on a route measured 0 to 20
                            // gives the subcurve from 5 to 20.
                            if (fMeasure != null || tMeasure != null)
                            {
                                double fm = fMeasure != null ? (double)fMeasure : mSegmentation.MMin;
                                double tm = tMeasure != null ? (double)tMeasure : mSegmentation.MMax;

                                IPolyline subcurve = networkPolyline.GetSubcurveBetweenMs(fm, tm);

                                if (!subcurve.IsNullOrEmpty())
                                {
                                    sourceGeometry = subcurve;
                                }
                            }
                            else
                            {
                                // A single measure becomes the first point on the route carrying
                                // that M. Later points with the same M are ignored.
                                double? m = location.Measure;
                                if (m != null)
                                {
                                    IPoint position = networkPolyline.GetFirstPointAtM((double)location.Measure);

                                    if (!position.IsNullOrEmpty())
                                    {
                                        sourceGeometry = position;
                                    }
                                }
                            }
                        }

                        // With no measures, or when extraction returns empty, the whole source
                        // route is overlaid.
                        sourceGeometry = sourceGeometry ?? networkPolyline;

                        using (ComReleaser innerComReleaser = new ComReleaser())
                        {
                            ISpatialFilter spatialFilter = new SpatialFilterClass();
                            spatialFilter.Geometry = sourceGeometry;
                            spatialFilter.GeometryField = targetNetworkFeatureClass.ShapeFieldName;
                            spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                            spatialFilter.SearchOrder = esriSearchOrder.esriSearchOrderSpatial;
                            // Only the route id and shape are fetched, since those are the only
                            // values read from target features.
                            spatialFilter.SubFields =
                                targetNetwork.PersistedFeatureClassRouteIdFieldName + "," +
                                targetNetworkFeatureClass.ShapeFieldName;

                            // The cursor is recycling, so each target feature is fully consumed
                            // before NextFeature is called again.
                            IFeatureCursor targetSpatialCursor = targetNetworkFeatureClass.Search(spatialFilter, true);
                            innerComReleaser.ManageLifetime(targetSpatialCursor);

                            // Cancellation is checked once per location, after its spatial search
                            // opens.
                            if (trackCancel != null && !trackCancel.Continue())
                            {
                                return null;
                            }

                            int targetSpatialTargetNetworkRouteIdFieldIndex =
                                targetSpatialCursor.FindField(targetNetwork.PersistedFeatureClassRouteIdFieldName);

                            // Every continue below first advances the cursor, or the loop would
                            // repeat the same feature.
                            IFeature targetSpatialTargetNetworkFeature = targetSpatialCursor.NextFeature();
                            while (targetSpatialTargetNetworkFeature != null)
                            {
                                string eventRouteId = targetSpatialTargetNetworkFeature.Value[targetSpatialTargetNetworkRouteIdFieldIndex].ToNullableString();
                                if (string.IsNullOrEmpty(eventRouteId))
                                {
                                    targetSpatialTargetNetworkFeature = targetSpatialCursor.NextFeature();
                                    continue;
                                }

                                IPolyline targetLineShape = targetSpatialTargetNetworkFeature.Shape as IPolyline;
                                if (targetLineShape.IsNullOrEmpty())
                                {
                                    targetSpatialTargetNetworkFeature = targetSpatialCursor.NextFeature();
                                    continue;
                                }

                                // The intersection dimension follows the source geometry, so a
                                // source line that only crosses a target route at a point yields
                                // an empty 1-dimensional intersection and is skipped.
                                esriGeometryDimension targetGeoDimension = sourceGeometry.GeometryType == esriGeometryType.esriGeometryPoint ?
                                    esriGeometryDimension.esriGeometry0Dimension : esriGeometryDimension.esriGeometry1Dimension;
                                IGeometry intersect = ((ITopologicalOperator)targetLineShape).Intersect(sourceGeometry,
                                    targetGeoDimension);

                                if (intersect.IsNullOrEmpty())
                                {
                                    targetSpatialTargetNetworkFeature = targetSpatialCursor.NextFeature();
                                    continue;
                                }

                                // Shared line stretches become measure ranges, one for each
                                // disconnected path of the intersection.
                                if (intersect.GeometryType == esriGeometryType.esriGeometryPolyline)
                                {
                                    IGeometryCollection intersections = intersect as IGeometryCollection;

                                    if (intersections != null)
                                    {
                                        // A single-path intersection uses the polyline's own end
                                        // points.
                                        if (intersections.GeometryCount == 1)
                                        {
                                            var returnLine = (IPolyline)intersect;
                                            returnList.Add(CreateQryRouteInfo(
                                                sourceRouteId,
                                                eventRouteId,
                                                returnLine.FromPoint,
                                                returnLine.ToPoint,
                                                targetLineShape));
                                        }
                                        else
                                        {
                                            for (int pathIndex = 0; pathIndex < intersections.GeometryCount; pathIndex++)
                                            {
                                                IPath returnPath = (IPath)intersections.get_Geometry(pathIndex);

                                                returnList.Add(CreateQryRouteInfo(
                                                  sourceRouteId,
                                                  eventRouteId,
                                                  returnPath.FromPoint,
                                                  returnPath.ToPoint,
                                                  targetLineShape));
                                            }
                                        }
                                    }
                                }
                                else if (intersect.GeometryType == esriGeometryType.esriGeometryPoint)
                                {
                                    // A point intersection gets a single measure on the target
                                    // route, which may be null.
                                    double? returnMeasure = MeasureUtil.GetMeasure((IPoint)intersect, targetLineShape);
                                    returnList.Add(CreateQryRouteInfo(
                                                sourceRouteId,
                                                eventRouteId,
                                                returnMeasure));
                                }
                                else if (intersect.GeometryType == esriGeometryType.esriGeometryMultipoint)
                                {
                                    // Each point of a multipoint intersection gives its own measure.
                                    IPointCollection intersectPoints = (IPointCollection)intersect;
                                    for (int pointIndex = 0; pointIndex < intersectPoints.PointCount; pointIndex++)
                                    {
                                        double? returnMeasure = MeasureUtil.GetMeasure(intersectPoints.get_Point(pointIndex), targetLineShape);
                                        returnList.Add(CreateQryRouteInfo(
                                                    sourceRouteId,
                                                    eventRouteId,
                                                    returnMeasure));
                                    }
                                }

                                // Advances to the next target route for the same location.
                                targetSpatialTargetNetworkFeature = targetSpatialCursor.NextFeature();
                            }
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Builds a result with a single measure, a from/to range, or both left null, as the caller
        /// passes them.
        /// </summary>
        private QryRouteInfo CreateQryRouteInfo(
            string locationRouteId,
            string eventRouteId,
            double? measure,
            double? fromMeasure = null,
            double? toMeasure = null)
        {
            return new QryRouteInfo
            {
                LocationRouteId = locationRouteId,
                EventRouteId = eventRouteId,
                Measure = measure,
                FromMeasure = fromMeasure,
                ToMeasure = toMeasure
            };
        }

        /// <summary>
        /// Measures the two end points on the target route and orders them ascending. For example,
        /// from 12 and to 4 become 4 and 12. If either measure is null, no swap is made.
        /// </summary>
        private QryRouteInfo CreateQryRouteInfo(
            string locationRouteId,
            string eventRouteId,
            IPoint fromPoint,
            IPoint toPoint,
            IPolyline targetShape)
        {
            double? fm = MeasureUtil.GetMeasure(fromPoint, targetShape);
            double? tm = MeasureUtil.GetMeasure(toPoint, targetShape);
            if (fm != null && tm != null && fm > tm)
            {
                double? swap = fm;
                fm = tm;
                tm = swap;
            }

            return CreateQryRouteInfo(
                locationRouteId,
                eventRouteId,
                null,
                fm,
                tm);
        }
    }
}
