// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// The segments of a geometry part by part; the position lies between segments, so Next
    /// returns the one after it and Previous the one before it. After SetAt, Next and Previous
    /// both return the segment set.
    /// </summary>
    internal class EnumSegmentClass : IEnumSegment
    {
        private readonly List<List<ISegment>> _parts;
        private int _part, _index;
        private bool _atSegment;

        internal EnumSegmentClass(List<List<ISegment>> parts)
        {
            _parts = parts;
        }

        public void Next(out ISegment outSegment, ref int outPartIndex, ref int segmentIndex)
        {
            _atSegment = false;
            while (_part < _parts.Count && _index >= _parts[_part].Count)
            {
                _part++;
                _index = 0;
            }
            if (_part >= _parts.Count)
            {
                outSegment = null;
                return;
            }
            outSegment = _parts[_part][_index];
            outPartIndex = _part;
            segmentIndex = _index++;
        }

        public void Previous(out ISegment outSegment, ref int outPartIndex, ref int segmentIndex)
        {
            if (_atSegment && _part < _parts.Count && _index < _parts[_part].Count)
            {
                _atSegment = false;
                outSegment = _parts[_part][_index];
                outPartIndex = _part;
                segmentIndex = _index;
                return;
            }
            _atSegment = false;
            while (_part >= 0 && _index <= 0)
            {
                _part--;
                _index = _part >= 0 ? _parts[_part].Count : 0;
            }
            if (_part < 0)
            {
                outSegment = null;
                _part = 0;
                return;
            }
            outSegment = _parts[_part][--_index];
            outPartIndex = _part;
            segmentIndex = _index;
        }

        public void Reset()
        {
            _atSegment = false;
            _part = _index = 0;
        }

        public void ResetToEnd()
        {
            _atSegment = false;
            _part = _parts.Count - 1;
            _index = _part >= 0 ? _parts[_part].Count : 0;
            if (_part < 0)
                _part = 0;
        }

        public void SetAt(int iPart, int iSegment)
        {
            _part = iPart;
            _index = iSegment;
            _atSegment = true;
        }

        public void Skip(int numSegments)
        {
            ISegment segment;
            int part = 0, index = 0;
            for (int i = 0; i < numSegments; i++)
                Next(out segment, ref part, ref index);
        }
    }
}
