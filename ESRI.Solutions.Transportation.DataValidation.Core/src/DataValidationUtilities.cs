using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using NLog;
using System;
using System.Diagnostics;
using System.IO;

namespace ESRI.Solutions.Transportation.DataValidation.Core
{
	/// <summary>
	/// This class contains common validation utilities
	/// </summary>
	public static class DataValidationUtilities
    {
		private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null when no factory recognizes the path or any step throws; errors are logged,
        /// never rethrown. A null path throws inside the try and also yields null.
        /// </summary>
        public static IWorkspace GetWorkspace(string workspacePath)
        {
			try
			{
				//Special handling for In_Memory Workspace
				if (workspacePath.Equals("in_memory", StringComparison.OrdinalIgnoreCase))
				{
					IGPUtilities2 gpUtilities = new GPUtilitiesClass();
					return (IWorkspace)gpUtilities.GetInMemoryWorkspace();
				}

				// A path that is neither folder nor file is treated as a connection file name and
				// looked up in the ArcCatalog folder of the active runtime.
				if (!Directory.Exists(workspacePath) && !File.Exists(workspacePath))
				{
					_logger.Info(string.Format("The workspace path '{0}' does not exist.", workspacePath));

					// The connection file may not exist at the given location, so look for it in the typical ArcCatalog folder.
					workspacePath = GetDatabaseConnectionDirectory(workspacePath);
					_logger.Info("Trying the workspace path '{0}' instead.", workspacePath);
				}

				IWorkspaceFactory workspaceFactory = null;
				string[] factoryProgIDs = new string[] {
					"esriDataSourcesGDB.FileGDBWorkspaceFactory",	// ArcGIS 10 GeoDB
					"esriDataSourcesGDB.SdeWorkspaceFactory",       // SDE Geodatabase
					"esriDataSourcesGDB.AccessWorkspaceFactory"     // PGDB
                };

				// Factories are tried in order and the first whose IsWorkspace accepts the path
				// opens it; a failing factory is logged and the next one is tried.
				foreach (string progID in factoryProgIDs)
				{
					try
					{
						// A null type means that ProgID is not registered on this machine, so the
						// factory is skipped.
						Type factoryType = Type.GetTypeFromProgID(progID);
						if (factoryType != null)
						{
							workspaceFactory = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
							if (workspaceFactory.IsWorkspace(workspacePath))
							{
								return workspaceFactory.OpenFromFile(workspacePath, 0);
							}
						}
					}
					catch (Exception ex)
					{
						_logger.ErrorException(ex.Message, ex);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.ErrorException(ex.Message, ex);
			}

            return null;
        }

		#region Private Methods
		/// <summary>
		/// Returns the typical ArcGIS folder location for the SDE configuration files
		/// </summary>
		/// <param name="workspacePath">The path or file name of the ~.sde connection file.</param>
		private static string GetDatabaseConnectionDirectory(string workspacePath)
		{
			ESRI.ArcGIS.RuntimeInfo runtimeInfo = ESRI.ArcGIS.RuntimeManager.ActiveRuntime; 
			_logger.Debug(string.Format("Active Runtime version: {0}, path: {1}, product: {2}", runtimeInfo.Version, runtimeInfo.Path, runtimeInfo.Product));

			// Product and version are joined with no separator, matching the per-version folder
			// name under AppData.
			string version = String.Format("{0}{1}", runtimeInfo.Product, runtimeInfo.Version);

			string catalogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); // ...\AppData\Roaming\ESRI\<product><version>\ArcCatalog
			catalogPath = Path.Combine(catalogPath, String.Format("ESRI\\{0}\\ArcCatalog", version));

			// Only the file name is kept, so any folder part of the original path is dropped.
			string workspaceName = Path.GetFileName(workspacePath);
			return Path.Combine(catalogPath, workspaceName);
		}
		#endregion
	}
}
