// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface IGeoFeatureLayer : IFeatureLayer
    {
        ESRI.ArcGIS.Geodatabase.IFeatureCursor SearchDisplayFeatures(ESRI.ArcGIS.Geodatabase.IQueryFilter queryFilter, bool recycling);
    }
}
