/*
 * Tests LRS data behaviour against ArcObjects in-memory workspaces. The base class makes field
 * sets that start with OBJECTID and M-aware feature classes. It stores rows from alternating
 * name/value arguments and can build a whole stored LRS with one network, one route and a Pavement
 * line event. Each test builds its own data through these helpers, then checks what the library
 * identifies, locates, reads or rewrites. The shared state is `_ws`: every instance starts with
 * its own workspace, `StoredLrs` swaps in a new registered one, and helpers called after it write
 * there. Route measures from `Measured` equal x offsets plus a start value, which is how the
 * expected measures in the asserts are worked out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.EventRelocation;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Builds feature classes and tables in a fresh in-memory workspace for the data tests.</summary>
    public abstract class GdbTestBase
    {
        /// <summary>
        /// Fixed bounds for from/to dates and view dates; Y2020 is later than every stored bound
        /// except the calibration point dated Y2020 plus five years.
        /// </summary>
        protected static readonly DateTime Y2000 = new DateTime(2000, 1, 1), Y2010 = new DateTime(2010, 1, 1), Y2020 = new DateTime(2020, 1, 1);
        /// <summary>
        /// A new GUID in format "N" (32 hex digits, no hyphens) gives each test instance its own
        /// workspace name, so tables of one test never meet another's.
        /// </summary>
        protected InMemoryWorkspace _ws = new InMemoryWorkspace("test" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The shape field is added after OBJECTID and the extra fields and is always M-aware,
        /// whatever the geometry type; the class name is used as given, so each name is created
        /// once per workspace.
        /// </summary>
        protected IFeatureClass CreateFeatureClass(string name, esriGeometryType type, params IField[] extra)
        {
            var geometryDef = new GeometryDefClass();
            geometryDef.GeometryType_2 = type;
            geometryDef.HasM_2 = true;
            var fields = Fields(extra);
            fields.AddField(GenericUtils.CreateField("SHAPE", esriFieldType.esriFieldTypeGeometry, 0, geometryDef));
            return _ws.CreateFeatureClass(name, fields, null, null, esriFeatureType.esriFTSimple, "SHAPE", "");
        }

        /// <summary>
        /// OBJECTID is always first, then the extra fields in argument order; the edit interface is
        /// returned so callers can append SHAPE.
        /// </summary>
        protected static IFieldsEdit Fields(params IField[] extra)
        {
            IFieldsEdit fields = new FieldsClass();
            fields.AddField(GenericUtils.CreateField("OBJECTID", esriFieldType.esriFieldTypeOID));
            foreach (var field in extra) fields.AddField(field);
            return fields;
        }

        /// <summary>
        /// String fields hold 50 characters.
        /// </summary>
        protected static IField Text(string name) { return GenericUtils.CreateField(name, esriFieldType.esriFieldTypeString, 50); }
        protected static IField Date(string name) { return GenericUtils.CreateField(name, esriFieldType.esriFieldTypeDate); }

        /// <summary>
        /// nameValues alternates field name and value, so ("RouteId", "R1", "ToDate", null) sets
        /// two fields; a null value is stored as DBNull.Value, and an odd count throws
        /// IndexOutOfRangeException when the last name has no value after it.
        /// </summary>
        protected static void Insert(IFeatureClass fc, IGeometry shape, params object[] nameValues)
        {
            var feature = fc.CreateFeature();
            feature.Shape = shape;
            for (int i = 0; i < nameValues.Length; i += 2)
                feature.set_Value(fc.Fields.FindField((string)nameValues[i]), nameValues[i + 1] ?? DBNull.Value);
            feature.Store();
        }

        /// <summary>
        /// Same name/value pairing as Insert, for a table row without a shape.
        /// </summary>
        protected static void Row(ITable table, params object[] nameValues)
        {
            var row = table.CreateRow();
            for (int i = 0; i < nameValues.Length; i += 2)
                row.set_Value(table.FindField((string)nameValues[i]), nameValues[i + 1] ?? DBNull.Value);
            row.Store();
        }

        /// <summary>
        /// Arguments come in groups of four (route id, shape, from date, to date); Routes("R1",
        /// Measured(0, 0, 100), Y2000, null) stores one open-ended route, and the class is always
        /// named Routes.
        /// </summary>
        protected IFeatureClass Routes(params object[] routeShapeFromTo)
        {
            var fc = CreateFeatureClass("Routes", esriGeometryType.esriGeometryPolyline, Text("RouteId"), Date("FromDate"), Date("ToDate"));
            for (int i = 0; i < routeShapeFromTo.Length; i += 4)
                Insert(fc, (IGeometry)routeShapeFromTo[i + 1], "RouteId", routeShapeFromTo[i], "FromDate", routeShapeFromTo[i + 2], "ToDate", routeShapeFromTo[i + 3]);
            return fc;
        }

        /// <summary>
        /// A straight line on y=0 whose M grows by one per unit of length: Measured(1000, 0, 100)
        /// has M 1000 at x=0 and 1100 at x=100, so x=30 lies at measure 1030.
        /// </summary>
        protected static IPolyline Measured(double m0, double x0, double x1)
        {
            var line = AdvancedLrsCoreTests.Polyline(new[] { x0, 0, x1, 0 });
            ((IMAware)line).MAware = true;
            var pc = (IPointCollection)line;
            pc.UpdatePoint(0, new PointClass { X = x0, Y = 0, M = m0 });
            pc.UpdatePoint(1, new PointClass { X = x1, Y = 0, M = m0 + x1 - x0 });
            return line;
        }

        /// <summary>
        /// An empty calibration point class keyed by network id and route id, with the measure and
        /// from/to dates that the repository filters on.
        /// </summary>
        protected IFeatureClass CalibrationPoints()
        {
            return CreateFeatureClass("CalibrationPoint", esriGeometryType.esriGeometryPoint,
                GenericUtils.CreateField("NetworkId", esriFieldType.esriFieldTypeInteger), Text("RouteId"),
                GenericUtils.CreateField("Measure", esriFieldType.esriFieldTypeDouble), Date("FromDate"), Date("ToDate"));
        }

        /// <summary>
        /// An LRS stored in the workspace as the setup leaves it: LRS tables, the minimal schema (its sequence table versioned), network
        /// Roads on Routes (route R1, 0 to 100 from 2000, along y=0 unless another shape is given) and the line event Pavement
        /// (records table Pavement, feature class LRSE_Pavement), then any further events given.
        /// </summary>
        protected Lrs StoredLrs(IPolyline route = null, params EventTable[] events)
        {
            // A registered workspace, so the names of its tables open them again.
            _ws = (InMemoryWorkspace)new InMemoryWorkspaceFactoryClass().OpenFromFile("test" + Guid.NewGuid().ToString("N"), 0);
            // The LRS tables and minimal schema go into the new workspace before any network data,
            // so the repository below has tables to add the LRS to.
            new AdvancedLrsDataset(_ws).CreateLrsTables();
            new ESRI.Solutions.AdvancedLRS.UI.AlrsSetupController(_ws).CreateMinimalSchema(new UnknownCoordinateSystemClass(), "Centerline", "CalibrationPoint", "Redline", "CenterlineSequence", 0.001, 0.001);
            ((IVersionedObject3)_ws.OpenTable("CenterlineSequence")).RegisterAsVersioned3(false);
            Routes("R1", route ?? Measured(0, 0, 100), Y2000, null);
            // One field array serves both the records table and its feature class, so the event
            // field names below match both.
            var fields = new[] { Text("EventId"), Text("RouteId"), Date("FromDate"), Date("ToDate"),
                GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble), GenericUtils.CreateField("ToM", esriFieldType.esriFieldTypeDouble) };
            _ws.CreateTable("Pavement", Fields(fields), null, null, "");
            CreateFeatureClass("LRSE_Pavement", esriGeometryType.esriGeometryPolyline, fields);
            // NetworkId 1 is the id the reference offset properties in the tests refer to.
            var network = new Network { NetworkId = 1, Name = "Roads", PersistedFeatureClassName = "Routes", PersistedFeatureClassRouteIdFieldName = "RouteId",
                FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", MeasuresDisplayPrecision = 3, RouteFieldNames = new List<NetworkFieldName> { new NetworkFieldName { Name = "RouteId" } } };
            network.EventTables.Add(new EventTable { EventId = Guid.NewGuid(), Name = "Pavement", TableName = "Pavement", FeatureClassName = "LRSE_Pavement", IsLocal = true, EventIdFieldName = "EventId",
                RouteIdFieldName = "RouteId", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", FromMeasureFieldName = "FromM", ToMeasureFieldName = "ToM" });
            // Extra events are only registered on the network; their tables are not created here,
            // so a test that reads them creates them itself.
            network.EventTables.AddRange(events);
            var lrs = new Lrs { FeatureWorkspace = _ws, Name = "Main", SchemaVersion = "10", CenterlineFCName = "Centerline", CalibrationPointFCName = "CalibrationPoint",
                RedlineFCName = "Redline", CenterlineSequenceTableName = "CenterlineSequence", Networks = { network } };
            // The LRS is stored through the repository; the returned object is what tests read
            // LrsId from.
            new LrsRepository(_ws, "").Add(lrs);
            return lrs;
        }

        /// <summary>A Pavement record on R1 from 2000, from and to the given measures.</summary>
        protected void Pavement(string eventId, double from, double to)
        {
            // No ToDate is given, so the record is open-ended from 2000.
            Row(_ws.OpenTable("Pavement"), "EventId", eventId, "RouteId", "R1", "FromDate", Y2000, "FromM", from, "ToM", to);
        }

        /// <summary>
        /// Route id and measure are cast directly, so a null in either throws InvalidCastException;
        /// a null from date becomes null through the as cast. Rows are sorted by from date, then
        /// measure, to give the asserts a fixed order.
        /// </summary>
        protected static List<Tuple<string, double, DateTime?>> ReadPoints(IFeatureClass fc)
        {
            var result = new List<Tuple<string, double, DateTime?>>();
            var cursor = fc.Search(null, false);
            IFeature f;
            while ((f = cursor.NextFeature()) != null)
                result.Add(Tuple.Create((string)f.get_Value(fc.Fields.FindField("RouteId")), (double)f.get_Value(fc.Fields.FindField("Measure")),
                    f.get_Value(fc.Fields.FindField("FromDate")) as DateTime?));
            return result.OrderBy(t => t.Item3).ThenBy(t => t.Item2).ToList();
        }
    }

    /// <summary>Part 007 over the in-memory workspace: measure identification, calibration point reads, event relocation.</summary>
    public class AdvancedLrsCoreDataTests : GdbTestBase
    {
        [Fact]
        public void IdentifyMeasureFindsTheRouteActiveAtTheViewDate()
        {
            // R2 lies on R1 and comes first, but was retired in 2010.
            var routes = Routes("R2", Measured(1000, 0, 100), Y2000, Y2010, "R1", Measured(0, 0, 100), Y2000, null);
            // Only the route id and date field names are set, which is all the network this call
            // is given carries.
            var network = new Network { PersistedFeatureClassRouteIdFieldName = "RouteId", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate" };
            // A 2 by 2 box around (30, 0), the spot on y=0 where both routes are identified.
            var envelope = new EnvelopeClass();
            envelope.PutCoords(29, -1, 31, 1);

            string routeId;
            double measure;
            // An empty Centerline class, named by the Lrs below, is created before identifying.
            CreateFeatureClass("Centerline", esriGeometryType.esriGeometryPolyline);
            new MeasureIdentifier(new Lrs { FeatureWorkspace = _ws, CenterlineFCName = "Centerline" }).IdentifyMeasure(network, routes, envelope, Y2020, out routeId, out measure);

            Assert.Equal("R1", routeId);
            // R1 starts at measure 0 at x=0, so x=30 gives measure 30; R2 would have given 1030.
            Assert.Equal(30, measure, 6);
        }

        /// <summary>
        /// The route locations an identify gives (one per route under the click) sort by their measure.
        /// </summary>
        [Fact]
        public void IdentifiedRouteLocationsSortByTheirMeasure()
        {
            // Three overlapping routes on the same line, starting at measures 0, 500 and 1000, so
            // at x=30 they measure 30, 530 and 1030.
            var routes = Routes("R1", Measured(0, 0, 100), Y2000, null, "R2", Measured(500, 0, 100), Y2000, null, "R3", Measured(1000, 0, 100), Y2000, null);
            var envelope = new EnvelopeClass();
            envelope.PutCoords(29, -1, 31, 1);
            CreateFeatureClass("Centerline", esriGeometryType.esriGeometryPolyline);
            var results = new MeasureIdentifier(new Lrs { FeatureWorkspace = _ws, CenterlineFCName = "Centerline" })
                .Identify(new Network { PersistedFeatureClassRouteIdFieldName = "RouteId" }, routes, envelope, "", null, false, true);

            var locations = new List<RouteMultiMeasurePointLocation>();
            IRouteLocation location;
            IGeometry shape;
            // Next gives a null location after the last result, which ends the loop.
            for (results.Next(out location, out shape); location != null; results.Next(out location, out shape))
                locations.Add((RouteMultiMeasurePointLocation)location);
            // The sort uses the location type's own ordering, which the assert expects to be by
            // measure.
            locations.Sort();

            // Rounding to six places removes floating error before the sequences are compared.
            Assert.Equal(new[] { 30.0, 530.0, 1030.0 }, locations.Select(l => Math.Round(l.Measure, 6)));
        }

        /// <summary>
        /// The route locator places event rows with event properties not yet attached to the event
        /// table: the properties attach to the fields of the first row they read (point and line
        /// events), and a reference offset point event takes the route of its row and passes its view
        /// date on to the reference it is placed from.
        /// </summary>
        [Fact]
        public void EventPropertiesAttachToTheFieldsOfTheFirstRowTheyLocate()
        {
            var signs = new EventTable { EventId = Guid.NewGuid(), Name = "Signs", TableName = "Signs", IsLocal = true, IsPointEvent = true, EventIdFieldName = "EventId",
                RouteIdFieldName = "RouteId", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", FromMeasureFieldName = "FromM" };
            // SignOffsets is a reference offset event on Signs: its SignId field holds the EventId
            // of the sign it is measured from.
            var signOffsets = new EventTable { EventId = Guid.NewGuid(), Name = "SignOffsets", TableName = "SignOffsets", IsLocal = true, IsPointEvent = true,
                EventIdFieldName = "EventId", RouteIdFieldName = "RouteId", GPSReferenceOffsetFieldName = "Offset", ReferenceOffsetParentEventId = signs.EventId,
                ReferenceOffsetParentTableEventIdFieldName = "EventId", ReferenceOffsetEventIdFieldName = "SignId" };
            var lrs = StoredLrs(null, signs, signOffsets);
            // Pavement row P1 is the first row in its table and is read back as GetRow(1).
            Pavement("P1", 10, 20);
            // The locator is opened by name from the stored Routes class, with RouteId as its
            // route key.
            var locator = (RouteMultiMeasureLocator)new RouteMultiMeasureLocatorName { RouteFeatureClassName = ((IDataset)_ws.OpenFeatureClass("Routes")).FullName, RouteIDFieldName = "RouteId" }.Open();
            IGeometry shape;
            esriLocatingError error;

            // Point properties read FromM=10, and R1 runs from x=0 with measure 0, so the point
            // lands at x=10.
            locator.LocateRow(new RouteMultiMeasurePointProperties { EventRouteIDFieldName = "RouteId", MeasureFieldName = "FromM" }, _ws.OpenTable("Pavement").GetRow(1), out shape, out error);
            Assert.Equal(esriLocatingError.esriLocatingOK, error);
            Assert.Equal(10, ((IPoint)shape).X, 6);

            // Line properties read 10 to 20, giving a ten-unit piece of R1.
            locator.LocateRow(new RouteMultiMeasureLineProperties { EventRouteIDFieldName = "RouteId", FromMeasureFieldName = "FromM", ToMeasureFieldName = "ToM" }, _ws.OpenTable("Pavement").GetRow(1), out shape, out error);
            Assert.Equal(esriLocatingError.esriLocatingOK, error);
            Assert.Equal(10, ((IPolyline)shape).Length, 6);

            // Sign S1 stood at measure 30 from 2000 to 2020; its offset event is 5 past it, viewed at 2010.
            Row(_ws.CreateTable("Signs", Fields(Text("EventId"), Text("RouteId"), Date("FromDate"), Date("ToDate"), GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble)), null, null, ""),
                "EventId", "S1", "RouteId", "R1", "FromDate", Y2000, "ToDate", Y2020, "FromM", 30.0);
            // The offset table has no measure of its own; Offset holds the distance from the sign.
            var offsets = _ws.CreateTable("SignOffsets", Fields(Text("EventId"), Text("RouteId"), Text("SignId"), GenericUtils.CreateField("Offset", esriFieldType.esriFieldTypeDouble)), null, null, "");
            Row(offsets, "EventId", "O1", "RouteId", "R1", "SignId", "S1", "Offset", 5.0);
            // The reference is found by the stored LRS id, network 1 and the SignOffsets event id.
            var reference = new ReferenceOffsetPointEventTableProperties { LrsId = lrs.LrsId, NetworkId = 1, EventId = signOffsets.EventId, LrsWorkspaceName = ((IDataset)_ws).FullName };
            var offsetProperties = new ReferenceOffsetPointProperties { ReferenceOffsetEventProperties = reference, EventRouteIDFieldName = "RouteId", MeasureFieldName = "Offset", TemporalViewDate = Y2010 };
            IRouteLocation location;
            // The offset row gets its route from its own RouteId, and the view date of 2010 set on
            // the properties is expected to reach the reference.
            offsetProperties.GetLocation(offsets.GetRow(1), out location, out error);
            Assert.Equal("R1", location.RouteID);
            Assert.Equal(Y2010, reference.TemporalViewDate);
        }

        /// <summary>
        /// The location error text an event gets: the feature-changed handlers and the event
        /// persistence look the located code up in the resources by its name.
        /// </summary>
        [Fact]
        public void LocatedEventGetsTheTextOfItsLocatingError()
        {
            IGeometry shape;
            LocatingError error;
            // Locates 10 to 20 on a 0 to 100 route, which is expected to succeed.
            EventGeometry.LocateLineEvent(Measured(0, 0, 100), 10.0, 20.0, out shape, out error);
            // The error name is the resource key, so the success code maps to the text NO ERROR.
            Assert.Equal("NO ERROR", ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.ResourceManager.GetString(error.ToString()));
            Assert.Equal("INVALID ROUTE ID", ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.ResourceManager.GetString(LocatingError.LOCATING_E_INVALIDRID.ToString()));
        }

        [Fact]
        public void CalibrationPointsOfARouteAreReadAtTheViewDate()
        {
            var fc = CalibrationPoints();
            var p = new PointClass { X = 0, Y = 0 };
            // Shown at the view date: open-ended from 2000.
            Insert(fc, p, "NetworkId", 1, "RouteId", "R1", "Measure", 1.0, "FromDate", Y2000, "ToDate", null);
            // Not shown at 2020: it ended in 2010.
            Insert(fc, p, "NetworkId", 1, "RouteId", "R1", "Measure", 2.0, "FromDate", Y2000, "ToDate", Y2010);   // retired
            // Not shown at 2020: it starts in 2025.
            Insert(fc, p, "NetworkId", 1, "RouteId", "R1", "Measure", 3.0, "FromDate", Y2020.AddYears(5), "ToDate", null); // future
            // Never returned for network 1, with or without dates.
            Insert(fc, p, "NetworkId", 2, "RouteId", "R1", "Measure", 4.0, "FromDate", null, "ToDate", null);   // other network
            // Starts and ends on the same date, and neither call returns it.
            Insert(fc, p, "NetworkId", 1, "RouteId", "R1", "Measure", 5.0, "FromDate", Y2010, "ToDate", Y2010); // zero span
            var repository = new CalibrationPointRepository(new Lrs { FeatureWorkspace = _ws, CalibrationPointFCName = "CalibrationPoint" });

            repository.TemporalViewDate = Y2020;
            // With the view date of 2020, only measure 1 qualifies.
            Assert.Equal(new double?[] { 1 }, repository.GetMultipleByRouteId(1, "R1").Select(c => c.LRMMeasure));
            // With the date filter turned off, measures 1, 2 and 3 come back, but 5 is still left
            // out. The order is not fixed, so it is sorted before comparing.
            Assert.Equal(new double?[] { 1, 2, 3 }, repository.GetMultipleByRouteId(1, "R1", null, false).Select(c => c.LRMMeasure).OrderBy(m => m));
            // An empty route id throws instead of matching nothing.
            Assert.Throws<ArgumentNullException>(() => repository.GetMultipleByRouteId(1, ""));
        }

        /// <summary>
        /// A route that closes on itself gets calibration points at the vertices nearest a third and two
        /// thirds of its length (as a new route and the centerline duplication fix add them); a loop
        /// stored in two parts gets none, not points without a shape or measure.
        /// </summary>
        [Fact]
        public void SelfClosingLoopRouteGetsTwoIntermediateCalibrationPoints()
        {
            var fc = CalibrationPoints();
            var lrs = new Lrs { FeatureWorkspace = _ws, CalibrationPointFCName = "CalibrationPoint" };
            var network = new Network { NetworkId = 1 };
            // A 10 x 10 square from (0,0) round to (0,0), measured 0 to 40: in two parts, then in one.
            var twoParts = AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 10, 0, 10, 10 }, new double[] { 10, 10, 0, 10, 0, 0 });
            // The same square as one part: perimeter 40, vertices at distances 0, 10, 20, 30 and
            // 40 along it.
            var ring = AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 10, 0, 10, 10, 0, 10, 0, 0 });
            foreach (var loop in new[] { twoParts, ring })
            {
                ((IMAware)loop).MAware = true;
                // From and to points share (0, 0) and differ only in M (0 and 40), which makes
                // each shape a self-closing loop.
                loop.FromPoint = new PointClass { X = 0, Y = 0, M = 0 };
                loop.ToPoint = new PointClass { X = 0, Y = 0, M = 40 };
            }
            // The two-part shape counts as self-closing too, since its ends meet.
            Assert.True(twoParts.IsSelfclosingLoop());

            Assert.True(LollipopUtils.AddIntermediatePointsForSelfclosingLoop(lrs, network, new NetworkRoute { RouteId = "R1", Shape = twoParts, FromDate = Y2000 }));
            // The call still reports true for two parts, yet writes no points.
            Assert.Empty(ReadPoints(fc));

            Assert.True(LollipopUtils.AddIntermediatePointsForSelfclosingLoop(lrs, network, new NetworkRoute { RouteId = "R1", Shape = ring, FromDate = Y2000 }));
            // A third of 40 is about 13.3, nearest the vertex at 10; two thirds is about 26.7,
            // nearest the vertex at 30.
            Assert.Equal(new[] { 10.0, 30.0 }, ReadPoints(fc).Select(p => p.Item2));
        }

        [Fact]
        public void ReversingARouteFlipsTheMeasuresOfItsLineEventsFromTheEditDateOn()
        {
            // Only the LRS tables are created here; there is no minimal schema and no stored LRS.
            new AdvancedLrsDataset(_ws).CreateLrsTables();
            Routes("R1", Measured(0, 0, 100), Y2000, null);
            var events = _ws.CreateTable("Events", Fields(Text("RouteId"), Date("FromDate"), Date("ToDate"),
                GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble), GenericUtils.CreateField("ToM", esriFieldType.esriFieldTypeDouble)), null, null, "");
            Row(events, "RouteId", "R1", "FromDate", Y2000, "FromM", 0.0, "ToM", 20.0);
            // An R2 row is included to show that events on other routes are left as they are.
            Row(events, "RouteId", "R2", "FromDate", Y2000, "FromM", 0.0, "ToM", 20.0);
            var eventInfo = new EventTable { EventId = Guid.NewGuid(), Name = "Events", TableName = "Events", IsLocal = true, IsPointEvent = false,
                RouteIdFieldName = "RouteId", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", FromMeasureFieldName = "FromM", ToMeasureFieldName = "ToM" };
            var network = new Network { NetworkId = 1, Name = "N", PersistedFeatureClassName = "Routes", PersistedFeatureClassRouteIdFieldName = "RouteId",
                FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", MeasuresDisplayPrecision = 3, EventTables = new List<EventTable> { eventInfo },
                RouteFieldNames = new List<NetworkFieldName> { new NetworkFieldName { Name = "RouteId" } } };
            var lrs = new Lrs { FeatureWorkspace = _ws, SchemaVersion = "2", Networks = { network } };
            // The reversal is dated 2010, so the row valid from 2000 is split at that date.
            var edit = new EditLog { ActivityType = ActivityTypes.ReverseRoute, RouteId = "R1", FromDate = Y2010, TransactionDate = Y2010,
                RouteEditModel = new RouteEditModel { SchemaVersion = "2", RouteEditActivity = new ReverseRouteInfo { ReversedPortion = new ModifiedSegment(0, 100, 100, 0) } } };

            // Runs the logged edit against the one event table.
            new EventRelocationController(lrs, network, new List<EditLog> { edit }).Execute(eventInfo);

            var rows = new List<string>();
            var cursor = events.Search(null, false);
            IRow e;
            while ((e = cursor.NextRow()) != null)
                rows.Add(string.Format("{0} {1:yyyy}-{2:yyyy} {3}-{4}", e.get_Value(1), e.get_Value(2), e.get_Value(3) as DateTime?, e.get_Value(4), e.get_Value(5)));
            rows.Sort();
            // Reversal maps measure m to 100 - m on the 0 to 100 route, so 0-20 becomes 80-100
            // from 2010, while the old row is closed at 2010.
            Assert.Equal(new[] { "R1 2000-2010 0-20", "R1 2010- 80-100", "R2 2000- 0-20" }, rows);
        }
    }
}
