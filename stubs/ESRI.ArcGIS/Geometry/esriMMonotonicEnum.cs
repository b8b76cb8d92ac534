// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public enum esriMMonotonicEnum
    {
        esriMMonotonicIncreasing = 1,
        esriMMonotonicDecreasing = 2,
        esriMMonotonicNotMonotonic = 4
    }
}
