using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Commands;
using Xunit;

// Windows Forms under Mono crashes now and then (SIGSEGV) when test classes start forms on several
// threads at once, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ESRI.Solutions.Tests
{
    /// <summary>
    /// Parts 003 and 005 keep their resources preserialized; under Mono, reading them from two
    /// threads at once for the first time can fail to load the reader, so these tests run one at a time.
    /// </summary>
    public static class PreserializedResources
    {
        public const string Name = "Preserialized resources";
    }

    /// <summary>Part 003: the route location commands, given the stand-in host's application as the host does.</summary>
    [Collection(PreserializedResources.Name)]
    public class AdvancedLrsUiTests
    {
        private static IPolyline Polyline(double x1, double y1, double x2, double y2)
        {
            var polyline = new PolylineClass();
            object missing = System.Type.Missing;
            polyline.AddPoint(new PointClass { X = x1, Y = y1 }, ref missing, ref missing);
            polyline.AddPoint(new PointClass { X = x2, Y = y2 }, ref missing, ref missing);
            return polyline;
        }

        private static ISet SetOf(object item)
        {
            ISet set = new SetClass();
            set.Add(item);
            return set;
        }

        private static void PutExtents(IActiveView view, double width, double fullWidth)
        {
            var extent = new EnvelopeClass();
            extent.PutCoords(0, 0, width, width);
            var full = new EnvelopeClass();
            full.PutCoords(0, 0, fullWidth, fullWidth);
            view.Extent = extent;
            view.FullExtent = full;
        }

        /// <summary>
        /// Zoom To Route Location zooms in on the context item (a polyline wider than the zoom box
        /// gets its envelope widened by 20 %); in a view already zoomed in it only pans (to a point).
        /// </summary>
        [Fact]
        public void ZoomCommandZoomsToTheContextItemOrPansToIt()
        {
            var app = new Host.HostApplication();
            var document = (IMxDocument)app.Document;
            var command = new LrsLocationFinderZoomCommand();
            command.OnCreate(app);
            Assert.True(command.Enabled);

            PutExtents(document.ActiveView, 1000, 1000);
            document.ContextItem = SetOf(Polyline(0, 0, 100, 50));
            command.OnClick();
            IEnvelope extent = document.ActiveView.Extent;
            Assert.Equal(-10, extent.XMin, 6);
            Assert.Equal(110, extent.XMax, 6);
            Assert.Equal(-5, extent.YMin, 6);
            Assert.Equal(55, extent.YMax, 6);

            PutExtents(document.ActiveView, 100, 100000);
            document.ContextItem = SetOf(new PointClass { X = 500, Y = 700 });
            command.OnClick();
            extent = document.ActiveView.Extent;
            Assert.Equal(450, extent.XMin, 6);
            Assert.Equal(550, extent.XMax, 6);
            Assert.Equal(650, extent.YMin, 6);
            Assert.Equal(750, extent.YMax, 6);
        }

        /// <summary>
        /// Identify Route Locations lists one row per measure found on a route (here a route met
        /// twice), each row showing the measure.
        /// </summary>
        [Fact]
        public void IdentifyListShowsARowPerMeasure()
        {
            var ui = typeof(IdentifyMeasuresControl).Assembly;
            var resultType = ui.GetType("ESRI.Solutions.AdvancedLRS.UI.IdentifyMeasureResult");
            object result = System.Activator.CreateInstance(resultType, true);
            var measures = new NetworkMeasures { RouteId = "R1", Network = new Network { Name = "Roads" }, Measures = { 10.5, 20 } };
            resultType.GetProperty("FeatureLayer").SetValue(result, new FeatureLayerClass { Name = "Routes" });
            ((List<NetworkMeasures>)resultType.GetProperty("Measures").GetValue(result)).Add(measures);
            var results = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(resultType));
            results.Add(result);

            using (var control = new IdentifyMeasuresControl())
            {
                control.CreateControl();
                typeof(IdentifyMeasuresControl).GetMethod("populateResults", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(control, new object[] { results });

                var rows = ((ListView)control.Controls.Find("lvLocation", true).Single()).Items.Cast<ListViewItem>()
                    .Select(row => row.Text + " " + row.SubItems[1].Text + " " + row.SubItems[2].Text);
                Assert.Equal(new[] { "Roads R1 10.5", "Roads R1 20" }, rows);
            }
        }

        private class RecordingDisplay : IDisplay
        {
            public readonly List<string> Calls = new List<string>();
            public int hDC { get { return 7; } }
            public IDisplayTransformation DisplayTransformation { get { return null; } }
            public void StartDrawing(int hDC, short cacheID) { Calls.Add("start " + hDC); }
            public void FinishDrawing() { Calls.Add("finish"); }
            public void SetSymbol(ISymbol sym) { Calls.Add("symbol " + sym.ROP2); }
            public void DrawPoint(IGeometry Point) { Calls.Add("point"); }
            public void DrawMultipoint(IGeometry Multipoint) { Calls.Add("multipoint"); }
            public void DrawPolyline(IGeometry Polyline) { Calls.Add("polyline"); }
            public void DrawPolygon(IGeometry Polygon) { Calls.Add("polygon"); }
            public void DrawText(IGeometry Geometry, string Text) { Calls.Add("text"); }
        }

        /// <summary>Flash Route Location draws the geometry twice with an inverting pen, so the second draw wipes the first.</summary>
        [Fact]
        public void FlashCommandDrawsTheGeometryTwiceWithAnInvertingPen()
        {
            var display = new RecordingDisplay();
            new LrsLocationFinderFlashCommand().FlashGeometry(Polyline(0, 0, 10, 0), new RgbColorClass(), display, 0);
            Assert.Equal(new[] { "start 7", "symbol " + esriRasterOpCode.esriROPNotXOrPen, "polyline", "polyline", "finish" }, display.Calls);
        }
    }
}
