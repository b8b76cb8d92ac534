// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>An axis-parallel rectangle with z and m ranges; NaN bounds mean an empty envelope.</summary>
    public class EnvelopeClass : GeometryBase, IEnvelope
    {
        public double XMin { get; set; } = double.NaN;
        public double YMin { get; set; } = double.NaN;
        public double XMax { get; set; } = double.NaN;
        public double YMax { get; set; } = double.NaN;
        public double ZMin { get; set; } = double.NaN;
        public double ZMax { get; set; } = double.NaN;
        public double MMin { get; set; } = double.NaN;
        public double MMax { get; set; } = double.NaN;

        public override esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryEnvelope; }
        }

        public override bool IsEmpty
        {
            get { return double.IsNaN(XMin) || double.IsNaN(YMin) || double.IsNaN(XMax) || double.IsNaN(YMax); }
        }

        public double Width
        {
            get { return IsEmpty ? 0 : XMax - XMin; }
        }

        public double Height
        {
            get { return IsEmpty ? 0 : YMax - YMin; }
        }

        public override void SetEmpty()
        {
            XMin = YMin = XMax = YMax = ZMin = ZMax = MMin = MMax = double.NaN;
        }

        public void PutCoords(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = System.Math.Min(xMin, xMax);
            XMax = System.Math.Max(xMin, xMax);
            YMin = System.Math.Min(yMin, yMax);
            YMax = System.Math.Max(yMin, yMax);
        }

        /// <summary>Moves the envelope, keeping its size, so that its centre is at the point.</summary>
        public void CenterAt(IPoint p)
        {
            double hw = Width / 2, hh = Height / 2;
            PutCoords(p.X - hw, p.Y - hh, p.X + hw, p.Y + hh);
        }

        public void QueryCoords(out double xMin, out double yMin, out double xMax, out double yMax)
        {
            xMin = XMin;
            yMin = YMin;
            xMax = XMax;
            yMax = YMax;
        }

        /// <summary>
        /// Grows each side by dx/dy (asRatio false), or scales width and height by dx/dy about the
        /// centre (asRatio true).
        /// </summary>
        public void Expand(double dx, double dy, bool asRatio)
        {
            if (IsEmpty)
                return;
            if (asRatio)
            {
                double cx = (XMin + XMax) / 2, cy = (YMin + YMax) / 2;
                double hw = Width * dx / 2, hh = Height * dy / 2;
                PutCoords(cx - hw, cy - hh, cx + hw, cy + hh);
            }
            else
            {
                PutCoords(XMin - dx, YMin - dy, XMax + dx, YMax + dy);
            }
        }

        public void Union(IEnvelope inEnvelope)
        {
            if (inEnvelope == null || inEnvelope.IsEmpty)
                return;
            if (IsEmpty)
            {
                XMin = inEnvelope.XMin; YMin = inEnvelope.YMin; XMax = inEnvelope.XMax; YMax = inEnvelope.YMax;
                ZMin = inEnvelope.ZMin; ZMax = inEnvelope.ZMax; MMin = inEnvelope.MMin; MMax = inEnvelope.MMax;
                return;
            }
            XMin = System.Math.Min(XMin, inEnvelope.XMin);
            YMin = System.Math.Min(YMin, inEnvelope.YMin);
            XMax = System.Math.Max(XMax, inEnvelope.XMax);
            YMax = System.Math.Max(YMax, inEnvelope.YMax);
            ZMin = MinOf(ZMin, inEnvelope.ZMin);
            ZMax = MaxOf(ZMax, inEnvelope.ZMax);
            MMin = MinOf(MMin, inEnvelope.MMin);
            MMax = MaxOf(MMax, inEnvelope.MMax);
        }

        private static double MinOf(double a, double b)
        {
            return double.IsNaN(a) ? b : double.IsNaN(b) ? a : System.Math.Min(a, b);
        }

        private static double MaxOf(double a, double b)
        {
            return double.IsNaN(a) ? b : double.IsNaN(b) ? a : System.Math.Max(a, b);
        }

        /// <summary>Widens the envelope to take in a point (its z and m where they are numbers).</summary>
        internal void Include(IPoint point)
        {
            if (point == null || point.IsEmpty)
                return;
            if (IsEmpty)
            {
                XMin = XMax = point.X;
                YMin = YMax = point.Y;
            }
            else
            {
                XMin = System.Math.Min(XMin, point.X);
                XMax = System.Math.Max(XMax, point.X);
                YMin = System.Math.Min(YMin, point.Y);
                YMax = System.Math.Max(YMax, point.Y);
            }
            ZMin = MinOf(ZMin, point.Z);
            ZMax = MaxOf(ZMax, point.Z);
            MMin = MinOf(MMin, point.M);
            MMax = MaxOf(MMax, point.M);
        }

        public override IClone Clone()
        {
            return (EnvelopeClass)MemberwiseClone();
        }
    }
}
