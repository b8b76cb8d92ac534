using System;
using System.IO;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public partial class RouteExporterController
    {
        /// <summary>
        /// Creates the temporary file geodatabase the export tables are written to: Export.gdb in
        /// the given folder, the name the zip gives it. A geodatabase left there by an earlier
        /// export is replaced. Returns false, after logging why, when it cannot be created.
        /// </summary>
        private bool CreateFGDB(string directory, out IWorkspace workspace)
        {
            workspace = null;
            try
            {
                string name = Resources.Export + ".gdb";
                string path = Path.Combine(directory, name);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }

                IWorkspaceFactory workspaceFactory = new FileGDBWorkspaceFactoryClass();
                IWorkspaceName workspaceName = workspaceFactory.Create(directory, name, null, 0);
                workspace = ((IName)workspaceName).Open() as IWorkspace;
                return workspace != null;
            }
            catch (Exception ex)
            {
                Logger.InfoException("CreateFGDB() failed: " + ex.Message, ex);
                return false;
            }
        }
    }
}
