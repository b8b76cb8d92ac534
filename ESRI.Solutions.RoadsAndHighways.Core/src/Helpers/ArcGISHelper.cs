/*
 * Static ArcObjects helpers, grouped in three parts. The first builds spatial filters: a plain
 * intersects filter, and a filter around a point made from a small rectangle that is made Z-aware
 * when the feature class stores Z. The second compares polyline end points with each other or with
 * a point to find where two lines meet and which end is touched. The third advances a progress
 * dialog and reports whether work should continue. None of these methods share state, so they can
 * be called in any order.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;
using NLog;
using System;
using System.Linq;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    public static class ArcGISHelper
    {
        static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Create an intersect query
        /// </summary>
        /// <param name="geometry">Geometry to intersect with (envleope or geometry)</param>
        /// <param name="shapeFieldName">Shape fild name for the feature class leave null if not known</param>
        /// <returns>Intersect query</returns>
        public static ISpatialFilter CreateIntersectSpatialQuery(IGeometry geometry, string shapeFieldName)
        {
            // Builds an intersects filter with no where clause, and shapeFieldName is passed
            // through exactly as given, including null.
            return new SpatialFilterClass { Geometry = geometry, GeometryField = shapeFieldName, SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects };
        }

        /// <summary>
        /// Compare the start and end point of two polylines
        /// </summary>
        /// <param name="routeGeo">The Route geometry</param>
        /// <param name="sourceGeo">The geomtery to look for a touching point</param>
        /// <param name="touchingPoint">Return the touching point</param>
        /// <param name="routesToOrFromTouching">Determines if the touching point is from the route to or from the based on the geometry ordering</param>
        /// <returns></returns>
        public static bool ComparePolylineStartAndEndPoints(IGeometry routeGeo,
                                                            IGeometry sourceGeo,
                                                            out IPoint touchingPoint,
                                                            out FromOrToTouching routesToOrFromTouching)
        {
            // Both geometries must be polylines. The four end points are read once and then tested
            // in a fixed order, and the first match wins, so a source touching the route at both
            // ends reports only the earlier case.
            var routePolyline = routeGeo as IPolyline6;
            var sourcePolyLine = sourceGeo as IPolyline6;

            var routeFromPoint = routePolyline.FromPoint;
            var routeToPoint = routePolyline.ToPoint;
            var sourceFromPoint = sourcePolyLine.FromPoint;
            var sourceToPoint = sourcePolyLine.ToPoint;

            // Defaults are set first so that a false return still leaves both outputs defined, as
            // Unknown and null.
            routesToOrFromTouching = FromOrToTouching.Unknown;
            touchingPoint = null;

            // The flag names the route end that is touched: the route's from point gives
            // FromTouching and its to point gives ToTouching, whichever end of the source meets
            // it. The returned point is that shared location.
            if (routeFromPoint.IsEqualByLocation(sourceFromPoint))
            {
                touchingPoint = sourceFromPoint;
                routesToOrFromTouching = FromOrToTouching.FromTouching;
                return true;
            }
            else if (sourceFromPoint.IsEqualByLocation(routeToPoint))
            {
                touchingPoint = routeToPoint;
                routesToOrFromTouching = FromOrToTouching.ToTouching;
                return true;
            }
            else if (sourceToPoint.IsEqualByLocation(routeFromPoint))
            {
                touchingPoint = routeFromPoint;
                routesToOrFromTouching = FromOrToTouching.FromTouching;
                return true;
            }
            else if (sourceToPoint.IsEqualByLocation(routeToPoint))
            {
                touchingPoint = routeToPoint;
                routesToOrFromTouching = FromOrToTouching.ToTouching;
                return true;
            }
            return false;
        }

        public static bool ComparePntToPolyline(IGeometry point, IGeometry polyline)
        {
            var sourcePolyLine = polyline as IPolyline6;
            var sourcePointToComare = point as IPoint;

            // True when the point coincides by location with either end of the polyline; interior
            // vertices are never tested.
            if (sourcePointToComare.IsEqualByLocation(sourcePolyLine.FromPoint))
            {
                return true;
            }
            else if (sourcePointToComare.IsEqualByLocation(sourcePolyLine.ToPoint))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests only the polyline's from point; CompareToPntToPolylineTo does the same for the to
        /// point.
        /// </summary>
        public static bool CompareFromPntToPolylineFrom(IGeometry point, IGeometry polyline)
        {
            var sourcePolyLine = polyline as IPolyline6;


            var sourcePointToComare = point as IPoint;
            if (sourcePointToComare.IsEqualByLocation(sourcePolyLine.FromPoint))
            {
                return true;
            }
            return false;
        }

        public static bool CompareToPntToPolylineTo(IGeometry point, IGeometry polyline)
        {
            var sourcePolyLine = polyline as IPolyline6;
            var sourcePointToComare = point as IPoint;
            if (sourcePointToComare.IsEqualByLocation(sourcePolyLine.ToPoint))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This classifies by which end of the source touches the route, unlike
        /// ComparePolylineStartAndEndPoints. For example, a source whose from point lies on the
        /// route's to point is FromTouching here but ToTouching there. The from-point test runs
        /// first, so a source touching at both ends is FromTouching.
        /// </summary>
        public static FromOrToTouching SgFromOrToTouching(IGeometry routeGeo, IGeometry sourceGeo)
        {
            var routePolyline = routeGeo as IPolyline6;
            var sourcePolyLine = sourceGeo as IPolyline6;

            var routeFromPoint = routePolyline.FromPoint;
            var routeToPoint = routePolyline.ToPoint;
            var sourceFromPoint = sourcePolyLine.FromPoint;
            var sourceToPoint = sourcePolyLine.ToPoint;

            if (routeFromPoint.IsEqualByLocation(sourceFromPoint)
                || sourceFromPoint.IsEqualByLocation(routeToPoint))
            {
                return FromOrToTouching.FromTouching;
            }
            else if (sourceToPoint.IsEqualByLocation(routeFromPoint)
                || sourceToPoint.IsEqualByLocation(routeToPoint))
            {
                return FromOrToTouching.ToTouching;
            }
            else
            {
                return FromOrToTouching.Unknown;
            }
        }

        /// <summary>
        /// Finds features near a point. The point's envelope is widened by the tolerance and turned
        /// into a rectangular polygon, which is made Z-aware when the class needs it. It is then
        /// combined with the given relation and where clause.
        /// </summary>
        public static IQueryFilter CreatePntSpQuery(IFeatureClass featureClass, IPoint origGeometry, esriSpatialRelEnum spatialRelation, string whereClause, double fcTolerance)
        {
            IEnvelope envp = origGeometry.Envelope;
            // With asRatio false the expansion is additive on every side. A point at (100, 50)
            // with tolerance 0.5 gives a square from 99.5 to 100.5 in x and 49.5 to 50.5 in y.
            envp.Expand(fcTolerance, fcTolerance, false);
            IGeometry geometryZAware;
            IPolygon polygon = new PolygonClass();

            ((ISegmentCollection)polygon).SetRectangle(envp);

            // When MakeZAware catches an exception it returns null, and that null is what the
            // filter receives as its geometry.
            geometryZAware = MakeZAware(polygon, featureClass);

            ISpatialFilter spatialFilter = new SpatialFilterClass
            {
                Geometry = geometryZAware,
                GeometryField = featureClass.ShapeFieldName,
                SpatialRel = spatialRelation,
                WhereClause = whereClause
            };

            return spatialFilter;
        }

        /// <summary>
        /// Defines the query filter with a Z-aware Geometry which is required for proper spatial query results
        /// </summary>
        /// <param name="newPoly"></param>
        /// <returns></returns>
        private static IPolygon MakeZAware(IPolygon newPoly, IFeatureClass featureClass)
        {
            // Only a shape field with Z gets a new polygon. Each vertex is cloned before it is
            // changed, so the polygon passed in keeps its own points.
            try
            {
                //If shape field does not have Z, exit out
                if (featureClass.Fields.get_Field(featureClass.Fields.FindField(featureClass.ShapeFieldName)).GeometryDef.HasZ == false)
                {
                    return newPoly;
                }

                IPointCollection pColl = new PolygonClass();
                ((IZAware)pColl).ZAware = true;
                // minZ is the feature class's minimum Z as returned by GetMinZ, and every vertex
                // that lacks a usable Z receives it.
                double minZ = featureClass.GetMinZ();
                object missing = Type.Missing;
                //Go through each vertex in the input geometry and explicitly define
                //a z-value for each
                IPointCollection ring = (IPointCollection)newPoly;
                for (int ptIndex = 0; ptIndex < ring.PointCount; ptIndex++)
                {
                    IPoint pt = (IPoint)((IClone)ring.get_Point(ptIndex)).Clone();
                    IZAware rzAware = pt as IZAware;

                    // A vertex that does not support IZAware is left out of the new polygon rather
                    // than copied.
                    if (rzAware != null)
                    {
                        rzAware.ZAware = true;
                        // ZSimple is false when a Z value is not a valid number, so only those
                        // vertices receive minZ; real Z values are kept.
                        if (rzAware.ZSimple == false)
                            pt.Z = minZ;
                        pColl.AddPoint(pt, ref missing, ref missing);
                    }
                }
                IZAware filterAware = (IZAware)pColl;
                filterAware.ZAware = true;
                return pColl as IPolygon;
            }
            catch (Exception ex)
            {
                // The error is shown to the user, and null goes back to CreatePntSpQuery.
                MsgHelper.ShowExceptionMessage(ex, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Error);
                return null;
            }
        }

        /// <summary>
        /// Updates the progress dialog
        /// <remarks>
        /// Steps is abstract and new steps may be added as necessary.
        /// New steps should be added after Events (last current step)
        /// and not be inserted into the middle of the steps.
        /// </remarks>
        /// </summary>
        /// <param name="progAndStep">The progress dialog and current steping 
        /// object to use for updating.</param>
        /// <returns>Success</returns>
        public static bool UpdateProgressDialog(ProgDialogObjects progAndStep)
        {
            if (progAndStep == null)
            {
                return false;
            }

            // The step comes before the message is chosen, so the position after stepping picks
            // the text. Positions 1 to 6 map to the six named stage messages in order. Any other
            // position, such as 7 after an extra call, shows the generic processing message.
            progAndStep.StepProg.Step();

            switch (progAndStep.StepProg.Position)
            {
                case 1:
                    progAndStep.StepProg.Message = CorePublicConsts.ProgressDialogValidating;
                    break;
                case 2:
                    progAndStep.StepProg.Message = CorePublicConsts.ProgressDialogUpdatingCl;
                    break;
                case 3:
                    progAndStep.StepProg.Message = CorePublicConsts.ProgressDialogUpdatingClSeq;
                    break;
                case 4:
                    progAndStep.StepProg.Message = CorePublicConsts.ProgressDialogUpdatingCp;
                    break;
                case 5:
                    progAndStep.StepProg.Message = CorePublicConsts.ProgressDialogUpdatingRoute;
                    break;
                case 6:
                    progAndStep.StepProg.Message = CorePublicConsts.ProgressDialogUpdatingUpdatingEvents;
                    break;
                default:
                    progAndStep.StepProg.Message = CorePublicConsts.ProgressDialogUpdatingProcessing;
                    break;
            }

            // The result is TrkCancel.Continue(), so false tells the caller to stop because the
            // user cancelled; a null argument also yields false.
            return progAndStep.TrkCancel.Continue();
        }

        /// <summary>
        /// Updates the progress dialog
        /// </summary>
        /// <param name="progAndStep">The progress dialog and current steping 
        /// object to use for updating.</param>
        /// <param name="steps">How many steps</param>
        /// <param name="msg">Message for step</param>
        /// <returns>Success</returns>
        public static bool UpdateProgressDialog(ProgDialogObjects progAndStep, int steps, string msg)
        {
            if (progAndStep == null)
            {
                return false;
            }

            // Advances one step at a time, up to steps times, but only while the position is below
            // MaxRange. With a step size of 1, Position 8, MaxRange 10 and steps 3, the bar
            // reaches 10 and the third step is skipped. Zero or negative steps only change the
            // message.
            for (int i = 0; i < steps; ++i)
            {
                // Bug when setting position out of range
                if (progAndStep.StepProg.Position < progAndStep.StepProg.MaxRange)
                {
                    int org = progAndStep.StepProg.Position;
                    progAndStep.StepProg.Step();
                    // If a step moved the position backwards, the original position is restored
                    // and the step is tried once more.
                    if (progAndStep.StepProg.Position < org)
                    {
                        progAndStep.StepProg.Position = org;
                        progAndStep.StepProg.Step();
                    }
                }
            }

            // The message is set even when no step was taken.
            progAndStep.StepProg.Message = msg;

            return progAndStep.TrkCancel.Continue();
        }
    }
}
