// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    /// <summary>
    /// Makes and opens file geodatabases. The stand-in keeps a geodatabase's data in memory (one
    /// workspace per path, as the in-memory factory does); Create also makes the .gdb folder on
    /// disk, so the path exists as a folder.
    /// </summary>
    public class FileGDBWorkspaceFactoryClass : IWorkspaceFactory
    {
        public const string ProgID = "esriDataSourcesGDB.FileGDBWorkspaceFactory";
        private const string ClassId = "{71FE75F0-EA0C-4406-873E-B7D53748AE7E}";
        private readonly InMemoryWorkspaceFactoryClass _store = new InMemoryWorkspaceFactoryClass();

        public UID GetClassID()
        {
            return new UIDClass { Value = ClassId };
        }

        public IWorkspace Open(IPropertySet ConnectionProperties, int hWnd)
        {
            return _store.Open(ConnectionProperties, hWnd);
        }

        public IWorkspaceName Create(string parentDirectory, string Name, IPropertySet ConnectionProperties, int hWnd)
        {
            string path = string.IsNullOrEmpty(parentDirectory) ? Name : System.IO.Path.Combine(parentDirectory, Name);
            System.IO.Directory.CreateDirectory(path);
            return _store.Create(parentDirectory, Name, ConnectionProperties, hWnd);
        }

        /// <summary>A path is a file geodatabase when it was created or opened here, or is a .gdb folder.</summary>
        public bool IsWorkspace(string fileName)
        {
            return _store.IsWorkspace(fileName)
                || (!string.IsNullOrEmpty(fileName) && fileName.TrimEnd('\\', '/').EndsWith(".gdb", System.StringComparison.OrdinalIgnoreCase) && System.IO.Directory.Exists(fileName));
        }

        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return _store.OpenFromFile(fileName, hWnd);
        }
    }
}
