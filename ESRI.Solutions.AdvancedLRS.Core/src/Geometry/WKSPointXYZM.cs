namespace ESRI.Solutions.AdvancedLRS.Core.Geometry
{
    /// <summary>
    /// Temporary wrapper until we have our own unmanaged geometry structures implemented and exposed as public API.
    /// </summary>
    internal struct WKSPointXYZM // in  ...arcgisengine\developerkit10.2\include\wksinternal.h (DK 10.2)
    {
        // Fields
        public double X;
        /// <summary>
        /// Field order X, Y, Z, M fixes the memory layout, so it has to stay aligned with the
        /// native structure it mirrors.
        /// </summary>
        public double Y;
        public double Z;
        public double M;
    }
}
