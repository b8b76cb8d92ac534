// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IPolycurve : ICurve
    {
        void SplitAtPoint(IPoint splitPoint, bool projectOnto, bool createPart, out bool splitHappened, out int newPartIndex, out int newSegmentIndex);
    }
}
