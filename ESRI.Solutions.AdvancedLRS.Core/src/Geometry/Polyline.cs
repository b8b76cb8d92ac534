using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core.Geometry
{
    /// <summary>
    /// A light polyline held as plain vertex arrays (one array per path), used to work on the
    /// parts of a route polyline without going through the geometry objects for every step.
    /// Z and M are kept only when asked for; a value not kept is NaN.
    /// </summary>
    internal class Polyline
    {
        private readonly List<WKSPointXYZM[]> _paths = new List<WKSPointXYZM[]>();

        /// <summary>
        /// Adds every part of the polyline as a path. Z and M values are copied only when
        /// includeZs / includeMs are set and the polyline is Z / M aware.
        /// </summary>
        public void AddPolyline(IPolyline polyline, bool includeZs, bool includeMs)
        {
            var geometryCollection = polyline as IGeometryCollection;
            if (geometryCollection == null) return;

            var copyZs = includeZs && polyline is IZAware && ((IZAware)polyline).ZAware;
            var copyMs = includeMs && polyline is IMAware && ((IMAware)polyline).MAware;

            for (var i = 0; i < geometryCollection.GeometryCount; i++)
            {
                var pointCollection = geometryCollection.get_Geometry(i) as IPointCollection;
                if (pointCollection == null || pointCollection.PointCount == 0) continue;

                var path = new WKSPointXYZM[pointCollection.PointCount];
                for (var j = 0; j < path.Length; j++)
                {
                    var point = pointCollection.get_Point(j);
                    path[j].X = point.X;
                    path[j].Y = point.Y;
                    path[j].Z = copyZs ? point.Z : double.NaN;
                    path[j].M = copyMs ? point.M : double.NaN;
                }
                _paths.Add(path);
            }
        }

        /// <summary>
        /// Adds a copy of the path.
        /// </summary>
        public void AddPath(WKSPointXYZM[] path)
        {
            if (path == null || path.Length == 0) return;
            _paths.Add((WKSPointXYZM[])path.Clone());
        }

        /// <summary>
        /// True when the paths do not all hang together, i.e. some path cannot be reached from
        /// the first one through paths sharing an end point (equal X and Y).
        /// </summary>
        public bool IsSpatialGapExist()
        {
            if (_paths.Count < 2) return false;

            var reached = new bool[_paths.Count];
            var toVisit = new Stack<int>();
            reached[0] = true;
            toVisit.Push(0);
            var reachedCount = 1;

            while (toVisit.Count > 0)
            {
                var current = toVisit.Pop();
                for (var other = 0; other < _paths.Count; other++)
                {
                    if (reached[other] || !shareEndPoint(_paths[current], _paths[other])) continue;
                    reached[other] = true;
                    reachedCount++;
                    toVisit.Push(other);
                }
            }

            return reachedCount < _paths.Count;
        }

        /// <summary>
        /// Joins paths that meet end to end into one path. Two ends are joined only where exactly
        /// these two path ends meet; at a junction of three or more ends, or at the ends of a
        /// closed path, the paths stay apart. A path is reversed where needed to chain it.
        /// </summary>
        public void MergeConnectingPaths()
        {
            var merged = true;
            while (merged)
            {
                merged = false;
                for (var i = 0; i < _paths.Count && !merged; i++)
                {
                    for (var j = i + 1; j < _paths.Count && !merged; j++)
                    {
                        var first = _paths[i];
                        var second = _paths[j];
                        var firstStart = first[0];
                        var firstEnd = first[first.Length - 1];
                        var secondStart = second[0];
                        var secondEnd = second[second.Length - 1];

                        WKSPointXYZM[] joined = null;
                        if (sameXY(firstEnd, secondStart) && endCount(firstEnd) == 2)
                            joined = concatenate(first, second);
                        else if (sameXY(firstEnd, secondEnd) && endCount(firstEnd) == 2)
                            joined = concatenate(first, reversed(second));
                        else if (sameXY(firstStart, secondEnd) && endCount(firstStart) == 2)
                            joined = concatenate(second, first);
                        else if (sameXY(firstStart, secondStart) && endCount(firstStart) == 2)
                            joined = concatenate(reversed(second), first);

                        if (joined == null) continue;

                        _paths[i] = joined;
                        _paths.RemoveAt(j);
                        merged = true;
                    }
                }
            }
        }

        /// <summary>
        /// The path nearest to the point (XY distance) when it lies within the tolerance;
        /// otherwise null.
        /// </summary>
        public WKSPointXYZM[] GetPathByPoint(IPoint point, double tolerance)
        {
            if (point == null || point.IsEmpty) return null;

            WKSPointXYZM[] nearestPath = null;
            var nearestDistance = double.MaxValue;
            foreach (var path in _paths)
            {
                var distance = distanceToPath(path, point.X, point.Y);
                if (distance > tolerance || distance >= nearestDistance) continue;
                nearestDistance = distance;
                nearestPath = path;
            }
            return nearestPath;
        }

        /// <summary>
        /// Builds a polyline from the paths in the given spatial reference. It is Z / M aware
        /// when any vertex carries a Z / M value.
        /// </summary>
        public IPolyline ConstructPolyline(ISpatialReference spatialReference)
        {
            IPolyline polyline = new PolylineClass();
            if (spatialReference != null)
                polyline.SpatialReference = spatialReference;

            var zAware = false;
            var mAware = false;
            foreach (var path in _paths)
            {
                foreach (var vertex in path)
                {
                    if (!double.IsNaN(vertex.Z)) zAware = true;
                    if (!double.IsNaN(vertex.M)) mAware = true;
                }
            }
            ((IZAware)polyline).ZAware = zAware;
            ((IMAware)polyline).MAware = mAware;

            var geometryCollection = (IGeometryCollection)polyline;
            object missing = Type.Missing;
            foreach (var path in _paths)
            {
                IPointCollection newPath = new PathClass();
                ((IZAware)newPath).ZAware = zAware;
                ((IMAware)newPath).MAware = mAware;
                foreach (var vertex in path)
                {
                    IPoint point = new PointClass();
                    ((IZAware)point).ZAware = zAware;
                    ((IMAware)point).MAware = mAware;
                    point.PutCoords(vertex.X, vertex.Y);
                    point.Z = vertex.Z;
                    point.M = vertex.M;
                    newPath.AddPoint(point, ref missing, ref missing);
                }
                geometryCollection.AddGeometry((IGeometry)newPath, ref missing, ref missing);
            }
            return polyline;
        }

        #region private methods

        private static bool sameXY(WKSPointXYZM first, WKSPointXYZM second)
        {
            return first.X == second.X && first.Y == second.Y;
        }

        private static bool shareEndPoint(WKSPointXYZM[] first, WKSPointXYZM[] second)
        {
            var firstStart = first[0];
            var firstEnd = first[first.Length - 1];
            var secondStart = second[0];
            var secondEnd = second[second.Length - 1];
            return sameXY(firstStart, secondStart) || sameXY(firstStart, secondEnd) ||
                   sameXY(firstEnd, secondStart) || sameXY(firstEnd, secondEnd);
        }

        // number of path ends (starts and ends of all paths) lying at the location
        private int endCount(WKSPointXYZM location)
        {
            var count = 0;
            foreach (var path in _paths)
            {
                if (sameXY(path[0], location)) count++;
                if (sameXY(path[path.Length - 1], location)) count++;
            }
            return count;
        }

        private static WKSPointXYZM[] reversed(WKSPointXYZM[] path)
        {
            var result = (WKSPointXYZM[])path.Clone();
            Array.Reverse(result);
            return result;
        }

        // the shared vertex (end of first, start of second) is written once
        private static WKSPointXYZM[] concatenate(WKSPointXYZM[] first, WKSPointXYZM[] second)
        {
            var result = new WKSPointXYZM[first.Length + second.Length - 1];
            Array.Copy(first, result, first.Length);
            Array.Copy(second, 1, result, first.Length, second.Length - 1);
            return result;
        }

        private static double distanceToPath(WKSPointXYZM[] path, double x, double y)
        {
            if (path.Length == 1)
                return Math.Sqrt((path[0].X - x) * (path[0].X - x) + (path[0].Y - y) * (path[0].Y - y));

            var minDistance = double.MaxValue;
            for (var i = 0; i < path.Length - 1; i++)
            {
                var distance = distanceToSegment(path[i], path[i + 1], x, y);
                if (distance < minDistance) minDistance = distance;
            }
            return minDistance;
        }

        private static double distanceToSegment(WKSPointXYZM from, WKSPointXYZM to, double x, double y)
        {
            var dx = to.X - from.X;
            var dy = to.Y - from.Y;
            var lengthSquared = dx * dx + dy * dy;

            // the nearest point of the segment, as a fraction of its length from the start
            var t = lengthSquared > 0 ? ((x - from.X) * dx + (y - from.Y) * dy) / lengthSquared : 0;
            if (t < 0) t = 0;
            else if (t > 1) t = 1;

            var nearestX = from.X + t * dx;
            var nearestY = from.Y + t * dy;
            return Math.Sqrt((x - nearestX) * (x - nearestX) + (y - nearestY) * (y - nearestY));
        }

        #endregion
    }
}
