// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    public interface IDisplayTransformation
    {
        IPoint ToMapPoint(int x, int y);
        void FromMapPoint(IPoint mapPoint, out int x, out int y);
        void TransformRect(IEnvelope mapRect, ref tagRECT deviceRect, int options);
    }
}
