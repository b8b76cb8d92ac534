using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using NLog;
using System;

namespace ESRI.Solutions.Transportation.DataValidation.UI
{
    static class Utils
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps the tool's gap option to the core calibration type; Continue becomes Overshoot, and
        /// any unknown value falls back to Interpolate.
        /// </summary>
        public static GapCalibrationType GetGapCalibrationType(EnumCalibrationGeometryGaps enumCalibrationGeometryGaps)
        {
            switch (enumCalibrationGeometryGaps)
            {
                case EnumCalibrationGeometryGaps.Continue:
                    return GapCalibrationType.Overshoot;
                case EnumCalibrationGeometryGaps.Stop:
                    return GapCalibrationType.Stop;
                case EnumCalibrationGeometryGaps.Interpolate:
                default:
                    return GapCalibrationType.Interpolate;
            }
        }

        /// <summary>
        /// Reverse of the mapping above; unknown values also fall back to Interpolate, so the round
        /// trip holds for the three named cases.
        /// </summary>
        public static EnumCalibrationGeometryGaps GetGapCalibrationType(GapCalibrationType gapCalibrationType)
        {
            switch (gapCalibrationType)
            {
                case GapCalibrationType.Overshoot:
                    return EnumCalibrationGeometryGaps.Continue;
                case GapCalibrationType.Stop:
                    return EnumCalibrationGeometryGaps.Stop;
                case GapCalibrationType.Interpolate:
                default:
                    return EnumCalibrationGeometryGaps.Interpolate;
            }
        }

        /// <summary>
        /// Returns index of first parameter that has not been validated, or -1 if all parameters have been validated or if all parameters are altered and none has been validated
        /// </summary>
        /// <param name="parameters">Array of geoprocessing parameters</param>
        /// <returns>Returns index of first parameter that has not been validated or -1.</returns>
        public static int GetChangedParameterIndex(IArray parameters)
        {
            try
            {
                // Returns -1 if all parameters are altered and none have been validated
                int returnParameterIndex = -1;
                // Counts are kept across all parameters to spot the first validation pass, when
                // the user has altered everything and nothing has been validated yet.
                int ctAltered = 0;
                int ctValidated = 0;
                for (int index = 0; index < parameters.Count; index++)
                {
                    IGPParameter gpParameter = parameters.get_Element(index) as IGPParameter;
                    // Only the first unvalidated index is kept; later ones do not overwrite it.
                    if (!gpParameter.HasBeenValidated && returnParameterIndex == -1)
                        returnParameterIndex = index;

                    if (gpParameter.Altered)
                        ctAltered++;

                    if (gpParameter.HasBeenValidated)
                        ctValidated++;
                }

                // Example: with 3 parameters, all altered and none validated, the result is -1
                // even though index 0 was unvalidated.
                if (ctAltered == parameters.Count && ctValidated == 0)
                    returnParameterIndex = -1;

                return returnParameterIndex;
            }
            catch (Exception e)
            {
                // Any failure, such as a null parameter element, is logged and treated as "no
                // changed parameter".
                _logger.InfoException(String.Format("GetChangedParameterIndex() failed: {0}", e.Message), e);
                return -1;
            }
        }
    }
}
