using System;
using System.Collections.Generic;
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
            MeasureDisplayString = new List<string>();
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

        /// <summary>
        /// Text shown for each measure, in the order of Measures: a measure the caller gave no
        /// text of its own is shown as its value.
        /// </summary>
        public List<string> MeasureDisplayString
        {
            get
            {
                for (int i = _measureDisplayString.Count; Measures != null && i < Measures.Count; i++)
                    _measureDisplayString.Add(Measures[i].ToString());
                return _measureDisplayString;
            }
            set { _measureDisplayString = value ?? new List<string>(); }
        }

        private List<string> _measureDisplayString;
    }
}
