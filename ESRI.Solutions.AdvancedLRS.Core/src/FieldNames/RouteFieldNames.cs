using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// Defines the field names for Routes
    /// </summary>
    public class RouteFieldNames
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RouteFieldNames"/> class.
        /// </summary>
        public RouteFieldNames()
        {          
            ObjectId = "ObjectId";
            FromDate = "FromDate";
            ToDate = "ToDate";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteFieldNames"/> class.
        /// </summary>
        /// <param name="other">The other instance to clone.</param>
        public RouteFieldNames(RouteFieldNames other)
        {
            ObjectId = other.ObjectId;
            FromDate = other.FromDate;
            ToDate = other.ToDate;
        }

        [XmlAttribute]
        public string ObjectId;

        [XmlAttribute]
        public string FromDate;

        [XmlAttribute]
        public string ToDate;
    }
}
