/*
 * Resolves an XY tolerance: a finite explicit value is used, otherwise five times the spatial
 * reference's valid XY tolerance, else zero; the result is never negative.
 */
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal static class SpatialReferenceUtil
    {
        /// <summary>
        /// Multiplier to use when an XY tolerance is specified by the input spatial reference
        /// </summary>
        private const double XYToleranceMultiplier = 5.0;

        public static double GetXYTolerance(ISpatialReference inputSpatialReference, double? tolerance = null)
        {
            // A null, NaN or infinite tolerance falls back to the spatial reference; a null
            // reference, one without tolerance support, or an invalid tolerance leaves 0.
            if (tolerance == null || tolerance.Value.IsNaNOrInfinity())
            {
                tolerance = 0.0;
                if (inputSpatialReference is ISpatialReferenceTolerance spatialReferenceTolerance &&
                    spatialReferenceTolerance.XYToleranceValid ==
                    esriSRToleranceEnum.esriSRToleranceOK)
                {
                    // For example, an XY tolerance of 0.001 gives 0.005.
                    tolerance = XYToleranceMultiplier * spatialReferenceTolerance.XYTolerance;
                }
            }

            // For example, an explicit -2 becomes 2.
            if (tolerance < 0)
            {
                tolerance = -tolerance.Value;
            }

            return tolerance.Value;
        }
    }
}
