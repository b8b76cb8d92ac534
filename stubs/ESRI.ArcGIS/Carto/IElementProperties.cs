// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface IElementProperties
    {
        string Name { get; set; }
        string Type { get; set; }
    }
}
