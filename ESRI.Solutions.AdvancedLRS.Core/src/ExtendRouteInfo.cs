using System.Collections.Generic;
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Behavioral description of route(s) extending operation
    /// </summary>
    public class ExtendRouteInfo : CalibrateRouteInfo
    {
        /// <summary>
        /// If true, the route is extended at the beginning, else at the end
        /// </summary>
        [XmlAttribute]
        public bool IsExtendAtBeginning { get; set; }

        /// <summary>
        /// New value for first M
        /// </summary>
        [XmlAttribute]
        public double RouteNewFirstMeasure { get; set; }

        /// <summary>
        /// New value for last M
        /// </summary>
        [XmlAttribute]
        public double RouteNewLastMeasure { get; set; }

        /// <summary>
        /// Groups of new measures, that represent calibration points of 'Gaps' on routes, that the route being calibrated overlaps
        /// </summary>
        public List<List<double>> NewGappedGroupsMeasures { get; set; }

        /// <summary>
        /// Describes a type of calibration points generation that applies to gaps on routes, that the route being calibrated overlaps
        /// </summary>
        [XmlAttribute]
        public GapCalibrationType GapCalibrationType { get; set; }

        /// <summary>
        /// Indicates an offset of calibration points from previous domain when GapCalibrationType equals 'Offset'
        /// </summary>
        [XmlAttribute]
        public double GapCalibrationOffset { get; set; }

        /// <summary>
        /// A list of routes that are/would be overlapped by the route being operated on
        /// </summary>
        public List<OverlappingRoutes> OverlappedRoutes { get; set; }
    }
}
