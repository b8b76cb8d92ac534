// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IMSegmentation3 : IMSegmentation2
    {
        esriMMonotonicEnum MMonotonic { get; }
        void OrientByMs();
        void QueryFirstLastM(out double firstM, out double lastM);
        void CalibrateByDistance(IEnumVertex points, int updateHow, bool ignoreGaps, double cutoffDistance);
        void InsertMAtDistance(double m, double distance, bool asRatio, bool createPart, out bool splitHappened, out int partIndex, out int segmentIndex);
    }
}
