// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IMSegmentation
    {
        double MMin { get; }
        double MMax { get; }
        object GetMsAtDistance(double distance, bool asRatio);
        IGeometryCollection GetPointsAtM(double m, double lateralOffset);
        IGeometryCollection GetSubcurveBetweenMs(double fromM, double toM);
        void SetAndInterpolateMsBetween(double fromM, double toM);
    }
}
