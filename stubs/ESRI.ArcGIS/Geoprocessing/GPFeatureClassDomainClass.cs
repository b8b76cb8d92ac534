// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>Limits a data parameter to the listed geometry types and feature types (none listed: any).</summary>
    public class GPFeatureClassDomainClass : IGPFeatureClassDomain, IGPDomain, IClone
    {
        private readonly List<esriGeometryType> _types = new List<esriGeometryType>();
        private readonly List<esriFeatureType> _featureTypes = new List<esriFeatureType>();

        public void AddType(esriGeometryType type)
        {
            _types.Add(type);
        }

        public void AddFeatureType(esriFeatureType type)
        {
            _featureTypes.Add(type);
        }

        public IGPMessage MemberOf(IGPValue value)
        {
            return new GPMessageClass();
        }

        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public IClone Clone()
        {
            var copy = new GPFeatureClassDomainClass();
            copy._types.AddRange(_types);
            copy._featureTypes.AddRange(_featureTypes);
            return copy;
        }
    }
}
