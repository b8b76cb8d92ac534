// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IPointCollection
    {
        int PointCount { get; }
        IPoint get_Point(int index);
        IndexedProperty<int, IPoint> Point { get; }
        void UpdatePoint(int index, IPoint inPoint);
        void AddPoint(IPoint inPoint, ref object before, ref object after);
        void QueryPoint(int index, IPoint outPoint);
        void RemovePoints(int index, int count);
        void ReplacePoints(int index, int comingIn, int goingAway, ref IPoint newPoints);
        IEnumVertex EnumVertices { get; }
    }
}
