// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IFeatureCursor
    {
        IFields Fields { get; }
        int FindField(string name);
        IFeature NextFeature();
        object InsertFeature(IFeatureBuffer buffer);
        void UpdateFeature(IFeature feature);
        void DeleteFeature();
        void Flush();
    }
}
