// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>The workspace named "in_memory": it lives only as long as the process.</summary>
    public class InMemoryWorkspace : IWorkspace
    {
        public string PathName
        {
            get { return "in_memory"; }
        }
    }
}
