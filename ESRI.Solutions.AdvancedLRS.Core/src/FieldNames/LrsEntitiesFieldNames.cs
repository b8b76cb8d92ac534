using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// The column names of the LRS-wide tables (calibration points, centerlines, centerline
    /// sequence, redlines) and the route date columns, as stored in the LRS metadata.
    /// </summary>
    public class LrsEntitiesFieldNames
    {
        /// <summary>
        /// Initializes a new instance with the default field names of every entity.
        /// </summary>
        public LrsEntitiesFieldNames()
        {
            CalibrationPoint = new CalibrationPointFieldNames();
            Centerline = new CenterlineFieldNames();
            CenterlineSequence = new CenterlineSequenceFieldNames();
            Redline = new RedlineFieldNames();
            Route = new RouteFieldNames();
        }

        /// <summary>
        /// Initializes a new instance as a deep copy of other.
        /// </summary>
        /// <param name="other">The field names to copy.</param>
        public LrsEntitiesFieldNames(LrsEntitiesFieldNames other)
        {
            CalibrationPoint = new CalibrationPointFieldNames(other.CalibrationPoint);
            Centerline = new CenterlineFieldNames(other.Centerline);
            CenterlineSequence = new CenterlineSequenceFieldNames(other.CenterlineSequence);
            Redline = new RedlineFieldNames(other.Redline);
            Route = new RouteFieldNames(other.Route);
        }

        [XmlElement]
        public CalibrationPointFieldNames CalibrationPoint;

        [XmlElement]
        public CenterlineFieldNames Centerline;

        [XmlElement]
        public CenterlineSequenceFieldNames CenterlineSequence;

        [XmlElement]
        public RedlineFieldNames Redline;

        [XmlElement]
        public RouteFieldNames Route;

        /// <summary>
        /// Returns a deep copy, so changes to the copy leave these names as they are.
        /// </summary>
        public LrsEntitiesFieldNames Clone()
        {
            return new LrsEntitiesFieldNames(this);
        }
    }
}
