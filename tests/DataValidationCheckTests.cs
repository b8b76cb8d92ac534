using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 002: the event checks' steps past their licence check, on the LRS stored in the workspace.</summary>
    public class DataValidationCheckTests : GdbTestBase
    {
        private static IGPValue Value(IArray parameters, int index) { return ((IGPParameter)parameters.get_Element(index)).Value; }

        /// <summary>
        /// What Execute does once licensed: the network and event feature classes are given as the tool's
        /// parameters, which parse into the LRS, network and event; the check writes its output, read
        /// back as "event:from-to" stretches (or "from-to" where the output has no event id).
        /// </summary>
        private string RunCheck(LinearEventViewModel check)
        {
            IArray parameters = check.CreateParameterInfo();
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

            Assert.True(check.ParseParameters(parameters, messages, out workspace, out lrs, out network, out tvd, out from, out to, out tolerance,
                out eventTable, out allRoutes, out routeIds, out eventOids, out outputWorkspace, out dataset, out name), Messages(messages));
            Assert.True(check.RunCheck(messages, null, workspace, lrs, network, tvd, from, to, tolerance, eventTable, allRoutes, routeIds, eventOids,
                outputWorkspace, dataset, name), Messages(messages));

            var found = ((IFeatureWorkspace)outputWorkspace).OpenFeatureClass(name);
            var cursor = found.Search(null, false);
            var stretches = new List<string>();
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
                stretches.Add((found.FindField("EventId") < 0 ? "" : feature.get_Value(found.FindField("EventId")) + ":")
                    + feature.get_Value(found.FindField("FromMeasure")) + "-" + feature.get_Value(found.FindField("ToMeasure")));
            return string.Join(" ", stretches);
        }

        private static string Messages(IGPMessages messages)
        {
            return string.Join("; ", Enumerable.Range(0, messages.Count).Select(i => messages.GetMessage(i).Description));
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

            Assert.Equal("5-12", RunCheck(new LinearEventOverlapController()));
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

            Assert.Equal("0-10 30-90", RunCheck(new LinearEventGapController()));
        }

        /// <summary>
        /// Detect Measures Out of Range on a route in two parts (measures 0-40 and 60-100) calibrated at
        /// 0, 40, 60 and 100: an event is out of range when an end lies inside the measure gap or it spans
        /// the gap; the gap's edges are in range.
        /// </summary>
        [Fact]
        public void OutOfRangeCheckFlagsEventsInTheRoutesMeasureGap()
        {
            var route = AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 40, 0 }, new double[] { 50, 0, 90, 0 });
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

            Assert.Equal("b:50-70 c:30-80", RunCheck(new EventOutOfRangeController()));
        }

        /// <summary>
        /// Generate Routes past its licence check, on the network's feature class (it makes a layer of
        /// its own): route R1 is built again from its centerline (through the centerline sequence) and
        /// measured by its calibration points.
        /// </summary>
        [Fact]
        public void GenerateRoutesRebuildsTheRouteFromItsCenterlineAndCalibrationPoints()
        {
            StoredLrs();
            var centerlineId = Guid.NewGuid().ToString("B").ToUpper();
            Insert(_ws.OpenFeatureClass("Centerline"), AdvancedLrsCoreTests.Polyline(new double[] { 0, 0, 50, 0 }), "CenterlineId", centerlineId);
            Row(_ws.OpenTable("CenterlineSequence"), "CenterlineId", centerlineId, "NetworkId", 1, "RouteId", "R1", "FromDate", Y2000);
            var points = _ws.OpenFeatureClass("CalibrationPoint");
            Insert(points, new ESRI.ArcGIS.Geometry.PointClass { X = 0, Y = 0 }, "NetworkId", 1, "RouteId", "R1", "Measure", 10.0, "FromDate", Y2000);
            Insert(points, new ESRI.ArcGIS.Geometry.PointClass { X = 50, Y = 0 }, "NetworkId", 1, "RouteId", "R1", "Measure", 30.0, "FromDate", Y2000);
            var controller = new RouteShapeGeneratorController();
            IArray parameters = controller.CreateParameterInfo();
            ((GPFeatureLayerClass)Value(parameters, 0)).DataObject = _ws.OpenFeatureClass("Routes");
            var messages = new GPMessagesClass();
            ESRI.ArcGIS.Carto.IFeatureLayer layer;
            string query;
            Lrs lrs;
            Network network;

            Assert.True(controller.ParseParameters(parameters, messages, out layer, out query, out lrs, out network), Messages(messages));
            Assert.True(controller.RegenerateRouteShapes(messages, null, layer, query, lrs, network), Messages(messages));

            var routes = _ws.OpenFeatureClass("Routes");
            Assert.Equal(1, routes.FeatureCount(null));
            var route = (ESRI.ArcGIS.Geometry.IPolyline)routes.Search(null, false).NextFeature().Shape;
            Assert.Equal(new[] { 0, 10, 50, 30.0 }, new[] { route.FromPoint.X, route.FromPoint.M, route.ToPoint.X, route.ToPoint.M });
        }
    }
}
