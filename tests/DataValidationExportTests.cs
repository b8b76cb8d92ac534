using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.EventRelocation;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>
    /// Part 002: the controllers behind event relocation, route export, intersection point update
    /// and sample section overlay, called directly (the tools themselves stop at the licence check).
    /// </summary>
    public class DataValidationExportTests : GdbTestBase
    {
        private static readonly Assembly Ui = typeof(RouteExporterController).Assembly;

        // The internal controllers are reached by reflection.
        private static object NewInternal(string name, params object[] args)
        {
            return Activator.CreateInstance(Ui.GetType("ESRI.Solutions.Transportation.DataValidation.UI.Controllers." + name, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        private static object Invoke(object target, string method, params object[] args)
        {
            var info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try { return info.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static string Temp(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "dvexport-" + Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// RelocateEvents: a route reversal read from the LRS edit log flips the event on that route
        /// from the edit date on; both resulting records (the part retired at the edit and the
        /// flipped one, each with its previous values) go to the CSV export, the event table is left
        /// as it is, and the run's invoked time is handed back in the output parameter.
        /// </summary>
        [Fact]
        public void RelocateEventsExportsTheRelocatedEventsAsCsv()
        {
            new AdvancedLrsDataset(_ws).CreateLrsTables();
            Routes("R1", Measured(0, 0, 100), Y2000, null);
            var events = _ws.CreateTable("Events", Fields(Text("RouteId"), Date("FromDate"), Date("ToDate"),
                GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble), GenericUtils.CreateField("ToM", esriFieldType.esriFieldTypeDouble)), null, null, "");
            Row(events, "RouteId", "R1", "FromDate", Y2000, "FromM", 0.0, "ToM", 20.0);
            var eventInfo = new EventTable { EventId = Guid.NewGuid(), Name = "Events", TableName = "Events", IsLocal = true, IsPointEvent = false,
                RouteIdFieldName = "RouteId", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", FromMeasureFieldName = "FromM", ToMeasureFieldName = "ToM" };
            var network = new Network { NetworkId = 1, Name = "N", PersistedFeatureClassName = "Routes", PersistedFeatureClassRouteIdFieldName = "RouteId",
                FromDateFieldName = "FromDate", ToDateFieldName = "ToDate", MeasuresDisplayPrecision = 3, EventTables = new List<EventTable> { eventInfo },
                RouteFieldNames = new List<NetworkFieldName> { new NetworkFieldName { Name = "RouteId" } } };
            var lrs = new Lrs { FeatureWorkspace = _ws, SchemaVersion = "10", Networks = { network } };
            new EditLogRepository(new AdvancedLrsDataset(_ws), lrs.UserSchemaPrefix).Add(new EditLog { TransactionId = Guid.NewGuid(), LrsId = lrs.LrsId, NetworkId = 1,
                ActivityType = ActivityTypes.ReverseRoute, RouteId = "R1", FromDate = Y2010, TransactionDate = Y2010,
                RouteEditModel = new RouteEditModel { RouteEditActivity = new ReverseRouteInfo { ReversedPortion = new ModifiedSegment(0, 100, 100, 0), OperationTime = Y2010 } } });

            var messages = new GPMessagesClass();
            var controller = NewInternal("RelocateEventsController", messages);
            var parameters = (IArray)Invoke(controller, "CreateParameterInfo");
            string file = Temp(".csv");
            try
            {
                Assert.True((bool)Invoke(controller, "RelocateEvents", parameters, null, lrs, network, eventInfo, null, null, null,
                    EventRelocationExportFormat.CSV, false, file, null, null, null), string.Join("; ", Enumerable.Range(0, messages.Count).Select(i => messages.GetMessage(i).Description)));

                var lines = File.ReadAllLines(file);
                Assert.Equal(new[] { "R1 2000-2010 0-20 from R1 2000- 0-20", "R1 2010- 80-100 from R1 2000- 0-20" },
                    lines.Skip(1).Select(Record).OrderBy(r => r, StringComparer.Ordinal));
                Assert.False(((IGPParameter)parameters.get_Element(9)).Value.IsEmpty());
                Assert.Equal(1, events.RowCount(null));
                Assert.False(messages.GetMessage(messages.Count - 1).IsError());
            }
            finally { File.Delete(file); }
        }

        // A relocation CSV record as "route start-end from-to from previous route start-end from-to" (years, whole measures).
        private static string Record(string line)
        {
            var f = line.Split(',');
            Func<string, string> year = ms => ms == "" ? "" : new DateTime(1970, 1, 1).AddMilliseconds(double.Parse(ms)).Year.ToString();
            Func<string, string> m = v => v == "" ? "" : Math.Round(double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToString();
            return string.Format("{0} {1}-{2} {3}-{4} from {5} {6}-{7} {8}-{9}", f[1], year(f[2]), year(f[3]), m(f[4]), m(f[5]), f[6], year(f[7]), year(f[8]), m(f[9]), m(f[10]));
        }

        /// <summary>RouteExporter: the network is only exported as a file geodatabase; asking for another format is an error that names it.</summary>
        [Fact]
        public void RouteExporterRefusesFormatsOtherThanFileGeodatabase()
        {
            var messages = new GPMessagesClass();
            Assert.False(new RouteExporterController(messages).ExportRoutes(null, null, null, Temp(".zip"), "CSV", null, null, new List<int>()));
            Assert.Equal(1, messages.Count);
            Assert.True(messages.GetMessage(0).IsError());
            Assert.Contains("CSV", messages.GetMessage(0).Description);
        }

        /// <summary>IntersectionPointUpdater: without an LRS the update stops with an error before anything is touched.</summary>
        [Fact]
        public void IntersectionPointUpdateNeedsAnLrs()
        {
            var messages = new GPMessagesClass();
            var controller = NewInternal("IntersectionPointsUpdaterController", messages);
            Assert.False((bool)Invoke(controller, "GenerateIntersectionPoints", null, null, null, null, new List<string>(), null, false, false));
            Assert.Equal(1, messages.Count);
            Assert.True(messages.GetMessage(0).IsError());
            Assert.Equal(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.LRSNotSet, messages.GetMessage(0).Description);
        }

        private ITable SampleSectionEvents(out IFeatureClass sampleSections)
        {
            var measures = new[] { GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble), GenericUtils.CreateField("ToM", esriFieldType.esriFieldTypeDouble) };
            sampleSections = CreateFeatureClass("SampleSections", esriGeometryType.esriGeometryPolyline, new[] { Text("RouteId") }.Concat(measures).ToArray());
            var events = _ws.CreateTable("Events", Fields(Text("RouteId"), GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble),
                GenericUtils.CreateField("ToM", esriFieldType.esriFieldTypeDouble)), null, null, "");
            return events;
        }

        /// <summary>
        /// SampleSectionOverlayer past its licence check: the events are copied to the output
        /// (CopyRows) and there an event over two sample sections is split at the boundary, one
        /// inside a section stays, one reaching past a section is cut to it, and one meeting no
        /// section is deleted; the input stays as it was.
        /// </summary>
        [Fact]
        public void SampleSectionOverlayCutsSplitsAndDropsEvents()
        {
            IFeatureClass sampleSections;
            var events = SampleSectionEvents(out sampleSections);
            foreach (var ss in new[] { new object[] { "R1", 0.0, 15.0 }, new object[] { "R1", 15.0, 30.0 }, new object[] { "R1", 35.0, 50.0 }, new object[] { "R2", 60.0, 70.0 } })
                Insert(sampleSections, Measured(0, 0, 10), "RouteId", ss[0], "FromM", ss[1], "ToM", ss[2]);
            foreach (var e in new[] { new object[] { "R1", 10.0, 20.0 }, new object[] { "R1", 40.0, 45.0 }, new object[] { "R1", 32.0, 38.0 }, new object[] { "R1", 60.0, 70.0 } })
                Row(events, "RouteId", e[0], "FromM", e[1], "ToM", e[2]);

            var messages = new GPMessagesClass();
            var output = "Overlay" + Guid.NewGuid().ToString("N");
            var inMemory = (IWorkspace)new GPUtilitiesClass().GetInMemoryWorkspace();
            Assert.True(new SampleSectionOverlayController().DoOverlay(messages, null, events, null, sampleSections, "ROUTEID", "FROMM", "TOM",
                "ROUTEID", "FROMM", "TOM", "in_memory\\" + output, inMemory, output));

            var result = new List<string>();
            var cursor = ((IFeatureWorkspace)inMemory).OpenTable(output).Search(null, false);
            IRow row;
            while ((row = cursor.NextRow()) != null)
                result.Add(row.get_Value(1) + " " + row.get_Value(2) + "-" + row.get_Value(3));
            result.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { "R1 10-15", "R1 15-20", "R1 35-38", "R1 40-45" }, result);
            Assert.Equal(4, events.RowCount(null));
            Assert.Equal(0, messages.Count);
        }

        /// <summary>SampleSectionOverlayer: when the input table cannot be copied to the output, the overlay fails with an error and edits nothing.</summary>
        [Fact]
        public void SampleSectionOverlayFailsWhenTheEventTableCannotBeCopied()
        {
            IFeatureClass sampleSections;
            var events = SampleSectionEvents(out sampleSections);
            var messages = new GPMessagesClass();
            Assert.False(new SampleSectionOverlayController().DoOverlay(messages, null, events, null, sampleSections, "ROUTEID", "FROMM", "TOM",
                "ROUTEID", "FROMM", "TOM", Temp(".dbf"), _ws, "Out"));
            Assert.Equal(1, messages.Count);
            Assert.True(messages.GetMessage(0).IsError());
        }
    }
}
