/*
 * Exercises core Roads and Highways helpers against the test workspace from GdbTestBase: route
 * start and end measures chosen by date, gap detection on a multipart route, centerline sequence
 * and calibration point query filters, and the centerline splitter. Each test builds its own rows
 * or geometries, calls one helper and compares the result. RouteIds runs a filter against a table
 * and collects the RouteId values it finds, and XRange turns a shape into a rounded x span. The
 * splitter theory works out its expected pieces from its parameters by interval overlap along x,
 * which equals M here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 001: route measures, gap detection and the centerline sequence queries its editors run.</summary>
    public class RoadsAndHighwaysCoreTests : GdbTestBase
    {
        [Fact]
        public void RouteStartEndMeasuresComeFromTheRouteActiveAtTheDateInAscendingOrder()
        {
            // Digitized against its measures (100.04 down to 0.04); rounded to one decimal.
            var descending = Measured(0.04, 0, 100);
            descending.ReverseOrientation();
            // Two rows for R1: the first ends at Y2010 and the second starts there with no end, so
            // at Y2020 only the second is in force and the 500-based measures must not reach the
            // result.
            var routes = Routes("R1", Measured(500, 0, 100), Y2000, Y2010, "R1", descending, Y2010, null);
            var network = new Network { PersistedFeatureClassRouteIdFieldName = "RouteId", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", MeasuresDisplayPrecision = 1 };

            double first, last;
            // MeasuresDisplayPrecision 1 is what turns the reversed line's 0.04 and 100.04 into
            // the expected 0 and 100.
            CoreRouteUtils.GetRouteStartEndMeasures(routes, new Lrs { FeatureWorkspace = _ws }, network, "R1", Y2020, out first, out last);

            Assert.Equal(0, first);
            Assert.Equal(100, last);
        }

        [Fact]
        public void PointsFallOnAGapOnlyAtTheEndsOfAGapInEitherOrder()
        {
            // Two parts, x 0..10 and x 20..30 on y 0, leave a gap from x 10 to x 20.
            var route = AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 10, 0 }, new double[] { 20, 0, 30, 0 });
            IPoint gapStart = new PointClass { X = 10, Y = 0 }, gapEnd = new PointClass { X = 20, Y = 0 };
            bool reverse;

            Assert.True(CpQueryHelper.PointsFallOnAGap(route, gapStart, gapEnd, out reverse));
            Assert.False(reverse);
            // The same gap given end first is still found and is reported as reversed.
            Assert.True(CpQueryHelper.PointsFallOnAGap(route, gapEnd, gapStart, out reverse));
            Assert.True(reverse);
            // x 30 is the route's end, not an end of the gap, so the pair does not fall on a gap.
            Assert.False(CpQueryHelper.PointsFallOnAGap(route, gapStart, new PointClass { X = 30, Y = 0 }, out reverse));
            // A single part from 0 to 30 has no gap at all.
            Assert.False(CpQueryHelper.PointsFallOnAGap(AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 30, 0 }), gapStart, gapEnd, out reverse));
        }

        [Fact]
        public void CenterlineSequenceQueriesSelectTheRoadwayOnOtherRoutesOfTheNetwork()
        {
            var lrs = new Lrs();
            var table = _ws.CreateTable("CenterlineSequence", Fields(Text("CenterlineId"), Text("RouteId"),
                GenericUtils.CreateField("NetworkId", esriFieldType.esriFieldTypeInteger)), null, null, "");
            // The apostrophe in the route id checks that the generated where clause quotes text
            // correctly; R3 (network 2) and R4 (another centerline) must both be left out.
            Row(table, "CenterlineId", "{G}", "RouteId", "O'Hara", "NetworkId", 1);
            Row(table, "CenterlineId", "{G}", "RouteId", "R2", "NetworkId", 1);
            Row(table, "CenterlineId", "{G}", "RouteId", "R3", "NetworkId", 2);
            Row(table, "CenterlineId", "{H}", "RouteId", "R4", "NetworkId", 1);

            Assert.Equal(new[] { "R2" }, RouteIds(table, QueryFilterGenerator.CenterlineSeqUsedByOtherRoutes(lrs, "{G}", "O'Hara", 1)));
            Assert.Equal(new[] { "O'Hara" }, RouteIds(table, QueryFilterGenerator.CenterlineSeqForRoadwayId(lrs, "{G}", "O'Hara", 1)));
        }

        [Fact]
        public void CalibrationPointMeasureQueryHoldsUnderACommaDecimalCulture()
        {
            var lrs = new Lrs();
            var table = _ws.CreateTable("CalibrationPoint", Fields(Text("RouteId"), GenericUtils.CreateField("Measure", esriFieldType.esriFieldTypeDouble)), null, null, "");
            Row(table, "RouteId", "R1", "Measure", 2.5);
            Row(table, "RouteId", "R2", "Measure", 25.0);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 2.5 formats as "2,5", so the filter has to build its measure text in a
            // culture-independent way to match R1 and not R2.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { "R1" }, RouteIds(table, QueryFilterGenerator.CpByMeasureEquals(lrs, 2.5)));
            }
            finally
            {
                // Restoring the culture in finally keeps a failed assertion from leaking de-DE
                // into later tests on this thread.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Route R1 lies on y=0 with M = x, digitised from x 30 down to x 0 (against its measures); the section runs
        /// from the measure fromM to toM along it (down on the reversed rows, up on the others). Its centerlines, listed
        /// from the section's start to its end, run from x ends[0] to ends[1], then ends[2] to ends[3] (either way round).
        /// The cut gives the pieces inside the section as middle pieces and the rest as outer pieces; a section that ends
        /// at the start of its last centerline keeps that whole line. (The split of a SelectedRouteHelper goes on to
        /// replace the rows, which stops here at a Marshal.ReleaseComObject of a row: no COM here.)
        /// </summary>
        [Theory]
        [InlineData(20, 10, 30, 15, 15, 0)]
        [InlineData(30, 10, 30, 15, 15, 0)]
        [InlineData(20, 10, 15, 30, 0, 15)]
        [InlineData(20, 10, 0, 30)]
        [InlineData(20, 10, 30, 0)]
        [InlineData(20, 0, 30, 15, 0, 15)]
        [InlineData(10, 30, 0, 15, 30, 15)]
        [InlineData(10, 30, 30, 0)]
        public void CenterlineSplitterKeepsThePiecesInsideTheSectionAsMiddle(double fromM, double toM, params double[] ends)
        {
            var descending = Measured(0, 0, 30);
            descending.ReverseOrientation();
            var lrs = StoredLrs(descending);
            var centerlines = new List<Centerline>();
            for (int i = 0; i < ends.Length; i += 2)
            {
                // A two-vertex line whose vertices are overwritten so that X and M both equal the
                // given ends.
                var shape = Measured(0, 0, 1);
                ((IPointCollection)shape).UpdatePoint(0, new PointClass { X = ends[i], Y = 0, M = ends[i] });
                ((IPointCollection)shape).UpdatePoint(1, new PointClass { X = ends[i + 1], Y = 0, M = ends[i + 1] });
                centerlines.Add(new Centerline { Shape = shape, RoadwayId = Guid.NewGuid() });
            }
            List<Centerline> outer, middle;

            Assert.True(CenterlineSplitter.SplitCenterlines(lrs, centerlines, descending, new PointClass { X = fromM, Y = 0 }, new PointClass { X = toM, Y = 0 },
                fromM, toM, out outer, out middle));

            // Expected pieces are worked out apart from the splitter. For fromM 20, toM 10 with
            // ends 30,15,15,0, the first line [15,30] gives inside [15,20] and outside [20,30],
            // and the second [0,15] gives inside [10,15] and outside [0,10].
            double lowM = Math.Min(fromM, toM), highM = Math.Max(fromM, toM);
            var inside = new List<Tuple<double, double>>();
            var outside = new List<Tuple<double, double>>();
            for (int i = 0; i < ends.Length; i += 2)
            {
                double low = Math.Min(ends[i], ends[i + 1]), high = Math.Max(ends[i], ends[i + 1]);
                if (Math.Max(low, lowM) < Math.Min(high, highM))
                    inside.Add(Tuple.Create(Math.Max(low, lowM), Math.Min(high, highM)));
                if (low < lowM)
                    outside.Add(Tuple.Create(low, lowM));
                if (high > highM)
                    outside.Add(Tuple.Create(highM, high));
            }
            // Both sides are ordered by their start x, so the order in which the splitter returns
            // pieces does not matter.
            Assert.Equal(inside.OrderBy(r => r.Item1), middle.Select(cl => XRange(cl.Shape)).OrderBy(r => r.Item1));
            Assert.Equal(outside.OrderBy(r => r.Item1), outer.Select(cl => XRange(cl.Shape)).OrderBy(r => r.Item1));
        }

        private static Tuple<double, double> XRange(IGeometry shape)
        {
            // Rounding to six places absorbs floating-point error left at the cut points.
            return Tuple.Create(Math.Round(shape.Envelope.XMin, 6), Math.Round(shape.Envelope.XMax, 6));
        }

        private static List<string> RouteIds(ITable table, IQueryFilter filter)
        {
            var ids = new List<string>();
            // A non-recycling cursor hands back a separate row object on each NextRow call.
            var cursor = table.Search(filter, false);
            IRow row;
            while ((row = cursor.NextRow()) != null)
                ids.Add((string)row.get_Value(table.FindField("RouteId")));
            return ids;
        }
    }
}
