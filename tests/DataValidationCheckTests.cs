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
    }
}
