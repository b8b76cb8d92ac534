// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    public interface IGeometryBridge2 : IGeometryBridge
    {
        void SetWKSPoints(IPointCollection4 pointCollection, ref WKSPoint[] pointStructures);
    }
}
