// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Location
{
    public interface IEnumRouteIdentifyResult
    {
        int Count { get; }
        void Next(out IRouteLocation location, out IFeature feature);
        void Reset();
    }
}
