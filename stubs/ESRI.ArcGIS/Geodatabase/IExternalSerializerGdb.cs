// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IExternalSerializerGdb
    {
        void WriteGeometry(string name, ESRI.ArcGIS.Geometry.IGeometry geometry);
    }
}
