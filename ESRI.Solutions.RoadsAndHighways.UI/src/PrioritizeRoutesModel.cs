/*
 * Finds where one route of a network shares centerlines with other routes of the same network
 * within a measure range, and reports each shared stretch with the measures of every route on it.
 * GetOverlappingSections checks the inputs and puts the range in order, loads the route's
 * centerline sequences and centerlines, and filters the centerlines by bounding box and then by
 * measure on the route's located geometry. It sorts them along the route and groups the roadways
 * that carry more than one route. PopulateMeasures, PopulateMeasureTranslations and SplitRanges
 * then fill in measures and measure translations, split at calibration points. Finally, adjacent
 * entries with matching routes and contiguous measures are merged. Every repository and measure
 * query receives the same TemporalViewDate, and FromMeasure and ToMeasure are rewritten in place
 * during the call.
 */
namespace ESRI.Solutions.RoadsAndHighways.UI
{
  using ESRI.ArcGIS.esriSystem;
  using ESRI.ArcGIS.Geodatabase;
  using ESRI.ArcGIS.Geometry;
  using ESRI.Solutions.AdvancedLRS.Core;
  using ESRI.Solutions.AdvancedLRS.Core.DAL;
  using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
  using ESRI.Solutions.AdvancedLRS.Core.Utils;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Callers set RouteId, Network, LRS, the measure range and optionally TemporalViewDate, then
  /// call GetOverlappingSections, which reads these properties and may overwrite FromMeasure and
  /// ToMeasure.
  /// </summary>
  public class PrioritizeRoutesModel
  {
    /// <summary>
    /// The logger.
    /// </summary>
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Output: A list of overlapping sections - all from (MIN) to (MAX).
    /// </summary>
    public List<OverlappingRoutes> Overlaps { get; set; }

    /// <summary>
    /// Route id from which overlapping range needs to be found
    /// </summary>
    public string RouteId { get; set; }

    /// <summary>
    /// NWR network
    /// </summary>
    public Network Network { get; set; }

    /// <summary>
    /// From measure of the route overlapping range that needs to be found
    /// </summary>
    public double FromMeasure { get; set; }

    /// <summary>
    /// To measure of the route overlapping range that needs to be found
    /// </summary>
    public double ToMeasure { get; set; }

    /// <summary>
    /// Must contain Network (checked by NetworkId). Supplies the field names, feature classes and
    /// repositories used throughout.
    /// </summary>
    public Lrs LRS { get; set; }

    /// <summary>
    /// Passed unchanged to every repository, MeasureIdentifier and MeasureSegmentation call, so all
    /// reads use one time view.
    /// </summary>
    public DateTime? TemporalViewDate { get; set; }

