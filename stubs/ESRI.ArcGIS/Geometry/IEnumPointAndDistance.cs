// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IEnumPointAndDistance
    {
        double DistanceAlongCurve { get; }
        double DistanceFromCurve { get; }
        void Next(out IPoint outPoint, out int partIndex, out int segmentIndex);
        void Reset();
    }
}
