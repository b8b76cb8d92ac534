// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>Places found on a curve with their distances along it and from the query point.</summary>
    internal class EnumPointAndDistanceClass : IEnumPointAndDistance
    {
        private readonly List<IPoint> _points = new List<IPoint>();
        private readonly List<int> _parts = new List<int>(), _segments = new List<int>();
        private readonly List<double> _along = new List<double>(), _from = new List<double>();
        private int _next;

        internal void Add(IPoint point, int part, int segment, double along, double from)
        {
            _points.Add(point);
            _parts.Add(part);
            _segments.Add(segment);
            _along.Add(along);
            _from.Add(from);
        }

        internal int Count
        {
            get { return _points.Count; }
        }

        internal double FirstAlong
        {
            get { return _along[0]; }
        }

        /// <summary>Of the place last returned by Next.</summary>
        public double DistanceAlongCurve
        {
            get { return _next > 0 && _next <= _along.Count ? _along[_next - 1] : double.NaN; }
        }

        public double DistanceFromCurve
        {
            get { return _next > 0 && _next <= _from.Count ? _from[_next - 1] : double.NaN; }
        }

        public void Next(out IPoint outPoint, out int partIndex, out int segmentIndex)
        {
            if (_next >= _points.Count)
            {
                outPoint = null;
                partIndex = segmentIndex = -1;
                _next = _points.Count + 1;
                return;
            }
            outPoint = CurveMath.Copy(_points[_next]);
            partIndex = _parts[_next];
            segmentIndex = _segments[_next];
            _next++;
        }

        public void Reset()
        {
            _next = 0;
        }
    }
}