    /// <summary>
    /// The response will be dissolved.
    /// </summary>
    public List<OverlappingRoutes> GetOverlappingSections()
    {
      // Returns null rather than an empty list when the range is empty or too short, when the
      // route has no sequences, no roadway ids or no centerlines. Otherwise it returns the merged
      // list, which can be empty.
      Stopwatch sw = new Stopwatch();
      sw.Start();
      // The exception is thrown without a parameter name, so callers cannot tell which of the
      // three inputs was missing.
      if (RouteId.IsNullOrWhiteSpace() || Network == null || LRS == null)
      {
        throw new ArgumentNullException();
      }

      if (!LRS.Networks.Any(obj => obj.NetworkId.Equals(Network.NetworkId)))
      {
        throw new ArgumentException(Properties.Resources.InputNetworkNotBelongToLRS);
      }

      var networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(LRS, Network);
      double mTolerance = networkFeatureClass.GetMTolerance();
      // Returns null if both ends are NaN or the range is shorter than the M tolerance. With
      // tolerance 0.001, 5 to 5.0005 returns null. If only one end is NaN the difference is NaN,
      // the comparison is false, and execution continues.
      if ((double.IsNaN(FromMeasure) && double.IsNaN(ToMeasure)) || (Math.Abs(FromMeasure - ToMeasure) < mTolerance))
      {
        return null;
      }
      // A single NaN end makes the range open on that side. For example, From NaN and To 10
      // becomes negative infinity to 10.
      if (double.IsNaN(FromMeasure))
      {
        FromMeasure = double.NegativeInfinity;
      }
      if (double.IsNaN(ToMeasure))
      {
        ToMeasure = double.PositiveInfinity;
      }

      // If the input measures are swapped make sure that FromMeasure <= ToMeasure
      if (FromMeasure > ToMeasure)
      {
        // The swap writes back to the public properties, so the caller sees the ordered values
        // after the call.
        var tmp = FromMeasure;
        FromMeasure = ToMeasure;
        ToMeasure = tmp;
      }
      sw.Stop(); Logger.Trace("GetOverlappingSections. Obtaining Network featureclass time: {0}sec", sw.ElapsedMilliseconds / 1000d);
      sw.Restart();

      // Exception is not thrown in this on purpose if nothing is found, because otherwise the un-needed exception
      // in case of prioritizing a brand new route would pop up.
      var centerlineSequencesRepository = new CenterlineSequenceRepository(LRS) { TemporalViewDate = TemporalViewDate };
      // Both sequences and centerlines are filtered by the route's network and TemporalViewDate,
      // so roadways of other networks do not enter.
      var cls = centerlineSequencesRepository.GetMultipleByRouteId(Network.NetworkId, RouteId);
      if (cls.IsEmpty())
      {
        return null;
      }
      sw.Stop(); Logger.Trace("GetOverlappingSections. Querying centerline sequencies time: {0}sec", sw.ElapsedMilliseconds / 1000d);
      sw.Restart();

      // Builds a SQL list of quoted, bracketed, upper-case roadway GUIDs, one per sequence with a
      // roadway id, each followed by a comma. Sequences without a roadway id are skipped.
      var roadwayIdList = new StringBuilder();
      foreach (var cl in cls)
      {
        if (cl.RoadwayId != null)
        {
          roadwayIdList.Append("'").Append(cl.RoadwayId.Value.ToBracketedUpperCaseString()).Append("',");
        }
      }
      if (roadwayIdList.Length == 0)
      {
        return null;
      }

      // Drops the trailing comma. The length check above guarantees at least one entry, so this
      // never removes from an empty builder.
      roadwayIdList.Remove(roadwayIdList.Length - 1, 1);

      IQueryFilter filter = new QueryFilterClass();
      // Do NOT change the following two lines so that the where clause stays in sync
      // with the behavior of centerline sequences as well as centerlines where filters
      filter.WhereClause = string.Concat(
          LRS.FieldNames.Centerline.RoadwayId, " in (", roadwayIdList, ")");

      var centerlineRepository = new CenterlineRepository(LRS) { TemporalViewDate = TemporalViewDate };
      // The list is materialized because it is iterated here, searched by roadway in
      // PopulateMeasures, and counted in the log.
      var centerlines = centerlineRepository.GetMultiple(filter).ToList();
      if (centerlines.IsEmpty())
      {
        return null;
      }
      sw.Stop(); Logger.Trace("GetOverlappingSections. Querying {0} centerlines by RouteID time: {1}sec", centerlines.Count, sw.ElapsedMilliseconds / 1000d);
      sw.Restart();

      // The located route geometry is reused below both to cut out the requested range and as the
      // curve onto which centerline endpoints are projected to read route measures.
      var locatedOverlappingSegment = RouteGeometry.Locate(LRS, Network.NetworkId, RouteId, TemporalViewDate, null, false);
      IGeometry geometry;
      LocatingError error;
      // The locating error is not examined. A failed locate leaves geometry null, which only
      // disables the bounding-box filter.
      EventGeometry.LocateLineEvent(locatedOverlappingSegment, FromMeasure, ToMeasure, out geometry, out error);

      // x-Min, x-Max, y-Min, y-Max
      double xMin = double.NaN, xMax = double.NaN, yMin = double.NaN, yMax = double.NaN;
      if (geometry != null)
      {
        var envelope = geometry.Envelope;
        if (envelope != null)
        {
          xMin = envelope.XMin;
          xMax = envelope.XMax;
          yMin = envelope.YMin;
          yMax = envelope.YMax;
        }
      }

      // The coarse box filter is used only when all four extents came from a non-null geometry and
      // envelope.
      var filterOnBoundingBox = (!double.IsNaN(xMin) && !double.IsNaN(xMax) &&
                                 !double.IsNaN(yMin) && !double.IsNaN(yMax));

      sw.Stop(); Logger.Trace("GetOverlappingSections. RouteGeometry.Locate time: {0}sec", sw.ElapsedMilliseconds / 1000d);
      sw.Restart();

      // Key: centerline, Value: distance along the prioritized route
      var overlappingSectionsList = new Dictionary<Centerline, double>();

      // This one output point is reused for every projection. After the second query of each loop
      // pass, distanceAlongTheCurve holds the distance of the centerline's to-point, and that
      // value is stored for sorting.
      var point = (IPoint)new PointClass();
      double distanceAlongTheCurve = 0;
      var testedBreakDistance = 0.0;
      var rightSideOfTheTestedPolyline = true;
      foreach (var centerline in centerlines)
      {
        // Centerlines whose shape is not a polyline are skipped without error.
        var line = centerline.Shape as IPolyline;
        if (line == null)
        {
          continue;
        }

        // First the swift (more rough) spatial filters: 
        if (filterOnBoundingBox)
        {
          var envelope = line.Envelope;
          if (envelope != null)
          {
            double x1 = envelope.XMin, x2 = envelope.XMax, y1 = envelope.YMin, y2 = envelope.YMax;
            // Interval test per axis: the centerline passes if it starts at or before the box and
            // extends past the box start, if it starts inside the box, or if both are degenerate
            // at the same coordinate. Take a box with x from 10 to 20: 5..12 passes, 12..30
            // passes, and 5..8 and 25..30 fail.
            if (
              // First compare x's
              ((x1 <= xMin && xMin < x2) || (xMin <= x1 && x1 < xMax) || (x1 == xMin && xMin == xMax))
              // And then compare y's
              &&
              ((y1 <= yMin && yMin < y2) || (yMin <= y1 && y1 < yMax) || (y1 == yMin && yMin == yMax))
            )
            {
              // Do nothing, just let jump over the condition!
            }
            else
            {
              continue;
            }
          }
        }

        // Each endpoint is snapped onto the route geometry with asRatio false. The snapped point's
        // M is the route measure at that centerline end.
        IPoint pnt = new PointClass();
        line.QueryFromPoint(pnt);
        locatedOverlappingSegment.QueryPointAndDistance(
        esriSegmentExtension.esriNoExtension, pnt, false, point, ref distanceAlongTheCurve, ref testedBreakDistance, ref rightSideOfTheTestedPolyline);
        var segmentFromMeasure = point.M;

        pnt = new PointClass();
        line.QueryToPoint(pnt);
        locatedOverlappingSegment.QueryPointAndDistance(
        esriSegmentExtension.esriNoExtension, pnt, false, point, ref distanceAlongTheCurve, ref testedBreakDistance, ref rightSideOfTheTestedPolyline);
        var segmentToMeasure = point.M;

        // Centerlines digitized against the route direction yield reversed measures, so they are
        // ordered before the range test.
        if (segmentFromMeasure > segmentToMeasure)
        {
          double tmp = segmentFromMeasure;
          segmentFromMeasure = segmentToMeasure;
          segmentToMeasure = tmp;
        }

        // Check if the boundaries overlap
        if ((FromMeasure - mTolerance <= segmentFromMeasure && segmentFromMeasure < ToMeasure - mTolerance) ||
            (segmentFromMeasure - mTolerance <= FromMeasure && FromMeasure - mTolerance < segmentToMeasure) ||
            (segmentFromMeasure - mTolerance <= FromMeasure && FromMeasure < segmentToMeasure - mTolerance))
        {
          overlappingSectionsList.Add(centerline, distanceAlongTheCurve);
        }
      }
      sw.Stop(); Logger.Trace("GetOverlappingSections. Filter {0} centerlines by measures time: {1}sec", overlappingSectionsList.Count, sw.ElapsedMilliseconds / 1000d);
      sw.Restart();

      // Sort them along the prioritized route and only keep the centerlines from the dictionary
      var calibratedSortedCenterline = overlappingSectionsList.OrderBy(item => item.Value).Select(item => item.Key).ToList();

      // Holds one entry per shared roadway. On creation both roadway ids are the same roadway, and
      // entries follow the sorted centerline order.
      var dissolvedList = new List<OverlappingRoutesPrivate>();

      foreach (var calibratedCenterline in calibratedSortedCenterline)
      {
        if (calibratedCenterline.RoadwayId == null)
        {
          continue;
        }
        // Sequences of other networks are dropped, so only routes of this network count as
        // overlapping.
        var centerlineSequencesForTheRoadwayID = centerlineSequencesRepository.GetMultipleByRoadwayId(calibratedCenterline.RoadwayId.Value);
        centerlineSequencesForTheRoadwayID = centerlineSequencesForTheRoadwayID.FindAll(sequence => sequence.NetworkId == Network.NetworkId);

        // If the collection contains more than one system it means that they are touching
        if (centerlineSequencesForTheRoadwayID.Count > 1)
        {
          foreach (var centerlineSequence in centerlineSequencesForTheRoadwayID)
          {
            // Sequences without a roadway id or route id cannot be reported and are skipped.
            if (centerlineSequence.RoadwayId == null || string.IsNullOrEmpty(centerlineSequence.RouteId))
            {
              continue;
            }
            // Finds the entry already created for this roadway, so a roadway reached twice adds
            // its routes to one entry instead of a duplicate.
            int dissolvedListIndex = dissolvedList.FindIndex(obj => obj.FromRoadwayId.Equals(centerlineSequence.RoadwayId) &&
                                                                    obj.ToRoadwayId.Equals(centerlineSequence.RoadwayId.Value));
            if (dissolvedListIndex > -1)
            {
              // Each route appears at most once per entry. The prioritized route is itself listed,
              // because it also has a sequence on the roadway.
              if (dissolvedList[dissolvedListIndex].OverlappingRouteSections.FindIndex(obj => obj.RouteId.Equals(centerlineSequence.RouteId)) < 0)
              {
                dissolvedList[dissolvedListIndex].OverlappingRouteSections.Add(new OverlappingSection { RouteId = centerlineSequence.RouteId });
              }
            }
            else
            {
              var newOverlap = new OverlappingRoutesPrivate()
              {
                FromRoadwayId = centerlineSequence.RoadwayId.Value,
                ToRoadwayId = centerlineSequence.RoadwayId.Value
              };
              newOverlap.OverlappingRouteSections.Add(new OverlappingSection { RouteId = centerlineSequence.RouteId });
              dissolvedList.Add(newOverlap);
            }
          }
        }
      }

      sw.Stop(); Logger.Trace("GetOverlappingSections. Reading centerline sequences time: {0}sec", sw.ElapsedMilliseconds / 1000d);
      sw.Restart();

      // Fills each entry's priority measures and every section's measures, clipped to FromMeasure
      // and ToMeasure.
      PopulateMeasures(dissolvedList, centerlines, RouteId, Network, FromMeasure, ToMeasure);

      sw.Stop(); Logger.Trace("GetOverlappingSections. Populating measures time: {0}sec", sw.ElapsedMilliseconds / 1000d);
      sw.Restart();

      if (!dissolvedList.IsEmpty())
      {
        // Entries clipped to a near-zero span, for example a centerline touching the range end,
        // are removed before translations are built.
        dissolvedList.RemoveAll(ro =>
        {
          return ro != null && (Math.Abs(ro.FromMeasure - ro.ToMeasure) < mTolerance);
        });
      }

      // Must run after the removal above, so translations and calibration splits are computed only
      // for the entries that are kept.
      PopulateMeasureTranslations(dissolvedList, RouteId, Network);

      sw.Stop(); Logger.Trace("GetOverlappingSections. Populating measure translations time: {0}sec", sw.ElapsedMilliseconds / 1000d);
      sw.Restart();

      // Join sections that appear only once and next to each other in the list
      var cleanedUpAndDissolved = new List<OverlappingRoutes>();
      // The first entry is always copied. Each later entry is either merged into the last output
      // entry or appended. Because GetOverlappingRoute shares the section list, merging modifies
      // the already returned object.
      for (int i = 0; i < dissolvedList.Count; i++)
      {
        if (i == 0)
        {
          cleanedUpAndDissolved.Add(dissolvedList[i].GetOverlappingRoute());
          continue;
        }

        var previousRoutes = cleanedUpAndDissolved[cleanedUpAndDissolved.Count - 1].OverlappingRouteSections;
        var currentRoutes = dissolvedList[i].OverlappingRouteSections;
        if (AreNeighboringSections(previousRoutes, currentRoutes))
        {
          // Update measures of the matching prior route
          MergeNeighboringSections(previousRoutes, currentRoutes);
          // The merged entry's ToMeasure follows the prioritized route's extended section, whose
          // ToValue MergeNeighboringSections just updated.
          var matchingRoute = previousRoutes.Find(os => os.RouteId == RouteId);
          if (matchingRoute != null)
          {
            cleanedUpAndDissolved[cleanedUpAndDissolved.Count - 1].ToMeasure = matchingRoute.ToValue;
          }
        }
        else
        {
          cleanedUpAndDissolved.Add(dissolvedList[i].GetOverlappingRoute());
          continue;
        }
      }

      sw.Stop(); Logger.Trace("GetOverlappingSections. Cleanup and dissolve time: {0}sec", sw.ElapsedMilliseconds / 1000d);

      return cleanedUpAndDissolved;
    }

