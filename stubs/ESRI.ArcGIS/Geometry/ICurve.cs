// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ICurve : IGeometry
    {
        double Length { get; }
        IPoint FromPoint { get; set; }
        IPoint ToPoint { get; set; }
        bool IsClosed { get; }
        void ReverseOrientation();
    }
}
