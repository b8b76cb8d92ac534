// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Carto
{

    public delegate void IMapEvents_FeatureClassChangedEventHandler(IFeatureClass oldClass, IFeatureClass newClass);
    public delegate void IMapEvents_VersionChangedEventHandler(IVersion oldVersion, IVersion newVersion);

    public interface IMapEvents_Event
    {
        event IMapEvents_FeatureClassChangedEventHandler FeatureClassChanged;
        event IMapEvents_VersionChangedEventHandler VersionChanged;
    }
}