    /// <summary>
    /// For each entry, reads the priority measures at the start of the from-centerline (distance 0)
    /// and the end of the to-centerline (distance 1). The measures are reordered and clipped to the
    /// requested range, and the other routes are read at the same centerline positions.
    /// </summary>
    private void PopulateMeasures(List<OverlappingRoutesPrivate> dissolvedList, List<Centerline> centerlines, string routeId, Network network, double fromMeasure, double toMeasure)
    {
      var hasZs = LRS.CenterlineFeatureClass.HasZs();
      // The priority route identifier uses the centerline class's Z setting, and the overlap
      // identifier always passes false.
      var priorityRouteMSLib = new MeasureIdentifier(LRS, 9, hasZs);
      var overlapRouteMSLib = new MeasureIdentifier(LRS, 9, false);
      foreach (var ov in dissolvedList)
      {
        var distanceFrom = 0d;
        var distanceTo = 1d;

        var fromRoadwayId = ov.FromRoadwayId;
        var toRoadwayId = ov.ToRoadwayId;
        // With the entries built above, both lookups find the same centerline, because from and to
        // roadway ids are equal.
        var fromCenterline = centerlines.Find(obj => obj.RoadwayId.Equals(fromRoadwayId));
        var toCenterline = centerlines.Find(obj => obj.RoadwayId.Equals(toRoadwayId));

        var osFromMeasure = priorityRouteMSLib.GetMsAtDistanceOnCenterline(network, routeId, fromCenterline.Shape as IPolyline,
                                                                    0d, TemporalViewDate);
        var osToMeasure = priorityRouteMSLib.GetMsAtDistanceOnCenterline(network, routeId, toCenterline.Shape as IPolyline,
                                                                  1d, TemporalViewDate);
        // If the route runs against the centerline, for example 20 at distance 0 and 12 at
        // distance 1, the measures become 12..20. The centerlines and distances swap too, so other
        // routes are read at matching ends.
        if (osFromMeasure > osToMeasure)
        {
          var tmp = osFromMeasure;
          osFromMeasure = osToMeasure;
          osToMeasure = tmp;
          fromRoadwayId = ov.ToRoadwayId;
          toRoadwayId = ov.FromRoadwayId;

          distanceFrom = 1d;
          distanceTo = 0d;
          var tmpCl = fromCenterline;
          fromCenterline = toCenterline;
          toCenterline = tmpCl;
        }

        // Clips the start to the requested measure. The distance is recomputed as the ratio at
        // which that route point projects onto the centerline; otherwise other routes would be
        // read at the unclipped end.
        if (osFromMeasure < fromMeasure)
        {
          osFromMeasure = fromMeasure;

          // Query the measure before solving ratios! => better calculation of distanceFrom
          IPoint pointAtFromMeasure = new MeasureSegmentation(LRS).QueryPointAtRouteMeasure(network, routeId, fromMeasure, TemporalViewDate, 0);

          IPoint tmpPoint;
          if (fromCenterline != null && !fromCenterline.Shape.IsNullOrEmpty() &&
              !pointAtFromMeasure.IsNullOrEmpty())
          {
            // ratioInThisLine will be in the form of: 0.0935
            (fromCenterline.Shape as IPolyline).QueryPointAndDistance(pointAtFromMeasure, true, out tmpPoint, out distanceFrom); // DistanceFrom is updated
          }
        }
        // Same clipping for the end, updating distanceTo so overlapping routes are measured where
        // the requested range stops.
        if (osToMeasure > toMeasure)
        {
          osToMeasure = toMeasure;

          // Query the measure before solving ratios! => better calculation of distanceTo
          IPoint pointAtToMeasure = new MeasureSegmentation(LRS).QueryPointAtRouteMeasure(network, routeId, toMeasure, TemporalViewDate, 0);

          IPoint tmpPoint;
          if (toCenterline != null && !toCenterline.Shape.IsNullOrEmpty() &&
              !pointAtToMeasure.IsNullOrEmpty())
          {
            // ratioInThisLine will be in the form of: 0.0935
            (toCenterline.Shape as IPolyline).QueryPointAndDistance(pointAtToMeasure, true, out tmpPoint, out distanceTo); // DistanceTo is updated
          }
        }

        ov.FromMeasure = osFromMeasure;
        ov.ToMeasure = osToMeasure;

        foreach (var overlap in ov.OverlappingRouteSections)
        {
          // The prioritized route takes the clipped measures directly. Every other route is
          // measured on the same centerlines at distanceFrom and distanceTo.
          if (overlap.RouteId.Equals(routeId))
          {
            overlap.FromValue = osFromMeasure;
            overlap.ToValue = osToMeasure;
          }
          else
          {
            overlap.FromValue = overlapRouteMSLib.GetMsAtDistanceOnCenterline(network, overlap.RouteId, fromCenterline.Shape as IPolyline,
                                                                    distanceFrom, TemporalViewDate);
            overlap.ToValue = overlapRouteMSLib.GetMsAtDistanceOnCenterline(network, overlap.RouteId, toCenterline.Shape as IPolyline,
                                                                    distanceTo, TemporalViewDate);
          }
        }
      }
    }

