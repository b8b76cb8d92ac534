/*
 * Parses and formats station strings such as "12+34.5", which stand for 1234.5, and splits
 * comma-separated measure lists.
 */
using System.Text.RegularExpressions;
using System;
using System.Globalization;


namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    public static class StationUtils
    {
        /// <summary>
        /// The "+" must be followed by exactly two digits; for example "12+3" and "+34" are
        /// rejected.
        /// </summary>
        private static readonly Regex _stationFormat = new Regex(@"^-?\d+\+\d{2}(\.\d+)?$");

        public static bool TryParseStation(string station, out double value)
        {
            if (!string.IsNullOrEmpty(station)
                && _stationFormat.IsMatch(station))
            {
                station = station.Replace("+", "");

                if (double.TryParse(station, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out value)
                    && !value.IsNaNOrInfinity())
                    return true;
            }

            value = double.NaN;
            return false;
        }

        public static string FormatStation(double value, double tolerance)
        {
            if (value.IsNaNOrInfinity()) return null;

            var displayDecimalDigits = 2;
            if (!tolerance.IsNaNOrInfinity())
            {
                displayDecimalDigits = tolerance.DisplayDecimalDigits();
                value = Math.Round(value, displayDecimalDigits, MidpointRounding.AwayFromZero);
            }

            // Truncating to hundreds drops the sign for values between -100 and 0. For example,
            // -50 gives 0 units, so the "-" is added by hand here. For -1234.5 the units are -12
            // and carry the sign themselves, with 34.5 left after them.
            bool isNeg = value < 0 && value > -100d;
            var units = (long)Math.Truncate(value / 100);
            var subUnits = Math.Abs(value - (units * 100L));
            var subUnitsStr = subUnits.ToFixedPointString(displayDecimalDigits);
            return string.Concat(isNeg ? "-" : "", units, '+', (subUnits < 10) ? "0" : "", subUnitsStr);
        }

        public static string[] ParseMeasureDecreaseValues(string values)
        {
            // Null or empty input gives an empty array; the other parts are not trimmed.
            if (string.IsNullOrEmpty(values)) return new string[] { };
            return values.Split(',');
        }
    }
}
