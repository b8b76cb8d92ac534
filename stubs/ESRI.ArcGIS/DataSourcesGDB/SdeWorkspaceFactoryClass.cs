// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    /// <summary>
    /// Opens enterprise geodatabases: a connection (INSTANCE or DATABASE, and VERSION; or a
    /// connection file, on the default version) gives a stand-in workspace on that version, kept
    /// in memory for the life of the process, one per database and version.
    /// </summary>
    public class SdeWorkspaceFactoryClass : IWorkspaceFactory
    {
        private const string ClassId = "{D9B4FA40-D6D9-11D1-AA81-00C04FA33A15}";
        private static readonly Dictionary<string, InMemoryVersionedWorkspace> _workspaces = new Dictionary<string, InMemoryVersionedWorkspace>(StringComparer.OrdinalIgnoreCase);

        public UID GetClassID()
        {
            return new UIDClass { Value = ClassId };
        }

        private static InMemoryVersionedWorkspace Get(string database, string version)
        {
            version = string.IsNullOrEmpty(version) ? InMemoryVersionedWorkspace.DefaultVersionName : version;
            lock (_workspaces)
            {
                InMemoryVersionedWorkspace workspace;
                string key = (database ?? string.Empty) + "|" + version;
                if (!_workspaces.TryGetValue(key, out workspace))
                    _workspaces[key] = workspace = new InMemoryVersionedWorkspace(database ?? string.Empty, version);
                return workspace;
            }
        }

        public IWorkspace Open(IPropertySet ConnectionProperties, int hWnd)
        {
            Func<string, string> property = name =>
            {
                try { return Convert.ToString(ConnectionProperties.GetProperty(name)); }
                catch (Exception) { return null; }
            };
            string database = property("DATABASE");
            return Get(string.IsNullOrEmpty(database) ? property("INSTANCE") : database, property("VERSION"));
        }

        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return Get(fileName, null);
        }

        public bool IsWorkspace(string fileName)
        {
            lock (_workspaces)
                return _workspaces.ContainsKey((fileName ?? string.Empty) + "|" + InMemoryVersionedWorkspace.DefaultVersionName);
        }

        public IWorkspaceName Create(string parentDirectory, string Name, IPropertySet ConnectionProperties, int hWnd)
        {
            string path = string.IsNullOrEmpty(parentDirectory) ? Name : System.IO.Path.Combine(parentDirectory, Name);
            return (IWorkspaceName)((IDataset)Get(path, null)).FullName;
        }
    }
}
