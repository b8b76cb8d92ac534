// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A datum transformation between two geographic coordinate systems, known by its well-known id.</summary>
    public class GeoTransformationClass : IGeoTransformation
    {
        private ISpatialReference _from;
        private ISpatialReference _to;

        public GeoTransformationClass()
        {
        }

        public GeoTransformationClass(int factoryCode)
        {
            FactoryCode = factoryCode;
            Name = "Transformation_" + factoryCode;
        }

        public string Name { get; set; }
        public int FactoryCode { get; private set; }

        public void PutSpatialReferences(ISpatialReference fromSpatialReference, ISpatialReference toSpatialReference)
        {
            _from = fromSpatialReference;
            _to = toSpatialReference;
        }

        public void GetSpatialReferences(out ISpatialReference fromSpatialReference, out ISpatialReference toSpatialReference)
        {
            fromSpatialReference = _from;
            toSpatialReference = _to;
        }
    }
}
