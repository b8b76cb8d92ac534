/*
 * Finds where sections of other routes in one network run over a given route between two measures.
 * For each shared stretch it gives the measures of every route on it, plus piecewise measure
 * translations. GetOverlappingSections drives the work: it gathers the target route's centerlines,
 * keeps those inside the measure range, and groups them by roadway where more than one route
 * shares the roadway. It then calls PopulateMeasures and PopulateMeasureTranslations, and finally
 * merges adjacent groups. PopulateMeasureTranslations creates one translation per section, and
 * SplitRanges cuts it at calibration points found by the helpers. The public properties are the
 * inputs, and some are rewritten during the call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    /// <summary>
    /// Holds one query (route, network, LRS, measure range and optional temporal view date) and
    /// computes its overlaps. An instance is stateful because GetOverlappingSections normalizes
    /// FromMeasure and ToMeasure in place.
    /// </summary>
    public class PrioritizeRoutesModel
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A calibration point projected onto a route. M is its measure, and DistanceAsRatio is its
        /// position along the route shape as a fraction of the shape's length, from the ratio form
        /// of QueryPointAndDistance.
        /// </summary>
        private class BreakingPoint
        {
            internal string RouteId;
            internal double M;
            internal double DistanceAsRatio;
        }

        /// <summary>
        /// A cut inside one overlap group. BreakRatio is the calibration point's position as a
        /// fraction of the section's own span, so cuts from different routes share one scale. M is
        /// that point's measure on RouteId.
        /// </summary>
        private class SplitInfo
        {
            internal string RouteId;
            internal double BreakRatio;
            internal double M;
        }

        public List<OverlappingRoutes> Overlaps { get; set; }
        public string RouteId { get; set; }
        public Network Network { get; set; }
        /// <summary>
        /// NaN in FromMeasure or ToMeasure means that end is open. GetOverlappingSections replaces
        /// NaN with an infinity and swaps reversed values, so after a call FromMeasure is never
        /// greater than ToMeasure.
        /// </summary>
        public double FromMeasure { get; set; }
        public double ToMeasure { get; set; }
        public Lrs LRS { get; set; }
        public DateTime? TemporalViewDate { get; set; }
        public List<Centerline> SelectedCenterlines { get; set; }
        /// <summary>
        /// One group of overlapping routes on a single roadway. FromMeasure and ToMeasure are on
        /// the target route, and each section holds one route's measures on the same stretch.
        /// </summary>
        class OverlappingRoutesPrivate
        {
            public double FromMeasure;
            public double  ToMeasure;
            public readonly List<OverlappingSection> OverlappingRouteSections;
            /// <summary>
            /// Both roadway ids are set to the same roadway when a group is created.
            /// PopulateMeasures still treats them as the two ends and swaps them when measures run
            /// backwards.
            /// </summary>
            public Guid FromRoadwayId;
            public Guid ToRoadwayId;

            public OverlappingRoutesPrivate()
            {
                OverlappingRouteSections = new List<OverlappingSection>();
            }

            /// <summary>
            /// The returned object gets a reference to this group's section list, not a copy.
            /// Merging into the returned object's list therefore changes the list seen through this
            /// group too.
            /// </summary>
            public OverlappingRoutes GetOverlappingRoute()
            {
                return new OverlappingRoutes()
                {
                    FromMeasure = this.FromMeasure,
                    ToMeasure = this.ToMeasure,
                    OverlappingRouteSections = this.OverlappingRouteSections
                };
            }
        }
        /// <summary>
        /// For given routeId and measures finds overlapping route sections to this area.
        /// </summary>
        /// <returns></returns>
        public List<OverlappingRoutes> GetOverlappingSections()
        {
            // One stopwatch times each stage. Every Trace call is followed by Restart, so each
            // logged time covers only the stage just finished.
            var sw = new Stopwatch();
            sw.Start();

            if (string.IsNullOrWhiteSpace(this.RouteId) || this.Network == null || this.LRS == null)
            {
                throw new ArgumentNullException();
            }

            var b = LRS.Networks.Any(obj => obj.NetworkId.Equals(Network.NetworkId));

            IFeatureClass networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(this.LRS, this.Network, null);
            var mTolerance = networkFeatureClass.GetMTolerance();

            // Returns null, not an empty list, when both ends are open or the range is shorter
            // than the network's M tolerance; e.g. tolerance 0.001 with From 5.0 and To 5.0005
            // gives null. With only one end NaN the difference is NaN, the comparison is false,
            // and the call goes on.
            if ((double.IsNaN(this.FromMeasure) && double.IsNaN(this.ToMeasure)) ||
                Math.Abs(this.FromMeasure - this.ToMeasure) < mTolerance)
            {
                return null;
            }

            // fill missing value in measures
            if (double.IsNaN(this.FromMeasure))
            {
                // An open start becomes negative infinity, so every later lower-bound test against
                // FromMeasure passes.
                this.FromMeasure = double.NegativeInfinity;
            }
            if (double.IsNaN(this.ToMeasure))
            {
                this.ToMeasure = double.PositiveInfinity;
            }
            // Measures given in descending order are swapped so the later range tests can assume
            // From is below To.
            if (this.FromMeasure > this.ToMeasure)
            {
                var tmp = this.FromMeasure;
                this.FromMeasure = this.ToMeasure;
                this.ToMeasure = tmp;
            }

            sw.Stop();
            Logger.Trace("GetOverlappingSections. Obtaining Network featureclass time: {0}sec", sw.ElapsedMilliseconds / 1000d);
            sw.Restart();

            // get all centerline sequences for target route
            var seqRepo = new CenterlineSequenceRepository(this.LRS, false);
            seqRepo.TemporalViewDate = this.TemporalViewDate;
            // Sequences link the route to its roadways in this network. With none, the route has
            // no centerlines and null is returned.
            var sequences = seqRepo.GetMultipleByRouteId(this.Network.NetworkId, this.RouteId);
            
            if (sequences.IsEmpty()) 
            {
                return null;
            }

            sw.Stop();
            Logger.Trace("GetOverlappingSections. Querying centerline sequencies time: {0}sec", sw.ElapsedMilliseconds / 1000d);
            sw.Restart();

            // Builds a quoted, comma-separated list of bracketed upper-case roadway ids for a SQL
            // IN clause. Sequences without a RoadwayId are skipped, and if none has one, null is
            // returned.
            var roadwayIds = new StringBuilder();
            foreach (var sequence in sequences)
            {
                System.Guid? val = sequence.RoadwayId;
                if (val.HasValue)
                {
                    roadwayIds.Append("'").Append(sequence.RoadwayId.Value.ToBracketedUpperCaseString()).Append("',");
                }
            }
            if (roadwayIds.Length == 0)
            {
                return null;
            }

            // Drops the trailing comma; e.g. "'X','Y'," becomes "'X','Y'".
            roadwayIds.Remove(roadwayIds.Length - 1, 1);
            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.WhereClause = this.LRS.FieldNames.Centerline.RoadwayId + " in (" + roadwayIds + ")";


            var centerlinesRepo = new CenterlineRepository(this.LRS);
            centerlinesRepo.TemporalViewDate = this.TemporalViewDate;
            // Loads every centerline of the route's roadways in one query, as of the temporal view
            // date. These are the candidates before any spatial or measure filtering.
            var centerlines = centerlinesRepo.GetMultiple(queryFilter).ToList();
            if (centerlines.IsEmpty())
            {
                return null;
            }

            sw.Stop();
            Logger.Trace("GetOverlappingSections. Querying {0} centerlines by RouteID time: {1}sec", centerlines.Count, sw.ElapsedMilliseconds / 1000d);
            sw.Restart();

            //determine envelope....AT LASt
            double xMin = double.NaN;
            double xMax = double.NaN;
            double yMin = double.NaN;
            double yMax = double.NaN;


            IPolyline mOriginalPL = null;
            {
                #region For original roue resolve envelope
                // The target route's full polyline is located once. Its sub-line between
                // FromMeasure and ToMeasure gives the envelope for a quick spatial prefilter, and
                // the full polyline is later used to project centerline end points.
                mOriginalPL = RouteGeometry.Locate(LRS, this.Network.NetworkId, this.RouteId,
                    this.TemporalViewDate, null);

                IGeometry segment;
                AdvancedLRS.Core.LocatingError err;

                EventGeometry.LocateLineEvent(mOriginalPL, this.FromMeasure, this.ToMeasure, out segment, out err);

                if (segment != null)
                {
                    var env = segment.Envelope;
                    if (env != null)
                    {
                        xMin = env.XMin;
                        xMax = env.XMax;

                        yMin = env.YMin;
                        yMax = env.YMax;
                    }
                }
                #endregion
            }

            // If no sub-line or envelope came back, the coordinates stay NaN and the prefilter is
            // off, so all centerlines go on to the measure test.
            bool  bDoEnvelopeFilter = (!double.IsNaN(xMin) && !double.IsNaN(xMax) && !double.IsNaN(yMin) && !double.IsNaN(yMax));

            sw.Stop();
            Logger.Trace("GetOverlappingSections. RouteGeometry.Locate time: {0}sec", sw.ElapsedMilliseconds / 1000d);
            sw.Restart();

            // Maps each kept centerline to a distance along the target route, used only to sort
            // the centerlines in route order.
            var segmentedroutefilteredList = new Dictionary<Centerline,double>();
            {
                IPoint intersectedPoint = new PointClass();

                // These out values are reused across calls. The distance stored for a centerline
                // is the one from its to-point, since the second query overwrites the first.
                double distanceMovedAlongOrigRoute = 0;
                double distanceFromPoint = 0;
                bool bRightSide = true;

                foreach (Centerline cl in centerlines)
                {
                    IPolyline candidatePolyline = cl.Shape as IPolyline;
                    if (candidatePolyline != null)
                    {
                        if (bDoEnvelopeFilter)
                        {
                            var env2 = candidatePolyline.Envelope;
                            if (env2 != null)
                            {
                                double xMin2 = env2.XMin;
                                double xMax2 = env2.XMax;
                                double yMin2 = env2.YMin;
                                double yMax2 = env2.YMax;

                                // Two axis ranges overlap when either minimum lies inside the
                                // other range. E.g. x 0..10 against 8..15 passes because 8 lies in
                                // 0..10, while 0..10 against 11..15 fails and the centerline is
                                // skipped.
                                if (
                                    //ovelaps rectangle
                                    (
                                        ((xMin <= xMin2 && xMin2 <= xMax) || (xMin2 <= xMin && xMin <= xMax2) || (xMin == xMin2 && xMin2 == xMax)) 
                                        && 
                                        (
                                            ((yMin <= yMin2 && yMin2 <= yMax) || (yMin2 <= yMin && yMin <= yMax2) || (yMin == yMin2 && yMin2 == yMax))
                                        )
                                    ) 
                                )
                                {
                                    //<0> do nothing....Envelopes are overlapped
                                }
                                else
                                {
                                    //<1> Further Operations are omitted
                                    continue;
                                }
                            }
                        }

                        // Each end point of the centerline is snapped to the nearest place on the
                        // target route without extension, and the M there is read. This gives the
                        // centerline's measure span on the target route; the swap below makes
                        // digitized direction irrelevant.
                        IPoint  fromCandidatePoint = new PointClass();
                        candidatePolyline.QueryFromPoint(fromCandidatePoint);
                        mOriginalPL.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, fromCandidatePoint, false, intersectedPoint, ref distanceMovedAlongOrigRoute, ref distanceFromPoint, ref bRightSide);
                        var intersectedM1 = intersectedPoint.M;

                        fromCandidatePoint = new PointClass();
                        candidatePolyline.QueryToPoint(fromCandidatePoint);
                        mOriginalPL.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, fromCandidatePoint, false, intersectedPoint, ref distanceMovedAlongOrigRoute, ref distanceFromPoint, ref bRightSide);
                        var intersectedM2 = intersectedPoint.M;

                        // Orders the two projected measures so M1 is the lower one.
                        if (intersectedM1 > intersectedM2) { var tmp = intersectedM1; intersectedM1 = intersectedM2; intersectedM2 = tmp; }
                        // Keeps the centerline if its low end falls inside the range, or the range
                        // start falls inside it, both loosened by the M tolerance. E.g. range
                        // 10..20 with tolerance 0.001: a centerline at 5..12 passes the second
                        // test, while one at 20..25 fails both, so touching only at the end does
                        // not count.
                        if ((this.FromMeasure - mTolerance <= intersectedM1 && intersectedM1 < this.ToMeasure - mTolerance) ||
                            (intersectedM1 - mTolerance <= this.FromMeasure && this.FromMeasure -  mTolerance < intersectedM2)
                        )
                        {
                            {
                                segmentedroutefilteredList.Add(cl, distanceMovedAlongOrigRoute);
                            }
                        }
                    }
                }
            }

            sw.Stop();
            Logger.Trace("GetOverlappingSections. Filter {0} centerlines by measures time: {1}sec", segmentedroutefilteredList.Count, sw.ElapsedMilliseconds / 1000d);
            sw.Restart();

            // Sorting by distance along the route puts the groups built below in route order,
            // which the adjacent-merge step at the end relies on.
            var orderedlineslist = segmentedroutefilteredList.OrderBy(item => item.Value).Select(item => item.Key).ToList();
            var dissolvedList = new List<OverlappingRoutesPrivate>();
            if(orderedlineslist != null)
            {
                foreach (Centerline cl in orderedlineslist)
                {
                    if (cl.RoadwayId != null)
                    {
                        CenterlineSequenceRepository seqRepository = seqRepo;
                        var centerlineSequences = seqRepository.GetMultipleByRoadwayId(cl.RoadwayId.Value);
                        // Keeps only this network's sequences. A roadway used by just one route
                        // here has a single sequence and is skipped, so only shared roadways form
                        // groups.
                        centerlineSequences = centerlineSequences.FindAll(cls => cls.NetworkId == this.Network.NetworkId);
                        {
                            if (centerlineSequences.Count > 1)
                            {
                                foreach (var centerlineSequence in centerlineSequences)
                                {
                                    if (centerlineSequence.RoadwayId != null)
                                    {
                                        if (!string.IsNullOrEmpty(centerlineSequence.RouteId))
                                        {
                                            // Looks for a group already made for this roadway. On
                                            // a match the route is added only if the group lacks
                                            // it, so each route appears at most once per group.
                                            int foundIndex = dissolvedList.FindIndex(obj => obj.FromRoadwayId.Equals(centerlineSequence.RoadwayId) && obj.ToRoadwayId.Equals(centerlineSequence.RoadwayId.Value));
                                            if (foundIndex > -1)
                                            {
                                                if(dissolvedList[foundIndex].OverlappingRouteSections.FindIndex(obj => obj.RouteId.Equals(centerlineSequence.RouteId)) < 0)
                                                {
                                                    var os = new OverlappingSection();
                                                    os.RouteId = centerlineSequence.RouteId;
                                                    dissolvedList[foundIndex].OverlappingRouteSections.Add(os);
                                                }
                                            }
                                            else
                                            {
                                                // The first route seen on a roadway starts a new
                                                // group whose from and to roadway are both that
                                                // roadway.
                                                var os = new OverlappingSection();
                                                os.RouteId = centerlineSequence.RouteId;
                                                var rs = new OverlappingRoutesPrivate();
                                                rs.OverlappingRouteSections.Add(os);

                                                rs.FromRoadwayId = centerlineSequence.RoadwayId.Value;
                                                rs.ToRoadwayId = centerlineSequence.RoadwayId.Value;

                                                dissolvedList.Add(rs);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            sw.Stop();
            Logger.Trace("GetOverlappingSections. Reading centerline sequences time: {0}sec", sw.ElapsedMilliseconds / 1000d);
            sw.Restart();

            #region Populate measures logic
            
            // Sets each group's measures on the target route and each section's measures on its
            // own route, clipped to the query range. It needs each group's roadway to be present
            // in orderedlineslist, which holds since the groups come from it.
            this.PopulateMeasures(dissolvedList, orderedlineslist, this.RouteId, this.Network, this.FromMeasure, this.ToMeasure);

            sw.Stop();
            Logger.Trace("GetOverlappingSections. Populating measures time: {0}sec", sw.ElapsedMilliseconds / 1000d);
            sw.Restart();

            // Groups clipped to less than the M tolerance are dropped before translations are
            // built.
            if (!dissolvedList.IsEmpty())
                dissolvedList.RemoveAll(ro => ro != null && Math.Abs(ro.FromMeasure - ro.ToMeasure) < mTolerance);

            // Must run after PopulateMeasures, since it copies each group's and section's measures
            // into the first translation.
            this.PopulateMeasureTranslations(dissolvedList, this.RouteId, this.Network);

            sw.Stop();
            Logger.Trace("GetOverlappingSections. Populating measure translations time: {0}sec", sw.ElapsedMilliseconds / 1000d);
            sw.Restart();

            #endregion

            #region Cleanup

            // Walks the ordered groups and either starts a new result or extends the last one.
            // Because each result shares its group's section list, merging edits that list
            // directly.
            List<OverlappingRoutes> result = new List<OverlappingRoutes>();
            for (int i = 0; i < dissolvedList.Count; i++)
            {
                if (i == 0)
                {
                    result.Add(dissolvedList[i].GetOverlappingRoute());
                }
                else
                {
                    List<OverlappingSection> previousRoutes = result[result.Count - 1].OverlappingRouteSections;
                    List<OverlappingSection> currentRoutes = dissolvedList[i].OverlappingRouteSections;

                    // Groups merge only if they carry the same routes and every route's measures
                    // meet exactly, end to start.
                    if (AreNeighboringSections(previousRoutes, currentRoutes))
                    {
                        MergeNeighboringSections(previousRoutes, currentRoutes);
                        // The result's ToMeasure moves to the target route's new end, when the
                        // target route is among the sections.
                        OverlappingSection mainSection = previousRoutes.Find((os) => os.RouteId == this.RouteId);
                        if (mainSection != null)
                        {
                            result[result.Count - 1].ToMeasure = mainSection.ToValue;
                        }
                    }
                    else
                    {
                        result.Add(dissolvedList[i].GetOverlappingRoute());
                    }
                }
            }
            #endregion

            sw.Stop();
            Logger.Trace("GetOverlappingSections. Cleanup and dissolve time: {0}sec", sw.ElapsedMilliseconds / 1000d);

            return result;
        }


        /// <summary>
        /// For each group, reads the target route's measures at both ends of the roadway's
        /// centerline and clips them to the query range. It then reads each other route's measures
        /// at the matching spots on that centerline. Z-aware measuring is used for the target route
        /// only when the centerline class has Zs; other routes always use the non-Z identifier.
        /// </summary>
        private void PopulateMeasures(List<OverlappingRoutesPrivate> dissolvedList, List<Centerline> centerlines, string routeId, Network network,  double fromMeasure, double toMeasure)
        {
            //populating measures... here
            bool hasZs = LRS.CenterlineFeatureClass.HasZs();
            MeasureIdentifier mi = new MeasureIdentifier(this.LRS, 9, hasZs);
            MeasureIdentifier miNonZ = new MeasureIdentifier(this.LRS, 9, false);
            foreach( var o in dissolvedList)
            {
                // Ratios along the centerline where other routes are sampled. 0 and 1 are its
                // start and end, swapped below when the target route runs against the centerline's
                // direction.
                double newFromRatio = 0;
                double newToRatio = 1;

                Guid fromRoadwayId = o.FromRoadwayId;
                Guid toRoadwayId = o.ToRoadwayId;
                Centerline fromCl = centerlines.Find(obj => obj.RoadwayId.Equals(fromRoadwayId));
                Centerline toCl = centerlines.Find(obj => obj.RoadwayId.Equals(toRoadwayId));
                // Target measures at ratio 0 and 1 of the centerline. E.g. if the route reads 50
                // at the start and 40 at the end, the swap below gives 40..50, with ratios 1 and 0
                // and the end centerlines exchanged.
                double fromMsOnCenterline = mi.GetMsAtDistanceOnCenterline(network, routeId, fromCl.Shape as IPolyline, 0, this.TemporalViewDate);
                double toMsOnCenterline = mi.GetMsAtDistanceOnCenterline(network, routeId, toCl.Shape as IPolyline, 1, this.TemporalViewDate);

                if(fromMsOnCenterline > toMsOnCenterline)
                {
                    double tmp = fromMsOnCenterline;
                    fromMsOnCenterline = toMsOnCenterline;
                    toMsOnCenterline = tmp;

                    fromRoadwayId = o.ToRoadwayId;
                    toRoadwayId = o.FromRoadwayId;

                    newFromRatio = 1;
                    newToRatio = 0;

                    { Centerline temp = fromCl; fromCl = toCl; toCl = temp; } 
                }

                // If the centerline starts before the range, the start is clipped to FromMeasure.
                // The point at that measure on the target route is then projected onto the
                // centerline to find the ratio where other routes are sampled. E.g. centerline
                // 40..50 with range 45..60 becomes 45..50.
                if(fromMsOnCenterline < fromMeasure)
                {
                    fromMsOnCenterline = fromMeasure;
                    IPoint fromCandidatePoint = new MeasureSegmentation(this.LRS).QueryPointAtRouteMeasure(network, routeId, fromMeasure, this.TemporalViewDate);
                    if(fromCl != null && !fromCl.Shape.IsNullOrEmpty() && !fromCandidatePoint.IsNullOrEmpty() )
                    {
                        IPoint intersectedPoint;  ((IPolyline)fromCl.Shape).QueryPointAndDistance(fromCandidatePoint, true, out intersectedPoint, out newFromRatio);
                    }
                }

                // Same clipping at the end against ToMeasure, updating the end ratio.
                if(toMsOnCenterline > toMeasure)
                {
                    toMsOnCenterline = toMeasure;
                    IPoint fromCandidatePoint = new MeasureSegmentation(this.LRS).QueryPointAtRouteMeasure(network, routeId, toMeasure, this.TemporalViewDate);
                    if(toCl != null && !toCl.Shape.IsNullOrEmpty() && !fromCandidatePoint.IsNullOrEmpty() )
                    {
                        IPoint intersectedPoint; ((IPolyline)toCl.Shape).QueryPointAndDistance(fromCandidatePoint, true, out intersectedPoint, out newToRatio);
                    }
                }

                o.FromMeasure = fromMsOnCenterline;
                o.ToMeasure = toMsOnCenterline;

                foreach(var os in o.OverlappingRouteSections)
                {
                   // The target route takes the clipped measures directly. Other routes are read
                   // at the same ratios on the same centerline, so all sections describe the same
                   // stretch.
                   if (os.RouteId.Equals(routeId))
                   {
                       os.FromValue = fromMsOnCenterline;
                       os.ToValue = toMsOnCenterline;
                   }else
                   {
                        // The ratios decide where on the centerline each other route is measured,
                        // so a clipped group gives clipped values on every route.
                        os.FromValue = miNonZ.GetMsAtDistanceOnCenterline(network, os.RouteId, fromCl.Shape as IPolyline, newFromRatio, this.TemporalViewDate);
                        os.ToValue = miNonZ.GetMsAtDistanceOnCenterline(network, os.RouteId, toCl.Shape as IPolyline, newToRatio, this.TemporalViewDate);
                   }
                }
            }
        }

        /// <summary>
        /// Gives every section one translation from the group's target-route measures to its own
        /// measures. If calibration points fall inside the ranges and lie on the routes, it then
        /// cuts those translations at the points. Each early return leaves the single translation
        /// in place.
        /// </summary>
        private void PopulateMeasureTranslations(List<OverlappingRoutesPrivate> routeOverlaps, string routeId, Network network)
        {
            if (routeOverlaps == null || routeOverlaps.Count == 0)
            {
                return;
            }

            #region Collect route ids and initial measure translations
            // The target route is included even if no section names it, so its calibration points
            // and shape are fetched too.
            var concatenatedRouteIds = new HashSet<string>() { routeId };
            foreach (OverlappingRoutesPrivate or in routeOverlaps)
            {
                foreach (OverlappingSection os in or.OverlappingRouteSections)
                {
                    concatenatedRouteIds.Add(os.RouteId);
                    // Old values are the group's measures on the target route, and new values the
                    // section's measures on its own route. SplitRanges later expects this to be
                    // the first entry.
                    os.MeasureTranslations.Add(new ModifiedSegment(or.FromMeasure, or.ToMeasure, os.FromValue, os.ToValue));
                }
            }
            #endregion
            
            #region Find Calibration Points

            // Quoting of route ids in the IN clause depends on whether the calibration point route
            // id field is a string.
            bool isRouteIdStringType = LRS.CalibrationPointFeatureClass.Fields.IsStringFieldType(LRS.FieldNames.CalibrationPoint.RouteId);
            string whereClause = LRS.FieldNames.CalibrationPoint.RouteId + " in (" + concatenatedRouteIds.AsCommaSeparatedString(isRouteIdStringType) + ")";

            var cpRepo = new CalibrationPointRepository(this.LRS);
            cpRepo.TemporalViewDate = this.TemporalViewDate;
            // Calibration points for all collected routes in this network, looked up by route id
            // below and read as of the temporal view date.
            var filteredCalibrationPoints = cpRepo.GetAllAsDictionaryList(network.NetworkId, true, whereClause);

            // Per route, the widest measure span over all groups. Only calibration points strictly
            // inside it are kept, so points exactly on a span end never cause a cut. Points with a
            // null measure also drop out, because lifted comparisons with null are false.
            var range = GetBiggestRanges(routeOverlaps, routeId);

            var filteredCalibrationPointsInRange = new Dictionary<string, List<CalibrationPoint>>();
            foreach(var route in concatenatedRouteIds )
            {
                List<CalibrationPoint> cpList;
                bool exist = filteredCalibrationPoints.TryGetValue(route, out cpList);
                if (exist)
                {
                    if (cpList != null && cpList.Count > 0)
                    {
                        Segment routeSegment; bool rangeExists = range.TryGetValue(route, out routeSegment);
                        if(rangeExists)
                        {
                            if (routeSegment != null)
                            {
                                var intnceptedCPs = cpList.FindAll(cp => routeSegment.FromMeasure < cp.LRMMeasure && cp.LRMMeasure < routeSegment.ToMeasure);
                                if(intnceptedCPs.Count > 0)
                                {
                                    filteredCalibrationPointsInRange.Add(route, intnceptedCPs);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region find all routes (more optimal to fecth it once instead of one by one for each centerline sequence
            // All collected routes are fetched in one query rather than one by one per section.
            var nrRepo = new NetworkRouteRepository(LRS, network.NetworkId, false);
            nrRepo.TemporalViewDate = this.TemporalViewDate;

            List<NetworkRoute> routes = null;
            using(var releaser = new ComReleaser())
            {
                // The query filter is a COM object, so ComReleaser frees it when the block ends.
                var filter = new QueryFilterClass(); releaser.ManageLifetime(filter);

                filter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + " in (" + 
                    concatenatedRouteIds.AsCommaSeparatedString(isRouteIdStringType) + ")";
                
                routes = nrRepo.GetMultipleAsList(filter);
            }
            // Without route shapes no calibration point can be placed, so translations stay
            // unsplit.
            if (routes == null || routes.Count == 0)
            {
                return;
            }
            #endregion

            #region Get Tolerance
            // The spatial reference of any route with a shape supplies the tolerance.
            NetworkRoute sampleRoute = routes.Find(nr => nr != null && !nr.Shape.IsNullOrEmpty());
            if (sampleRoute == null)
            {
                return;
            }

            // Calibration points count as on a route within twice the spatial reference's XY
            // tolerance. If that tolerance is not valid the value stays 0, and only points exactly
            // on the line qualify.
            double searchTolerance = 0;
            ISpatialReferenceTolerance st = sampleRoute.Shape.SpatialReference as ISpatialReferenceTolerance;
            if (st != null && st.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
            {
                searchTolerance = 2 * st.XYTolerance;
            }
            #endregion

            #region Find calibration points distance on routes
            List<BreakingPoint> cpBreakingPoints = FindCalibrationPointDistancesAlongTheRoutes(concatenatedRouteIds, routes, filteredCalibrationPointsInRange, searchTolerance);
            #endregion

            #region Split ranges
            // Cuts each group's translations at the points found. The same tolerance is used to
            // skip cuts that are too close together.
            SplitRanges(network, routeId, routes, cpBreakingPoints, routeOverlaps, searchTolerance);
            #endregion
        }

        /// <summary>
        /// Builds, per route id, the smallest and largest measure across all groups, starting from
        /// positive and negative infinity so the first value always replaces them. The target
        /// route's span also takes in each group's FromMeasure and ToMeasure; e.g. groups at 10..15
        /// and 18..25 give 10..25.
        /// </summary>
        private static Dictionary<string, Segment> GetBiggestRanges(List<OverlappingRoutesPrivate> routeOverlaps, string routeId)
        {
            var dict = new Dictionary<string, Segment>();
            foreach( var or in routeOverlaps)
            {
                foreach (var os in or.OverlappingRouteSections)
                {
                    Segment ranges;
                    if(dict.ContainsKey(os.RouteId))
                    {
                        ranges = dict[os.RouteId];
                    }else
                    {
                        ranges = new Segment() { FromMeasure = double.PositiveInfinity, ToMeasure = double.NegativeInfinity };
                        dict[os.RouteId] = ranges;
                    }

                    // Section measures may be descending, so Min and Max are used; e.g. FromValue
                    // 30 and ToValue 22 widen the span to include 22..30.
                    if(ranges.FromMeasure > Math.Min(os.FromValue, os.ToValue))
                    {
                        ranges.FromMeasure = Math.Min(os.FromValue, os.ToValue);
                    }
                    if(ranges.ToMeasure < Math.Max(os.FromValue, os.ToValue))
                    {
                        ranges.ToMeasure = Math.Max(os.FromValue, os.ToValue);
                    }
                }

                Segment orRange;
                if (dict.ContainsKey(routeId))
                {
                    orRange = dict[routeId];
                }
                else
                {
                    orRange = new Segment() { FromMeasure = double.PositiveInfinity, ToMeasure = double.NegativeInfinity };
                    dict[routeId] = orRange;
                }

                if (orRange.FromMeasure > or.FromMeasure)
                {
                    orRange.FromMeasure = or.FromMeasure;
                }
                if (orRange.ToMeasure < or.ToMeasure)
                {
                    orRange.ToMeasure = or.ToMeasure;
                }
            }

            return dict;
        }
        /// <summary>
        /// Projects each in-range calibration point of each route onto that route's shape and keeps
        /// those within searchTolerance of the line. For each it records the measure and the
        /// position as a ratio of route length. Routes without a shape or without points add
        /// nothing.
        /// </summary>
        private static List<BreakingPoint> FindCalibrationPointDistancesAlongTheRoutes(IEnumerable<string> routeIds, List<NetworkRoute> networkRoutes, Dictionary<string, List<CalibrationPoint>> filteredCalibrationPoints, double searchTolerance)
        {
            List<BreakingPoint> cpBreakingPoints = new List<BreakingPoint>();

            foreach (var route in routeIds)
            {
                var networkRoute = networkRoutes.Find(nr => nr.RouteId == route);
                if (networkRoute != null)
                {
                    IPolyline routeShape = networkRoute.Shape as IPolyline;

                    List<CalibrationPoint> cps;
                    if (routeShape != null && !routeShape.IsNullOrEmpty() && filteredCalibrationPoints.TryGetValue(route, out cps) && cps != null && cps.Count > 0)
                    {
                        foreach (var cp in cps)
                        {
                            if (cp != null)
                            {
                                IPoint cpShape = cp.Shape as IPoint;
                                if (!cpShape.IsNullOrEmpty())
                                {
                                    double distanceMoved = 0;
                                    double result = 0; bool rightSide = true;
                                    IPoint intersectedPoint = new PointClass();//irrelevant in this case

                                    // The true argument asks for the along-line distance as a
                                    // ratio of route length, so distanceMoved lies in 0..1. result
                                    // receives the point's distance from the line.
                                    routeShape.QueryPointAndDistance(
                                        esriSegmentExtension.esriNoExtension, 
                                        cpShape, true, 
                                        intersectedPoint, 
                                        ref distanceMoved, 
                                        ref result, 
                                        ref rightSide);
                                    if (result <= searchTolerance)
                                    {
                                        // LRMMeasure.Value is only reached for points that passed
                                        // the strict range filter, which already dropped points
                                        // with a null measure.
                                        cpBreakingPoints.Add(new BreakingPoint()
                                            {
                                                RouteId = route,
                                                M = cp.LRMMeasure.Value,
                                                DistanceAsRatio = distanceMoved
                                            });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return cpBreakingPoints;
        }

        /// <summary>
        /// For each group, converts every section's measure span to positions along its own route.
        /// It collects calibration points strictly inside both the position span and the measure
        /// span, as fractions of that section's span. It then rebuilds each section's translation
        /// as a chain of pieces cut at those fractions. All sections in a group use one sorted list
        /// of cuts, so they end with the same number of pieces.
        /// </summary>
        private void SplitRanges(Network network, string routeId, List<NetworkRoute> networkRoutes, List<BreakingPoint> cpBreakingPoints, List<OverlappingRoutesPrivate> routeOverlaps, double searchTolerance)
        {
            if (cpBreakingPoints == null || cpBreakingPoints.Count == 0 || networkRoutes == null || networkRoutes.Count == 0)
            {
                return;
            }

            var ms = new MeasureSegmentation(this.LRS);

            foreach (OverlappingRoutesPrivate ro in routeOverlaps)
            {
                // Cuts for this group from all its routes, plus the longest section length in map
                // units, which turns searchTolerance into a ratio.
                var splitList = new List<SplitInfo>();
                double overlapLength = 0;

                foreach (OverlappingSection section in ro.OverlappingRouteSections)
                {
                    var networkRoute = networkRoutes.Find(nr => nr.RouteId == section.RouteId);
                    if (networkRoute != null)
                    {
                        IPolyline routeShape = networkRoute.Shape as IPolyline;
                        if (!routeShape.IsNullOrEmpty())
                        {
                            // Section measures become points on the route and then ratios along
                            // the route shape. NaN remains when a point cannot be found, and such
                            // a section adds no cuts.
                            double fromDistanceAlongTheCurve = double.NaN;
                            {
                                var p = ms.QueryPointAtRouteMeasure(network, section.RouteId, section.FromValue, this.TemporalViewDate);
                                if (!p.IsNullOrEmpty())
                                {
                                    IPoint pClosestPointToP;
                                    routeShape.QueryPointAndDistance(p, true, out pClosestPointToP, out fromDistanceAlongTheCurve);
                                }
                            }
                            double toDistanceAlongTheCurve = double.NaN;
                            {
                                var p = ms.QueryPointAtRouteMeasure(network, section.RouteId, section.ToValue, this.TemporalViewDate);
                                if (!p.IsNullOrEmpty())
                                {
                                    IPoint pClosestPointToP;
                                    routeShape.QueryPointAndDistance(p, true, out pClosestPointToP, out toDistanceAlongTheCurve);
                                }
                            }
                            if (!fromDistanceAlongTheCurve.IsNaNOrInfinity() && !toDistanceAlongTheCurve.IsNaNOrInfinity())
                            {
                                // A ratio span times shape length gives map length; e.g. a
                                // 2000-unit route with section ratios 0.1 and 0.15 gives 100.
                                overlapLength = Math.Max(overlapLength, routeShape.Length * Math.Abs(toDistanceAlongTheCurve - fromDistanceAlongTheCurve));

                                List<BreakingPoint> breakingPoints = cpBreakingPoints.FindAll(bp =>
                                    bp.RouteId == section.RouteId &&
                                    Math.Min(fromDistanceAlongTheCurve, toDistanceAlongTheCurve) < bp.DistanceAsRatio &&
                                    bp.DistanceAsRatio < Math.Max(fromDistanceAlongTheCurve, toDistanceAlongTheCurve) &&
                                    (Math.Min(section.FromValue, section.ToValue) < bp.M && bp.M < Math.Max(section.FromValue, section.ToValue)));

                                if (breakingPoints.Count > 0)
                                {
                                    foreach (var breakingPoint in breakingPoints)
                                    {
                                        // E.g. section ratios from 0.4 to 0.6 with a point at 0.45
                                        // give (0.45-0.4)/(0.6-0.4)=0.25. A reversed section, 0.6
                                        // to 0.4, gives (0.45-0.6)/(-0.2)=0.75, so the ratio
                                        // always counts from the section's FromValue.
                                        splitList.Add(new SplitInfo()
                                        {
                                            RouteId = section.RouteId,
                                            BreakRatio = (breakingPoint.DistanceAsRatio - fromDistanceAlongTheCurve) / (toDistanceAlongTheCurve - fromDistanceAlongTheCurve),
                                            M = breakingPoint.M
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                if (splitList.Count > 0)//so splitting needed
                {
                    //comparing should be same for Break ratio, as will be used to sync different route values
                    //we don't want to end up having different amount of measures translations
                    splitList.Sort((first, second) => first.BreakRatio.CompareTo(second.BreakRatio));
                    // E.g. searchTolerance 0.002 and overlapLength 100 give a ratio tolerance of
                    // 0.00002. A zero length gives 0, so only identical ratios count as the same
                    // cut.
                    double ratioTolerance = overlapLength > 0 ? searchTolerance / overlapLength : 0;

                    foreach (var section in ro.OverlappingRouteSections)
                    {
                        // The single translation made in PopulateMeasureTranslations covers the
                        // full span. It is replaced by pieces that together cover the same span.
                        var range = section.MeasureTranslations[0];
                        section.MeasureTranslations.Clear();


                        double fromOfTheLast = 0;
                        double fromOldMeasure = range.OldFromMeasure;
                        double fromNewMeasure = range.NewFromMeasure;

                        foreach (var split in splitList)
                        {
                            // Cuts at the ends, or within searchTolerance of the last cut, would
                            // give empty pieces. searchTolerance is converted to a ratio of the
                            // overlap's length so it can be compared with BreakRatio.
                            if (split.BreakRatio <= 0 || split.BreakRatio >= 1 || Math.Abs(split.BreakRatio - fromOfTheLast) <= ratioTolerance)
                            {
                                continue;
                            }

                            // Linear interpolation inside the span. E.g. old 10..20, new 100..120
                            // and BreakRatio 0.25 give old 12.5 and new 105, so the pieces are
                            // 10..12.5 to 100..105 and then 12.5..20 to 105..120.
                            var toOldMeasure = (range.OldToMeasure - range.OldFromMeasure) * split.BreakRatio + range.OldFromMeasure;
                            var toNewMeasure = (range.NewToMeasure - range.NewFromMeasure) * split.BreakRatio + range.NewFromMeasure;

                            // If the target route has a calibration point at about the same ratio,
                            // its exact measure replaces the interpolated old end.
                            var sp = splitList.Find(obj => obj.RouteId == routeId && Math.Abs(split.BreakRatio - obj.BreakRatio) <= ratioTolerance);
                            if (sp != null)
                            {
                                toOldMeasure = sp.M;
                            }

                            // Likewise, a calibration point of this section's own route sets the
                            // new end exactly.
                            var sp2 = splitList.Find(obj => obj.RouteId == section.RouteId && Math.Abs(split.BreakRatio - obj.BreakRatio) <= ratioTolerance);
                            if (sp2 != null)
                            {
                                toNewMeasure = sp2.M;
                            }

                            section.MeasureTranslations.Add(new ModifiedSegment(fromOldMeasure, toOldMeasure, fromNewMeasure, toNewMeasure));

                            fromOfTheLast = split.BreakRatio;
                            fromOldMeasure = toOldMeasure;
                            fromNewMeasure = toNewMeasure;
                        }
                        // The last piece runs from the last cut to the original ends, so a section
                        // keeps at least one piece even if every cut was skipped.
                        section.MeasureTranslations.Add(new ModifiedSegment(fromOldMeasure, range.OldToMeasure, fromNewMeasure, range.NewToMeasure));
                    }
                }
            }
        }
        /// <summary>
        /// Two groups are neighbors when both are empty, or when they list the same routes and each
        /// route's earlier ToValue equals its later FromValue exactly, with no tolerance. Both
        /// lists are sorted in place by RouteId, which also reorders the sections the results hold.
        /// </summary>
        private static bool AreNeighboringSections(List<OverlappingSection> previousRoutes, List<OverlappingSection> currentRoutes)
        {
            if ((previousRoutes == null || previousRoutes.Count == 0) && (currentRoutes == null || currentRoutes.Count == 0))
            {
                return true;
            }

            if (previousRoutes == null || previousRoutes.Count == 0 ||
                currentRoutes == null || currentRoutes.Count == 0 ||
                previousRoutes.Count != currentRoutes.Count)
            {
                return false;
            }

            previousRoutes.Sort((first, second) => first.RouteId.CompareTo(second.RouteId));
            currentRoutes.Sort((first, second) => first.RouteId.CompareTo(second.RouteId));

            for (int i = 0; i < previousRoutes.Count; i++)
            {
                OverlappingSection prevSection = previousRoutes[i];
                OverlappingSection currSection = currentRoutes[i];

                if (prevSection != null || currSection != null)
                {
                    // A null in the same position in both lists is accepted. A null on only one
                    // side, a different route, or a gap in measures rules the pair out.
                    if (prevSection == null || currSection == null || prevSection.RouteId != currSection.RouteId || prevSection.ToValue != currSection.FromValue)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Extends each earlier section to the later one's end and appends the later translations,
        /// so the merged section keeps all pieces in order. It pairs sections by position after
        /// sorting without checking route ids or counts, so it relies on AreNeighboringSections
        /// having matched the lists.
        /// </summary>
        private static void MergeNeighboringSections(List<OverlappingSection> previousRoutes, List<OverlappingSection> currentRoutes)
        {
            if (previousRoutes == null || previousRoutes.Count == 0 || currentRoutes == null || currentRoutes.Count == 0)
            {
                return;
            }

            previousRoutes.Sort((first, second) => first.RouteId.CompareTo(second.RouteId));
            currentRoutes.Sort((first, second) => first.RouteId.CompareTo(second.RouteId));

            for (int i = 0; i < previousRoutes.Count; i++)
            {
                OverlappingSection prevSection = previousRoutes[i];
                OverlappingSection currSection = currentRoutes[i];

                if (prevSection != null && currSection != null)
                {
                    prevSection.ToValue = currSection.ToValue;
                    prevSection.MeasureTranslations.AddRange(currSection.MeasureTranslations);
                }
            }
        }
    }
}
