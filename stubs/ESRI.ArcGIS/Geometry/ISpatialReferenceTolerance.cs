// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ISpatialReferenceTolerance
    {
        double XYTolerance { get; set; }
        double MTolerance { get; set; }
        double ZTolerance { get; set; }
        esriSRToleranceEnum XYToleranceValid { get; }
        esriSRToleranceEnum MToleranceValid { get; }
        esriSRToleranceEnum ZToleranceValid { get; }
        bool IsXYToleranceEqual(ISpatialReference otherSR);
        bool IsZToleranceEqual(ISpatialReference otherSR);
    }
}
