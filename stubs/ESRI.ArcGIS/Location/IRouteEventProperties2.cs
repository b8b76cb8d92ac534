// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Location
{
    public interface IRouteEventProperties2 : IRouteEventProperties
    {
        bool AddErrorField { get; set; }
        string ErrorFieldName { get; set; }
    }
}
