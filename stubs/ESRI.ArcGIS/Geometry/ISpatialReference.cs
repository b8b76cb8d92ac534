// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ISpatialReference
    {
        string Name { get; }
        string Abbreviation { get; }
        string Alias { get; }
        string Remarks { get; }
        int FactoryCode { get; }
        int PrecisionImpl { get; }
        int PrecisionExImpl { get; }
        int SpatialReferenceImpl { get; }
        bool HasXYPrecision();
        bool HasZPrecision();
        bool HasMPrecision();
        void GetDomain(out double xMin, out double xMax, out double yMin, out double yMax);
        void GetFalseOriginAndUnits(out double falseX, out double falseY, out double xyUnits);
        void GetMDomain(out double outMMin, out double outMMax);
        void GetMFalseOriginAndUnits(out double falseM, out double mUnits);
        void GetZDomain(out double outZMin, out double outZMax);
        void GetZFalseOriginAndUnits(out double falseZ, out double zUnits);
        ILinearUnit ZCoordinateUnit { get; }
        void SetDomain(double xMin, double xMax, double yMin, double yMax);
        void SetZDomain(double inZMin, double inZMax);
        void SetMDomain(double inMMin, double inMMax);
        void SetFalseOriginAndUnits(double falseX, double falseY, double xyUnits);
        void SetZFalseOriginAndUnits(double falseZ, double zUnits);
        void SetMFalseOriginAndUnits(double falseM, double mUnits);
    }
}
