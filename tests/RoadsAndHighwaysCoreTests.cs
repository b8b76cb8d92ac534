using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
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
            // Two versions of R1: the first ends at 2010 and the second is open from 2010, so the
            // date Y2020 selects the descending one.
            var routes = Routes("R1", Measured(500, 0, 100), Y2000, Y2010, "R1", descending, Y2010, null);
            var network = new Network { PersistedFeatureClassRouteIdFieldName = "RouteId", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", MeasuresDisplayPrecision = 1 };

            double first, last;
            CoreRouteUtils.GetRouteStartEndMeasures(routes, new Lrs { FeatureWorkspace = _ws }, network, "R1", Y2020, out first, out last);

            // 0.04 and 100.04 round to 0 and 100 at one decimal and are returned in ascending
            // order.
            Assert.Equal(0, first);
            Assert.Equal(100, last);
        }

        [Fact]
        public void PointsFallOnAGapOnlyAtTheEndsOfAGapInEitherOrder()
        {
            var route = AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 10, 0 }, new double[] { 20, 0, 30, 0 });
            IPoint gapStart = new PointClass { X = 10, Y = 0 }, gapEnd = new PointClass { X = 20, Y = 0 };
            bool reverse;

            // gapStart ends part 1 and gapEnd starts part 2.
            Assert.True(CpQueryHelper.PointsFallOnAGap(route, gapStart, gapEnd, out reverse));
            Assert.False(reverse);
            // Given in the opposite order, the gap is still found and reverse is set.
            Assert.True(CpQueryHelper.PointsFallOnAGap(route, gapEnd, gapStart, out reverse));
            Assert.True(reverse);
            // x = 30 is the end of the route, not of a gap.
            Assert.False(CpQueryHelper.PointsFallOnAGap(route, gapStart, new PointClass { X = 30, Y = 0 }, out reverse));
            // A single-part route has no gap.
            Assert.False(CpQueryHelper.PointsFallOnAGap(AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 30, 0 }), gapStart, gapEnd, out reverse));
        }

        [Fact]
        public void CenterlineSequenceQueriesSelectTheRoadwayOnOtherRoutesOfTheNetwork()
        {
            var lrs = new Lrs();
            var table = _ws.CreateTable("CenterlineSequence", Fields(Text("CenterlineId"), Text("RouteId"),
                GenericUtils.CreateField("NetworkId", esriFieldType.esriFieldTypeInteger)), null, null, "");
            // The quote in "O'Hara" has to be escaped in the generated where clause, or the query
            // cannot match.
            Row(table, "CenterlineId", "{G}", "RouteId", "O'Hara", "NetworkId", 1);
            Row(table, "CenterlineId", "{G}", "RouteId", "R2", "NetworkId", 1);
            Row(table, "CenterlineId", "{G}", "RouteId", "R3", "NetworkId", 2);
            Row(table, "CenterlineId", "{H}", "RouteId", "R4", "NetworkId", 1);

            // R3 is on network 2 and R4 on another centerline, so only R2 shares {G} on network 1.
            Assert.Equal(new[] { "R2" }, RouteIds(table, QueryFilterGenerator.CenterlineSeqUsedByOtherRoutes(lrs, "{G}", "O'Hara", 1)));
            Assert.Equal(new[] { "O'Hara" }, RouteIds(table, QueryFilterGenerator.CenterlineSeqForRoadwayId(lrs, "{G}", "O'Hara", 1)));
        }

        [Fact]
        public void CalibrationPointMeasureQueryHoldsUnderACommaDecimalCulture()
        {
            var lrs = new Lrs();
            var table = _ws.CreateTable("CalibrationPoint", Fields(Text("RouteId"), GenericUtils.CreateField("Measure", esriFieldType.esriFieldTypeDouble)), null, null, "");
            Row(table, "RouteId", "R1", "Measure", 2.5);
            // 25.0 catches a measure written without its decimal separator.
            Row(table, "RouteId", "R2", "Measure", 25.0);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 2.5 formats as "2,5"; the query must still match the row holding 2.5.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { "R1" }, RouteIds(table, QueryFilterGenerator.CpByMeasureEquals(lrs, 2.5)));
            }
            finally
            {
                // Restore the culture so that later tests run under the original one.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        private static List<string> RouteIds(ITable table, IQueryFilter filter)
        {
            var ids = new List<string>();
            var cursor = table.Search(filter, false);
            IRow row;
            while ((row = cursor.NextRow()) != null)
                ids.Add((string)row.get_Value(table.FindField("RouteId")));
            return ids;
        }
    }
}
