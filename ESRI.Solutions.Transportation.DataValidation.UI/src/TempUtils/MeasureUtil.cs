/*
 * Helpers for reading measures. One pulls an M value for a point, and the other maps a pair of
 * subcurve detail codes to a LocatingError plus a flag telling the caller whether to discard the
 * shape.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Model;
using IPolyline = ESRI.ArcGIS.Geometry.IPolyline;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal static class MeasureUtil
    {
        #region Public Methods

        /// <summary>
        /// Returns the point's own M when it is finite, otherwise the M of the nearest point on the
        /// line when that is finite. It returns null for an empty point or when neither gives a
        /// usable value.
        /// </summary>
        public static double? GetMeasure(IPoint atPoint, IPolyline onLine)
        {
            if (!atPoint.IsNullOrEmpty())
            {
                if (!atPoint.M.IsNaNOrInfinity())
                {
                    return atPoint.M;
                }
                else
                {
                    IPoint queryClosestPoint = onLine.QueryClosestPoint(atPoint);
                    if (!queryClosestPoint.IsNullOrEmpty() && !queryClosestPoint.M.IsNaNOrInfinity())
                    {
                        return queryClosestPoint.M;
                    }
                }
            }
            return null;
        }

        public static void AnalyzeMRelation(int fromDetails, int toDetails, out LocatingError locError, out bool ignoreShape)
        {
            locError = LocatingError.NoLocatingError;
            ignoreShape = false;

            // Checks run in order and the first match returns, so a 16 on either end wins over
            // every later case.
            if (fromDetails == 16 || toDetails == 16)
            {
                ignoreShape = true;
                locError = LocatingError.OidWithNullOrEmptyGeometry;
                return;
            }

            if (fromDetails == 48 || toDetails == 48 || fromDetails == 32 || toDetails == 32)
            {
                ignoreShape = true;
                locError = LocatingError.PolylineIsNotMSimple;
                return;
            }

            // This means that the point itself has a non measure value
            if ((fromDetails == 2 && toDetails == 2)
                ||
                (fromDetails == 3 && toDetails == 3)
            )
            {
                ignoreShape = true;
                locError = LocatingError.OidWithNanMeasure;
                return;
            }

            // The remaining cases keep the shape, and only 1 counts as in range for each end. For
            // example, from 1 and to 4 give OidToMeasureOutsideRoute, while a mixed 2 and 3 misses
            // the case above and gives OidMeasuresOutsideRouteFrom.
            if (fromDetails != 1 &&
                toDetails != 1)
            {
                locError = LocatingError.OidMeasuresOutsideRouteFrom;
            }
            else if (fromDetails != 1)
            {
                locError = LocatingError.OidFromMeasureOutsideRoute;
            }
            else if (toDetails != 1)
            {
                locError = LocatingError.OidToMeasureOutsideRoute;
            }
        }
        #endregion
    }
}
