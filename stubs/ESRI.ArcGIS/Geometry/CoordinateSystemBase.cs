// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// What the stand-in's coordinate systems share: the well-known id and name, the x/y, z and m
    /// false origins and units (which give their domains), resolutions and tolerances.
    /// </summary>
    public abstract class CoordinateSystemBase : ISpatialReference, ISpatialReferenceResolution, ISpatialReferenceTolerance, IClone
    {
        // A grid of 2^53 steps above the false origin, as the host's high-precision references use.
        private const double GridSteps = 9007199254740990;

        private double _falseX, _falseY, _xyUnits;
        private double _falseZ = -100000, _zUnits = 10000;
        private double _falseM = -100000, _mUnits = 10000;

        protected CoordinateSystemBase(int factoryCode, string name, double falseX, double falseY, double xyUnits)
        {
            FactoryCode = factoryCode;
            Name = name;
            _falseX = falseX;
            _falseY = falseY;
            _xyUnits = xyUnits;
            XYTolerance = 10 / xyUnits;
            ZTolerance = MTolerance = 0.001;
        }

        public string Name { get; protected set; }
        public string Abbreviation { get { return string.Empty; } }
        public string Alias { get { return string.Empty; } }
        public string Remarks { get { return string.Empty; } }
        public int FactoryCode { get; protected set; }
        public int PrecisionImpl { get { return 1; } }
        public int PrecisionExImpl { get { return 1; } }
        public int SpatialReferenceImpl { get { return 0; } }

        public bool HasXYPrecision() { return true; }
        public bool HasZPrecision() { return true; }
        public bool HasMPrecision() { return true; }

        public void GetDomain(out double xMin, out double xMax, out double yMin, out double yMax)
        {
            xMin = _falseX;
            xMax = _falseX + GridSteps / _xyUnits;
            yMin = _falseY;
            yMax = _falseY + GridSteps / _xyUnits;
        }

        public void GetFalseOriginAndUnits(out double falseX, out double falseY, out double xyUnits)
        {
            falseX = _falseX;
            falseY = _falseY;
            xyUnits = _xyUnits;
        }

        public void SetFalseOriginAndUnits(double falseX, double falseY, double xyUnits)
        {
            _falseX = falseX;
            _falseY = falseY;
            _xyUnits = xyUnits;
        }

        public void GetZDomain(out double outZMin, out double outZMax)
        {
            outZMin = _falseZ;
            outZMax = _falseZ + GridSteps / _zUnits;
        }

        public void GetZFalseOriginAndUnits(out double falseZ, out double zUnits)
        {
            falseZ = _falseZ;
            zUnits = _zUnits;
        }

        public void SetZFalseOriginAndUnits(double falseZ, double zUnits)
        {
            _falseZ = falseZ;
            _zUnits = zUnits;
        }

        public void GetMDomain(out double outMMin, out double outMMax)
        {
            outMMin = _falseM;
            outMMax = _falseM + GridSteps / _mUnits;
        }

        public void GetMFalseOriginAndUnits(out double falseM, out double mUnits)
        {
            falseM = _falseM;
            mUnits = _mUnits;
        }

        public void SetMFalseOriginAndUnits(double falseM, double mUnits)
        {
            _falseM = falseM;
            _mUnits = mUnits;
        }

        /// <summary>A domain sets the false origin at its minimum and the units that fit it in the grid.</summary>
        public void SetDomain(double xMin, double xMax, double yMin, double yMax)
        {
            _falseX = xMin;
            _falseY = yMin;
            _xyUnits = GridSteps / System.Math.Max(xMax - xMin, yMax - yMin);
        }

        public void SetZDomain(double inZMin, double inZMax)
        {
            _falseZ = inZMin;
            _zUnits = GridSteps / (inZMax - inZMin);
        }

        public void SetMDomain(double inMMin, double inMMax)
        {
            _falseM = inMMin;
            _mUnits = GridSteps / (inMMax - inMMin);
        }

        /// <summary>Heights are in metres.</summary>
        public ILinearUnit ZCoordinateUnit
        {
            get { return new LinearUnitClass(); }
        }

        public double get_ZResolution(bool bStandardUnits)
        {
            return 1 / _zUnits;
        }

        public void set_ZResolution(bool bStandardUnits, double zResolution)
        {
            _zUnits = 1 / zResolution;
        }

        public bool IsXYToleranceEqual(ISpatialReference otherSR)
        {
            ISpatialReferenceTolerance other = otherSR as ISpatialReferenceTolerance;
            return other != null && other.XYTolerance == XYTolerance;
        }

        public bool IsZToleranceEqual(ISpatialReference otherSR)
        {
            ISpatialReferenceTolerance other = otherSR as ISpatialReferenceTolerance;
            return other != null && other.ZTolerance == ZTolerance;
        }

        /// <summary>The resolution is the size of one grid step (the inverse of the units).</summary>
        public double get_XYResolution(bool bStandardUnits)
        {
            return 1 / _xyUnits;
        }

        public void set_XYResolution(bool bStandardUnits, double xyResolution)
        {
            _xyUnits = 1 / xyResolution;
        }

        public double MResolution
        {
            get { return 1 / _mUnits; }
            set { _mUnits = 1 / value; }
        }

        public double XYTolerance { get; set; }
        public double ZTolerance { get; set; }
        public double MTolerance { get; set; }

        /// <summary>
        /// In this stub only a NaN tolerance is flagged and any other value, even zero or negative,
        /// passes as valid, unlike ArcObjects, which also reports a tolerance that is too small for
        /// the reference.
        /// </summary>
        public esriSRToleranceEnum XYToleranceValid { get { return Check(XYTolerance); } }
        public esriSRToleranceEnum ZToleranceValid { get { return Check(ZTolerance); } }
        public esriSRToleranceEnum MToleranceValid { get { return Check(MTolerance); } }

        private static esriSRToleranceEnum Check(double tolerance)
        {
            return double.IsNaN(tolerance) ? esriSRToleranceEnum.esriSRToleranceIsNaN : esriSRToleranceEnum.esriSRToleranceOK;
        }

        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public IClone Clone()
        {
            return (IClone)MemberwiseClone();
        }
    }
}
