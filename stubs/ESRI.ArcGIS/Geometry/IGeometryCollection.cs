// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IGeometryCollection
    {
        int GeometryCount { get; }
        IGeometry get_Geometry(int index);
        IndexedProperty<int, IGeometry> Geometry { get; }
        void AddGeometry(IGeometry inGeometry, ref object before, ref object after);
        void AddGeometry(IGeometry inGeometry, object before = null, object after = null);
        void AddGeometryCollection(IGeometryCollection newGeometries);
        void InsertGeometries(int index, int count, IGeometry newGeometries);
        void RemoveGeometries(int index, int count);
        void GeometriesChanged();
    }
}
