// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface IFeatureClass : IObjectClass
    {
        ESRI.ArcGIS.Geometry.esriGeometryType ShapeType { get; }
        string ShapeFieldName { get; }
        esriFeatureType FeatureType { get; }
        int FeatureClassID { get; }
        IField LengthField { get; }
        IField AreaField { get; }
        IFeature CreateFeature();
        IFeatureBuffer CreateFeatureBuffer();
        IFeature GetFeature(int ID);
        IFeatureCursor GetFeatures(object fids, bool Recycling);
        int FeatureCount(IQueryFilter QueryFilter);
        IFeatureCursor Search(IQueryFilter filter, bool Recycling);
        IFeatureCursor Update(IQueryFilter filter, bool Recycling);
        IFeatureCursor Insert(bool useBuffering);
        ISelectionSet Select(IQueryFilter QueryFilter, esriSelectionType selType, esriSelectionOption selOption, IWorkspace selectionContainer);
        IFeatureDataset FeatureDataset { get; }
    }
}
