using System;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    /// <summary>
    /// A point (From equal to To) or a range on a route, and the geometry located for it. Keys are
    /// equal when route id, From and To are; the located Geometry takes no part in equality.
    /// </summary>
    internal class RouteMeasure : IEquatable<RouteMeasure>
    {
        #region Properties

        public string RouteId { get; private set; }
        public double From { get; private set; }
        public double To { get; private set; }
        public IGeometry Geometry { get; set; }

        #endregion Properties

        #region Constructors

        public RouteMeasure(string routeId, double from, double to)
        {
            RouteId = routeId;
            From = from;
            To = to;
        }

        #endregion Constructors

        #region Equality

        public bool Equals(RouteMeasure other)
        {
            return other != null && RouteId == other.RouteId && From.Equals(other.From) && To.Equals(other.To);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RouteMeasure);
        }

        public override int GetHashCode()
        {
            return (((RouteId ?? string.Empty).GetHashCode() * 397) ^ From.GetHashCode()) * 397 ^ To.GetHashCode();
        }

        #endregion Equality
    }
}
