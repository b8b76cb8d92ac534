// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Makes in-memory workspaces: one per path (or DATABASE connection property), kept for the
    /// life of the process, so opening the same path twice gives the same workspace.
    /// </summary>
    public class InMemoryWorkspaceFactoryClass : IWorkspaceFactory
    {
        public const string ProgID = "esriDataSourcesGDB.InMemoryWorkspaceFactory";
        private const string ClassId = "{7F2BC55C-B902-43D0-A566-AA47EA9FDA2C}";
        private static readonly Dictionary<string, InMemoryWorkspace> _workspaces = new Dictionary<string, InMemoryWorkspace>(StringComparer.OrdinalIgnoreCase);

        public UID GetClassID()
        {
            return new UIDClass { Value = ClassId };
        }

        internal static InMemoryWorkspace Get(string path)
        {
            // "in_memory" is the geoprocessing scratch workspace itself.
            if (string.Equals(path, "in_memory", StringComparison.OrdinalIgnoreCase))
                return (InMemoryWorkspace)new ESRI.ArcGIS.Geoprocessing.GPUtilitiesClass().GetInMemoryWorkspace();
            lock (_workspaces)
            {
                InMemoryWorkspace workspace;
                if (!_workspaces.TryGetValue(path ?? string.Empty, out workspace))
                    _workspaces[path ?? string.Empty] = workspace = new InMemoryWorkspace(path ?? string.Empty);
                return workspace;
            }
        }

        /// <summary>The workspaces opened so far (the browse dialog lists their datasets).</summary>
        internal static List<InMemoryWorkspace> Opened()
        {
            lock (_workspaces)
                return new List<InMemoryWorkspace>(_workspaces.Values);
        }

        public IWorkspace Open(IPropertySet ConnectionProperties, int hWnd)
        {
            object names, values;
            ConnectionProperties.GetAllProperties(out names, out values);
            int index = System.Array.FindIndex((object[])names, n => string.Equals(Convert.ToString(n), "DATABASE", StringComparison.OrdinalIgnoreCase));
            return Get(index < 0 ? string.Empty : Convert.ToString(((object[])values)[index]));
        }

        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return Get(fileName);
        }

        public bool IsWorkspace(string fileName)
        {
            lock (_workspaces)
                return _workspaces.ContainsKey(fileName ?? string.Empty);
        }

        public IWorkspaceName Create(string parentDirectory, string Name, IPropertySet ConnectionProperties, int hWnd)
        {
            string path = string.IsNullOrEmpty(parentDirectory) ? Name : System.IO.Path.Combine(parentDirectory, Name);
            return (IWorkspaceName)((IDataset)Get(path)).FullName;
        }
    }
}
