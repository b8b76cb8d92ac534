/*
 * Pairs a calibration point with its distance and position along a polyline, and keeps MValue in
 * step with the point's measure whenever Cp is assigned.
 */
using System;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class CpDistance
    {
        public double PolylineCenterM;
        private CalibrationPoint _cp;

        /// <summary>
        /// The setter refreshes MValue: it takes LRMMeasure when the point has one, and negative
        /// infinity when the measure is missing or the point itself is null. A point with
        /// LRMMeasure 12.5 gives MValue 12.5, and in an ascending sort by MValue points without a
        /// measure come first.
        /// </summary>
        public CalibrationPoint Cp
        {
            get { return _cp; }
            set
            {
                _cp = value;
                if (_cp != null)
                {
                    if (_cp.LRMMeasure.HasValue)
                        MValue = _cp.LRMMeasure.Value;
                    else
                        MValue = Double.NegativeInfinity;
                }
                else
                    MValue = Double.NegativeInfinity;
            }
        }

        /// <summary>
        /// The private setter means only assigning Cp can change it; before any assignment it holds
        /// the double default of 0.
        /// </summary>
        public double MValue { get; private set; }

        public double Distance { get; set; }
        public double DistanceAlongRatio { get; set; }
        public double DistanceAlongSg { get; set; }
        public IPoint NewPoint { get; set; }
    }
}
