// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IPointCollection
    {
        int PointCount { get; }
        IPoint get_Point(int index);
        void AddPoint(IPoint inPoint, ref object before, ref object after);
    }
}
