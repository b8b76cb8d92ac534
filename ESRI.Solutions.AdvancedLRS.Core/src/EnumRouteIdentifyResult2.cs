using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// One route found by an identify: the location on the route and the route's geometry. Two
    /// results are equal when they hold the same route id and measure on equal geometry objects.
    /// </summary>
    public class RouteIdentifyResult
    {
        public IRouteLocation RouteLocation { get; set; }
        public IGeometry RouteGeometry { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RouteIdentifyResult;
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (!ReferenceEquals(RouteGeometry, other.RouteGeometry) &&
                (RouteGeometry == null || other.RouteGeometry == null || !((IRelationalOperator)RouteGeometry).Equals(other.RouteGeometry)))
                return false;
            if (RouteLocation == null || other.RouteLocation == null)
                return RouteLocation == other.RouteLocation;
            if (!Equals(RouteLocation.RouteID, other.RouteLocation.RouteID))
                return false;
            var point = RouteLocation as IRouteMeasurePointLocation;
            var otherPoint = other.RouteLocation as IRouteMeasurePointLocation;
            if (point != null && otherPoint != null)
                return point.Measure.Equals(otherPoint.Measure);
            return point == null && otherPoint == null;
        }

        public override int GetHashCode()
        {
            return RouteLocation == null || RouteLocation.RouteID == null ? 0 : RouteLocation.RouteID.GetHashCode();
        }
    }

    /// <summary>
    /// The routes found by an identify, read in order with Next.
    /// </summary>
    public class EnumRouteIdentifyResult2
    {
        private readonly List<RouteIdentifyResult> _results = new List<RouteIdentifyResult>();
        private int _position;

        public int Count
        {
            get { return _results.Count; }
        }

        public void Add(RouteIdentifyResult result)
        {
            _results.Add(result);
        }

        public bool Contains(RouteIdentifyResult result)
        {
            return _results.Contains(result);
        }

        /// <summary>
        /// Gives the next result; both are null after the last one.
        /// </summary>
        public void Next(out IRouteLocation routeLocation, out IGeometry routeGeometry)
        {
            if (_position < _results.Count)
            {
                var result = _results[_position++];
                routeLocation = result.RouteLocation;
                routeGeometry = result.RouteGeometry;
                return;
            }
            routeLocation = null;
            routeGeometry = null;
        }

        public void Reset()
        {
            _position = 0;
        }

        /// <summary>
        /// Empties the results; with release, the COM objects they hold are released first.
        /// </summary>
        public void Clear(bool release)
        {
            if (release)
            {
                foreach (var result in _results)
                {
                    if (result.RouteGeometry != null && Marshal.IsComObject(result.RouteGeometry))
                        Marshal.ReleaseComObject(result.RouteGeometry);
                    if (result.RouteLocation != null && Marshal.IsComObject(result.RouteLocation))
                        Marshal.ReleaseComObject(result.RouteLocation);
                }
            }
            _results.Clear();
            _position = 0;
        }
    }
}
