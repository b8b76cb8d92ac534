/*
 * Maps route measures from an old segment onto a new one by linear scaling, and is XML
 * serializable. NaN in any of the four measures means the segment is not valid; GetFactor and
 * GetFactorWithCalibration then return a factor of 1.
 */
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Helper class
    /// </summary>
    /// 
    public class ModifiedSegment
    {
        #region Public Instance Fields

        /// <summary>
        /// All four measures default to NaN, so a segment made with the parameterless constructor
        /// fails IsValid until every value is set.
        /// </summary>
        [XmlAttribute]
        public double OldFromMeasure = double.NaN;
        [XmlAttribute]
        public double OldToMeasure = double.NaN;
        [XmlAttribute]
        public double NewFromMeasure = double.NaN;
        [XmlAttribute]
        public double NewToMeasure = double.NaN;
        #endregion

        #region Constructor 

        /// <summary>
        /// Serialization requires a parameterless constructor
        /// </summary>
        public ModifiedSegment()
        {
        }

        //Public constructor to be used by the app code
        public ModifiedSegment(double oldFromMeasure, double oldToMeasure, double newFromMeasure, double newToMeasure)
        {
            OldFromMeasure = oldFromMeasure;
            OldToMeasure = oldToMeasure;
            NewFromMeasure = newFromMeasure;
            NewToMeasure = newToMeasure;
        }

        /// <summary>
        /// Copies all four measures into a new, independent instance.
        /// </summary>
        public ModifiedSegment(ModifiedSegment copy)
        {
            OldFromMeasure = copy.OldFromMeasure;
            OldToMeasure = copy.OldToMeasure;
            NewFromMeasure = copy.NewFromMeasure;
            NewToMeasure = copy.NewToMeasure;
        }
        #endregion

        #region Public methods

        public bool IsValid()
        {
            return (!double.IsNaN(OldFromMeasure) && !double.IsNaN(OldToMeasure) && !double.IsNaN(NewFromMeasure) && !double.IsNaN(NewToMeasure));
        }

        /// <summary>
        /// Ratio of new length to old length; for example, old 0-10 and new 0-15 give 1.5. A zero
        /// old length keeps the factor at 1.
        /// </summary>
        public double GetFactor()
        {
            double factor = 1d;
            if (!IsValid()) // normal if the modified segment is served by the editor for recalibration
                return factor;
            if (OldToMeasure != OldFromMeasure)
            {
                try
                {
                    factor = (NewToMeasure - NewFromMeasure) / (OldToMeasure - OldFromMeasure);
                }
                catch
                {
                    // no factor change
                }
            }
            return factor;
        }

        /// <summary>
        /// Moves the new start back by gapCalibration before taking the ratio. For example, old
        /// 0-10, new 5-15 and a gap of 5 give (15-0)/10 = 1.5.
        /// </summary>
        public double GetFactorWithCalibration(double gapCalibration)
        {
            double factor = 1d;
            if (!IsValid()) // normal if the modified segment is served by the editor for recalibration
                return factor;
            if (OldToMeasure != OldFromMeasure)
            {
                try
                {
                    double calibratedFromMeasure = NewFromMeasure - gapCalibration;
                    factor = (NewToMeasure - calibratedFromMeasure) / (OldToMeasure - OldFromMeasure);
                }
                catch
                {
                    // no factor change
                }
            }
            return factor;
        }

        /// <summary>
        /// Snaps a measure within tolerance of either old end onto that end, then maps it linearly.
        /// For example, old 10-20 and new 10-30 map 15 to (15-10)*2+10 = 20.
        /// </summary>
        public double Translate(double measure, double mTolerance)
        {
            if (GenericUtils.IsWithinTolerance(measure, OldFromMeasure, mTolerance))
                measure = OldFromMeasure;
            else if (GenericUtils.IsWithinTolerance(measure, OldToMeasure, mTolerance))
                measure = OldToMeasure;

            return ((measure - OldFromMeasure) * GetFactor() + NewFromMeasure);
        }

        /// <summary>
        /// Difference between the new and old start measures; for example, old 10 and new 12 give a
        /// shift of 2.
        /// </summary>
        public double FromMeasureShift
        {
            get
            {
                return (NewFromMeasure - OldFromMeasure);
            }
        }

        public double ToMeasureShift
        {
            get
            {
                return (NewToMeasure - OldToMeasure);
            }
        }
        /// <summary>
        /// The doubles are concatenated using the current culture's number format, so the decimal
        /// separator depends on that culture.
        /// </summary>
        public override string ToString()
        {
            return @"{OldFromMeasure=" + OldFromMeasure + ", OldToMeasure=" + OldToMeasure + ", NewFromMeasure=" + NewFromMeasure + ", NewToMeasure=" + NewToMeasure + "}";
        }

        #endregion



    }
}
