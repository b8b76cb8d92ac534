// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ISegment : ICurve
    {
        void PutVertexAttributes(esriGeometryAttributes attributeType, double fromValue, double toValue);
    }
}
