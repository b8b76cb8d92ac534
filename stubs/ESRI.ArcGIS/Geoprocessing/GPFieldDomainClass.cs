// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>Limits a field parameter to the listed field types (none listed: any).</summary>
    public class GPFieldDomainClass : IGPFieldDomain, IGPDomain
    {
        private readonly List<esriFieldType> _types = new List<esriFieldType>();

        public void AddType(esriFieldType type)
        {
            _types.Add(type);
        }

        public IGPMessage MemberOf(IGPValue value)
        {
            return new GPMessageClass();
        }
    }
}
