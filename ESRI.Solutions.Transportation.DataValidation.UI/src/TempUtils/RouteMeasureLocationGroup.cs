/*
 * Pairs a list of route-measure locations with one locating error that covers the whole group.
 */
using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal class RouteMeasureLocationGroup
    {
        #region Properties

        public LocatingError LocatingError { get; set; }
        public IList<RouteMeasureLocation> Locations { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Starts with no error and an empty list, so callers can add locations right away without
        /// null checks.
        /// </summary>
        public RouteMeasureLocationGroup()
        {
            this.LocatingError = LocatingError.NoError;
            this.Locations = new List<RouteMeasureLocation>();
        }

        #endregion Constructors
    }
}
