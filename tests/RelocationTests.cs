/*
 * Checks how event rows are relocated after calibrate, extend, realign, retire, reassign and
 * carto-realign edits of route R1. Each test calls Setup first, since it fills the four fields
 * that Event, Behavior and Relocate read. Then it writes event rows (and sometimes a behavior
 * row), and Relocate runs one 2010 edit through EventRelocationController. The event table is read
 * back as ordinal-sorted strings and compared with the expected rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.EventRelocation;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 007: event relocation after each route edit other than reverse (which AdvancedLrsCoreDataTests covers), run through the controller.</summary>
    public class RelocationTests : GdbTestBase
    {
        private Lrs _lrs;
        private Network _network;
        /// <summary>
        /// Describes the events table to the controller; a test may set more of its field names
        /// after Setup, before Relocate reads them.
        /// </summary>
        private EventTable _eventInfo;
        /// <summary>
        /// The stored events: a plain table, or a polyline feature class when Setup is asked for
        /// featurized events.
        /// </summary>
        private ITable _events;

        // Route R1 runs 0..100 at y=0 from 2000 (and R2 0..50 at y=-10); one event table, line or point.
        private void Setup(bool point, bool featurized = false)
        {
            // The LRS tables are made before any route, event or behavior row is written into the
            // workspace.
            new AdvancedLrsDataset(_ws).CreateLrsTables();
            Routes("R1", Measured(0, 0, 100), Y2000, null, "R2", Shift(Measured(0, 0, 50), -10), Y2000, null);
            var fields = Fields(Text("RouteId"), Date("FromDate"), Date("ToDate"), GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble),
                GenericUtils.CreateField("ToM", esriFieldType.esriFieldTypeDouble));
            // Skip(1) leaves the first field of the set out of the feature class; the remaining
            // event fields are passed on as they are.
            _events = featurized ? (ITable)CreateFeatureClass("Events", esriGeometryType.esriGeometryPolyline, Enumerable.Range(0, fields.FieldCount).Skip(1).Select(i => fields.get_Field(i)).ToArray())
                : _ws.CreateTable("Events", fields, null, null, "");
            // A point event table gets no to-measure field name, though the ToM column still
            // exists; FeatureClassName is set only for featurized events.
            _eventInfo = new EventTable { EventId = Guid.NewGuid(), Name = "Events", TableName = "Events", IsLocal = true, IsPointEvent = point,
                FeatureClassName = featurized ? "Events" : null, RouteIdFieldName = "RouteId", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate",
                FromMeasureFieldName = "FromM", ToMeasureFieldName = point ? null : "ToM" };
            // The network lists only this one event table, so the controller has just these rows
            // to relocate.
            _network = new Network { NetworkId = 1, Name = "N", PersistedFeatureClassName = "Routes", PersistedFeatureClassRouteIdFieldName = "RouteId",
                FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", MeasuresDisplayPrecision = 3, EventTables = new List<EventTable> { _eventInfo },
                RouteFieldNames = new List<NetworkFieldName> { new NetworkFieldName { Name = "RouteId" } } };
            // SchemaVersion "2" matches the version Relocate puts in each RouteEditModel.
            _lrs = new Lrs { FeatureWorkspace = _ws, SchemaVersion = "2", Networks = { _network }, CenterlineFCName = "Centerline" };
            CreateFeatureClass("Centerline", esriGeometryType.esriGeometryPolyline);
        }

        /// <summary>
        /// Moves every vertex of the given line by dy in Y and keeps X and M; the line is changed
        /// in place and returned. For example, Shift(Measured(0, 0, 50), -10) puts R2 along y =
        /// -10.
        /// </summary>
        private static IPolyline Shift(IPolyline line, double dy)
        {
            var pc = (IPointCollection)line;
            for (int i = 0; i < pc.PointCount; i++)
            {
                var p = pc.get_Point(i);
                pc.UpdatePoint(i, new PointClass { X = p.X, Y = p.Y + dy, M = p.M });
            }
            return line;
        }

        /// <summary>
        /// The NaN default marks a point event, whose ToM is then stored as null; for example,
        /// Event("R1", 20) writes FromM 20 and no ToM.
        /// </summary>
        private void Event(string routeId, double fromM, double toM = double.NaN)
        {
            Row(_events, "RouteId", routeId, "FromDate", Y2000, "FromM", fromM, "ToM", double.IsNaN(toM) ? null : (object)toM);
        }

        private void Behavior(ActivityTypes activity, EventBehaviorType behavior)
        {
            // Links one edit activity to one behavior for this LRS, network 1 and the event table;
            // both ids are written as bracketed upper-case GUID strings.
            Row(_ws.OpenTable("Lrs_Event_Behavior"), "LrsId", _lrs.LrsId.ToBracketedUpperCaseString(), "NetworkId", 1,
                "EventTableId", _eventInfo.EventId.ToBracketedUpperCaseString(), "ActivityType", (short)activity, "BehaviorType", (short)behavior);
        }

        // Runs the relocation of one edit of R1 at 2010 and returns the event rows as "route from-to measures".
        private List<string> Relocate(ActivityTypes activity, RouteEditActivityInfo info)
        {
            // The operation time matches the FromDate of the edit log built below, so the
            // relocated rows start at 2010.
            info.OperationTime = Y2010;
            var edit = new EditLog { ActivityType = activity, RouteId = "R1", FromDate = Y2010, TransactionDate = Y2010,
                RouteEditModel = new RouteEditModel { SchemaVersion = "2", RouteEditActivity = info } };
            new EventRelocationController(_lrs, _network, new List<EditLog> { edit }).Execute(_eventInfo);

            var rows = new List<string>();
            // Every row is listed, retired ones included, so the old and the new versions of an
            // event both show.
            var cursor = _events.Search(null, false);
            IRow e;
            while ((e = cursor.NextRow()) != null)
                rows.Add(string.Format("{0} {1:yyyy}-{2:yyyy} {3}{4}", e.get_Value(_events.FindField("RouteId")), e.get_Value(_events.FindField("FromDate")),
                    e.get_Value(_events.FindField("ToDate")) as DateTime?, e.get_Value(_events.FindField("FromM")),
                    _eventInfo.IsPointEvent ? "" : "-" + e.get_Value(_events.FindField("ToM"))));
            // Ordinal order puts "20-30" before "5-10", since '2' sorts before '5'; the expected
            // arrays are written in that order.
            rows.Sort(StringComparer.Ordinal);
            return rows;
        }

        [Fact]
        public void CalibratingAPortionRescalesTheEventsOnItFromTheEditDate()
        {
            Setup(point: false);
            Event("R1", 10, 30);
            Event("R1", 60, 80);   // beyond the calibrated portion: keeps its measures

            // The calibrated portion maps 0..50 onto 0..100, which doubles the measures there:
            // 10..30 becomes 20..60.
            var rows = Relocate(ActivityTypes.CalibrateRoute, new CalibrateRouteInfo { CalibratedPortion = new ModifiedSegment(0, 50, 0, 100), FirstM = 0, LastM = 100 });

            // The old row is end-dated at 2010 and a new one starts then; 60-80 keeps its single
            // open row.
            Assert.Equal(new[] { "R1 2000- 60-80", "R1 2000-2010 10-30", "R1 2010- 20-60" }, rows);
        }

        [Fact]
        public void ExtendingAtTheBeginningShiftsDownstreamEvents()
        {
            Setup(point: false);
            Event("R1", 10, 30);

            // The route grows by 20 at its start, so 0..100 becomes 20..120, and every measure
            // moves up by 20: 10..30 becomes 30..50.
            var rows = Relocate(ActivityTypes.ExtendRoute, new ExtendRouteInfo { IsExtendAtBeginning = true, IsPerformDownstreamCalibration = true,
                CalibratedPortion = new ModifiedSegment(0, 100, 20, 120), FirstM = 0, LastM = 100 });

            Assert.Equal(new[] { "R1 2000-2010 10-30", "R1 2010- 30-50" }, rows);
        }

        [Fact]
        public void ExtendingUnderCoverCutsAConcurrentEventAroundEachSectionTheExtendedRouteTakes()
        {
            Setup(point: false);
            Behavior(ActivityTypes.ExtendRoute, EventBehaviorType.EventCover);
            _network.RoutePriorityRules.Add(new RoutePriorityRule { FieldName = "RouteId" });
            Event("R2", 5, 45);

            // R2 shares 10..20 and 30..40 with the extended R1, which has priority there.
            var overlaps = new[] { 10, 30 }.Select(m => new OverlappingRoutes { OriginatingRouteId = "R1", FromMeasure = m + 20, ToMeasure = m + 30,
                OverlappingRouteSections = { new OverlappingSection { RouteId = "R1", PriorityId = "R1", FromValue = m + 20, ToValue = m + 30 },
                    new OverlappingSection { RouteId = "R2", PriorityId = "R1", FromValue = m, ToValue = m + 10 } } }).ToList();
            var rows = Relocate(ActivityTypes.ExtendRoute, new ExtendRouteInfo { IsExtendAtBeginning = true, IsPerformDownstreamCalibration = true,
                CalibratedPortion = new ModifiedSegment(0, 100, 20, 120), FirstM = 0, LastM = 100, OverlappedRoutes = overlaps,
                NewGappedGroupsMeasures = new List<List<double>>() });

            // R2's 5..45 loses the two stretches R1 takes, 10..20 and 30..40, which leaves 5..10,
            // 20..30 and 40..45 from 2010.
            Assert.Equal(new[] { "R2 2000-2010 5-45", "R2 2010- 20-30", "R2 2010- 40-45", "R2 2010- 5-10" }, rows);
        }

        [Fact]
        public void RealigningUnderCoverWithoutADownstreamPortionShiftsTheEventsPastTheStretch()
        {
            Setup(point: false);
            Behavior(ActivityTypes.RealignRoute, EventBehaviorType.EventCover);
            Event("R1", 10, 30);
            Event("R1", 62, 70);

            // The stretch 40..60 becomes 40..80; there is no downstream portion to calibrate.
            var rows = Relocate(ActivityTypes.RealignRoute, new RealignRouteInfo { RealignedPortion = new ModifiedSegment(40, 60, 40, 80),
                IsFirstPointTouches = true, IsLastPointTouches = true, FirstM = 0, LastM = 100,
                NewGappedGroupsMeasures = new List<List<double>>(), PreviousGappedGroupsMeasures = new List<List<double>>() });

            // The stretch grows by 20, so 62..70 past it becomes 82..90. The row at 10..30, before
            // the stretch, is also end-dated and started again at 2010 with the same measures.
            Assert.Equal(new[] { "R1 2000-2010 10-30", "R1 2000-2010 62-70", "R1 2010- 10-30", "R1 2010- 82-90" }, rows);
        }

        [Fact]
        public void RealigningRetiresPointsOnTheOldStretchAndRecalibratesDownstream()
        {
            Setup(point: true);
            Event("R1", 20);
            Event("R1", 50);
            Event("R1", 90);

            // The downstream portion 60..100 becomes 80..120. A point at 90 maps to 80 + (90 - 60)
            // × 40 / 40 = 110.
            var rows = Relocate(ActivityTypes.RealignRoute, new RealignRouteInfo { RealignedPortion = new ModifiedSegment(40, 60, 40, 80),
                DownStreamPortion = new ModifiedSegment(60, 100, 80, 120), IsPerformDownstreamCalibration = true, FirstM = 0, LastM = 100 });

            // The point at 20 lies before the stretch and keeps its row. The one at 50 lies on the
            // realigned stretch and is only end-dated, with no new row.
            Assert.Equal(new[] { "R1 2000- 20", "R1 2000-2010 50", "R1 2000-2010 90", "R1 2010- 110" }, rows);
        }

        [Fact]
        public void RetiringAMiddlePortionSplitsTheEventAroundIt()
        {
            Setup(point: false);
            Event("R1", 10, 90);

            // The retired stretch 40..60 is removed from the 10..90 event, leaving the two pieces
            // 10..40 and 60..90.
            var rows = Relocate(ActivityTypes.RetireRoute, new RetireRouteInfo { RetiredPortion = new ModifiedSegment(40, 60, 40, 60), FirstM = 0, LastM = 100 });

            Assert.Equal(new[] { "R1 2000-2010 10-90", "R1 2010- 10-40", "R1 2010- 60-90" }, rows);
        }

        [Fact]
        public void ReassignedEventsMoveToTheTargetRouteUnderTheReassignBehavior()
        {
            Setup(point: false);
            Behavior(ActivityTypes.ReassignRoute, EventBehaviorType.EventIsReassigned);
            Event("R1", 45, 55);

            // R1's 40..60 maps onto R2's 0..20, so the event's 45..55 lands at 5..15 on R2.
            var rows = Relocate(ActivityTypes.ReassignRoute, new ReassignRouteInfo { NewRouteId = "R2",
                ReassignedPortion = new ModifiedSegment(40, 60, 0, 20), FirstM = 0, LastM = 100 });

            Assert.Equal(new[] { "R1 2000-2010 45-55", "R2 2010- 5-15" }, rows);
        }

        [Fact]
        public void CartoRealignRedrawsOnlyFeaturizedEventsInTheRealignedPortion()
        {
            Setup(point: false, featurized: true);
            var fc = (IFeatureClass)_events;
            // Both event shapes sit 5 above the route at y = 0, so the test can see which ones are
            // redrawn.
            Insert(fc, Shift(Measured(10, 10, 30), 5), "RouteId", "R1", "FromDate", Y2000, "FromM", 10.0, "ToM", 30.0);
            Insert(fc, Shift(Measured(60, 60, 80), 5), "RouteId", "R1", "FromDate", Y2000, "FromM", 60.0, "ToM", 80.0);

            // The realigned portion runs from x 0 to x 40; it holds the event at 10..30 but not
            // the one at 60..80.
            Relocate(ActivityTypes.CartoRealignRoute, new CartoRealignRouteInfo { ModifiedRoadwayIds = new List<Guid> { Guid.NewGuid() },
                RealignedPortions = new List<ModifiedPortion> { new ModifiedPortion { FromX = 0, FromY = 0, ToX = 40, ToY = 0 } } });

            // Shapes are keyed by FromM, which stays 10 and 60 through the relocation.
            var shapes = new Dictionary<double, IPolyline>();
            var cursor = fc.Search(null, false);
            IFeature f;
            while ((f = cursor.NextFeature()) != null)
                shapes[(double)f.get_Value(fc.FindField("FromM"))] = (IPolyline)f.Shape;
            Assert.Equal(2, shapes.Count);
            Assert.Equal(0, shapes[10].FromPoint.Y, 6);    // now on the route
            Assert.Equal(30, shapes[10].ToPoint.X, 6);
            Assert.Equal(5, shapes[60].FromPoint.Y, 6);    // untouched
        }

        [Fact]
        public void CartoRealignKeepsTheMeasureOfAnXYReferentWhereTheRouteHasNoMeasure()
        {
            Setup(point: true, featurized: true);
            // Adds the location-error and from-referent fields that the event table description
            // below is pointed at.
            foreach (var field in new[] { Text("LocError"), GenericUtils.CreateField("FromRefMethod", esriFieldType.esriFieldTypeSmallInteger), Text("FromRefLocation"), Text("FromRefOffset") })
                _events.AddField(field);
            _eventInfo.LocErrorFieldName = "LocError";
            _eventInfo.FromReferentMethodFieldName = "FromRefMethod";
            _eventInfo.FromReferentLocationFieldName = "FromRefLocation";
            _eventInfo.FromReferentOffsetFieldName = "FromRefOffset";
            _eventInfo.StoreReferentLocationWithEventRecords = true;
            var r1 = _ws.OpenFeatureClass("Routes").GetFeature(1);   // R1 without measures
            var shape = AdvancedLrsCoreTests.Polyline(new[] { 0.0, 0, 100, 0 });
            ((IMAware)shape).MAware = true;
            r1.Shape = shape;
            r1.Store();
            // The event has no shape and refers to the XY location "20,0" with referent method 0.
            Insert((IFeatureClass)_events, null, "RouteId", "R1", "FromDate", Y2000, "FromM", 20.0, "FromRefMethod", (short)0, "FromRefLocation", "20,0");

            var rows = Relocate(ActivityTypes.CartoRealignRoute, new CartoRealignRouteInfo { ModifiedRoadwayIds = new List<Guid> { Guid.NewGuid() } });

            // The measure stays 20 and the row is not retired, even though the referent cannot be
            // placed on the route.
            Assert.Equal(new[] { "R1 2000- 20" }, rows);
            var cursor = _events.Search(null, false);
            Assert.Equal("FROM REFERENT NOT FOUND", cursor.NextRow().get_Value(_events.FindField("LocError")));
        }
    }
}
