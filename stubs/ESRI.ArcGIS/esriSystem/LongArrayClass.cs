// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>A growable list of integers.</summary>
    public class LongArrayClass : ILongArray
    {
        private readonly List<int> _values = new List<int>();

        public int Count
        {
            get { return _values.Count; }
        }

        public int get_Element(int index)
        {
            return _values[index];
        }

        public void Add(int value)
        {
            _values.Add(value);
        }
    }
}
