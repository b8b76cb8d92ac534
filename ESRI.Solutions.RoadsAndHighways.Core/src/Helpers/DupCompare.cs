using System;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    /// <summary>
    /// Comparison type for marking measures duplicated
    /// </summary>
    public enum DupCompare
    {
        /// <summary>
        /// Unk and None mark an unset comparison and no comparison.
        /// </summary>
        Unk = 0,
        MeasureOnly = 1, // identical measures using tolerance
        LocationOnly = 2, // identical locations using tolerance
        ExMGtOrEqToNewAndLoc = 3, //existing Measure >= new Measure AND same location using tolerance
        ExMLtOrEqToNewMAndLoc = 4, // existing Measure <= new Measure AND same location using tolerance
        /// <summary>
        /// This needs both an equal measure and the same location.
        /// </summary>
        MeasureEqAndLocation = 5,
        None = 6,
        /// <summary>
        /// Used where an extend closes the big loop; GetDupList finds no duplicates for these, so
        /// the point is always added.
        /// </summary>
        ZerEqDbFE = 7,
        ZerEqDbFBlDbT = 8
    };
}
