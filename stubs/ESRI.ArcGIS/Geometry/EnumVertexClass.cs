// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>The vertices of a geometry (copies), part by part.</summary>
    internal class EnumVertexClass : IEnumVertex
    {
        private readonly List<List<IPoint>> _parts;
        private int _part, _vertex;

        internal EnumVertexClass(IEnumerable<List<IPoint>> parts)
        {
            _parts = parts.Select(p => p.ToList()).ToList();
        }

        public void Next(out IPoint outVertex, out int partIndex, out int vertexIndex)
        {
            while (_part < _parts.Count && _vertex >= _parts[_part].Count)
            {
                _part++;
                _vertex = 0;
            }
            if (_part >= _parts.Count)
            {
                outVertex = null;
                partIndex = vertexIndex = -1;
                return;
            }
            outVertex = CurveMath.Copy(_parts[_part][_vertex]);
            partIndex = _part;
            vertexIndex = _vertex++;
        }

        public void Reset()
        {
            _part = _vertex = 0;
        }
    }
}
