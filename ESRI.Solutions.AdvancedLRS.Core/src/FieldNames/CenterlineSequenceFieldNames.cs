using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// Defines the field names for Centerline Sequence fields
    /// </summary>
    public class CenterlineSequenceFieldNames
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CenterlineSequenceFieldNames"/> class.
        /// </summary>
        public CenterlineSequenceFieldNames()
        {
            ObjectId = "ObjectId";
            // The RoadwayId member defaults to the field name "CenterlineId", so the member name
            // and the default field name do not match.
            RoadwayId = "CenterlineId";
            NetworkId = "NetworkId";
            RouteId = "RouteId";
            FromDate = "FromDate";
            ToDate = "ToDate";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CenterlineSequenceFieldNames"/> class.
        /// </summary>
        /// <param name="other">The other instance to clone.</param>
        public CenterlineSequenceFieldNames(CenterlineSequenceFieldNames other)
        {
            ObjectId = other.ObjectId;
            RoadwayId = other.RoadwayId;
            NetworkId = other.NetworkId;
            RouteId = other.RouteId;
            FromDate = other.FromDate;
            ToDate = other.ToDate;
        }

        [XmlAttribute]
        public string ObjectId;

        [XmlAttribute]
        public string RoadwayId;

        [XmlAttribute]
        public string NetworkId;

        [XmlAttribute]
        public string RouteId;

        [XmlAttribute]
        public string FromDate;

        [XmlAttribute]
        public string ToDate;
    }
}
