// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IEnvelope : IGeometry
    {
        double XMin { get; set; }
        double YMin { get; set; }
        double XMax { get; set; }
        double YMax { get; set; }
        double ZMin { get; set; }
        double ZMax { get; set; }
        double MMin { get; set; }
        double MMax { get; set; }
        double Width { get; }
        double Height { get; }
        void PutCoords(double xMin, double yMin, double xMax, double yMax);
        void Expand(double dx, double dy, bool asRatio);
        void Union(IEnvelope inEnvelope);
        void CenterAt(IPoint p);
        void QueryCoords(out double xMin, out double yMin, out double xMax, out double yMax);
    }
}
