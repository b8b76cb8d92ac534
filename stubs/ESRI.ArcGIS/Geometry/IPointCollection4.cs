// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    public interface IPointCollection4 : IPointCollection
    {
        void QueryWKSPoints(int index, int count, out WKSPoint pointStructures);
        void QueryWKSPointZs(int index, int count, out WKSPointZ pointStructures);
    }
}
