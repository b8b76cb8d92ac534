// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IGeometry
    {
        esriGeometryType GeometryType { get; }
        bool IsEmpty { get; }
        ISpatialReference SpatialReference { get; set; }
        void SetEmpty();
        IEnvelope Envelope { get; }
        esriGeometryDimension Dimension { get; }
        void QueryEnvelope(IEnvelope outEnvelope);
        void Project(ISpatialReference newReferenceSystem);
        void SnapToSpatialReference();
    }
}
