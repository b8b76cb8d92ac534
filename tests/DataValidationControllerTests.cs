using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using Xunit;
using UiResources = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources;

namespace ESRI.Solutions.Tests
{
    /// <summary>
    /// Part 002: the controllers behind the measure conversion, LRM translation and calibration
    /// point tools (and the route shape tool's guard), called directly as the tools would after
    /// their licence check.
    /// </summary>
    public class DataValidationControllerTests : GdbTestBase
    {
        private static IFeatureLayer Layer(IFeatureClass fc)
        {
            // A layer as the host gives it: no definition query, an empty selection.
            return new FeatureLayerClass
            {
                FeatureClass = fc, Name = fc.AliasName, DefinitionExpression = "",
                SelectionSet = ((ITable)fc).Select(null, esriSelectionType.esriSelectionTypeIDSet, esriSelectionOption.esriSelectionOptionEmpty, null),
            };
        }

        private static List<double[]> Ms(IFeatureClass fc)
        {
            var result = new List<double[]>();
            var cursor = fc.Search(null, false);
            IFeature f;
            while ((f = cursor.NextFeature()) != null)
            {
                var pc = (IPointCollection)f.Shape;
                result.Add(Enumerable.Range(0, pc.PointCount).Select(i => pc.get_Point(i).M).ToArray());
            }
            return result;
        }

        #region M value converter

        /// <summary>Every route's vertex Ms are converted from the source to the target unit and rounded to the precision.</summary>
        [Fact]
        public void MValueConverterConvertsTheMsOfEveryRoute()
        {
            var routes = Routes("R1", Measured(0, 0, 1), null, null, "R2", Measured(2, 0, 1), null, null);
            var messages = new GPMessagesClass();

            Assert.True(new MValueConverterController().ProcessShapes(messages, null, Layer(routes), esriUnits.esriMiles, esriUnits.esriKilometers, 3));

            Assert.Equal(new[] { new[] { 0.0, 1.609 }, new[] { 3.219, 4.828 } }, Ms(routes));
            Assert.Equal(0, messages.Count);
        }

        private static IGPValue Value(IArray parameters, int index) { return ((IGPParameter)parameters.get_Element(index)).Value; }

        /// <summary>
        /// The tool's steps past its licence check: a map layer with only R2 selected reaches the
        /// tool as a layer (not as its feature class), so only R2's Ms are converted.
        /// </summary>
        [Fact]
        public void MValueConverterToolConvertsOnlyTheSelectedRoutesOfAMapLayer()
        {
            var routes = Routes("R1", Measured(0, 0, 1), null, null, "R2", Measured(2, 0, 1), null, null);
            var layer = new FeatureLayerClass { FeatureClass = routes, Name = "Routes" };
            layer.SelectionSet = ((ITable)routes).Select(new QueryFilterClass { WhereClause = "RouteId = 'R2'" }, esriSelectionType.esriSelectionTypeIDSet, esriSelectionOption.esriSelectionOptionNormal, null);
            var controller = new MValueConverterController();
            IArray parameters = controller.CreateParameterInfo();
            ((GPFeatureLayerClass)Value(parameters, 0)).DataObject = layer;
            Value(parameters, 1).SetAsText("Miles");
            Value(parameters, 2).SetAsText("Kilometers");
            Value(parameters, 3).SetAsText("3");
            var messages = new GPMessagesClass();
            IFeatureLayer parsed;
            esriUnits from, to;
            short precision;

            Assert.True(controller.ParseParameters(parameters, messages, out parsed, out from, out to, out precision));
            Assert.True(controller.ProcessShapes(messages, null, parsed, from, to, precision));

            Assert.Equal(new[] { new[] { 0.0, 1.0 }, new[] { 3.219, 4.828 } }, Ms(routes));
        }

        /// <summary>A route that is not M-aware stops the run with an error and the edits already made are discarded.</summary>
        [Fact]
        public void MValueConverterDiscardsAllEditsWhenARouteIsNotMAware()
        {
            var routes = Routes("R1", Measured(1, 0, 1), null, null, "R2", AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 5, 0 }), null, null);
            var messages = new GPMessagesClass();

            Assert.False(new MValueConverterController().ProcessShapes(messages, null, Layer(routes), esriUnits.esriMiles, esriUnits.esriKilometers, 3));

