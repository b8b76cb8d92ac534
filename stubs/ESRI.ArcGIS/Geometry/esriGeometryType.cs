// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType
    {
        esriGeometryNull = 0,
        esriGeometryPoint = 1,
        esriGeometryMultipoint = 2,
        esriGeometryPolyline = 3,
        esriGeometryPolygon = 4,
        esriGeometryEnvelope = 5,
        esriGeometryPath = 6,
        esriGeometryAny = 7,
        esriGeometryLine = 13,
        esriGeometryMultiPatch = 9,
        esriGeometryRing = 11,
        esriGeometryCircularArc = 14,
        esriGeometryBezier3Curve = 15,
        esriGeometryEllipticArc = 16,
        esriGeometryBag = 17,
        esriGeometryTriangleStrip = 18,
        esriGeometryTriangleFan = 19,
        esriGeometryRay = 20,
        esriGeometrySphere = 21,
        esriGeometryTriangles = 22
    }
}
