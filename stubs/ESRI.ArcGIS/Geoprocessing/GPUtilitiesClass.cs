// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>Geoprocessing helpers; the in-memory workspace is one per process.</summary>
    public class GPUtilitiesClass : IGPUtilities2
    {
        private static readonly InMemoryWorkspace _inMemory = new InMemoryWorkspace();

        public object GetInMemoryWorkspace()
        {
            return _inMemory;
        }
    }
}
