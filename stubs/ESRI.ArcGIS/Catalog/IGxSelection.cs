// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Catalog
{
    public interface IGxSelection
    {
        IGxObject Location { get; }
        void SetLocation(IGxObject location, object context);
    }
}
