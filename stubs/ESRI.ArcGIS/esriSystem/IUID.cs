// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IUID
    {
        object Value { get; set; }
        int SubType { get; set; }
    }
}
