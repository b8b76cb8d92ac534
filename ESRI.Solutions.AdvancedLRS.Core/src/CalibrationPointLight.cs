namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// only for output purpose
    /// </summary>
    public class CalibrationPointLight
    {
        public double X;
        public double Y;
        public double M;
        public double Z;
    }
}
