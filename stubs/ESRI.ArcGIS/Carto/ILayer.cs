// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface ILayer
    {
        string Name { get; set; }
        bool Valid { get; }
        bool Visible { get; set; }
        double MinimumScale { get; set; }
        double MaximumScale { get; set; }
    }
}
