// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
namespace ESRI.ArcGIS.Catalog
{

    public interface IGxObjectUI
    {
        UID ContextMenu { get; }
        int LargeImage { get; }
        int LargeSelectedImage { get; }
        UID NewMenu { get; }
        int SmallImage { get; }
        int SmallSelectedImage { get; }
    }
}
