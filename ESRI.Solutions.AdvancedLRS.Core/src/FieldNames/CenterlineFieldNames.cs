using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    public class CenterlineFieldNames
    {
        /// <summary>
        /// Initializes a new instance of the Advanced LRS <see cref="CenterlineFieldNames"/> class.
        /// </summary>
        public CenterlineFieldNames()
        {
            ObjectId = "ObjectId";
            // The default column name is CenterlineId, not RoadwayId, so a configuration must
            // override it to use another column.
            RoadwayId = "CenterlineId";
        }

        /// <summary>
        /// Initializes a new instance of the Advanced LRS <see cref="CenterlineFieldNames"/> class.
        /// </summary>
        /// <param name="other">The field names to copy.</param>
        public CenterlineFieldNames(CenterlineFieldNames other)
        {
            // A null other throws NullReferenceException here.
            ObjectId = other.ObjectId;
            RoadwayId = other.RoadwayId;
        }

        /// <summary>
        /// The field name becomes the XML attribute name; renaming it breaks stored configurations.
        /// </summary>
        [XmlAttribute]
        public string ObjectId;

        [XmlAttribute]
        public string RoadwayId;
    }
}
