/*
 * Holds the start and end coordinates of one modified portion as XML attributes, with every
 * coordinate NaN until assigned.
 */
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Helper class
    /// </summary>
    /// 
    public class ModifiedPortion
    {
        #region Public Instance Fields

        [XmlAttribute]
        public double FromX = double.NaN;
        [XmlAttribute]
        public double FromY = double.NaN;
        [XmlAttribute]
        public double ToX = double.NaN;
        [XmlAttribute]
        public double ToY = double.NaN;

        #endregion
    }
}
