// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; set; }
        string DisplayField { get; set; }
        bool Selectable { get; set; }
    }
}
