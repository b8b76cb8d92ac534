using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Route helpers shared by the tools: the route id fields of a network, the version checks of
    /// conflict prevention (reconcile required, surrogate versions, versions of an LRS, routes
    /// changed in a version) and the acquiring of a single route lock.
    /// </summary>
    public static class LrsRouteUtils
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The kinds of version differences that mean a row was edited in the child version.
        /// </summary>
        private static readonly esriDifferenceType[] ChildEditDifferenceTypes =
        {
            esriDifferenceType.esriDifferenceTypeInsert,
            esriDifferenceType.esriDifferenceTypeUpdateNoChange,
            esriDifferenceType.esriDifferenceTypeUpdateUpdate,
            esriDifferenceType.esriDifferenceTypeUpdateDelete,
            esriDifferenceType.esriDifferenceTypeDeleteNoChange,
            esriDifferenceType.esriDifferenceTypeDeleteUpdate
        };

        #region Route id fields

        /// <summary>
        /// The fields of the network feature class that make up the route id, in route id order.
        /// Route fields missing from the feature class are left out. Null without an LRS or network.
        /// </summary>
        public static ICollection<IField> GetRouteIdFields(this Lrs lrs, Network network)
        {
            if (lrs == null || network == null)
                return null;

            var networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
            if (networkFeatureClass == null)
                return null;

            var routeIdFields = new List<IField>();
            foreach (var routeFieldName in network.GetRouteFieldNames())
            {
                if (string.IsNullOrEmpty(routeFieldName.Name))
                    continue;
                int index = networkFeatureClass.FindField(routeFieldName.Name);
                if (index > -1)
                    routeIdFields.Add(networkFeatureClass.Fields.get_Field(index));
            }
            return routeIdFields;
        }

        /// <summary>
        /// Pairs each route id field name with the value at the same position (null where there are
        /// fewer values than fields). A repeated field name keeps its first value.
        /// </summary>
        public static Dictionary<string, string> GetRouteIdFieldNamesAndValues(ICollection<IField> routeIdFields, List<string> routeIdValues)
        {
            var result = new Dictionary<string, string>();
            if (routeIdFields == null)
                return result;

            int index = 0;
            foreach (var field in routeIdFields)
            {
                var value = routeIdValues != null && index < routeIdValues.Count ? routeIdValues[index] : null;
                index++;
                if (field == null || string.IsNullOrEmpty(field.Name) || result.ContainsKey(field.Name))
                    continue;
                result.Add(field.Name, value);
            }
            return result;
        }

        #endregion

        #region Versions

        /// <summary>
        /// True when conflict prevention is on and the LRS's lock root version (DefaultVersionName)
        /// has changed since the current version last reconciled with it; locks must not be taken
        /// then. versionName is the version to reconcile with.
        /// </summary>
        public static bool ReconcileRequired(Lrs lrs, out string versionName)
        {
            versionName = lrs?.DefaultVersionName;
            var version = lrs?.FeatureWorkspace as IVersion2;
            if (version == null || !lrs.ConflictPreventionEnabled || string.IsNullOrEmpty(versionName))
                return false;

            var versionedWorkspace = version as IVersionedWorkspace;
            return versionedWorkspace != null && versionedWorkspace.IsParentVersionChanged(versionName, version.VersionName);
        }

        /// <summary>
        /// True when conflict prevention is on and the current version is not a child of the lock
        /// root version but a deeper descendant of it. The child of the lock root on the way down
        /// then stands in (as surrogate) for the current version. surrogateVersionName is that child,
        /// currentVersionName the connected version.
        /// </summary>
        public static bool ConnectedToSurrogateAncestor(Lrs lrs, out string surrogateVersionName, out string currentVersionName)
        {
            surrogateVersionName = null;
            currentVersionName = null;
            var version = lrs?.FeatureWorkspace as IVersion;
            if (version == null || !lrs.ConflictPreventionEnabled || string.IsNullOrEmpty(lrs.DefaultVersionName))
                return false;

            currentVersionName = version.VersionName;

            // The versions from the current one up to (not including) the lock root.
            var lineage = new List<string>();
            bool lockRootFound = false;
            for (var versionInfo = version.VersionInfo; versionInfo != null; versionInfo = versionInfo.Parent)
            {
                if (IsSameVersionName(versionInfo.VersionName, lrs.DefaultVersionName))
                {
                    lockRootFound = true;
                    break;
                }
                lineage.Add(versionInfo.VersionName);
            }

            if (!lockRootFound || lineage.Count < 2)
                return false;

            surrogateVersionName = lineage[lineage.Count - 1];
            return true;
        }

        /// <summary>
        /// The lock root version of the LRS (the workspace's default version when none is set) and
        /// every version below it. Versions that cannot be opened are left out.
        /// </summary>
        public static List<IVersion> GetVersions(Lrs lrs)
        {
            var versions = new List<IVersion>();
            var versionedWorkspace = lrs?.FeatureWorkspace as IVersionedWorkspace;
            if (versionedWorkspace == null)
                return versions;

            string rootName = lrs.DefaultVersionName;
            if (string.IsNullOrEmpty(rootName))
                rootName = versionedWorkspace.DefaultVersion.IfNotNull(v => v.VersionName);
            if (string.IsNullOrEmpty(rootName))
                return versions;

            var enumVersionInfo = versionedWorkspace.Versions;
            enumVersionInfo.Reset();
            IVersionInfo versionInfo;
            while ((versionInfo = enumVersionInfo.Next()) != null)
            {
                bool belongsToRoot = false;
                for (var info = versionInfo; info != null; info = info.Parent)
                {
                    if (IsSameVersionName(info.VersionName, rootName))
                    {
                        belongsToRoot = true;
                        break;
                    }
                }
                if (!belongsToRoot)
                    continue;

                try
                {
                    var version = versionedWorkspace.FindVersion(versionInfo.VersionName);
                    if (version != null)
                        versions.Add(version);
                }
                catch (COMException ex)
                {
                    Logger.ErrorException("Cannot open version " + versionInfo.VersionName, ex);
                }
            }
            return versions;
        }

        /// <summary>
        /// The names of all versions of the LRS's workspace (compared case-insensitively); empty
        /// for a workspace that is not versioned.
        /// </summary>
        public static HashSet<string> GetExistingVersions(Lrs lrs)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var versionedWorkspace = lrs?.FeatureWorkspace as IVersionedWorkspace;
            if (versionedWorkspace == null)
                return names;

            var enumVersionInfo = versionedWorkspace.Versions;
            enumVersionInfo.Reset();
            IVersionInfo versionInfo;
            while ((versionInfo = enumVersionInfo.Next()) != null)
            {
                if (!string.IsNullOrEmpty(versionInfo.VersionName))
                    names.Add(versionInfo.VersionName);
            }
            return names;
        }

        /// <summary>
        /// Splits routeIds into the routes whose network features were inserted, updated or deleted
        /// in the named version since it diverged from the lock root version, and the others. A
        /// version that no longer exists has no edits, so all its routes are unchanged.
        /// </summary>
        public static void GetRoutesChangedInVersion(Lrs lrs, Network network, IEnumerable<string> routeIds, string versionName,
            out HashSet<string> changedRouteIds, out HashSet<string> unchangedRouteIds)
        {
            changedRouteIds = new HashSet<string>();
            unchangedRouteIds = new HashSet<string>(routeIds.Safe().Where(rid => rid != null));
            var versionedWorkspace = lrs?.FeatureWorkspace as IVersionedWorkspace;
            if (versionedWorkspace == null || network == null || unchangedRouteIds.Count == 0 || string.IsNullOrEmpty(versionName))
                return;

            IVersion2 version;
            IVersion parentVersion;
            try
            {
                version = versionedWorkspace.FindVersion(versionName) as IVersion2;
                if (version == null)
                    return;
                string parentName = !string.IsNullOrEmpty(lrs.DefaultVersionName)
                    ? lrs.DefaultVersionName
                    : version.VersionInfo.IfNotNull(vi => vi.Parent).IfNotNull(p => p.VersionName);
                if (string.IsNullOrEmpty(parentName) || IsSameVersionName(parentName, version.VersionName))
                    return;
                parentVersion = versionedWorkspace.FindVersion(parentName);
            }
            catch (COMException ex)
            {
                Logger.ErrorException("Cannot open version " + versionName, ex);
                return;
            }
            if (parentVersion == null)
                return;

            var ancestorVersion = version.GetCommonAncestor(parentVersion);
            string tableName = lrs.UserSchemaPrefix + network.PersistedFeatureClassName.GetLocalTableName();
            var versionTable = ((IFeatureWorkspace)version).OpenTable(tableName);
            var ancestorTable = ((IFeatureWorkspace)ancestorVersion).OpenTable(tableName);
            var versionedTable = versionTable as IVersionedTable;
            if (versionedTable == null)
                return;

            var editedOids = new HashSet<int>();
            foreach (var differenceType in ChildEditDifferenceTypes)
            {
                var differences = versionedTable.Differences(ancestorTable, differenceType, null);
                differences.Next(out int oid, out IRow _);
                while (oid != -1)
                {
                    editedOids.Add(oid);
                    differences.Next(out oid, out _);
                }
            }
            if (editedOids.Count == 0)
                return;

            // A deleted feature only stands in the ancestor, an inserted one only in the version.
            var editedRouteIds = new HashSet<string>();
            var oidList = editedOids.ToList();
            ReadRouteIds(versionTable, network.PersistedFeatureClassRouteIdFieldName, oidList, editedRouteIds);
            ReadRouteIds(ancestorTable, network.PersistedFeatureClassRouteIdFieldName, oidList, editedRouteIds);

            foreach (var routeId in unchangedRouteIds.ToList())
            {
                if (editedRouteIds.Contains(routeId))
                {
                    changedRouteIds.Add(routeId);
                    unchangedRouteIds.Remove(routeId);
                }
            }
        }

        private static void ReadRouteIds(ITable table, string routeIdFieldName, IList<int> oids, HashSet<string> routeIds)
        {
            int routeIdIndex = table.FindField(routeIdFieldName);
            if (routeIdIndex < 0)
                return;

            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                queryFilter.SubFields = table.OIDFieldName + "," + routeIdFieldName;
                // Object ids go into the IN list in batches of at most 1000.
                for (int i = 0; i < oids.Count; i += 1000)
                {
                    queryFilter.WhereClause = oids.BuildSqlInClause(i, Math.Min(i + 1000, oids.Count), table.OIDFieldName, false);
                    var cursor = table.Search(queryFilter, true);
                    IRow row;
                    while ((row = cursor.NextRow()) != null)
                    {
                        var routeId = row.get_Value(routeIdIndex).ToNullableString();
                        if (routeId != null)
                            routeIds.Add(routeId);
                    }
                    cursor.ReleaseComObject();
                }
            }
        }

        private static bool IsSameVersionName(string versionName, string otherVersionName)
        {
            return string.Equals(versionName, otherVersionName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Route locks

        /// <summary>
        /// Checks whether the current user can hold the lock on the route in the current version.
        /// True with no blockingLockInfo: the lock is held now (it already was, or no one held the
        /// route and it was acquired here). True with blockingLockInfo: the route is locked by
        /// another user or version, but the LRS allows lock transfer, so TryAcquireRouteLock may
        /// take it over. False: the route cannot be locked; blockingLockInfo tells why. Without
        /// conflict prevention or a versioned workspace, locking does not apply and true is
        /// returned.
        /// </summary>
        public static bool CanAcquireRouteLock(Lrs lrs, Network network, string routeId, out string blockingLockInfo, out bool reconcileRequired)
        {
            blockingLockInfo = null;
            reconcileRequired = false;
            var version = lrs?.FeatureWorkspace as IVersion;
            if (version == null || !lrs.ConflictPreventionEnabled)
                return true;
            if (network == null) throw new ArgumentNullException("network");
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");

            string currentVersionName = version.VersionName;
            var repository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
            var lockState = repository.GetRouteLockStatus(new RouteIdentity(network.NetworkId, routeId));
            if (lockState != null && lockState.RouteLockExistsForCurrentUserInCurrentVersion(currentVersionName))
                return true;

            if (lockState != null && lockState.LockExistsForAnotherUserOrInAnotherVersion(currentVersionName))
            {
                blockingLockInfo = DescribeLocks(lrs, GetBlockingLocks(lockState, currentVersionName));
                return lrs.AllowLockTransfer;
            }

            string reconcileVersionName;
            if (ReconcileRequired(lrs, out reconcileVersionName))
            {
                reconcileRequired = true;
                blockingLockInfo = string.Format(Resources.ReconcileRequired, reconcileVersionName);
                return false;
            }

            RouteLock routeLock;
            if (!repository.TryAcquireRouteLock(network, routeId, out routeLock))
            {
                // Someone took the route between the check and the insert.
                var newState = repository.GetRouteLockStatus(new RouteIdentity(network.NetworkId, routeId));
                blockingLockInfo = newState == null
                    ? Resources.OneOrMoreRoutesLocked
                    : DescribeLocks(lrs, GetBlockingLocks(newState, currentVersionName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the lock on the route for the current user and version, taking over the locks
        /// of other users or versions where the LRS allows lock transfer: locks in the current
        /// version pass to the current user; locks in another version are removed when the route
        /// has no edits in that version. False with acquireLockError when the lock cannot be had.
        /// </summary>
        public static bool TryAcquireRouteLock(Lrs lrs, Network network, string routeId, out string acquireLockError, out bool reconcileRequired)
        {
            acquireLockError = null;
            reconcileRequired = false;
            var version = lrs?.FeatureWorkspace as IVersion;
            if (version == null || !lrs.ConflictPreventionEnabled)
                return true;
            if (network == null) throw new ArgumentNullException("network");
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");

            string reconcileVersionName;
            if (ReconcileRequired(lrs, out reconcileVersionName))
            {
                reconcileRequired = true;
                acquireLockError = string.Format(Resources.ReconcileRequired, reconcileVersionName);
                return false;
            }

            string currentVersionName = version.VersionName;
            var routeIdentity = new RouteIdentity(network.NetworkId, routeId);
            var repository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
            var lockState = repository.GetRouteLockStatus(routeIdentity);
            if (lockState != null && lockState.RouteLockExistsForCurrentUserInCurrentVersion(currentVersionName))
                return true;

            var blockingLocks = lockState == null ? new List<RouteLock>() : GetBlockingLocks(lockState, currentVersionName);
            if (blockingLocks.Count > 0)
            {
                if (!lrs.AllowLockTransfer)
                {
                    acquireLockError = DescribeLocks(lrs, blockingLocks);
                    return false;
                }

                var locksInCurrentVersion = blockingLocks.Where(rl => rl.LockVersion == currentVersionName).ToList();
                var locksInOtherVersions = blockingLocks.Where(rl => rl.LockVersion != currentVersionName).ToList();
                foreach (var otherVersionName in locksInOtherVersions.Select(rl => rl.LockVersion).Distinct())
                {
                    HashSet<string> changedRouteIds;
                    HashSet<string> unchangedRouteIds;
                    GetRoutesChangedInVersion(lrs, network, new[] { routeId }, otherVersionName, out changedRouteIds, out unchangedRouteIds);
                    if (changedRouteIds.Count > 0)
                    {
                        // The route has edits in the other version that are not posted yet.
                        acquireLockError = DescribeLocks(lrs, locksInOtherVersions.Where(rl => rl.LockVersion == otherVersionName));
                        return false;
                    }
                }

                if (locksInOtherVersions.Count > 0)
                    repository.Delete(locksInOtherVersions);
                if (locksInCurrentVersion.Count > 0)
                {
                    repository.TransferLocksToCurrentUser(locksInCurrentVersion);
                    // The whole-route lock now belongs to the current user.
                    if (locksInCurrentVersion.Any(rl => string.IsNullOrEmpty(rl.EventFeatureClass)))
                        return true;
                }
            }

            RouteLock routeLock;
            if (!repository.TryAcquireRouteLock(network, routeId, out routeLock))
            {
                var newState = repository.GetRouteLockStatus(routeIdentity);
                acquireLockError = newState == null
                    ? Resources.OneOrMoreRoutesLocked
                    : DescribeLocks(lrs, GetBlockingLocks(newState, currentVersionName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The locks on the route held by another user or in another version.
        /// </summary>
        private static List<RouteLock> GetBlockingLocks(RouteLockState lockState, string currentVersionName)
        {
            var currentUser = RouteLockState.GetWindowsUser();
            return lockState.RouteLocks.Safe()
                .Where(rl => rl != null &&
                             (!rl.LockUser.IsEqual(currentUser, StringComparison.OrdinalIgnoreCase) ||
                              rl.LockVersion != currentVersionName))
                .ToList();
        }

        /// <summary>
        /// One line per lock: network, route, event, user, version and date.
        /// </summary>
        private static string DescribeLocks(Lrs lrs, IEnumerable<RouteLock> locks)
        {
            var lines = new List<string>();
            foreach (var routeLock in locks.Safe())
            {
                var network = lrs.Networks.FirstOrDefault(n => n.NetworkId == routeLock.NetworkId);
                lines.Add(string.Format(Resources.ConflictingLockDetails,
                    network != null ? network.Name : routeLock.NetworkId.ToString(),
                    routeLock.RouteId,
                    routeLock.EventFeatureClass,
                    routeLock.LockUser,
                    routeLock.LockVersion,
                    routeLock.LockDateTime));
            }
            return lines.Count == 0 ? Resources.OneOrMoreRoutesLocked : string.Join(Environment.NewLine, lines);
        }

        #endregion
    }
}
