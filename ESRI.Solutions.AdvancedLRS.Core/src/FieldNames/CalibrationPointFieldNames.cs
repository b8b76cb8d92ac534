using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// Attribute column names for calibration points; each field holds a column name, not a value.
    /// </summary>
    public class CalibrationPointFieldNames
    {
        /// <summary>
        /// Initializes a new instance of the Advanced LRS <see cref="CalibrationPointFieldNames"/> class.
        /// </summary>
        public CalibrationPointFieldNames()
        {
            // Defaults apply when a configuration omits an attribute, since XmlSerializer calls
            // this constructor before reading attributes.
            ObjectId = "ObjectId";
            Measure = "Measure";
            FromDate = "FromDate";
            ToDate = "ToDate";
            NetworkId = "NetworkId";
            RouteId = "RouteId";
        }

        /// <summary>
        /// Initializes a new instance of the Advanced LRS <see cref="CalibrationPointFieldNames"/> class.
        /// </summary>
        /// <param name="other">The field names to copy.</param>
        public CalibrationPointFieldNames(CalibrationPointFieldNames other)
        {
            // Copies each name; a null other throws NullReferenceException here.
            ObjectId = other.ObjectId;
            Measure = other.Measure;
            FromDate = other.FromDate;
            ToDate = other.ToDate;
            NetworkId = other.NetworkId;
            RouteId = other.RouteId;
        }

        /// <summary>
        /// Each name is written as an XML attribute named after its field, so renaming a field
        /// breaks existing configuration files.
        /// </summary>
        [XmlAttribute]
        public string ObjectId;

        [XmlAttribute]
        public string Measure;

        [XmlAttribute]
        public string FromDate;

        [XmlAttribute]
        public string ToDate;

        [XmlAttribute]
        public string NetworkId;

        [XmlAttribute]
        public string RouteId;
    }
}
