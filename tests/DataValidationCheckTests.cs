using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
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
        /// back as "route from-to" rows.
        /// </summary>
        private List<string> RunCheck(LinearEventViewModel check)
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

            var result = new List<string>();
            var fc = ((IFeatureWorkspace)outputWorkspace).OpenFeatureClass(name);
            var cursor = fc.Search(null, false);
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
                result.Add(string.Format("{0} {1}-{2}", feature.get_Value(fc.FindField("RouteID")), feature.get_Value(fc.FindField("FromMeasure")), feature.get_Value(fc.FindField("ToMeasure"))));
            result.Sort(StringComparer.Ordinal);
            return result;
        }

        private static string Messages(IGPMessages messages)
        {
            return string.Join("; ", Enumerable.Range(0, messages.Count).Select(i => messages.GetMessage(i).Description));
        }

        [Fact]
        public void DetectGapsWritesTheStretchOfTheRouteWithoutEvents()
        {
            StoredLrs();
            Pavement("a", 0, 30);
            Pavement("b", 60, 100);
            Assert.Equal(new[] { "R1 30-60" }, RunCheck(new LinearEventGapController()));
        }

        [Fact]
        public void DetectOverlapsWritesTheStretchCoveredTwice()
        {
            StoredLrs();
            Pavement("a", 0, 60);
            Pavement("b", 40, 100);
            Assert.Equal(new[] { "R1 40-60" }, RunCheck(new LinearEventOverlapController()));
        }

        [Fact]
        public void DetectMeasuresOutOfRangeWritesTheEventPastTheRoutesEnd()
        {
            StoredLrs();
            Pavement("a", 0, 60);
            Pavement("b", 80, 120);
            Assert.Equal(new[] { "R1 80-120" }, RunCheck(new EventOutOfRangeController()));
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
            Insert(_ws.OpenFeatureClass("Centerline"), Core007Tests.Polyline(new double[] { 0, 0, 50, 0 }), "CenterlineId", centerlineId);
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
