// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.Catalog
{
    /// <summary>
    /// A layer file (.lyr) in the catalog. Reading layer files is the host's work: the stand-in
    /// keeps the path, and Layer stays null until one is assigned.
    /// </summary>
    public class GxLayerClass : IGxLayer, IGxFile
    {
        public ILayer Layer { get; set; }
        public string Path { get; set; }
    }
}
