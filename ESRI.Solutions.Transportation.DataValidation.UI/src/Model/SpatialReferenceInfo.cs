/*
 * Copies XY and M resolution and tolerance from a spatial reference into nullable fields, leaving
 * a value null when it could not be read.
 */
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Model
{
    /// <summary>
    /// Spatial refercence XY and M resolution and tolerance values.
    /// </summary>
    internal class SpatialReferenceInfo
    {
        public double? XYResolution;
        public double? XYTolerance;
        public double? MResolution;
        public double? MTolerance;

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="sr">spatial reference</param>
        public SpatialReferenceInfo(ISpatialReference sr)
        {
            // A null reference leaves all four values null, as does a reference lacking the
            // resolution or tolerance interface for its values.
            if (sr != null)
            {
                ISpatialReferenceResolution res = sr as ISpatialReferenceResolution;
                ISpatialReferenceTolerance tol = sr as ISpatialReferenceTolerance;

                if (res != null)
                {
                    XYResolution = res.get_XYResolution(false);
                    MResolution = res.MResolution;
                }

                if (tol != null)
                {
                    // A tolerance flagged as NaN is left null rather than stored; XY and M are
                    // checked separately, so one can be set without the other.
                    if (tol.MToleranceValid != esriSRToleranceEnum.esriSRToleranceIsNaN)
                    {
                        MTolerance = tol.MTolerance;
                    }

                    if (tol.XYToleranceValid != esriSRToleranceEnum.esriSRToleranceIsNaN)
                    {
                        XYTolerance = tol.XYTolerance;
                    }
                }
            }
        }
    }
}
