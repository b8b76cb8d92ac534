// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IZ2 : IZ, IZCollection
    {
        void SetNonSimpleZs(double zLevel);
    }
}
