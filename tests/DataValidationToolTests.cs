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
    public class DataValidationToolTests : GdbTestBase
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

        #region Linear event checks

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        private static string Ranges(IEnumerable<SegmentHelper> segments)
        {
            return string.Join(" ", segments.Select(s => (s.EventId == null ? "" : s.EventId + ":") + s.FromM + "-" + s.ToM));
        }

        private static IGPValue Value(IArray parameters, int index) { return ((IGPParameter)parameters.get_Element(index)).Value; }

        /// <summary>
        /// A linear event check's steps past its licence check (as its tool's Execute runs them) on network
        /// Roads and event Pavement of the stored LRS: gives the stretches written to its output, each as
        /// "event:from-to" (or "from-to" where the output has no event id).
        /// </summary>
        private string RunLineEventCheck(LinearEventViewModel controller)
        {
            IArray parameters = controller.CreateParameterInfo();
            ((GPFeatureLayerClass)Value(parameters, 0)).DataObject = _ws.OpenFeatureClass("Routes");
            ((GPFeatureLayerClass)Value(parameters, 1)).DataObject = _ws.OpenFeatureClass("LRSE_Pavement");
            string output = "Check" + Guid.NewGuid().ToString("N");
            Value(parameters, 2).SetAsText("in_memory/" + output);
            var messages = new GPMessagesClass();
            IWorkspace workspace, outputWorkspace;
            Lrs lrs;
            Network network;
            DateTime? tvd;
            double? from, to, tolerance;
            EventTable eventTable;
            bool allRoutes;
            List<string> routeIds;
            HashSet<int> eventOids;
            IFeatureDataset dataset;
            string name;

            Assert.True(controller.ParseParameters(parameters, messages, out workspace, out lrs, out network, out tvd, out from, out to, out tolerance,
                out eventTable, out allRoutes, out routeIds, out eventOids, out outputWorkspace, out dataset, out name));
            Assert.True(controller.RunCheck(messages, null, workspace, lrs, network, tvd, from, to, tolerance, eventTable, allRoutes, routeIds, eventOids,
                outputWorkspace, dataset, name));

            var found = ((IFeatureWorkspace)outputWorkspace).OpenFeatureClass(output);
            var cursor = found.Search(null, false);
            var stretches = new List<string>();
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
                stretches.Add((found.FindField("EventId") < 0 ? "" : feature.get_Value(found.FindField("EventId")) + ":")
                    + feature.get_Value(found.FindField("FromMeasure")) + "-" + feature.get_Value(found.FindField("ToMeasure")));
            return string.Join(" ", stretches);
        }

        /// <summary>
        /// Detect Overlapping Line Events: a pair overlapping at one end, an event inside another (reversed
        /// measures ordered) and adjoining overlaps are merged into one stretch.
        /// </summary>
        [Fact]
        public void OverlapCheckFindsAndMergesOverlaps()
        {
            StoredLrs();
            Pavement("a", 0, 10);
            Pavement("b", 15, 5);
            Pavement("c", 9, 12);
            Pavement("d", 20, 30);

            Assert.Equal("5-12", RunLineEventCheck(new LinearEventOverlapController()));
        }

        /// <summary>
        /// Detect Gaps in Line Events: the events cut the route's range (0-100) at its start, in its middle
        /// and past its end; an event without a to measure covers nothing.
        /// </summary>
        [Fact]
        public void GapCheckCutsTheEventsOutOfTheRoute()
        {
            StoredLrs();
            Pavement("a", 10, 20);
            Pavement("b", 30, 15);
            Pavement("c", 90, 110);
            Row(_ws.OpenTable("Pavement"), "EventId", "d", "RouteId", "R1", "FromDate", Y2000, "FromM", 40.0);

            Assert.Equal("0-10 30-90", RunLineEventCheck(new LinearEventGapController()));
        }

        /// <summary>
        /// Detect Measures Out of Range on a route in two parts (measures 0-40 and 60-100) calibrated at
        /// 0, 40, 60 and 100: an event is out of range when an end lies inside the measure gap or it spans
        /// the gap; the gap's edges are in range.
        /// </summary>
        [Fact]
        public void OutOfRangeCheckFlagsEventsInTheRoutesMeasureGap()
        {
            var route = Core007Tests.Polyline(new double[] { 0, 0, 40, 0 }, new double[] { 50, 0, 90, 0 });
            ((IMAware)route).MAware = true;
            var measures = new[] { 0.0, 40, 60, 100 };
            var points = (IPointCollection)route;
            for (int i = 0; i < measures.Length; i++)
                points.UpdatePoint(i, new PointClass { X = points.get_Point(i).X, Y = 0, M = measures[i] });
            StoredLrs(route);
            for (int i = 0; i < measures.Length; i++)
                Insert(_ws.OpenFeatureClass("CalibrationPoint"), points.get_Point(i), "NetworkId", 1, "RouteId", "R1", "Measure", measures[i], "FromDate", Y2000);
            Pavement("a", 0, 40);
            Pavement("b", 50, 70);
            Pavement("c", 80, 30);
            Pavement("d", 60, 80);

            Assert.Equal("b:50-70 c:30-80", RunLineEventCheck(new EventOutOfRangeController()));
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
