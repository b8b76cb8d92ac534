// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Display
{
    /// <summary>The decoration elements drawn along a line symbol.</summary>
    public class LineDecorationClass : ILineDecoration
    {
        private readonly List<ILineDecorationElement> _elements = new List<ILineDecorationElement>();

        public int ElementCount { get { return _elements.Count; } }
        public ILineDecorationElement get_Element(int index) { return _elements[index]; }
        public void AddElement(ILineDecorationElement element) { _elements.Add(element); }
    }
}
