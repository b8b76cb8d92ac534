// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IESRISpatialReferenceGEN2 : IESRISpatialReferenceGEN
    {
        void ExportToESRISpatialReference2(out string str, out int cBytesWrote);
    }
}
