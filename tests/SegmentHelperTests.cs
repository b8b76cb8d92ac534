using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.Transportation.DataValidation.Core;
using Xunit;

namespace ESRI.Solutions.Tests
{
    public class SegmentHelperTests
    {
        private static ILine Line(double x1, double y1, double x2, double y2)
        {
            ILine line = new LineClass();
            line.PutCoords(new PointClass { X = x1, Y = y1 }, new PointClass { X = x2, Y = y2 });
            return line;
        }

        [Fact]
        public void SegmentGoesIntoAPolylineOfItsOwn()
        {
            ILine line = Line(0, 0, 3, 4);
            var helper = new SegmentHelper(line, 1, 6);

            Assert.Equal(1, helper.SegmentCollection.SegmentCount);
            Assert.Equal(5, ((IPolyline)helper.SegmentCollection).Length, 6);

            // The polyline holds a copy: moving the original segment leaves it unchanged.
            line.PutCoords(new PointClass { X = 0, Y = 0 }, new PointClass { X = 1, Y = 0 });
            Assert.Equal(5, ((IPolyline)helper.SegmentCollection).Length, 6);
        }

        [Fact]
        public void NullSegmentGivesAnEmptyPolyline()
        {
            var helper = new SegmentHelper((ISegment)null, 0, 1);
            Assert.True(((IPolyline)helper.SegmentCollection).IsEmpty);
        }

        [Fact]
        public void ComparerOrdersByFromMWithNullsFirst()
        {
            var list = new System.Collections.Generic.List<SegmentHelper> { new SegmentHelper(5, 6), null, new SegmentHelper(1, 2) };
            list.Sort(new SegmentComparer());
            Assert.Null(list[0]);
            Assert.Equal(1, list[1].FromM);
            Assert.Equal(5, list[2].FromM);
        }
    }
}
