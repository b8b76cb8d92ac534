// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFeatureType
    {
        esriFTSimple = 1,
        esriFTSimpleJunction = 7,
        esriFTSimpleEdge = 8,
        esriFTComplexJunction = 9,
        esriFTComplexEdge = 10,
        esriFTAnnotation = 11
    }
}
