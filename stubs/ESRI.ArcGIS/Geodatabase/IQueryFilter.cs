// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IQueryFilter
    {
        ESRI.ArcGIS.Geometry.ISpatialReference get_OutputSpatialReference(string FieldName);
        void set_OutputSpatialReference(string FieldName, ESRI.ArcGIS.Geometry.ISpatialReference OutputSpatialReference);
        string WhereClause { get; set; }
        string SubFields { get; set; }
        void AddField(string subField);
    }
}
