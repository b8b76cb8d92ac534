// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>A list of strings read one by one; Next answers null past the end.</summary>
    public class EnumBSTRClass : IEnumBSTR
    {
        private readonly List<string> _strings = new List<string>();
        private int _index;

        public void AddString(string str)
        {
            _strings.Add(str);
        }

        public string Next()
        {
            return _index < _strings.Count ? _strings[_index++] : null;
        }

        public void Reset()
        {
            _index = 0;
        }
    }
}
