// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// The name of a workspace (its path). Opening it reaches the in-memory workspaces only (the
    /// geoprocessing one and those of the in-memory workspace factory).
    /// </summary>
    public class WorkspaceNameClass : IWorkspaceName, IName
    {
        public string PathName { get; set; }
        public string WorkspaceFactoryProgID { get; set; }
        public ESRI.ArcGIS.esriSystem.IPropertySet ConnectionProperties { get; set; }
        public string BrowseName { get; set; }

        public string Category
        {
            get { return null; }
        }

        /// <summary>A path names a local database; no factory stands behind it here.</summary>
        public esriWorkspaceType Type
        {
            get { return esriWorkspaceType.esriLocalDatabaseWorkspace; }
        }

        public IWorkspaceFactory WorkspaceFactory
        {
            get { return null; }
        }

        public string NameString
        {
            get { return PathName; }
            set { PathName = value; }
        }

        public object Open()
        {
            var inMemory = new ESRI.ArcGIS.Geoprocessing.GPUtilitiesClass().GetInMemoryWorkspace() as IWorkspace;
            if (inMemory != null && string.Equals(PathName, inMemory.PathName, System.StringComparison.OrdinalIgnoreCase))
                return inMemory;
            var factory = new InMemoryWorkspaceFactoryClass();
            if (factory.IsWorkspace(PathName))
                return factory.OpenFromFile(PathName, 0);
            if (string.Equals(WorkspaceFactoryProgID, InMemoryWorkspaceFactoryClass.ProgID, System.StringComparison.OrdinalIgnoreCase))
                return InMemoryWorkspaceFactoryClass.Get(PathName);
            throw new System.Runtime.InteropServices.COMException("Cannot open workspace " + PathName);
        }
    }
}
