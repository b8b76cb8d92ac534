/*
 * The listener reacts to version events by releasing route locks in every LRS schema of the
 * version's workspace. When a version is posted, it releases the current version's locks on the
 * networks of each LRS that has conflict prevention enabled and whose default version is the post
 * target. When a version is deleted, it releases all of that version's locks in every schema whose
 * lock table grants delete. Errors are logged at debug level and swallowed, and each schema is
 * handled in its own try block so that one failure does not stop the rest.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public partial class VersionListener
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The version serves both as the source of the current version name and, through a cast to
        /// IFeatureWorkspace, as the workspace for the repositories. It may be null, and each use
        /// checks for that.
        /// </summary>
        private IVersion _version;

        #region Constructor

        /// <summary>
        /// The private constructor means outside code can only create a listener by supplying a
        /// version.
        /// </summary>
        private VersionListener() { }

        /// <summary>
        /// Create new object for the given version
        /// </summary>
        public VersionListener(IVersion version) { _version = version; }

        #endregion

        #region Version Listener

        /// <summary>
        /// The locks released belong to the current version, the one doing the posting, and
        /// targetVersionName decides which LRS networks are affected.
        /// </summary>
        private void OnPost(string targetVersionName)
        {
            string currentVersionName = "";
            if (_version != null)
            {
                currentVersionName = _version.VersionName;
            }

            _logger.Debug($"VersionListener - OnPost occured. Target version: {targetVersionName}. Current version: {currentVersionName}");
            
            // With a null version the current name is empty, so ReleaseLocks returns without doing
            // anything.
            ReleaseLocks(targetVersionName, currentVersionName);
        }

        private void OnDeleteVersion(string versionName)
        {
            string currentVersionName = "";
            if (_version != null)
            {
                currentVersionName = _version.VersionName;
            }

            _logger.Debug($"VersionListener - OnDeleteVersion occured. Deleted version: {versionName}. Current version: {currentVersionName}");

            ReleaseAllLocks(versionName);
        }

        #endregion

        #region Helpers

        private void ReleaseLocks(string targetVersionName, string currentVersionName)
        {
            IFeatureWorkspace workspace = _version as IFeatureWorkspace;
            // The method needs a workspace and both version names; without them no lock can be
            // matched, so it returns early.
            if (workspace == null || string.IsNullOrEmpty(targetVersionName) || string.IsNullOrEmpty(currentVersionName))
                return;

            DateTime start = DateTime.Now;

            try
            {
                // Each returned entry describes one schema that holds an Lrs_Metadata table. If
                // there are none, the method returns before the timing log below.
                var lrsProperties = GdbUtil.QualifyDatasetNameForAllSchemas(workspace as IWorkspace, esriDatasetType.esriDTTable, "Lrs_Metadata");
                if (lrsProperties.IsEmpty())
                    return;

                foreach (SDEDatasetProperties lrsProperty in lrsProperties)
                {
                    LrsRepository repository = new LrsRepository(workspace, lrsProperty.UserSchemaPrefix);
                    var list = repository.GetMultipleAsList(null, true, null, 100);
                    // This inner try makes a failure in one schema get logged and skipped, so the
                    // remaining schemas are still processed.
                    try
                    {
                        // The set removes duplicate network IDs when several LRS definitions list
                        // the same network, so each network is passed once.
                        HashSet<int> networkIDs = new HashSet<int>();
                        foreach (Lrs lrs in list)
                        {
                            // Only LRS definitions with conflict prevention, and whose default
                            // version is the target of the post, add their networks.
                            if (lrs.ConflictPreventionEnabled && targetVersionName == lrs.DefaultVersionName)
                            {
                                foreach (Network network in lrs.Networks)
                                {
                                    networkIDs.Add(network.NetworkId);
                                }
                            }
                        }

                        // A schema with no matching networks makes no lock-repository call.
                        if (networkIDs.Count > 0)
                        {
                            RouteLockRepository repLock = new RouteLockRepository(workspace, lrsProperty.UserSchemaPrefix);
                            repLock.ReleaseLocks(currentVersionName, networkIDs);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.DebugException(e.Message, e);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.DebugException(ex.Message, ex);
            }

            _logger.Debug("Release Locks was completed in {0} seconds.", (DateTime.Now - start).TotalSeconds);
        }

        private void ReleaseAllLocks(string versionName)
        {
            IFeatureWorkspace workspace = _version as IFeatureWorkspace;
            if (workspace == null)
                return;

            DateTime start = DateTime.Now;

            HashSet<string> userPrefixes = new HashSet<string>();

            try
            {
                // A deletion is handled by looking up each schema that holds an Lrs_Locks table,
                // not by reading the LRS metadata.
                var lockProperties = GdbUtil.QualifyDatasetNameForAllSchemas(workspace as IWorkspace, esriDatasetType.esriDTTable, "Lrs_Locks");
                if (lockProperties.IsEmpty())
                    return;

                foreach(SDEDatasetProperties lockProperty in lockProperties)
                {
                    // SQLPrivileges is a bit mask. A schema counts only when its delete bit is
                    // set, and the set collapses repeated prefixes.
                    if((lockProperty.SQLPrivileges & (int)EnumSdeSqlPriviliges.sdeSQLDelete) > 0)
                    {
                        userPrefixes.Add(lockProperty.UserSchemaPrefix);
                    }
                }

                foreach (string userPrefix in userPrefixes)
                {
                    try
                    {
                        RouteLockRepository repLock = new RouteLockRepository(workspace, userPrefix);
                        // Null is passed for the network set, where ReleaseLocks passes the
                        // collected IDs.
                        repLock.ReleaseLocks(versionName, null);
                    }
                    catch (Exception e)
                    {
                        _logger.DebugException(e.Message, e);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.DebugException(ex.Message, ex);
            }

            // The elapsed time covers the lookup of the lock tables and the releases, and it is
            // logged even when a release failed and was swallowed.
            _logger.Debug("Release Locks was completed in {0} seconds.", (DateTime.Now - start).TotalSeconds);
        }

        #endregion
    }
}
