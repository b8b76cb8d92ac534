/*
 * Turns a route's centerline sequence rows into centerline records, in the order the sequence
 * query returns them. Rows with no roadway id, or whose id finds no centerline, are skipped.
 * Repeated ids are not removed.
 */
using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS
{
  public static class ClSeqRepExtMethods
  {
    public static List<Centerline> ExtMethodGetCenterlineList(this CenterlineSequenceRepository clSeqRep, Lrs lrs, int networkId, string routeId)
    {
      List<Centerline> cl = new List<Centerline>();
      List<CenterlineSequence> clSeq = clSeqRep.GetMultipleByRouteId(networkId, routeId, true, null);
      var clRep = new CenterlineRepository(lrs, false);
      foreach (var v in clSeq)
      {
        if (v.RoadwayId != null)
        {
          var l = clRep.GetSingleByRoadwayId(v.RoadwayId.Value);
          if (l != null)
            cl.Add(l);
        }
      }

      return cl;
    }
  }
}
