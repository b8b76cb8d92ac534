using System.Collections.Generic;
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// One stretch (FromMeasure..ToMeasure on the originating route) where other routes overlap the
    /// route being edited, with the overlapping route sections and the route chosen to take
    /// priority there.
    /// </summary>
    public class OverlappingRoutes
    {
        private string _priorityRouteId;
        private List<OverlappingSection> _overlappingRouteSections = new List<OverlappingSection>();

        /// <summary>
        /// Route id of the route being edited.
        /// </summary>
        [XmlAttribute]
        public string OriginatingRouteId { get; set; }

        [XmlAttribute]
        public double FromMeasure { get; set; }

        [XmlAttribute]
        public double ToMeasure { get; set; }

        /// <summary>
        /// Route id of the dominant route on this stretch; null or empty when none was chosen.
        /// Setting it stamps it on every section as its PriorityId.
        /// </summary>
        [XmlAttribute]
        public string PriorityRouteId
        {
            get { return _priorityRouteId; }
            set
            {
                _priorityRouteId = value;
                if (_overlappingRouteSections != null)
                    _overlappingRouteSections.ForEach(section => section.PriorityId = value);
            }
        }

        [XmlElement("OverlappingSection")]
        public List<OverlappingSection> OverlappingRouteSections
        {
            get { return _overlappingRouteSections; }
            set { _overlappingRouteSections = value; }
        }
    }
}
