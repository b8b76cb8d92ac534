// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A point with x, y, z and m; NaN coordinates mean an empty point.</summary>
    public partial class PointClass : GeometryBase, IPoint
    {
        public double X { get; set; } = double.NaN;
        public double Y { get; set; } = double.NaN;
        public double Z { get; set; } = double.NaN;
        public double M { get; set; } = double.NaN;
        public int ID { get; set; }

        public override esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryPoint; }
        }

        public override bool IsEmpty
        {
            get { return double.IsNaN(X) || double.IsNaN(Y); }
        }

        public override void SetEmpty()
        {
            X = Y = Z = M = double.NaN;
        }

        public void PutCoords(double x, double y)
        {
            X = x;
            Y = y;
        }

        public void QueryCoords(out double x, out double y)
        {
            x = X;
            y = Y;
        }

        public override IClone Clone()
        {
            return (PointClass)MemberwiseClone();
        }
    }
}
