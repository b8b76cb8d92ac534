using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using NLog;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Model
{
    /// <summary>
	/// Workspace LRS info.
	/// </summary>
    internal class WorkspaceLrs
    {
		/// <summary>
		///  Workspace object
		/// </summary>
		public readonly IWorkspace Workspace;
        /// <summary>
        /// Never null; a failed read is stored as an empty list.
        /// </summary>
        public readonly IList<Lrs> LrsList;

        /// <summary>
        /// Create and init an instance.
        /// </summary>
        /// <param name="workspace">workspace</param>
        /// <param name="lrsList">LRS list for workspace</param>
        public WorkspaceLrs(IWorkspace workspace, IList<Lrs> lrsList)
        {
            Workspace = workspace;
            LrsList = lrsList;
        }
    }

    /// <summary>
    /// Workspace LRS cache.
    /// </summary>
    internal class WorkspaceLrsCache
    {
        /// <summary>
        /// NLog logger.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private IList<WorkspaceLrs> _cache = new List<WorkspaceLrs>();

        /// <summary>
        /// Lookup LRS list for workspace.
        /// </summary>
        /// <param name="workspace">workspace</param>
        /// <returns>list of lrs objects for the workspace</returns>
        public IList<Lrs> Lookup(IWorkspace workspace)
        {
            if (workspace == null)
            {
                return new List<Lrs>();
            }

            // Workspaces are compared with IsSameWorkspace, not by reference, so separate objects
            // for one database share an entry.
            WorkspaceLrs info = _cache.FirstOrDefault(it => WorkspaceExtensionMethods.IsSameWorkspace(it.Workspace, workspace));
            if (info != null)
            {
                return info.LrsList;
            }

            IList<Lrs> lrsList = null;

			try
			{
				// A read failure is logged, and the empty result is cached so the same workspace
				// is not read again.
				lrsList = LrsRepository.GetMultipleAsList((IFeatureWorkspace)workspace, (IQueryFilter)null);
			}
			catch (System.Exception exc)
			{
				_logger.ErrorException("Unable to read LRS metadata.", exc);
			}
            lrsList = lrsList ?? new List<Lrs>();

			_cache.Add(new WorkspaceLrs(workspace, lrsList));

            return lrsList;
        }
    }
}
