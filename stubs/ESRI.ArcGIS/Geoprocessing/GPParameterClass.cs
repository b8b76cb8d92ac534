// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// One tool parameter: its definition (name, type, direction, domain, dependencies) and its
    /// current value. A new parameter is enabled, unaltered and not yet validated.
    /// </summary>
    public class GPParameterClass : IGPParameter, IGPParameterEdit
    {
        private readonly List<string> _dependencies = new List<string>();

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public IGPDataType DataType { get; set; }
        public IGPValue Value { get; set; }
        public esriGPParameterDirection Direction { get; set; }
        public esriGPParameterType ParameterType { get; set; }
        public IGPDomain Domain { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Altered { get; set; }
        public bool HasBeenValidated { get; set; }
        public string Category { get; set; }

        /// <summary>The names of the parameters this one depends on.</summary>
        public IEnumBSTR ParameterDependencies
        {
            get
            {
                var e = new EnumBSTRClass();
                foreach (var d in _dependencies) e.AddString(d);
                return e;
            }
            set
            {
                _dependencies.Clear();
                if (value == null) return;
                value.Reset();
                for (string s = value.Next(); s != null; s = value.Next()) _dependencies.Add(s);
            }
        }

        public void AddDependency(string dependency)
        {
            _dependencies.Add(dependency);
        }
    }
}
