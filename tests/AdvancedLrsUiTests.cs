using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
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
    }
}
