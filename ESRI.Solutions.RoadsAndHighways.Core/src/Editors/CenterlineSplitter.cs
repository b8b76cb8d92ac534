/*
 * Cuts the centerlines under a selected route section at its from and to points and rewrites the
 * centerline and centerline sequence tables to match. The route-level entry point first calls the
 * geometric SplitCenterlines, which sorts the pieces into outer pieces (beyond the section ends)
 * and middle pieces (inside the section) by comparing route measures. For each old centerline cut
 * this way, it deletes the row and inserts new rows with fresh roadway GUIDs, one per piece, then
 * repeats the same swap for every sequence row of that roadway. The middle pieces, renamed to
 * their new GUIDs, become the route's shared centerlines. Any failure in these steps is logged and
 * raised as an LrsException.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.HelperClasses;
using NLog;
using Resources=ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources;

namespace ESRI.Solutions.RoadsAndHighways.Core.Editors
{
    public class CenterlineSplitter
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void SplitCenterlines(SelectedRouteHelper route)
        {
            // A whole-route selection needs no cutting, so the underlying centerlines are shared
            // as they are.
            if (route.EntireRoute)
            {
                route.SharedUnderlyingCenterlines = route.UnderlyingCenterlines;
                return;
            }

            if (!SplitCenterlines(route.Lrs,
                route.UnderlyingCenterlines, route.RoutePolyline,
                route.FromPoint, route.ToPoint, route.UserDefinedFromM.Value, route.UserDefinedToM.Value,
                out var leftrightCenterlines, out var midCenterlines))
            {
                _logger.Error("SplitCenterlines(): Unable to split centerlines");
                throw new LrsException(Resources.CannotSplitCenterlines);

            }

            // The same Centerline objects are renamed in the loop below, so the shared list ends
            // up holding the new roadway GUIDs.
            route.SharedUnderlyingCenterlines = midCenterlines;

            _logger.Info("Centerline splitter: starting splitting centerlines");
            for (int i = 0; i < leftrightCenterlines.Count; i++)
            {
                var oldRoadwayId = leftrightCenterlines[i].RoadwayId.Value;
                var newRoadwayId1 = Guid.NewGuid();
                var newRoadwayId2 = Guid.NewGuid();

                // True when one centerline holds the whole section: for example, one centerline A
                // with the section inside it yields outer pieces [A before, A after] and middle [A
                // between], all with the same id. A is then replaced by three rows: id1 holds the
                // before piece, id2 the middle piece and id3 the after piece.
                var threeParts =
                    (i == 0 && leftrightCenterlines.Count == 2 && midCenterlines.Count == 1 &&
                     leftrightCenterlines[0].RoadwayId == leftrightCenterlines[1].RoadwayId);

                Guid? newRoadwayId3 = null;
                IGeometry newShape3 = null;
                if (threeParts)
                {
                    newRoadwayId3 = Guid.NewGuid();
                    newShape3 = leftrightCenterlines[i + 1].Shape;
                }

                for (var j = 0; j < midCenterlines.Count; j++)
                {
                    if (midCenterlines[j].RoadwayId == oldRoadwayId)
                    {
                        if (!ReplaceCenterlineRow(route.Lrs, oldRoadwayId, newRoadwayId1, newRoadwayId2, newRoadwayId3,
                            leftrightCenterlines[i].Shape,
                            midCenterlines[j].Shape, newShape3))
                        {
                            _logger.Error("SplitCenterlines(): Unable to replace centerline row");
                            throw new LrsException(Resources.CannotSplitCenterlines);
                        }

                        // Renaming the middle piece stops a later outer piece with the same old id
                        // from matching it again.
                        midCenterlines[j].RoadwayId = newRoadwayId2;

                        if (!ReplaceCenterlineSequenceRow(route.Lrs, oldRoadwayId, newRoadwayId1, newRoadwayId2,
                            newRoadwayId3))
                        {
                            _logger.Error("SplitCenterlines(): Unable to replace centerline sequence row");
                            throw new LrsException(Resources.CannotSplitCenterlines);
                        }
                    }
                }

                // In the three-part case the second outer piece has already been written as id3
                // and its old row is gone, so processing it again would fail.
                if (threeParts)
                {
                    break;
                }
            }

            _logger.Info("Centerline splitter: finished splitting centerlines");
        }

        /// <summary>
        /// Splits the first centerline at point1 and the last one at point2 (or the remainder of
        /// the single centerline at point2). Outer pieces go to leftrightCenterlines and the rest
        /// to midCenterlines, with the whole centerlines in between copied unchanged. Returns false
        /// when a split fails, a measure cannot be found, or any exception is thrown; an empty list
        /// fails this way because of the index.
        /// </summary>
        public static bool SplitCenterlines(Lrs lrs, List<Centerline> centerlines, IPolyline routePolyline, IPoint point1, IPoint point2,
            double fromM, double toM, out List<Centerline> leftrightCenterlines, out List<Centerline> midCenterlines)
        {
            leftrightCenterlines = new List<Centerline>();
            midCenterlines = new List<Centerline>();

            try
            {

                // A from measure above the to measure means the section runs against increasing
                // measures, which flips the comparisons below.
                bool reversed = fromM > toM;

                IPolyline p1, p2;
                // The shape is cloned because SplitAtPoint adds a vertex to the polyline it is
                // given.
                var polyline = centerlines[0].Shape.Clone() as IPolyline;

                if (!SplitPolyline(polyline, point1, out p1, out p2))
                {
                    return false;
                }

                double? m = null;
                if (!p1.IsEmpty)
                {
                    m = GetMValue(lrs, routePolyline, p1.FromPoint);
                    if (m == null)
                    {
                        return false;
                    }
                }

                var cl = new Centerline(centerlines[0]);
                // Example with fromM 10 and toM 20 on a centerline running from M 0 to 30: p1
                // covers 0–10 and p2 covers 10–30. m is 0, which is <= 10, so p1 is the outer
                // piece.
                if (!reversed)
                {
                    cl.Shape = (m == null || m <= fromM) ? p1 : p2;
                }
                else
                {
                    cl.Shape = (m == null || m >= fromM) ? p1 : p2;
                }
                if (!cl.Shape.IsEmpty)
                {
                    leftrightCenterlines.Add(cl);
                }

                // With several centerlines, the piece inside the section and the untouched middle
                // centerlines go into the middle list now. With one centerline, the inside piece
                // is cut again below instead.
                if (centerlines.Count > 1)
                {
                    var mid = new Centerline(centerlines[0]);
                    mid.Shape = (cl.Shape == p2) ? p1 : p2;
                    if (!mid.Shape.IsEmpty)
                    {
                        midCenterlines.Add(mid);
                    }
                    for (var i = 1; i <= centerlines.Count - 2; i++)
                    {
                        mid = new Centerline(centerlines[i]);
                        midCenterlines.Add(mid);
                    }
                }

                if (centerlines.Count > 1)
                {
                    polyline = centerlines[centerlines.Count - 1].Shape.Clone() as IPolyline;
                }
                else
                {
                    // Continuing the example, the remainder 10–30 is what gets split at point2.
                    polyline = (cl.Shape == p2) ? p1 : p2;
                }

                if (!SplitPolyline(polyline, point2, out p1, out p2))
                {
                    return false;
                }

                m = null;
                if (!p1.IsEmpty)
                {
                    m = GetMValue(lrs, routePolyline, p1.FromPoint);
                    if (m == null)
                    {
                        return false;
                    }
                }

                cl = new Centerline(centerlines[centerlines.Count - 1]);
                // Continuing the example: splitting 10–30 at M 20 gives p1 10–20 and p2 20–30. m
                // is 10, which is <= 20, so p2 (20–30) is outer and p1 becomes the last middle
                // piece.
                if (!reversed)
                {
                    cl.Shape = (m != null && m <= toM) ? p2 : p1;
                }
                else
                {
                    cl.Shape = (m == null || m < toM) ? p1 : p2;
                }
                if (!cl.Shape.IsEmpty)
                {
                    leftrightCenterlines.Add(cl);
                }
                var lastMid = new Centerline(centerlines[centerlines.Count - 1]);
                // The pieces are compared as references, so the middle piece is whichever split
                // result was not chosen as outer.
                lastMid.Shape = (cl.Shape == p2) ? p1 : p2;
                if (!lastMid.Shape.IsEmpty)
                {
                    midCenterlines.Add(lastMid);
                }
            }
            catch (Exception e)
            {
                _logger.ErrorException(e.Message, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the part of the polyline before the point as polyline1 and the part after it as
        /// polyline2. Either part may be empty when the point sits at an end. Exceptions are logged
        /// and give false.
        /// </summary>
        public static bool SplitPolyline(IPolyline polyline, IPoint point, out IPolyline polyline1, out IPolyline polyline2)
        {
            polyline1 = null;
            polyline2 = null;

            object oMissing = Type.Missing;

            try
            {
                bool fromPoint;

                // For a lollipop whose first part already ends at the point, the lollipop's own
                // two parts are returned without splitting.
                if (LollipopUtils.IsLollipop(polyline, out polyline1, out polyline2, out fromPoint))
                {
                    if (polyline1.ToPoint.TouchesPoint(point))
                    {
                        return true;
                    }
                }

                ISegmentCollection sc = polyline as ISegmentCollection;
                polyline.SplitAtPoint(point, true, false, out _, out var spIndex, out var spSegIndex);

                // calculate the total number of segments
                for (int i = 0; i < spIndex; i++)
                {
                    ESRI.ArcGIS.Geometry.IPath path = (polyline as IGeometryCollection).Geometry[i] as ESRI.ArcGIS.Geometry.IPath;

                    // SplitAtPoint reports a segment index within the split part; adding the
                    // segment counts of earlier parts turns it into an index over all segments.
                    // For example, a part of 3 segments followed by index 2 in part 1 gives 5.
                    spSegIndex += (path as ISegmentCollection).SegmentCount;
                }

                // Each half copies the source's spatial reference and Z/M awareness so the copied
                // segments keep their values.
                polyline1 = new PolylineClass();
                var sc1 = polyline1 as ISegmentCollection;
                polyline1.SpatialReference = polyline.SpatialReference;
                (polyline1 as IZAware).ZAware = (polyline as IZAware).ZAware;
                (polyline1 as IMAware).MAware = (polyline as IMAware).MAware;
                for (int i = 0; i < spSegIndex; i++)
                {
                    sc1.AddSegment(sc.get_Segment(i), ref oMissing, ref oMissing);
                }
                polyline1.Simplify(true, true);

                polyline2 = new PolylineClass();
                var sc2 = polyline2 as ISegmentCollection;
                polyline2.SpatialReference = polyline.SpatialReference;
                (polyline2 as IZAware).ZAware = (polyline as IZAware).ZAware;
                (polyline2 as IMAware).MAware = (polyline as IMAware).MAware;
                for (int i = spSegIndex; i < sc.SegmentCount; i++)
                {
                    sc2.AddSegment(sc.get_Segment(i), ref oMissing, ref oMissing);
                }
                polyline2.Simplify(true, true);

            }
            catch (Exception exc)
            {
                _logger.ErrorException(exc.Message, exc);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns one polyline per part of a multipart polyline. A polyline with at most one part
        /// is returned itself, not copied. A null input or one that is not a geometry collection
        /// gives an empty list. On an exception, the parts built so far are returned.
        /// </summary>
        public static List<IGeometry> SplitMultipartPolyline(IPolyline polyline)
        {
            var splitLines = new List<IGeometry>();

            try
            {
                var multiGeom = polyline as IGeometryCollection;
                if (multiGeom != null)
                {
                    if (multiGeom.GeometryCount <= 1)
                    {
                        splitLines.Add(polyline);
                    }
                    else
                    {
                        for (int i = 0; i < multiGeom.GeometryCount; i++)
                        {
                            var sc = multiGeom.Geometry[i] as IPath as ISegmentCollection;
                            IPolyline sp = new PolylineClass();
                            ISegmentCollection sc1 = sp as ISegmentCollection;
                            sp.SpatialReference = polyline.SpatialReference;
                            (sp as IZAware).ZAware = (polyline as IZAware).ZAware;
                            (sp as IMAware).MAware = (polyline as IMAware).MAware;
                            for (int j = 0; j < sc.SegmentCount; j++)
                            {
                                object before = Type.Missing;
                                object after = Type.Missing;
                                sc1.AddSegment(sc.get_Segment(j), ref before, ref after);
                            }
                            sp.Simplify(true, true);

                            splitLines.Add(sp);
                        }
                    }
                }
                return splitLines;
            }
            catch (Exception exc)
            {
                _logger.ErrorException(exc.Message, exc);
                return splitLines;
            }
        }

        /// <summary>
        /// Measures the point against the route shape. NaN or an exception gives null, which
        /// SplitCenterlines treats as failure.
        /// </summary>
        private static double? GetMValue(Lrs lrs, IPolyline routeShape, IPoint point)
        {
            try
            {
                var measureIdentifier = new MeasureIdentifier(lrs, 9, false);
                var m = measureIdentifier.GetMAtPoint(routeShape, point);

                return !double.IsNaN(m) ? m : (double?)null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the centerline row of the old roadway and inserts two or three rows in its
        /// place. A single object is reused, so each Add inserts its current id and shape while
        /// keeping the other attributes. TemporalViewDate is cleared before the lookup. Any
        /// exception gives false.
        /// </summary>
        private static bool ReplaceCenterlineRow(Lrs lrs, Guid oldRoadwayId, Guid newRoadwayId1, Guid newRoadwayId2,
            Guid? newRoadwayId3, IGeometry newShape1, IGeometry newShape2, IGeometry newShape3)
        {
            try
            {
                var centerlineRep = new CenterlineRepository(lrs, false);
                centerlineRep.TemporalViewDate = null;
                var centerline = centerlineRep.GetSingleByRoadwayId(oldRoadwayId);
                centerlineRep.Delete(centerline);
                _logger.Info($"Deleted centerline:  ObjectId = {centerline.ObjectId}     RoadwayId = {{{oldRoadwayId}}}");

                centerline.RoadwayId = newRoadwayId1;
                centerline.Shape = newShape1;
                centerlineRep.Add(centerline);
                _logger.Info($"Inserted centerline:  ObjectId = {centerline.ObjectId}     RoadwayId = {{{newRoadwayId1}}}");

                centerline.RoadwayId = newRoadwayId2;
                centerline.Shape = newShape2;
                centerlineRep.Add(centerline);
                _logger.Info($"Inserted centerline:  ObjectId = {centerline.ObjectId}     RoadwayId = {{{newRoadwayId2}}}");
                if (newRoadwayId3.HasValue)
                {
                    centerline.RoadwayId = newRoadwayId3;
                    centerline.Shape = newShape3;
                    centerlineRep.Add(centerline);
                    _logger.Info($"Inserted centerline:  ObjectId = {centerline.ObjectId}     RoadwayId = {{{newRoadwayId3}}}");
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces each sequence row of the old roadway with one row per new roadway GUID, reusing
        /// the same object so route and dates carry over. A null result counts as success, and an
        /// exception gives false.
        /// </summary>
        private static bool ReplaceCenterlineSequenceRow(Lrs lrs, Guid oldRoadwayId, Guid newRoadwayId1, Guid newRoadwayId2,
            Guid? newRoadwayId3)
        {
            try
            {
                var centerlineSequenceRepository = new CenterlineSequenceRepository(lrs, false);
                centerlineSequenceRepository.TemporalViewDate = null;
                var sequences = centerlineSequenceRepository.GetMultipleByRoadwayId(oldRoadwayId);
                if (sequences != null)
                {
                    foreach (var sequence in sequences)
                    {
                        centerlineSequenceRepository.Delete(sequence);
                        _logger.Info($"Deleted centerline sequence row:  ObjectId = {sequence.ObjectId}");

                        sequence.RoadwayId = newRoadwayId1;
                        centerlineSequenceRepository.Add(sequence);
                        _logger.Info($"Inserted centerline sequence row:  ObjectId = {sequence.ObjectId}");

                        sequence.RoadwayId = newRoadwayId2;
                        centerlineSequenceRepository.Add(sequence);
                        _logger.Info($"Inserted centerline sequence row:  ObjectId = {sequence.ObjectId}");
                        if (newRoadwayId3.HasValue)
                        {
                            sequence.RoadwayId = newRoadwayId3;
                            centerlineSequenceRepository.Add(sequence);
                            _logger.Info($"Inserted centerline sequence row:  ObjectId = {sequence.ObjectId}");
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
