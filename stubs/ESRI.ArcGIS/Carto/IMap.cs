// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface IMap
    {
        string Name { get; set; }
        int LayerCount { get; }
        ILayer get_Layer(int index);
        IEnumLayer get_Layers(ESRI.ArcGIS.esriSystem.UID uid, bool recursive);
        void AddLayer(ILayer layer);
        void DeleteLayer(ILayer layer);
        IndexedProperty<int, ILayer> Layer { get; }
        IndexedProperty<ESRI.ArcGIS.esriSystem.UID, bool, IEnumLayer> Layers { get; }
        ESRI.ArcGIS.Geometry.ISpatialReference SpatialReference { get; set; }
        ESRI.ArcGIS.esriSystem.esriUnits MapUnits { get; set; }
    }
}
