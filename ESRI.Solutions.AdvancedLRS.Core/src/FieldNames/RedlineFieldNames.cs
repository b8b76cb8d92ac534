using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// Defines the Redline table field names.
    /// </summary>
    public class RedlineFieldNames
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RedlineFieldNames"/> class.
        /// </summary>
        public RedlineFieldNames()
        {
            ObjectId = "ObjectId";
            FromMeasure = "FromMeasure";
            ToMeasure = "ToMeasure";
            RouteId = "RouteId";
            RouteName = "RouteName";
            EffectiveDate = "EffectiveDate";
            ActivityType = "ActivityType";
            NetworkId = "NetworkId";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedlineFieldNames"/> class.
        /// </summary>
        /// <param name="other">The other instance to clone.</param>
        public RedlineFieldNames(RedlineFieldNames other)
        {
            ObjectId = other.ObjectId;
            FromMeasure = other.FromMeasure;
            ToMeasure = other.ToMeasure;
            RouteId = other.RouteId;
            RouteName = other.RouteName;
            EffectiveDate = other.EffectiveDate;
            ActivityType = other.ActivityType;
            NetworkId = other.NetworkId;
        }

        [XmlAttribute]
        public string ObjectId;

        [XmlAttribute]
        public string FromMeasure;

        [XmlAttribute]
        public string ToMeasure;

        [XmlAttribute]
        public string RouteId;

        [XmlAttribute]
        public string RouteName;

        [XmlAttribute]
        public string EffectiveDate;

        [XmlAttribute]
        public string ActivityType;

        [XmlAttribute]
        public string NetworkId;
    }
}
