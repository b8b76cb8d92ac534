// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>The name of a tool and the factory that makes it; Open asks the factory for the tool.</summary>
    public class GPFunctionNameClass : IGPName, IName
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public IGPFunctionFactory Factory { get; set; }

        public string NameString
        {
            get { return Name; }
            set { Name = value; }
        }

        public object Open()
        {
            return Factory != null ? Factory.GetFunction(Name) : null;
        }
    }
}
