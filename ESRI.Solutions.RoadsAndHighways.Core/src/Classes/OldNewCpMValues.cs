/*
 * Keeps old and new from and to measures; a null field means that value was never set.
 */
using System;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class OldNewCpMValues
    {
        public Double? OldFromMeasure;
        public Double? OldToMeasure;
        public Double? NewFromMeasure;
        public Double? NewToMeasure;
    }
}
