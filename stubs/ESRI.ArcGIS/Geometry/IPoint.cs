// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IPoint : IGeometry
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        double M { get; set; }
        int ID { get; set; }
        void PutCoords(double x, double y);
        void QueryCoords(out double x, out double y);
    }
}
