/*
 * A measure range, from and to, stored as XML attributes and left NaN until set, which sorts by
 * its start measure and then by its end measure.
 */
using System;
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class Segment : IComparable<Segment>
    {
        [XmlAttribute]
        public double FromMeasure = System.Double.NaN;
        [XmlAttribute]
        public double ToMeasure = System.Double.NaN;
        
        public Segment() { }

        public Segment(double fromM, double toM) { FromMeasure = fromM; ToMeasure = toM; }

        public int CompareTo(Segment other)
        {
            // Returning -1 for null puts every non-null segment ahead of null ones.
            if (other == null)
                return -1;

            // Double.CompareTo ranks NaN below every number, so unset measures sort first; (1,5)
            // precedes (1,7) and (2,0).
            int res = FromMeasure.CompareTo(other.FromMeasure);
            if (res != 0)
                return res;

            return ToMeasure.CompareTo(other.ToMeasure);
        }
    }
}
