using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Location;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// route measure point location that also carries X and Y coordinates
    /// </summary>
    [Guid("418C3027-8E1B-4C26-B048-8BE7307C9C35")]
    [ComVisible(true)]
    public class GPSRouteMeasurePointLocation : RouteMeasurePointLocationClass
    {
        /// <summary>
        /// Sets up the base location; X and Y start at 0.
        /// </summary>
        public GPSRouteMeasurePointLocation() : base() {}
        public double X { get; set; }
        public double Y { get; set; }
    }
}
