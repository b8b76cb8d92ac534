// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface IFeatureEdit
    {
        ISet Split(IGeometry splitter);
        void DeleteSet(ISet features);
    }
}
