// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPRouteMeasureEventProperties
    {
        string RouteIDFieldName { get; set; }
        string Type { get; set; }
        string FromMeasureFieldName { get; set; }
        string ToMeasureFieldName { get; set; }
    }
}
