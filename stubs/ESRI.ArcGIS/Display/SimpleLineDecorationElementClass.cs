// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Display
{
    /// <summary>Markers placed along a line at relative positions (0 = start, 1 = end).</summary>
    public class SimpleLineDecorationElementClass : ISimpleLineDecorationElement
    {
        private readonly List<double> _positions = new List<double>();

        public IMarkerSymbol MarkerSymbol { get; set; }
        public int PositionCount { get { return _positions.Count; } }
        public double get_Position(int index) { return _positions[index]; }
        public void AddPosition(double position) { _positions.Add(position); }
    }
}
