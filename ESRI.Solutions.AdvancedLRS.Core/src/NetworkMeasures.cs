using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// The measures identified on one route of a network at a location, with the route's geometry,
    /// measure range and time span.
    /// </summary>
    public class NetworkMeasures
    {
        public NetworkMeasures()
        {
            Measures = new List<double>();
            RouteMinMeasure = double.NaN;
            RouteMaxMeasure = double.NaN;
        }

        public Network Network { get; set; }
        public string RouteId { get; set; }
        public IPolyline RouteGeometry { get; set; }
        public double RouteMinMeasure { get; set; }
        public double RouteMaxMeasure { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// The measures found on the route, without duplicates.
        /// </summary>
        public List<double> Measures { get; set; }

        private List<string> _measureDisplayString;

        /// <summary>
        /// Text shown for each measure, in the order of Measures: what the caller fills (reference
        /// offsets), else the measure itself.
        /// </summary>
        public List<string> MeasureDisplayString
        {
            get { return _measureDisplayString ?? Measures.Select(m => m.ToString()).ToList(); }
            set { _measureDisplayString = value; }
        }
    }
}
