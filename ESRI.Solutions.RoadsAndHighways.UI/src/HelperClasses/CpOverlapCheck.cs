/*
 * Builds measure ranges between consecutive calibration points on each part of a route and tests a
 * proposed measure range against them, allowing a tolerance. CreateMValueRanges reads the route
 * polyline and its calibration points and pairs neighbouring points into Range values.
 * GetOverlapingRanges then filters those ranges through SingleOverlapCheck. The two public checks
 * ask the user with a Yes/No dialog whether to go on when an overlap is found, and return false
 * only when the user answers No.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Catalog;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    class CpOverlapCheck
    {
        /// <summary>
        /// Provides the route geometry, network, calibration point repository and measure tolerance
        /// that every check reads.
        /// </summary>
        private readonly IHighwaysToolsShared _ext;

        public CpOverlapCheck(IHighwaysToolsShared ext)
        {
            _ext = ext;
        }

        /// <summary>
        /// Returns true when no existing calibration range overlaps fromM to toM, or when the user
        /// accepts the overlap; returns false only on a No answer.
        /// </summary>
        public bool CheckForOverlaps(string routeId, double fromM, double toM)
        {
            // The ranges are rebuilt from the stored calibration points on each call, so nothing
            // is cached between checks.
            List<Range> ranges = CreateMValueRanges(routeId, _ext);

            Range newRange = new Range()
            {
                Start = fromM,
                End = toM,
            };

            List<Range> overlapingRanges = GetOverlapingRanges(ranges, newRange, _ext.GetCalPntMTolerance());

            StringBuilder stringBuilder = new StringBuilder();
            // The loop stops after its first pass, so the dialog lists only the first overlapping
            // range even when several overlap.
            foreach (Range range in overlapingRanges)
            {
                stringBuilder.AppendLine("(" + range.Start + ", " + range.End + ")");
                break;
            }

            if (overlapingRanges.Count > 0)
            {
                // The format string gets the new start, the new end, a newline and the listed
                // range, in that order.
                if (
                MessageBox.Show(
                    string.Format(
                        Resources.NonMonotonicMeasurePortionsYesNo, newRange.Start, newRange.End, Environment.NewLine, stringBuilder),
                    Resources.OverlapConditionFound, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) ==
                DialogResult.No)
                {
                    return false;
                } 
            }

            return true;
        }

        /// <summary>
        /// Compares which existing ranges overlap the original split range with which ones overlap
        /// the realigned range, and prompts only when the two sets differ.
        /// </summary>
        public bool CheckForOverlapsForRealign(string routeId, double splitFromM, double splitToM, double fromM, double toM)
        {
            List<Range> ranges = CreateMValueRanges(routeId, _ext);

            Range splitRange = new Range()
            {
                Start = splitFromM,
                End = splitToM,
            };
            // Both overlap lists are filtered from the same ranges list in the same order, so
            // their items can be paired by index further down.
            List<Range> originalOverlapingRanges = GetOverlapingRanges(ranges, splitRange, _ext.GetCalPntMTolerance());

            Range realignRange = new Range()
            {
                Start = fromM,
                End = toM,
            };

            List<Range> newOverlapingRanges = GetOverlapingRanges(ranges, realignRange, _ext.GetCalPntMTolerance());

            bool overlapFound = false;
            // A different count already means the realignment changes the overlap situation, so
            // the per-item comparison is skipped.
            if (originalOverlapingRanges.Count != newOverlapingRanges.Count)
            {
                overlapFound = true;
            }
            else
            {
                for (int index = 0; index < originalOverlapingRanges.Count; index++)
                {
                    Range originalRange = originalOverlapingRanges[index];
                    Range newRange = newOverlapingRanges[index];

                    // Start and End are compared exactly, with no tolerance, because both entries
                    // come from the same Range objects.
                    if (originalRange.Start != newRange.Start || originalRange.End != newRange.End)
                    {
                        overlapFound = true;
                        break;
                    }
                }
            }

            if (overlapFound)
            {
                if (
                    MessageBox.Show(string.Format(Resources.EnteredMeasuresNonMonotonicRoute, fromM, toM) + Environment.NewLine +
                        Resources.CreateNonMonotonicRouteYesNo,
                        Resources.OverlapConditionFound, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) ==
                    DialogResult.No)
                {
                    return false;
                } 
            }

            return true;
        }


        /// <summary>
        /// Returns every range that SingleOverlapCheck reports as overlapping newRange, in the
        /// input order; an empty input gives an empty list.
        /// </summary>
        private static List<Range> GetOverlapingRanges(IEnumerable<Range> ranges, Range newRange, double epsilon)
        {
            List<Range> overlapingRanges = new List<Range>();

            foreach (Range range in ranges) 
            {
                if (SingleOverlapCheck(range.Start, range.End, newRange.Start, newRange.End, epsilon))
                {
                    overlapingRanges.Add(range);
                }
            }

            return overlapingRanges;
        }

        /// <summary>
        /// Same logic that is used via GP for Multipart geom check
        /// </summary>
        /// <param name="firstStart"></param>
        /// <param name="firstEnd"></param>
        /// <param name="secondStart"></param>
        /// <param name="secondEnd"></param>
        /// <param name="epsilon">defines precision (ex 0.0001)</param>
        /// <returns></returns>
        private static bool SingleOverlapCheck(double firstStart, double firstEnd, double secondStart, double secondEnd, double epsilon)
        {
            // Second start lies strictly inside the first range, with epsilon margin on both
            // sides. Example: first (10, 20), second (15, 25), epsilon 0.001: 10.001 < 15 and
            // 15.001 < 20, so true.
            if (firstStart + epsilon < secondStart && secondStart + epsilon < firstEnd)
            {
                return true;
            }

            // Second end lies strictly inside the first range; this test and the next one use no
            // epsilon.
            if (firstStart < secondEnd && secondEnd < firstEnd) 
            {
                return true;
            }

            // First start lies strictly inside the second range, which catches the first range
            // lying within the second, for example first (15, 20) and second (10, 30).
            if (secondStart < firstStart && firstStart < secondEnd)
            {
                return true;
            }

            if (secondStart + epsilon < firstEnd && firstEnd + epsilon < secondEnd) 
            {
                return true;
            }

            // Equal ranges within epsilon count as overlapping. Example: (10, 20) against (10, 20)
            // fails the four tests above but passes this one. Ranges that only touch, such as (10,
            // 20) and (20, 30), fail every test and return false.
            if (Math.Abs(secondStart - firstStart) < epsilon && Math.Abs(secondEnd - firstEnd) < epsilon)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty list when the route polyline is not found. Otherwise it returns one
        /// range per pair of neighbouring calibration points within each polyline part.
        /// </summary>
        private static List<Range> CreateMValueRanges(string routeId, IHighwaysToolsShared ext)
        {
            List<Range> mValueRanges = new List<Range>();

            IPolyline linestring = CoreRouteUtils.GetRoutePolyline(ext.PersistedNetworkFeatureClass, ext.Lrs, ext.Network, routeId, ext.TemporalDate);
            if (linestring == null)
            {
                return mValueRanges;
            }

            // The measures are rounded in place, to the network display precision with midpoint
            // values rounded away from zero, so later comparisons use the precision the user sees.
            List<CalibrationPoint> calibrationPoints = ext.GetCalibrationPointRepository().GetMultipleByRouteId(ext.Network.NetworkId, routeId, null, true);
            if (calibrationPoints != null)
            {
                foreach (CalibrationPoint calibrationPoint in calibrationPoints)
                {
                    if (calibrationPoint != null)
                    {
                        if (calibrationPoint.LRMMeasure.HasValue)
                        {
                            calibrationPoint.LRMMeasure =
                               Math.Round(calibrationPoint.LRMMeasure.Value,
                               ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
                        }
                    }
                }
            }

            // An emptied copy of the route serves as the template for each single-part polyline
            // built in the loop below.
            IPolyline resultLinestring = linestring.Clone();
            resultLinestring.SetEmpty();
            List<List<CpDistance>> cpDistList = new List<List<CpDistance>>();

            //create court points list parts
            IGeometryCollection linestringGeometryCollection = linestring as IGeometryCollection;
            // Each path is tested on its own, so calibration points are grouped by the part they
            // lie on or touch.
            for (int j = 0; j < linestringGeometryCollection.GeometryCount; j++)
            {
                IPolyline tempRoutePolyline = resultLinestring.Clone();

                IPath path = linestringGeometryCollection.Geometry[j] as IPath;
                IGeometryCollection tempGeomCollection = tempRoutePolyline as IGeometryCollection;
                object missing = Type.Missing;
                object before = Type.Missing;
                tempGeomCollection.AddGeometry(path, ref missing, ref before);

                IRelationalOperator relationalOperator = tempRoutePolyline as IRelationalOperator;
                List<CalibrationPoint> overlapingCps = new List<CalibrationPoint>();

                // A null repository result is treated as no calibration points, so each part gets
                // an empty list.
                foreach (CalibrationPoint point in calibrationPoints ?? new List<CalibrationPoint>())
                {                 
                    if (relationalOperator.Contains(point.Shape) || relationalOperator.Touches(point.Shape))
                    {
                        overlapingCps.Add(point);
                    }
                }
                // The temporary polyline's COM reference is released once the point tests are
                // done.
                tempRoutePolyline.ReleaseComObject();

                // The points of this part are put in the order returned by
                // CpQueryHelper.OrderedCalPointsInList2 before they are paired into ranges.
                List<CpDistance> orderedCps = CpQueryHelper.OrderedCalPointsInList2(overlapingCps, ext, routeId);
                cpDistList.Add(orderedCps);
            }

            resultLinestring.ReleaseComObject();

            foreach (List<CpDistance> cpDistance in cpDistList)
            {
                // A part with n points gives n - 1 ranges. Example: measures 0, 5, 12 give (0, 5)
                // and (5, 12). Parts with zero or one point give none.
                for (int index = 0; index < cpDistance.Count - 1; index++)
                {
                    mValueRanges.Add(new Range()
                    {
                        Start = Math.Round(cpDistance[index].Cp.LRMMeasure.Value, ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero),
                        End = Math.Round(cpDistance[index + 1].Cp.LRMMeasure.Value, ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero),
                    }); 
                }
            }

            return mValueRanges;
        }

    }

    /// <summary>
    /// Plain start/end measure pair; no ordering between Start and End is enforced.
    /// </summary>
    class Range
    {
        public double Start;
        public double End;
    }
}
