// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDifferenceCursor
    {
        /// <summary>The next differing row; OID is -1 once the cursor is exhausted.</summary>
        void Next(out int OID, out IRow differenceRow);
    }
}
