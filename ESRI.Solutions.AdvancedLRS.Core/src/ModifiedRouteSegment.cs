using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Route modification info
    /// </summary>
    public class ModifiedRouteSegment : ModifiedSegment
    {
        /// <summary>
        /// New route Id 
        /// </summary>
        [XmlAttribute]
        public string NewRouteId { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ModifiedRouteSegment()
        {
            //empty
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newRouteId">New route id</param>
        /// <param name="oldFromMeasure">Old from measure</param>
        /// <param name="oldToMeasure">Old to measure</param>
        /// <param name="newFromMeasure">New from measure</param>
        /// <param name="newToMeasure">New to measure</param>
        public ModifiedRouteSegment(string newRouteId, double oldFromMeasure, double oldToMeasure, double newFromMeasure,
            double newToMeasure) :
            base(oldFromMeasure, oldToMeasure, newFromMeasure, newToMeasure)
        {
            // Measures are passed to the base class in the order old-from, old-to, new-from,
            // new-to. Swapping them silently changes the mapping.
            NewRouteId = newRouteId;
        }
    }
}
