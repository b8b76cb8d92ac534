/*
 * Event data pairing a point with the measures found for it; both are set once in the constructor
 * and cannot be reassigned by subscribers.
 */
using ESRI.ArcGIS.Geometry;
using System;
using System.Collections.Generic;

namespace ESRI.Solutions.RoadsAndHighways.Core
{
    public class MeasureIdentifiedEventArgs : EventArgs
    {
        #region Properties

        public IPoint Point { get; private set; }
        public List<double> Measures { get; private set; }

        #endregion Properties

        #region Constructors

        public MeasureIdentifiedEventArgs(IPoint point, List<double> measures)
        {
            Point = point;
            Measures = measures;
        }

        #endregion Constructors
    }
}
