/*
 * Checks that sorting with SegmentComparer puts a null entry first, then orders the remaining
 * segments by ascending FromM.
 */
using ESRI.Solutions.Transportation.DataValidation.Core;
using Xunit;

namespace ESRI.Solutions.Tests
{
    public class SegmentHelperTests
    {
        [Fact]
        public void ComparerOrdersByFromMWithNullsFirst()
        {
            // The null sits mid-list and the segments start in descending order, so a correct sort
            // must move all three entries.
            var list = new System.Collections.Generic.List<SegmentHelper> { new SegmentHelper(5, 6), null, new SegmentHelper(1, 2) };
            list.Sort(new SegmentComparer());
            Assert.Null(list[0]);
            Assert.Equal(1, list[1].FromM);
            Assert.Equal(5, list[2].FromM);
        }
    }
}
