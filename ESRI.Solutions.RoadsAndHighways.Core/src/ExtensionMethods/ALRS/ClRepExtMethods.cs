/*
 * Reads the centerlines of one route and either orders their roadway ids along the route geometry
 * or trims the set found between two measures. Ordering projects each centerline's midpoint onto
 * the route polyline built for the given time view date. It then sorts by the distance found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS
{
  public static class ClRepExtMethods
  {
    /// <summary>
    /// Centerlines whose shape is not an ICurve3, or whose RoadwayId is null, are left out.
    /// Example: roadway A has midpoints at 40 and 10 and roadway B has one at 25. Sorting gives A
    /// 10, B 25, A 40, and the duplicate check keeps the first, so the result is A, B.
    /// </summary>
    public static List<Guid> GetOrderClGuidList(this CenterlineRepository clRep, IFeatureClass mres, Lrs lrs, Network network, string routeId, DateTime? tvd)
    {
      IPolyline polyline = CoreRouteUtils.GetRoutePolyline(mres, lrs, network, routeId, tvd);

      List<Centerline> cl = clRep.GetMultipleByRouteId(network.NetworkId, routeId, null, null);


      List<RoadwayIdDistance> roadwayDistList = new List<RoadwayIdDistance>();
      foreach (var centerline in cl)
      {
        var surrogateCurve = centerline.Shape as ICurve3;
        if (surrogateCurve != null)
        {
          if (centerline.RoadwayId != null)
          {
            IPoint midPoint = new PointClass();
            // Ratio 0.5 with asRatio true picks the point halfway along the centerline's own
            // length.
            surrogateCurve.QueryPoint(esriSegmentExtension.esriNoExtension, 0.5, true, midPoint);
            double distance = polyline.DistanceOfPntAlong(midPoint);
            roadwayDistList.Add(new RoadwayIdDistance() { Distance = distance, RoadwayId = centerline.RoadwayId.Value });
          }
        }
      }

      var orderedResult = from x in roadwayDistList orderby x.Distance select x;

      var clList = new List<Guid>();
      foreach (var rwDist in orderedResult)
      {
        if (!clList.Contains(rwDist.RoadwayId))
          clList.Add(rwDist.RoadwayId);
      }

      return clList;
    }

    /// <summary>
    /// Works only when part of the route is used and several centerlines come back. A last
    /// centerline whose start or end lies on toPnt by location is then dropped, and a single result
    /// is always kept.
    /// </summary>
    public static List<Centerline> GetClBetween(this CenterlineRepository clRep, IFeatureClass mres, Network network, string routeId, double fMeasure, double tMeasure, bool usingWhole, IPoint toPnt)
    {
      List<Centerline> clList = clRep.GetMultipleByRouteId(network.NetworkId, routeId, fMeasure, tMeasure, null);

      if (!usingWhole && clList.Count > 1)
      {
        bool clError = ((clList.Last().Shape as IPolyline).FromPoint.IsEqualByLocation(toPnt) || ((clList.Last().Shape as IPolyline).ToPoint.IsEqualByLocation(toPnt)));
        if (clError)
          clList.Remove(clList.Last());
      }

      return clList;
    }

  }
}
