// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Next gives an OID of -1 once there are no more differences.
    /// </summary>
    public interface IDifferenceCursorEx
    {
        void Next(out int oid, out IRow sourceRow, out IRow differenceRow, out ESRI.ArcGIS.esriSystem.ILongArray differenceFieldIndices);
    }
}
