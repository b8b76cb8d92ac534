// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ISpatialReferenceResolution
    {
        double MResolution { get; set; }
        double get_XYResolution(bool bStandardUnits);
        void set_XYResolution(bool bStandardUnits, double xyResolution);
        double get_ZResolution(bool bStandardUnits);
        void set_ZResolution(bool bStandardUnits, double zResolution);
    }
}