    /// <summary>
    /// Gives every section one translation from the entry's priority measures (old) to that
    /// section's measures (new). It then gathers calibration points of all involved routes that lie
    /// strictly inside each route's overall range, and passes their positions to SplitRanges.
    /// </summary>
    private void PopulateMeasureTranslations(List<OverlappingRoutesPrivate> routeOverlaps, string routeId, Network network)
    {
      if (routeOverlaps == null || routeOverlaps.Count == 0)
      {
        return;
      }

      // Seeded with the prioritized route, so its calibration points and network route are loaded
      // even if only other routes were added.
      var routeIds = new HashSet<string>() { routeId };
      foreach (var dissolvedOverlappingSections in routeOverlaps)
      {
        foreach (var overlappingSection in dissolvedOverlappingSections.OverlappingRouteSections)
        {
          routeIds.Add(overlappingSection.RouteId);
          overlappingSection.MeasureTranslations.Add(new ModifiedSegment(dissolvedOverlappingSections.FromMeasure,
                                                                         dissolvedOverlappingSections.ToMeasure,
                                                                         overlappingSection.FromValue,
                                                                         overlappingSection.ToValue));
        }
      }

      // Calibration points in overlapping sections
      bool usesStringRouteIds = LRS.CalibrationPointFeatureClass.Fields.IsStringFieldType(LRS.FieldNames.CalibrationPoint.RouteId);
      string whereClause = LRS.FieldNames.CalibrationPoint.RouteId + " in ("
                          + routeIds.AsCommaSeparatedString<string>(usesStringRouteIds) + ")";

      var calibrationPointRepository = new CalibrationPointRepository(LRS) { TemporalViewDate = TemporalViewDate };
      var calibrationPointListByRouteId = calibrationPointRepository.GetAllAsDictionaryList(network.NetworkId, true, whereClause);

      var biggestRouteRanges = GetBiggestRanges(routeOverlaps, routeId);

      var applicableCalibrationPoints = new Dictionary<string, List<CalibrationPoint>>();
      foreach (var availableRouteId in routeIds)
      {
        List<CalibrationPoint> calibrationPointListForThisRoute;
        if (calibrationPointListByRouteId.TryGetValue(availableRouteId, out calibrationPointListForThisRoute)
          && calibrationPointListForThisRoute != null
          && calibrationPointListForThisRoute.Count > 0)
        {
          Segment routeSegment;
          if (biggestRouteRanges.TryGetValue(availableRouteId, out routeSegment) && routeSegment != null)
          {
            // Strict comparisons exclude points at the range ends. A null LRMMeasure compares
            // false under lifted comparison, so every kept point has a measure.
            var eligibleCalibrationPointsOnTheSameRange = calibrationPointListForThisRoute.FindAll(cp =>
              routeSegment.FromMeasure < cp.LRMMeasure && cp.LRMMeasure < routeSegment.ToMeasure);
            if (eligibleCalibrationPointsOnTheSameRange.Count > 0)
            {
              applicableCalibrationPoints.Add(availableRouteId, eligibleCalibrationPointsOnTheSameRange);
            }
          }
        }
      }

      var networkRouteRepository = new NetworkRouteRepository(LRS, network.NetworkId)
      {
        TemporalViewDate = TemporalViewDate
      };

      List<NetworkRoute> networkRoutes;
      // The ComReleaser frees the query filter once the routes are read.
      using (ComReleaser comReleaser = new ComReleaser())
      {
        IQueryFilter queryFilter = new QueryFilterClass();
        comReleaser.ManageLifetime(queryFilter);
        queryFilter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + " in ("
                                  + routeIds.AsCommaSeparatedString<string>(usesStringRouteIds) + ")";
        networkRoutes = networkRouteRepository.GetMultipleAsList(queryFilter);
      }

      if (networkRoutes == null || networkRoutes.Count == 0) // Something that should never happen
      {
        return;
      }
      // Only the spatial reference of this first route with a shape is used to derive the search
      // tolerance.
      var oneValidNetworkRoute = networkRoutes.Find(nr => nr != null && !nr.Shape.IsNullOrEmpty());
      if (oneValidNetworkRoute == null)
      {
        return;
      }

      // The tolerance stays 0 unless the spatial reference reports a valid XY tolerance,
      // in which case it is twice that tolerance. SplitRanges converts it to a ratio of the
      // overlap's length.
      double searchTolerance = 0;
      var spatialReferenceTolerance = oneValidNetworkRoute.Shape.SpatialReference as ISpatialReferenceTolerance;
      if (spatialReferenceTolerance != null
          && spatialReferenceTolerance.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
      {
        // For example, an XY tolerance of 0.001 gives a search tolerance of 0.002 map units.
        searchTolerance = 2 * spatialReferenceTolerance.XYTolerance;
      }

      var cpBreakingPoints = FindCalibrationPointDistancesAlongTheRoutes(routeIds, networkRoutes, applicableCalibrationPoints, searchTolerance);

      // SplitRanges returns at once when no calibration point was matched, leaving each section's
      // single translation.
      SplitRanges(network, routeId, networkRoutes, cpBreakingPoints, routeOverlaps, searchTolerance);
    }

    /// <summary>
    /// This returns, for each route, the smallest and largest section measure seen across all
    /// overlaps. The priority route uses the overlap-level measures instead. Each range starts at
    /// +inf/-inf, so the first value seen always wins.
    /// </summary>
    private static Dictionary<string, Segment> GetBiggestRanges(List<OverlappingRoutesPrivate> routeOverlaps, string routeId)
    {
      // Example: sections of route B with 5..8 and 12..9 give B the range 5..12. The prioritized
      // route is also widened by each entry's own FromMeasure and ToMeasure.
      var ranges = new Dictionary<string, Segment>();

      foreach (var overlap in routeOverlaps)
      {
        Segment routeIdSegment;
        foreach (var sectionsPerRoute in overlap.OverlappingRouteSections)
        {
          Segment segment;
          if (ranges.ContainsKey(sectionsPerRoute.RouteId))
          {
            segment = ranges[sectionsPerRoute.RouteId];
          }
          else
          {
            segment = new Segment { FromMeasure = double.PositiveInfinity, ToMeasure = double.NegativeInfinity };
            ranges[sectionsPerRoute.RouteId] = segment;
          }

          if (segment.FromMeasure > Math.Min(sectionsPerRoute.FromValue, sectionsPerRoute.ToValue))
          {
            segment.FromMeasure = Math.Min(sectionsPerRoute.FromValue, sectionsPerRoute.ToValue);
          }

          if (segment.ToMeasure < Math.Max(sectionsPerRoute.FromValue, sectionsPerRoute.ToValue))
          {
            segment.ToMeasure = Math.Max(sectionsPerRoute.FromValue, sectionsPerRoute.ToValue);
          }
        }

        // Make sure to add the requested route segment
        if (ranges.ContainsKey(routeId))
        {
          routeIdSegment = ranges[routeId];
        }
        else
        {
          routeIdSegment = new Segment { FromMeasure = double.PositiveInfinity, ToMeasure = double.NegativeInfinity };
          ranges[routeId] = routeIdSegment;
        }

        if (routeIdSegment.FromMeasure > overlap.FromMeasure)
        {
          routeIdSegment.FromMeasure = overlap.FromMeasure;
        }

        if (routeIdSegment.ToMeasure < overlap.ToMeasure)
        {
          routeIdSegment.ToMeasure = overlap.ToMeasure;
        }
      }

      return ranges;
    }

    /// <summary>
    /// Projects each applicable calibration point onto its route's full shape with asRatio true.
    /// Points within searchTolerance of the line are kept as breaking points, with their route
    /// measure and their 0–1 position along the whole route. With a tolerance of 0, only points
    /// exactly on the line are kept.
    /// </summary>
    private static List<BreakingPoint> FindCalibrationPointDistancesAlongTheRoutes(IEnumerable<string> routeIds, List<NetworkRoute> networkRoutes,
      Dictionary<string, List<CalibrationPoint>> filteredCalibrationPoints, double searchTolerance)
    {
      var breakingPoints = new List<BreakingPoint>();

      foreach (var route in routeIds)
      {
        // Routes without a loaded network route, or without applicable points, contribute no
        // breaking points.
        var currentNetworkRoute = networkRoutes.Find(nr => nr.RouteId == route);

        if (currentNetworkRoute != null)
        {
          var fullRouteShape = currentNetworkRoute.Shape as IPolyline;
          List<CalibrationPoint> filteredCpByThisRoute;

          if (!fullRouteShape.IsNullOrEmpty()
              && filteredCalibrationPoints.TryGetValue(route, out filteredCpByThisRoute)
              && filteredCpByThisRoute != null
              && filteredCpByThisRoute.Count > 0)
          {
            foreach (var cp in filteredCpByThisRoute)
            {
              if (cp != null)
              {
                var cpShape = cp.Shape as IPoint;
                if (!cpShape.IsNullOrEmpty())
                {
                  double distAlongTheCurve = 0;
                  double distToPoint = 0;
                  bool pointLeft = true;
                  IPoint tmpPoint = new PointClass();
                  fullRouteShape.QueryPointAndDistance(esriSegmentExtension.esriNoExtension,
                    cpShape, true, tmpPoint, ref distAlongTheCurve, ref distToPoint, ref pointLeft);

                  if (distToPoint <= searchTolerance)
                  {
                    breakingPoints.Add(new BreakingPoint()
                    {
                      RouteId = route,
                      M = cp.LRMMeasure.Value,
                      DistanceAsRatio = distAlongTheCurve
                    });
                  }
                }
              }
            }
          }
        }
      }

      return breakingPoints;
    }

    /// <summary>
    /// For each entry, collects calibration splits from every section as ratios within the section.
    /// It then rebuilds every section's translation as a chain split at those ratios, so all routes
    /// on an overlap break at the same positions.
    /// </summary>
    private void SplitRanges(Network network, string routeId, List<NetworkRoute> networkRoutes,
      List<BreakingPoint> cpBreakingPoints, List<OverlappingRoutesPrivate> routeOverlaps, double searchTolerance)
    {
      if (cpBreakingPoints == null || cpBreakingPoints.Count == 0 || networkRoutes == null || networkRoutes.Count == 0)
      {
        return;
      }

      var msLib = new MeasureSegmentation(LRS);

      foreach (var overlap in routeOverlaps)
      {
        var listOfSplits = new List<SplitInfo>();
        double overlapLength = 0;

        foreach (var section in overlap.OverlappingRouteSections)
        {
          var networkRoute = networkRoutes.Find(nr => nr.RouteId == section.RouteId);
          if (networkRoute != null)
          {
            var networkRouteShape = networkRoute.Shape as IPolyline;
            if (!networkRouteShape.IsNullOrEmpty())
            {
              double fromDistanceAlongTheCurve = double.NaN;
              // Section measures are turned back into positions on the full route, so breaking
              // points stored as whole-route ratios can be compared with them.
              IPoint fromPoint = msLib.QueryPointAtRouteMeasure(network, section.RouteId, section.FromValue, TemporalViewDate, 0);
              if (!fromPoint.IsNullOrEmpty())
              {
                IPoint tmpPoint;
                networkRouteShape.QueryPointAndDistance(fromPoint, true, out tmpPoint, out fromDistanceAlongTheCurve);
              }

              double toDistanceAlongTheCurve = double.NaN;
              IPoint toPoint = msLib.QueryPointAtRouteMeasure(network, section.RouteId, section.ToValue, TemporalViewDate, 0);
              if (!toPoint.IsNullOrEmpty())
              {
                IPoint tmpPoint;
                networkRouteShape.QueryPointAndDistance(toPoint, true, out tmpPoint, out toDistanceAlongTheCurve);
              }

              if (!fromDistanceAlongTheCurve.IsNaNOrInfinity() && !toDistanceAlongTheCurve.IsNaNOrInfinity())
              {
                // overlapLength becomes the longest section in map units, the route length times
                // the ratio span. It is used to turn searchTolerance into a ratio.
                overlapLength = Math.Max(overlapLength, networkRouteShape.Length * Math.Abs(toDistanceAlongTheCurve - fromDistanceAlongTheCurve));
                // A breaking point must lie strictly inside the section both by position and by
                // measure, so points at the section ends never create splits.
                var breakingPointsForThisSection = cpBreakingPoints.FindAll(bp => bp.RouteId == section.RouteId &&
                  Math.Min(fromDistanceAlongTheCurve, toDistanceAlongTheCurve) < bp.DistanceAsRatio &&
                  bp.DistanceAsRatio < Math.Max(fromDistanceAlongTheCurve, toDistanceAlongTheCurve) &&
                  (Math.Min(section.FromValue, section.ToValue) < bp.M && bp.M < Math.Max(section.FromValue, section.ToValue))
                );

                if (breakingPointsForThisSection.Count > 0)
                {
                  foreach (var bp in breakingPointsForThisSection)
                  {
                    listOfSplits.Add(new SplitInfo()
                    {
                      RouteId = section.RouteId,
                      BreakRatio = (bp.DistanceAsRatio - fromDistanceAlongTheCurve) / (toDistanceAlongTheCurve - fromDistanceAlongTheCurve),
                      M = bp.M
                    });
                  }
                }
              }
            }
          }
        }

        if (listOfSplits.Count > 0)
        {
          listOfSplits.Sort((first, second) => first.BreakRatio.CompareTo(second.BreakRatio));
          // For example, a search tolerance of 0.002 over an overlap of 100 map units gives
          // 0.00002. Without a measurable length it is 0, so only exact repeats are skipped.
          double ratioTolerance = overlapLength > 0 ? searchTolerance / overlapLength : 0;

          foreach (var section in overlap.OverlappingRouteSections)
          {
            // Relies on each section holding exactly the one translation added in
            // PopulateMeasureTranslations. That translation is the template for interpolation.
            var sectionMeasureTranslation = section.MeasureTranslations[0];
            section.MeasureTranslations.Clear();

            // Create the first measure translations
            double previousRatio = 0;
            var oldFromM = sectionMeasureTranslation.OldFromMeasure;
            var newFromM = sectionMeasureTranslation.NewFromMeasure;

            foreach (var split in listOfSplits)
            {
              // Splits at or beyond either end of the section, or within searchTolerance of the
              // previous accepted ratio, are skipped. This stops several calibration points at one
              // position from producing zero-length translations. searchTolerance is converted to
              // a ratio of the overlap's length so it can be compared with BreakRatio.
              if (split.BreakRatio <= 0 || split.BreakRatio >= 1 || Math.Abs(split.BreakRatio - previousRatio) <= ratioTolerance)
              {
                continue; // Invalid case or having more than one point in the same ratio split position
              }

              // Linear interpolation. With old 10..20, new 100..120 and ratio 0.25, oldM is 12.5
              // and newM is 105.
              var oldM = (sectionMeasureTranslation.OldToMeasure - sectionMeasureTranslation.OldFromMeasure) *
                         split.BreakRatio + sectionMeasureTranslation.OldFromMeasure;
              var newM = (sectionMeasureTranslation.NewToMeasure - sectionMeasureTranslation.NewFromMeasure) *
                         split.BreakRatio + sectionMeasureTranslation.NewFromMeasure;

              // A calibration point of the prioritized route at about this ratio replaces the
              // interpolated old measure with its real M. Likewise, the section route's own point
              // replaces newM.
              var previouslyDeterminedPriorityRouteM = listOfSplits.Find(sp => sp.RouteId == routeId && Math.Abs(split.BreakRatio - sp.BreakRatio) <= ratioTolerance);
              if (previouslyDeterminedPriorityRouteM != null)
              {
                oldM = previouslyDeterminedPriorityRouteM.M;
              }
              var previouslyDeterminedSectionM = listOfSplits.Find(sp => sp.RouteId == section.RouteId && Math.Abs(split.BreakRatio - sp.BreakRatio) <= ratioTolerance);
              if (previouslyDeterminedSectionM != null)
              {
                newM = previouslyDeterminedSectionM.M;
              }

              section.MeasureTranslations.Add(new ModifiedSegment(
                oldFromM, oldM, newFromM, newM));

              // Each piece starts where the previous one ended, so the translations stay
              // contiguous.
              previousRatio = split.BreakRatio;
              oldFromM = oldM;
              newFromM = newM;
            }

            // Add the last measure translation
            section.MeasureTranslations.Add(new ModifiedSegment(
              oldFromM, sectionMeasureTranslation.OldToMeasure, newFromM, sectionMeasureTranslation.NewToMeasure));
          }
        }
      }
    }

    /// <summary>
    /// Returns true when both lists are empty, and false if only one is empty or their counts
    /// differ. Otherwise both lists are sorted in place by RouteId and must pair the same route
    /// with the previous ToValue exactly equal (no tolerance) to the current FromValue. Example: A
    /// 10..15 and B 40..45 followed by A 15..18 and B 45..48 gives true.
    /// </summary>
    private static bool AreNeighboringSections(List<OverlappingSection> previousRoutes, List<OverlappingSection> currentRoutes)
    {
      if ((previousRoutes == null || previousRoutes.Count == 0) && (currentRoutes == null || currentRoutes.Count == 0))
      {
        return true;
      }

      if (previousRoutes == null || previousRoutes.Count == 0 || currentRoutes == null || currentRoutes.Count == 0
        || previousRoutes.Count != currentRoutes.Count)
      {
        return false;
      }

      previousRoutes.Sort((first, second) => first.RouteId.CompareTo(second.RouteId));
      currentRoutes.Sort((first, second) => first.RouteId.CompareTo(second.RouteId));

      for (int i = 0; i < previousRoutes.Count; i++)
      {
        var previous = previousRoutes[i];
        var current = currentRoutes[i];

        if (previous == null && current == null)
        {
          // Do nothing
        }
        else if (previous != null && current != null)
        {
          if (previous.RouteId != current.RouteId || previous.ToValue != current.FromValue)
          {
            return false;
          }
        }
        else // Previous is null or current is null, but not both
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Called only after AreNeighboringSections returned true, so both lists have equal counts and
    /// matching routes by index. Each previous section is extended to the current ToValue, and the
    /// current translations are appended after its own.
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
        var previous = previousRoutes[i];
        var current = currentRoutes[i];

        if (previous != null && current != null)
        {
          previous.ToValue = current.ToValue;
          previous.MeasureTranslations.AddRange(current.MeasureTranslations);
        }
      }
    }

    /// <summary>
    /// A calibration point located on a full route: the route, its measure, and its 0–1 position
    /// along the whole route shape.
    /// </summary>
    private class BreakingPoint
    {
      internal string RouteId;
      internal double M;
      internal double DistanceAsRatio; // A ratio that defines the position of this breakpoint along the curve
    }

    /// <summary>
    /// A split candidate: BreakRatio is 0 at the section's FromValue and 1 at its ToValue, and M is
    /// the calibration point's measure on RouteId.
    /// </summary>
    private class SplitInfo
    {
      internal string RouteId;
      internal double BreakRatio;
      internal double M;
    }

    /// <summary>
    /// Working entry for one shared stretch. FromMeasure and ToMeasure hold the prioritized route's
    /// measures, and each section holds one route's measures and translations.
    /// </summary>
    private class OverlappingRoutesPrivate
    {
      // Output: contains only the starting measure and ending measures for the priority route.
      public double FromMeasure;
      public double ToMeasure;

      // Output: Measure sequences of the overlapping routes
      public readonly List<OverlappingSection> OverlappingRouteSections;

      /// <summary>
      /// Identify the centerlines at the two ends of the entry. In this code both are set to the
      /// same roadway.
      /// </summary>
      public Guid FromRoadwayId;
      public Guid ToRoadwayId;

      public OverlappingRoutesPrivate()
      {
        OverlappingRouteSections = new List<OverlappingSection>();
      }

      /// <summary>
      /// The returned object shares this entry's section list by reference, so later sorting and
      /// merging are visible through it.
      /// </summary>
      public OverlappingRoutes GetOverlappingRoute()
      {
        return new OverlappingRoutes
        {
          FromMeasure = this.FromMeasure,
          ToMeasure = this.ToMeasure,
          OverlappingRouteSections = OverlappingRouteSections
        };
      }
    }
  }
}
