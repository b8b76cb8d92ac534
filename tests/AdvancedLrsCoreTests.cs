/*
 * Tests for the Advanced LRS core: writing an event table name to an object stream and reading it
 * back, calibrating routes from calibration points and reading measures back at points, spotting
 * lollipops and self-closing loops, comparing date spans where null means an open end, tolerance
 * checks, and finding physical gaps. The helpers Polyline, Cp and MAt build inputs and query
 * results, and the tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.StagingTables;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 007: route calibration, lollipop detection and the date/tolerance rules they rest on.</summary>
    public class AdvancedLrsCoreTests
    {
        // A polyline with one part per array of (x, y) pairs.
        internal static IPolyline Polyline(params double[][] parts)
        {
            var polyline = new PolylineClass();
            foreach (var xy in parts)
            {
                // Each argument array becomes its own path, so the parts keep the order of the
                // arguments, with x at even indexes and y at odd ones.
                IPointCollection path = new PathClass();
                // Type.Missing is passed by ref as the before and after arguments of AddPoint, so
                // each point is appended to the end of the path.
                object missing = Type.Missing;
                for (int i = 0; i < xy.Length; i += 2)
                    path.AddPoint(new PointClass { X = xy[i], Y = xy[i + 1] }, ref missing, ref missing);
                ((IGeometryCollection)polyline).AddGeometry((IGeometry)path);
            }
            return polyline;
        }

        private static CalibrationPointLight Cp(double x, double y, double m)
        {
            return new CalibrationPointLight { X = x, Y = y, M = m };
        }

        private static double MAt(IGeometry route, double x, double y)
        {
            return new MeasureIdentifier(null).GetMAtPoint((IPolyline)route, new PointClass { X = x, Y = y });
        }

        /// <summary>
        /// An event table name written to a stream (as a map document keeps the event table of an event
        /// layer) reads back with the settings it was saved with, its user schema prefix included.
        /// </summary>
        [Theory]
        [InlineData("gis.")]
        [InlineData(null)]
        public void EventTableNameReadsBackWhatItWasSavedWith(string userSchemaPrefix)
        {
            var name = new BaseEventTableName { LrsId = Guid.NewGuid(), NetworkId = 2, EventId = Guid.NewGuid(), FromDateFieldName = "FromDate", ToDateFieldName = "ToDate",
                TemporalViewDate = new DateTime(2010, 1, 1), UserSchemaPrefix = userSchemaPrefix };
            var stream = new MemoryBlobStreamClass();
            new ObjectStreamClass { Stream = stream }.SaveObject(name);
            // The stream is rewound to its start; without this, LoadObject would read from the end
            // of what SaveObject wrote.
            stream.Seek(0, 0, IntPtr.Zero);
            // This is the COM IUnknown interface id, which LoadObject takes by ref.
            var unknown = new Guid("00000000-0000-0000-C000-000000000046");
            var loaded = (BaseEventTableName)new ObjectStreamClass { Stream = stream }.LoadObject(ref unknown, null);

            // Comparing whole object arrays checks every saved property in one assertion,
            // including a null prefix in the second case.
            Assert.Equal(new object[] { name.LrsId, 2, name.EventId, "FromDate", "ToDate", new DateTime(2010, 1, 1), userSchemaPrefix },
                new object[] { loaded.LrsId, loaded.NetworkId, loaded.EventId, loaded.FromDateFieldName, loaded.ToDateFieldName, loaded.TemporalViewDate, loaded.UserSchemaPrefix });
        }

        [Fact]
        public void CalibrationInterpolatesMsBetweenCalibrationPoints()
        {
            var route = new RouteCalibrator(null).CalibrateRouteCustom(
                Polyline(new double[] { 0, 0, 50, 0, 100, 0 }),
                new List<CalibrationPointLight> { Cp(0, 0, 10), Cp(100, 0, 30) });

            Assert.Equal(10, MAt(route, 0, 0), 6);
            // Halfway along the 100-unit line, the measure lies halfway between 10 and 30: 10 +
            // 0.5 × 20 = 20.
            Assert.Equal(20, MAt(route, 50, 0), 6);
            // The point lies off the line at (75, 3), and its nearest location (75, 0) gives 10 +
            // 0.75 × 20 = 25.
            Assert.Equal(25, MAt(route, 75, 3), 6);

            // Measures running against the digitized direction: extrapolated to the ends, the route turned to ascend.
            var reversed = (IPolyline)new RouteCalibrator(null).CalibrateRouteCustom(
                Polyline(new double[] { 0, 0, 100, 0 }), new List<CalibrationPointLight> { Cp(25, 0, 75), Cp(75, 0, 25) });
            // Measures fall by 1 per unit of x, so extrapolating gives M = 100 at x = 0 and M = 0
            // at x = 100; after the turn, the route starts at x = 100 with M = 0.
            Assert.Equal(new[] { 100, 0, 0, 100.0 }, new[] { reversed.FromPoint.X, reversed.FromPoint.M, reversed.ToPoint.X, reversed.ToPoint.M });
        }

        [Fact]
        public void CalibrationWithFewerThanTwoPointsLeavesNoMs()
        {
            var polyline = Polyline(new double[] { 0, 0, 100, 0 });
            ((IMAware)polyline).MAware = true;
            // A measure is set here first, so the NaN check below shows that calibrating with one
            // point clears measures that were already there.
            polyline.FromPoint = new PointClass { X = 0, Y = 0, M = 5 };

            var route = (IPolyline)new RouteCalibrator(null).CalibrateRouteCustom(polyline, new List<CalibrationPointLight> { Cp(0, 0, 1) });

            Assert.True(double.IsNaN(route.FromPoint.M));
            // An empty polyline with no calibration points gives no route at all.
            Assert.Null(new RouteCalibrator(null).CalibrateRouteCustom(new PolylineClass(), new List<CalibrationPointLight>()));
        }

        [Fact]
        public void MultiPartRouteIsCalibratedPartByPart()
        {
            var route = new RouteCalibrator(null).CalibrateRouteCustom(
                Polyline(new double[] { 0, 0, 100, 0 }, new double[] { 200, 0, 300, 0 }),
                new List<CalibrationPointLight> { Cp(0, 0, 0), Cp(100, 0, 100), Cp(200, 0, 150), Cp(300, 0, 250) });

            // The first part is calibrated 0..100, so x = 50 gives 50; the second is calibrated
            // 150..250, so x = 250 gives 200.
            Assert.Equal(50, MAt(route, 50, 0), 6);
            Assert.Equal(200, MAt(route, 250, 0), 6);
        }

        [Fact]
        public void LollipopAndSelfClosingLoopAreRecognised()
        {
            // A stick from (-50,0) to (0,0), then a loop around a square back to (0,0).
            var lollipop = Polyline(new double[] { -50, 0, 0, 0, 10, 10, 20, 0, 10, -10, 0, 0 });
            IPolyline stick, loop;
            bool startsOnStick;
            Assert.True(LollipopUtils.IsSinglePartLollipop(lollipop, out stick, out loop, out startsOnStick));
            Assert.True(startsOnStick);
            // The stick runs from (-50, 0) to where the loop starts at (0, 0), so its length is
            // 50.
            Assert.Equal(50, stick.Length, 6);
            // The lollipop's ends differ, so it is not a self-closing loop.
            Assert.False(lollipop.IsSelfclosingLoop());

            var ring = Polyline(new double[] { 0, 0, 10, 10, 20, 0, 10, -10, 0, 0 });
            Assert.True(ring.IsSelfclosingLoop());
            Assert.False(ring.IsLollipop());
            Assert.False(Polyline(new double[] { 0, 0, 100, 0 }).IsLollipop());
        }

        [Fact]
        public void TimeSpansOverlapOnlyWhenEachStartsBeforeTheOtherEnds()
        {
            DateTime? d1 = new DateTime(2000, 1, 1), d2 = new DateTime(2010, 1, 1), d3 = new DateTime(2020, 1, 1);

            // A null end date is open, so the span from d2 onward overlaps the span d1 to d3.
            Assert.True(d1.TimeSpansOverlap(d3, d2, null));
            // The spans d1 to d2 and d2 to d3 meet only at d2, which does not count as overlap.
            Assert.False(d1.TimeSpansOverlap(d2, d2, d3));        // touching spans
            Assert.True(((DateTime?)null).TimeSpansOverlap(null, null, null));
            Assert.True(d2.TimeSpansOverlap(d1, d1, d3));          // reversed pair is ordered first
        }

        [Fact]
        public void NullDatesCompareAsOpenEnds()
        {
            DateTime? d = new DateTime(2010, 1, 1);
            // A null from date sorts as the earliest date and a null to date as the latest.
            Assert.Equal(-1, ((DateTime?)null).CompareFromDates(d));
            Assert.Equal(1, ((DateTime?)null).CompareToDates(d));
            Assert.Equal(0, ((DateTime?)null).CompareToDates(null));
        }

        [Fact]
        public void ToleranceNeverMatchesNaN()
        {
            // The difference is 0.004, which is within 0.005; in the next case 0.006 is not.
            Assert.True(10.0.IsWithinTolerance(10.004, 0.005));
            Assert.False(10.0.IsWithinTolerance(10.006, 0.005));
            Assert.False(double.NaN.IsWithinTolerance(double.NaN, 1));
        }

        [Fact]
        public void PhysicalGapsNeedBothDistanceAndMeasureJump()
        {
            var route = Polyline(new double[] { 0, 0, 10, 0 }, new double[] { 20, 0, 30, 0 }, new double[] { 30, 0, 40, 0 });
            ((IMAware)route).MAware = true;
            var pc = (IPointCollection)route;
            // Parts 1 and 2 are apart with a measure jump (10 to 25); parts 2 and 3 touch.
            for (int i = 0; i < pc.PointCount; i++)
            {
                var p = pc.get_Point(i);
                // Vertex measures go by index: 0 and 1 (part 1) are 0 and 10, 2 and 3 (part 2) are
                // 25 and 35, 4 and 5 (part 3) are 35 and 45.
                p.M = i == 0 ? 0 : i == 1 ? 10 : i == 2 ? 25 : i == 3 ? 35 : i == 4 ? 35 : 45;
                // The changed point is written back with UpdatePoint so that its measure reaches
                // the route.
                pc.UpdatePoint(i, p);
            }

            var gaps = GenericUtils.GetPhysicalGaps(route, 0.001, 0.001);

            // Parts 2 and 3 meet at x = 30 with the same measure, 35, so the only gap is the jump
            // between parts 1 and 2.
            Assert.Single(gaps);
            Assert.Equal(10, gaps[0].FromMeasure);
            Assert.Equal(25, gaps[0].ToMeasure);
        }
    }
}
