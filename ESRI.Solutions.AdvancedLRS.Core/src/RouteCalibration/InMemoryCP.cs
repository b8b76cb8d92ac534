namespace ESRI.Solutions.AdvancedLRS.Core.RouteCalibration
{
    /// <summary>
    /// Holds a point's measure, distance, X, Y and Z values and its part and segment position in the geometry.
    /// </summary>
    public class InMemoryCP
    {
        public double Measure;
        public double Distance;
        public double X;
        public double Y;
        public double Z;
        public int Part;
        public int Segment;
    }
}
