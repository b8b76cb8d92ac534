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
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 002: the geoprocessing tools, found through the function factory, and their controllers.</summary>
    public class DataValidationToolTests
    {
        /// <summary>A tool from the factory, run as the host runs it, stops at the licence check (which the licence service refuses).</summary>
        [Fact]
        public void ToolFromTheFactoryRefusesToRunWithoutALicence()
        {
            var tool = (IGPFunction2)new GeoprocessingFunctionFactory().GetFunction("DetectMeasuresOutOfRange");
            var messages = new GPMessagesClass();
            tool.Execute(tool.ParameterInfo, new CancelTrackerClass(), new GPEnvironmentManagerClass(), messages);
            Assert.Equal(1, messages.Count);
            Assert.True(messages.GetMessage(0).IsError());
            Assert.Equal(tool.DisplayName + " is not licensed to run.", messages.GetMessage(0).Description);
        }

        #region CSV converter

        private static ITable NewTable(params IField[] fields)
        {
            IFieldsEdit edit = new FieldsClass();
            edit.AddField(Field("OBJECTID", esriFieldType.esriFieldTypeOID));
            foreach (var field in fields) edit.AddField(field);
            var workspace = new InMemoryWorkspace("csv-" + Guid.NewGuid().ToString("N"));
            return ((IFeatureWorkspace)workspace).CreateTable("Routes", edit, null, null, "");
        }

        private static IField Field(string name, esriFieldType type, string alias = null, bool editable = true)
        {
            IFieldEdit field = new FieldClass();
            field.Name_2 = name;
            field.Type_2 = type;
            if (alias != null) field.AliasName_2 = alias;
            field.Editable_2 = editable;
            return field;
        }

        private static void AddRow(ITable table, params object[] values)
        {
            IRow row = table.CreateRow();
            for (int i = 0; i < values.Length; i++) row.set_Value(i + 1, values[i]);
            row.Store();
        }

        private static string TempCsv()
        {
            return Path.Combine(Path.GetTempPath(), "csvtest-" + Guid.NewGuid().ToString("N") + ".csv");
        }

        /// <summary>
        /// Only editable attribute fields are written, headed by their aliases; a value holding the
        /// delimiter is quoted, a null one is empty; a second run appends rows without a header.
        /// </summary>
        [Fact]
        public void CsvConverterWritesEditableFieldsAndAppendsWithoutHeader()
        {
            ITable table = NewTable(Field("ROUTE_ID", esriFieldType.esriFieldTypeString, "Route"),
                Field("LANES", esriFieldType.esriFieldTypeInteger),
                Field("CALC", esriFieldType.esriFieldTypeString, editable: false));
            AddRow(table, "R1", 2, "x");
            AddRow(table, "A|B", null, "y");
            string file = TempCsv();
            try
            {
                var controller = new CsvConverterController();
                var messages = new GPMessagesClass();
                Assert.True(controller.ConvertIntoCsvFile(messages, null, table, null, "|", file));
                Assert.Equal(new[] { "Route|LANES", "R1|2", "\"A|B\"|" }, File.ReadAllLines(file));

                Assert.True(controller.ConvertIntoCsvFile(messages, null, table, null, "|", file));
                Assert.Equal(new[] { "Route|LANES", "R1|2", "\"A|B\"|", "R1|2", "\"A|B\"|" }, File.ReadAllLines(file));
                Assert.Equal(0, messages.Count);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void CsvConverterFailsWithoutAWritableField()
        {
            ITable table = NewTable(Field("CALC", esriFieldType.esriFieldTypeString, editable: false));
            AddRow(table, "x");
            string file = TempCsv();
            var messages = new GPMessagesClass();
            Assert.False(new CsvConverterController().ConvertIntoCsvFile(messages, null, table, null, "|", file));
            Assert.True(messages.GetMessage(0).IsError());
            Assert.False(File.Exists(file));
        }

        /// <summary>
        /// The tool's steps past its licence check: its parameters parse (no table is an error; the file
        /// name gets .csv) and the table is written to that file with the default delimiter.
        /// </summary>
        [Fact]
        public void CsvConverterToolWritesTheTableOfItsParameters()
        {
            var controller = new CsvConverterController();
            IArray parameters = controller.CreateParameterInfo();
            ITable table;
            IQueryFilter filter;
            string separator, file;
            var messages = new GPMessagesClass();

            Assert.False(controller.ParseParameters(parameters, messages, out table, out filter, out separator, out file));
            Assert.True(messages.GetMessage(0).IsError());

            var routes = NewTable(Field("ROUTE_ID", esriFieldType.esriFieldTypeString), Field("LANES", esriFieldType.esriFieldTypeInteger));
            AddRow(routes, "R1", 2);
            ((GPTableViewClass)((IGPParameter)parameters.get_Element(0)).Value).DataObject = routes;
            string path = TempCsv();
            ((IGPParameter)parameters.get_Element(1)).Value.SetAsText(path.Substring(0, path.Length - 4));
            messages = new GPMessagesClass();
            try
            {
                Assert.True(controller.ParseParameters(parameters, messages, out table, out filter, out separator, out file));
                Assert.True(controller.ConvertIntoCsvFile(messages, null, table, filter, separator, file));
                Assert.Equal(new[] { "ROUTE_ID|LANES", "R1|2" }, File.ReadAllLines(path));
            }
            finally { File.Delete(path); }
        }

        #endregion

        #region Linear event checks on in-memory events

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        private static void SetEvents<T>(LinearEventViewModel controller, string routeId, List<T> events)
        {
            var cache = typeof(LinearEventViewModel).GetField("_eventCache", BindingFlags.Instance | BindingFlags.NonPublic);
            var dictionary = (Dictionary<string, object>)cache.GetValue(controller) ?? new Dictionary<string, object>();
            dictionary[routeId] = events;
            cache.SetValue(controller, dictionary);
        }

        private static LineEvent Line(string id, double? from, double? to)
        {
            return new LineEvent { EventId = id, FromMeasure = from, ToMeasure = to };
        }

        private static string Ranges(IEnumerable<SegmentHelper> segments)
        {
            return string.Join(" ", segments.Select(s => (s.EventId == null ? "" : s.EventId + ":") + s.FromM + "-" + s.ToM));
        }

        /// <summary>
        /// Overlaps: a pair overlapping at one end, an event inside another (either way round,
        /// reversed measures ordered) and adjoining overlaps are merged into one stretch.
        /// </summary>
        [Fact]
        public void OverlapControllerFindsAndMergesOverlaps()
        {
            var controller = new LinearEventOverlapController();
            SetEvents(controller, "R1", new List<LineEvent> { Line("a", 0, 10), Line("b", 15, 5), Line("c", 9, 12), Line("d", 20, 30), Line("e", null, 40) });
            SetEvents(controller, "R2", new List<LineEvent> { Line("x", 2, 4), Line("y", 0, 10) });

            var overlaps = (List<SegmentHelper>)Call(controller, "GetAllOverlaps", "R1");
            Call(controller, "SortOverlaps", overlaps);
            Assert.Equal("5-12", Ranges(overlaps));

            overlaps = (List<SegmentHelper>)Call(controller, "GetAllOverlaps", "R2");
            Assert.Equal("2-4", Ranges(overlaps));
            Assert.Empty((List<SegmentHelper>)Call(controller, "GetAllOverlaps", "R3"));
        }

        /// <summary>Gaps: events cut the route's range at its start, its end and in its middle, and one covering a gap removes it.</summary>
        [Fact]
        public void GapControllerCutsTheEventsOutOfTheRoute()
        {
            var controller = new LinearEventGapController();
            SetEvents(controller, "R1", new List<LineEvent> { Line("a", 10, 20), Line("b", 30, 15), Line("c", 90, 110), Line("d", 40, null) });
            var gaps = new List<SegmentHelper> { new SegmentHelper(0, 100) };
            Call(controller, "GetAllGaps", "R1", gaps);
            Assert.Equal("0-10 30-90", Ranges(gaps));

            SetEvents(controller, "R1", new List<LineEvent> { Line("e", -5, 12) });
            Call(controller, "GetAllGaps", "R1", gaps);
            Assert.Equal("30-90", Ranges(gaps));
        }

        /// <summary>Out of range: an event is invalid when an end lies inside a measure gap of the route or it spans the gap; gap edges are valid.</summary>
        [Fact]
        public void OutOfRangeControllerFlagsEventsInMeasureGaps()
        {
            var controller = new EventOutOfRangeController();
            var routeGaps = new List<SegmentHelper> { new SegmentHelper(40, 60) };
            SetEvents(controller, "R1", new List<LineEvent> { Line("a", 0, 40), Line("b", 50, 70), Line("c", 80, 30), Line("d", 60, 80) });
            Assert.Equal("b:50-70 c:30-80", Ranges((List<SegmentHelper>)Call(controller, "GetInvalidLineEvents", "R1", routeGaps)));

            SetEvents(controller, "R2", new List<PointEvent> { new PointEvent { EventId = "p", Measure = 50 }, new PointEvent { EventId = "q", Measure = 40 } });
            Assert.Equal("p:50-50", Ranges((List<SegmentHelper>)Call(controller, "GetInvalidPointEvents", "R2", routeGaps)));
        }

        internal static IPolyline RouteWithMs(params double[] ms)
        {
            var route = new PolylineClass();
            ((IMAware)route).MAware = true;
            object missing = Type.Missing;
            for (int i = 0; i < ms.Length; i++)
                ((IPointCollection)route).AddPoint(new PointClass { X = 10 * i, Y = 0, M = ms[i] }, ref missing, ref missing);
            return route;
        }

        /// <summary>
        /// Non-monotonic routes: with no direction required, the first change of M sets it and
        /// adjoining segments against it form one stretch; a required direction flags the others;
        /// a route whose Ms never change is bad as a whole.
        /// </summary>
        [Fact]
        public void NonMonotonicControllerFindsTheStretchesAgainstTheDirection()
        {
            var controller = new NonMonotonicRouteController();
            IPolyline route = RouteWithMs(0, 10, 5, 3, 20, 30);
            Assert.Equal("10-3", Ranges((List<SegmentHelper>)Call(controller, "GetAllBadSegments", route, "Any")));
            Assert.Equal("0-10 3-30", Ranges((List<SegmentHelper>)Call(controller, "GetAllBadSegments", route, "Decreasing")));
            Assert.Equal("4-4", Ranges((List<SegmentHelper>)Call(controller, "GetAllBadSegments", RouteWithMs(4, 4, 4), "Any")));
        }

        #endregion
    }
}
