using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Time zones offered for the interpretation of temporal view dates, and their offsets as
    /// stored in the TimeZoneOffset properties.
    /// </summary>
    public static class TimeZoneHelper
    {
        /// <summary>
        /// The standard (base) offset of the time zone from UTC, in hours; daylight saving time is
        /// not applied, so the offset of a zone does not change with the date.
        /// </summary>
        public static float GetTimeZoneOffset(TimeZoneInfo timeZone)
        {
            return (float)timeZone.BaseUtcOffset.TotalHours;
        }

        /// <summary>
        /// The time zones of the system, ordered by offset and then by display name.
        /// </summary>
        public static List<TimeZoneInfo> GetSelectedTimeZones()
        {
            return TimeZoneInfo.GetSystemTimeZones()
                .OrderBy(GetTimeZoneOffset)
                .ThenBy(timeZone => timeZone.DisplayName, StringComparer.CurrentCulture)
                .ToList();
        }
    }
}
