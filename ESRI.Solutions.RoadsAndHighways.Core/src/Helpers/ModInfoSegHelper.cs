using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.RoadsAndHighways;


namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    /// <summary>
    /// Contains a method to be invoked by the Modify Information Segment edit operation creation interface
    /// </summary>
    public static class ModInfoSegHelper
    {

        /// <summary>
        /// Finds the modified segments (communicated between)
        /// </summary>
        /// <param name="overlaps">The overlapped portions communicated from the MIS backend</param>
        /// <returns>List of OverlappedPortion objects</returns>
        /// <remarks>For making post processing edits modifications, returns those routes actually modified (priority route)</remarks>
        public static List<OverlappedPortion> GetModifiedRouteSegmentsForOverlaps(IEnumerable<OverlappingRoutes> overlaps)
        {
            // Returns an empty list, never null, so callers can iterate it without a check.
            var modifiedRouteSegs = new List<OverlappedPortion>();

            if (overlaps == null)
            {
                return modifiedRouteSegs;
            }

            foreach (var ov in overlaps)
            {
                // Overlaps with no priority route were not modified and produce no entry.
                if (!string.IsNullOrEmpty(ov.PriorityRouteId))
                {
                    foreach (var osp in ov.OverlappingRouteSections)
                    {
                        // Only the first section belonging to the priority route is taken; break
                        // skips any later sections with the same id.
                        if (ov.PriorityRouteId == osp.RouteId)
                        {
                            //  Find the true old from and to
                            var modifiedRouteSeg = new OverlappedPortion
                            {
                                NewRouteId = osp.RouteId,
                                OldFromMeasure = ov.FromMeasure,
                                OldToMeasure = ov.ToMeasure,
                                NewFromMeasure = osp.FromValue,
                                NewToMeasure = osp.ToValue,
                                MeasureTranslations = osp.MeasureTranslations
                            };

                            modifiedRouteSegs.Add(modifiedRouteSeg);
                            break;
                        }
                    }
                }
            }

            return modifiedRouteSegs;
        }
    }
}
