/*
 * Holds the values read from one parent event row. It is the in-memory cache entry used to look up
 * begin and end events for offset rows.
 */
using System;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class RouteEventRow
    {
        public int OID { get; set; }
        public object RouteId { get; set; }
        public double FromMeasure { get; set; }
        public double ToMeasure { get; set; }
        public object EventId { get; set; }
        public Nullable<DateTime> FromDate { get; set; }
        public Nullable<DateTime> ToDate { get; set; }
        public string LateralOffsetDirection { get; set; }
    }
}
