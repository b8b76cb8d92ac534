using System.Collections.Generic;
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// One route's part of an overlap: its measure range on that route, the route that takes
    /// priority there (null when none does) and how the overlap's measures translate to that
    /// route's measures.
    /// </summary>
    public class OverlappingSection
    {
        [XmlAttribute]
        public string RouteId { get; set; }

        [XmlAttribute]
        public string PriorityId { get; set; }

        [XmlAttribute]
        public double FromValue { get; set; }

        [XmlAttribute]
        public double ToValue { get; set; }

        public List<ModifiedSegment> MeasureTranslations { get; set; }

        /// <summary>
        /// Serialization requires a parameterless constructor; the translations start empty.
        /// </summary>
        public OverlappingSection()
        {
            MeasureTranslations = new List<ModifiedSegment>();
        }
    }
}