            Assert.Equal(new[] { 1.0, 2.0 }, Ms(routes)[0]);
            Assert.True(messages.GetMessage(0).IsError());
        }

        private static IPolyline RouteWithMs(params double[] ms)
        {
            var route = new PolylineClass();
            ((IMAware)route).MAware = true;
            object missing = Type.Missing;
            for (int i = 0; i < ms.Length; i++)
                ((IPointCollection)route).AddPoint(new PointClass { X = 10 * i, Y = 0, M = ms[i] }, ref missing, ref missing);
            return route;
        }

        /// <summary>
        /// The Detect Non-Monotonic Routes tool's steps past its licence check on a feature class (no map
        /// layer, so a layer of its own with no selection), with the direction given: gives the stretches
        /// written, as "route from-to".
        /// </summary>
        private List<string> NonMonotonicStretches(IFeatureClass routes, string direction)
        {
            var controller = new NonMonotonicRouteController();
            IArray parameters = controller.CreateParameterInfo();
            ((GPFeatureLayerClass)Value(parameters, 0)).DataObject = routes;
            string output = "Bad" + Guid.NewGuid().ToString("N");
            Value(parameters, 1).SetAsText("in_memory/" + output);
            var texts = new[] { direction, "FromDate", "ToDate", "RouteId" };
            for (int i = 0; i < texts.Length; i++) Value(parameters, i + 2).SetAsText(texts[i]);
            var messages = new GPMessagesClass();
            IFeatureLayer layer;
            string type, from, to, routeId, name;
            IWorkspace workspace;
            IFeatureDataset dataset;

            Assert.True(controller.ParseParameters(parameters, messages, out layer, out type, out from, out to, out routeId, out workspace, out dataset, out name));
            Assert.True(controller.RunCheck(messages, null, layer, type, from, to, routeId, workspace, dataset, name));

            var bad = ((IFeatureWorkspace)workspace).OpenTable(output);
            var cursor = bad.Search(null, false);
            var stretches = new List<string>();
            for (IRow row = cursor.NextRow(); row != null; row = cursor.NextRow())
                stretches.Add(string.Format("{0} {1}-{2}", row.get_Value(bad.FindField("RouteID")), row.get_Value(bad.FindField("FromMeasure")), row.get_Value(bad.FindField("ToMeasure"))));
            return stretches;
        }

        /// <summary>
        /// Non-monotonic routes: with no direction required (Any), the first change of M sets it and the
        /// adjoining segments against it form one stretch (R2's 10-3, R1 is fine); a required direction
        /// (Decreasing) flags the others; a route whose Ms never change (R3) is bad as a whole.
        /// </summary>
        [Fact]
        public void NonMonotonicRouteDetectorWritesTheStretchesAgainstTheDirection()
        {
            var routes = Routes("R1", Measured(0, 0, 1), null, null, "R2", RouteWithMs(0, 10, 5, 3, 20, 30), null, null,
                "R3", RouteWithMs(4, 4, 4), null, null);

            Assert.Equal(new[] { "R2 10-3", "R3 4-4" }, NonMonotonicStretches(routes, "Any"));
            Assert.Contains("R2 0-10", NonMonotonicStretches(routes, "Decreasing"));
            Assert.Contains("R2 3-30", NonMonotonicStretches(routes, "Decreasing"));
        }

        #endregion

        #region LRM translator

        /// <summary>
        /// The Translate Event Layer tool's steps past its licence check: the event layer (a line event
        /// on route OLD from x0 to x1, its own measures 0.2-0.5) is copied to the output (CopyFeatures),
        /// the source fields are added (AddField), and the copy is translated onto the network (route N1
        /// along y=0 from x=0 to 100, measures 1000-1100). Gives the copy as "route from-to source route
        /// from-to error". A second route (N2, measures 2000-2100) lies on N1 when its id is given.
        /// </summary>
        private string TranslateThroughTheTool(GPMessagesClass messages, double x0, double x1, string multiMatch = "ANY", string eventRouteId = "OLD", string secondRouteId = null)
        {
            var network = CreateFeatureClass("Network", esriGeometryType.esriGeometryPolyline, Text("RouteId"));
            Insert(network, Measured(1000, 0, 100), "RouteId", "N1");
            if (secondRouteId != null) Insert(network, Measured(2000, 0, 100), "RouteId", secondRouteId);
            var events = CreateFeatureClass("Events", esriGeometryType.esriGeometryPolyline, Text("RouteId"),
                GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble), GenericUtils.CreateField("ToM", esriFieldType.esriFieldTypeDouble));
            Insert(events, AdvancedLrsCoreTests.Polyline(new double[] { x0, 0, x1, 0 }), "RouteId", eventRouteId, "FromM", 0.2, "ToM", 0.5);
            var controller = new LrmTranslatorController();
            IArray parameters = controller.CreateParameterInfo();
            ((GPFeatureLayerClass)Value(parameters, 0)).DataObject = events;
            Value(parameters, 1).SetAsText("RouteId LINE FromM ToM");
            ((GPFeatureLayerClass)Value(parameters, 2)).DataObject = network;
            Value(parameters, 3).SetAsText("RouteId");
            Value(parameters, 4).SetAsText(multiMatch);
            string output = "Translated" + Guid.NewGuid().ToString("N");
            Value(parameters, 5).SetAsText("in_memory/" + output);
            IFeatureLayer source, target;
            IWorkspace workspace;
            IFeatureDataset dataset;
            string path, workspacePath, name, routeId, routeId2, from, to, mode;
            int eventLength, networkLength;

            Assert.True(controller.ParseParameters(parameters, messages, out source, out target, out path, out workspace, out dataset, out workspacePath,
                out name, out routeId, out routeId2, out from, out to, out mode, out eventLength, out networkLength));
            Assert.True(controller.TranslateEventsToAnotherLRM(messages, null, source, target, path, workspace, dataset, workspacePath,
                name, routeId, routeId2, from, to, mode, eventLength, networkLength));

            IFeature translated = ((IFeatureWorkspace)workspace).OpenFeatureClass(output).GetFeature(1);
            Func<string, object> field = n => translated.get_Value(translated.Fields.FindField(n));
            return string.Format("{0} {1}-{2} {3} {4}-{5} {6}", field("RouteId"), field("FromM"), field("ToM"), field("src_RouteId"), field("src_FromM"), field("src_ToM"), field("Loc_Error"));
        }

        /// <summary>A line event lying on a route of the target network takes that route's id and its measures there, keeping its own in src_ fields.</summary>
        [Fact]
        public void LrmTranslatorToolWritesTheTranslatedEventsToTheOutput()
        {
            Assert.Equal("N1 1020-1050 OLD 0.2-0.5 " + UiResources.Locating_NoError, TranslateThroughTheTool(new GPMessagesClass(), 20, 50));
        }

        /// <summary>
        /// An event running past the route's end keeps the part on the route and is flagged, with a
        /// warning, as a partial match cut at its to measure.
        /// </summary>
        [Fact]
        public void LrmTranslatorFlagsAnEventRunningOffTheRouteAsAPartialMatch()
        {
            var messages = new GPMessagesClass();
            Assert.Equal("N1 1080-1100 OLD 0.2-0.5 " + UiResources.Locating_PartialMatchToMeasure, TranslateThroughTheTool(messages, 80, 130));
            var warnings = Enumerable.Range(0, messages.Count).Select(i => messages.GetMessage(i)).Where(m => m.IsWarning()).ToList();
            Assert.Contains(UiResources.Locating_PartialMatchToMeasure, warnings.Single().Description);
        }

        /// <summary>
        /// Route id multi-match: an event without a route id over two routes matches neither by id and
        /// is written as no match; the translation goes on.
        /// </summary>
        [Fact]
        public void LrmTranslatorWritesAnEventWithoutRouteIdOnTwoRoutesAsNoMatch()
        {
            Assert.Equal(" -  0.2-0.5 " + UiResources.Locating_NoMatch, TranslateThroughTheTool(new GPMessagesClass(), 20, 50, "ROUTE_ID", null, "N2"));
        }

        #endregion

        #region Calibration point updater

        private void UpdateCalibrationPoints(Network network, IFeatureClass routes, GPMessagesClass messages,
            EnumCalibrationPointMeasureCalculationMethod method = EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D,
            EnumCalibrationGeometryGaps gaps = EnumCalibrationGeometryGaps.Ignore, double increment = 0, string fromMeasureField = null, string toMeasureField = null)
        {
            var lrs = new Lrs { FeatureWorkspace = _ws, CalibrationPointFCName = "CalibrationPoint" };
            // The controller class is internal to its part: created and called by reflection.
            var controller = Activator.CreateInstance(typeof(MValueConverterController).Assembly.GetType(typeof(MValueConverterController).Namespace + ".CalibrationPointUpdaterController"), true);
            controller.GetType().GetMethod("UpdateCalibrationPoints").Invoke(controller, new object[] { routes, "RouteId", "FromDate", "ToDate", new List<string> { "R1" }, null, null,
                lrs, network, method, EnumCalibrationPointUpdateMethod.UPDATE_ALL_EXISTING_CALIBRATION_POINTS,
                1.0, 0.001, fromMeasureField, toMeasureField, esriUnits.esriUnknownUnits, EnumCalibrationDirection.DIGITIZED_DIRECTION, gaps, increment, null, messages });
        }

        private static Network MetersNetwork() { return new Network { NetworkId = 1, UnitsOfMeasure = (int)esriUnits.esriMeters, MeasuresDisplayPrecision = 3 }; }

        /// <summary>After a 10-unit gap the next part starts at the gap's end (Summation), past the increment (Increment) or where the last part ended (Ignore).</summary>
        [Fact]
        public void CalibrationPointUpdaterAppliesTheToolsGapOption()
        {
            foreach (var gap in new[] { Tuple.Create(EnumCalibrationGeometryGaps.Summation, 50.0), Tuple.Create(EnumCalibrationGeometryGaps.Increment, 45.0), Tuple.Create(EnumCalibrationGeometryGaps.Ignore, 40.0) })
            {
                _ws = new InMemoryWorkspace("test" + Guid.NewGuid().ToString("N"));
                var cps = CalibrationPoints();
                UpdateCalibrationPoints(MetersNetwork(), Routes("R1", AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 40, 0 }, new double[] { 50, 0, 80, 0 }), null, null),
                    new GPMessagesClass(), gaps: gap.Item1, increment: 5);

                Assert.Equal(new[] { 0.0, 40, gap.Item2, gap.Item2 + 30 }, ReadPoints(cps).Select(c => c.Item2));
            }
        }

        /// <summary>Attribute-field calibration spreads the route's from/to measure fields over it; new points start on the route's from date.</summary>
        [Fact]
        public void CalibrationPointUpdaterTakesTheMeasuresOfTheAttributeFields()
        {
            var cps = CalibrationPoints();
            var routes = CreateFeatureClass("Routes", esriGeometryType.esriGeometryPolyline, Text("RouteId"), Date("FromDate"), Date("ToDate"),
                GenericUtils.CreateField("FromM", esriFieldType.esriFieldTypeDouble), GenericUtils.CreateField("ToM", esriFieldType.esriFieldTypeDouble));
            Insert(routes, AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 100, 0 }), "RouteId", "R1", "FromDate", Y2000, "FromM", 1000.0, "ToM", 2000.0);

            UpdateCalibrationPoints(MetersNetwork(), routes, new GPMessagesClass(), EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_2D, fromMeasureField: "FromM", toMeasureField: "ToM");

            Assert.Equal(new[] { 1000.0, 2000.0 }, ReadPoints(cps).Select(c => c.Item2));
            Assert.All(ReadPoints(cps), c => Assert.Equal(Y2000, c.Item3));
        }

        /// <summary>A calibration that fails (an unreadable measure field) is reported as an error, its edits undone and no index added.</summary>
        [Fact]
        public void CalibrationPointUpdaterReportsAFailure()
        {
            var cps = CalibrationPoints();
            var routes = CreateFeatureClass("Routes", esriGeometryType.esriGeometryPolyline, Text("RouteId"), Date("FromDate"), Date("ToDate"), Text("FromM"), Text("ToM"));
            Insert(routes, AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 100, 0 }), "RouteId", "R1", "FromM", "start", "ToM", "end");
            var messages = new GPMessagesClass();

            UpdateCalibrationPoints(MetersNetwork(), routes, messages, EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_2D, fromMeasureField: "FromM", toMeasureField: "ToM");

            Assert.True(messages.GetMessage(0).IsError());
            Assert.Equal(0, cps.FeatureCount(null));
            Assert.Empty(IndexNames(cps));
        }

        /// <summary>
        /// The route's calibration points are brought to its length: the point found at its start
        /// gets the new measure, the missing one at its end is added; the point fields get indexes.
        /// </summary>
        [Fact]
        public void CalibrationPointUpdaterRecalibratesTheRouteByItsLength()
        {
            var cps = CalibrationPoints();
            Insert(cps, new PointClass { X = 0.5, Y = 0 }, "NetworkId", 1, "RouteId", "R1", "Measure", 7.0);
            var routes = Routes("R1", AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 30, 0, 30, 40 }), null, null);
            var messages = new GPMessagesClass();

            UpdateCalibrationPoints(new Network { NetworkId = 1, UnitsOfMeasure = (int)esriUnits.esriMeters, MeasuresDisplayPrecision = 3 }, routes, messages);

            Assert.Equal(new[] { 0.0, 70.0 }, ReadPoints(cps).Select(c => c.Item2));
            Assert.Equal(new[] { "ix_RouteId", "ix_NetworkId", "ix_FromDate", "ix_ToDate" }, IndexNames(cps));
            Assert.Equal(0, messages.Count);
        }

        private static IEnumerable<string> IndexNames(IFeatureClass fc)
        {
            var indexes = ((ITable)fc).Indexes;
            return Enumerable.Range(0, indexes.IndexCount).Select(i => indexes.get_Index(i).Name).Where(n => n.StartsWith("ix_")).ToList();
        }

        /// <summary>A derived network is refused with a warning and its calibration points are left as they are.</summary>
        [Fact]
        public void CalibrationPointUpdaterRefusesADerivedNetwork()
        {
            var cps = CalibrationPoints();
            Insert(cps, new PointClass { X = 0, Y = 0 }, "NetworkId", 1, "RouteId", "R1", "Measure", 7.0);
            var messages = new GPMessagesClass();

            UpdateCalibrationPoints(new Network { NetworkId = 1, IsDerived = true }, Routes("R1", AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 30, 0 }), null, null), messages);

            Assert.Equal(new[] { 7.0 }, ReadPoints(cps).Select(c => c.Item2));
            Assert.Equal(UiResources.InvalidNetwork, messages.GetMessage(0).Description);
            Assert.True(messages.GetMessage(0).IsWarning());
        }

        #endregion

        #region Route events overlay

        /// <summary>A retired overlay event is not overlaid: the input event takes the id of the overlay event in force only.</summary>
        [Fact]
        public void RouteEventsOverlayLeavesRetiredOverlayEventsOut()
        {
            IField Measure(string name) => GenericUtils.CreateField(name, esriFieldType.esriFieldTypeDouble);
            EventTable Table(string name) => new EventTable { Name = name, RouteIdFieldName = "RouteId", EventIdFieldName = "EventId",
                FromMeasureFieldName = "FromM", ToMeasureFieldName = "ToM", FromDateFieldName = "FromDate", ToDateFieldName = "ToDate" };
            var input = CreateFeatureClass("Pavement", esriGeometryType.esriGeometryPolyline, Text("RouteId"), Measure("FromM"), Measure("ToM"));
            Insert(input, Measured(0, 0, 10), "RouteId", "R1", "FromM", 0.0, "ToM", 10.0);
            var speed = CreateFeatureClass("Speed", esriGeometryType.esriGeometryPolyline, Text("EventId"), Text("RouteId"), Measure("FromM"), Measure("ToM"), Date("FromDate"), Date("ToDate"));
            Insert(speed, Measured(0, 0, 10), "EventId", "OLD", "RouteId", "R1", "FromM", 0.0, "ToM", 10.0, "FromDate", Y2000, "ToDate", Y2010);
            Insert(speed, Measured(0, 0, 10), "EventId", "NOW", "RouteId", "R1", "FromM", 0.0, "ToM", 10.0, "FromDate", Y2010, "ToDate", null);
            var events = new List<EventFeatureClassLrsProperties>
            {
                new EventFeatureClassLrsProperties { FeatureClass = input, EventTable = Table("Pavement") },
                new EventFeatureClassLrsProperties { FeatureClass = speed, EventTable = Table("Speed") },
            };
            var messages = new GPMessagesClass();
            var controller = Activator.CreateInstance(typeof(EventFeatureClassLrsProperties).Assembly.GetType(
                "ESRI.Solutions.Transportation.DataValidation.UI.Controllers.RouteEventsOverlayerController"), (IGPMessages)messages);

            Assert.True((bool)controller.GetType().GetMethod("OverlayRouteEvents").Invoke(controller, new object[] { null, null, messages, null, input,
                new Lrs { FeatureWorkspace = _ws }, null, null, new List<string> { "Speed" }, events, _ws, null, "Overlay", null, true }));

            var output = _ws.OpenFeatureClass("Overlay");
            var cursor = output.Search(null, false);
            var ids = new List<object>();
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
                ids.Add(feature.get_Value(output.FindField("Speed_ID")));
            Assert.Equal(new object[] { "NOW" }, ids);
        }

        #endregion
    }
}
