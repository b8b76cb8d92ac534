namespace ESRI.Solutions.AdvancedLRS.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Carto;
    using ESRI.ArcGIS.Geometry;

    public class OverlappedPortion : ModifiedRouteSegment
    {
        /// <summary>
        /// All the measure changes a route was altered by within the overlapped part of this portion.  (So the changes' original
        /// from/to measures will themselves be contained by this instance's old-route measures.)  If an overlapped portion arises
        /// from a single ModifiedSegment, but that segment's measure is unchanged, then this field will be a zero-length enumeration.
        /// </summary>
        public List<ModifiedSegment> MeasureTranslations = new List<ModifiedSegment>();
        public OverlappedPortion() { }
        public OverlappedPortion(string newRouteId,
            double oldFromMeasure, double oldToMeasure, double newFromMeasure, double newToMeasure,
            List<ModifiedSegment> measureTranslations)
          : base(newRouteId, oldFromMeasure, oldToMeasure, newFromMeasure, newToMeasure)
        {
            // The caller's list is stored by reference, so later merges add to that same list.
            MeasureTranslations = measureTranslations;
        }

        /// <summary>
        /// Combine portions that have contiguous old- and new-to/-from measures into one portion, removing the other(s).
        /// This assumes a sequence of portions already sorted such that adjacent ones should be normalized if possible.
        /// </summary>
        /// <param name="portions">The portions.  The enumeration will be altered if any measures are changed.</param>
        /// <param name="mTolerance">Arises from both m-units and M-resolution of the routes.</param>
        public static void Normalize(List<OverlappedPortion> portions, double mTolerance)
        {
            // Empty or single-item lists are left unchanged.
            for (int x = 0; x < portions.Count - 1; x++)
            {
                OverlappedPortion op1 = portions[x];
                OverlappedPortion op2 = portions[x + 1];
                // Portions merge only when the new route id matches and both the old and new
                // measures join within tolerance.
                if ((op1.NewRouteId == op2.NewRouteId) &&
                    GenericUtils.IsWithinTolerance(op1.OldToMeasure, op2.OldFromMeasure, mTolerance) &&
                    GenericUtils.IsWithinTolerance(op1.NewToMeasure, op2.NewFromMeasure, mTolerance))
                {   // it's contiguous, so combine the two
                    // op1 keeps its own from-measures and takes op2's to-measures. Example: old
                    // 0–10/new 100–110 plus old 10–15/new 110–115 becomes old 0–15/new 100–115.
                    op1.OldToMeasure = op2.OldToMeasure;
                    op1.NewToMeasure = op2.NewToMeasure;
                    op1.MeasureTranslations.AddRange(op2.MeasureTranslations);
                    portions.RemoveAt(x + 1);
                    // Step back so the merged op1 is compared again with its new neighbour,
                    // letting a whole run of contiguous portions fold into the first one.
                    x--;     // so we look at each portion only once and take all contiguous ones
                }
            }
        }
    }
}
