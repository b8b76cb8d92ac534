// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>A data type that accepts a value of any of the types added to it.</summary>
    public class GPCompositeDataTypeClass : IGPDataType
    {
        private readonly List<IGPDataType> _types = new List<IGPDataType>();

        public string Name
        {
            get { return "GPComposite"; }
        }

        public string DisplayName
        {
            get { return Name; }
        }

        public void AddDataType(IGPDataType dataType)
        {
            _types.Add(dataType);
        }

        /// <summary>A value of the first member type that takes the text.</summary>
        public IGPValue CreateValue(string text)
        {
            foreach (var t in _types)
            {
                var v = t.CreateValue(text);
                if (v != null) return v;
            }
            return null;
        }

        /// <summary>Valid when any member type finds it valid.</summary>
        public IGPMessage ValidateValue(IGPValue value, IGPDomain domain)
        {
            IGPMessage last = new GPMessageClass();
            foreach (var t in _types)
            {
                last = t.ValidateValue(value, domain);
                if (last == null || !last.IsError()) return last ?? new GPMessageClass();
            }
            return last;
        }
    }
}
