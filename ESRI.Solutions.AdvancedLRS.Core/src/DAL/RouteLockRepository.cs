/*
 * Manages route and event locks stored as rows in the Lrs_Locks table of a versioned workspace.
 * Acquisition is optimistic: the requested lock rows are inserted first, and then all lock rows
 * for the same routes are read back. If any of those rows belongs to another user or another
 * version, the newly inserted rows are deleted and false is returned. Ownership means the same
 * user name, compared case-insensitively, together with the same version name, checked against the
 * user fixed at construction. The acquire and status methods first check that the lock table's
 * workspace is an IVersion; otherwise they succeed or return null without querying. Release,
 * cleanup and transfer methods delete or rewrite rows by version, network or object id, and split
 * long id lists into batches of 1000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using QueryFilterClass = ESRI.ArcGIS.Geodatabase.QueryFilterClass;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// Repository for managing RouteLocks objects in the geodatabase.
    /// </summary>
    public class RouteLockRepository : GdbBasedRepository<RouteLock>
    {
        /// <summary>
        /// User name written into new locks and compared with existing ones. It falls back to
        /// RouteLockState.GetWindowsUser() when the constructor receives null or an empty string.
        /// </summary>
        private readonly string _currentUser;

        private RouteLockRepository() { }
        
        /// <summary>
        /// Constructor for RouteLockRepository.
        /// </summary>
        /// <param name="featureWorkspace">The workspace containing the RouteLocks table.</param>
        public RouteLockRepository(IFeatureWorkspace featureWorkspace, string userSchemaPrefix, string currentUser = null) {
            if (featureWorkspace == null) {
                throw new ArgumentNullException("featureWorkspace");
            }
            // The lock table is opened only for a versioned workspace; otherwise GdbDataObject
            // stays unset. The prefix is prepended as is, so "lrs." opens "lrs.Lrs_Locks".
            var version = featureWorkspace as IVersion;
            if (version != null) {
                GdbDataObject = new RouteLockData
                {
                    DataObjectTable = featureWorkspace.OpenTable(userSchemaPrefix + "Lrs_Locks"),
                    UseAllAttributes = false
                };
            }
            _currentUser = string.IsNullOrEmpty(currentUser) ? RouteLockState.GetWindowsUser() : currentUser;
        }

        /// <summary>
        /// Clears locks for the given version for the networkIds given.
        /// </summary>
        /// <param name="version">any locks for this version will be cleared</param>
        /// <param name="networkIds">the networks to clear locks.  null will clear all locks for this version.</param>
        /// <returns>
        /// True if locks were deleted.  False indicates an error, such as the other process has deleted the locks already.
        /// </returns>
        public bool ReleaseLocks(string version, IEnumerable<int> networkIds) {
            // ComReleaser releases the query filter COM object when the using block ends, even if
            // Delete throws.
            using (var comReleaser = new ComReleaser()) {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                // Single quotes in the version name are escaped before quoting, so a name
                // containing a quote still forms one string literal in the clause.
                queryFilter.WhereClause = "LockVersion=" + version.EscapeSingleQuotes().Enquote();
                // With null networkIds, every lock in the version is deleted. Otherwise an IN
                // clause on NetworkId narrows the delete to those networks.
                if (networkIds != null) {
                    string networkClause = networkIds.ToList().BuildSqlInClause("NetworkId", false);
                    queryFilter.AppendWhereClause(networkClause);
                }
                return Delete(queryFilter);
            }
        }
        
        /// <summary>
        /// Clears locks for the given version for the given network.
        /// </summary>
        /// <param name="version">any locks for this version will be cleared</param>
        /// <param name="networkId">the networkId for clear locks.</param>
        /// <returns>
        /// True if locks were deleted.  False indicates an error, such as the other process has deleted the locks already.
        /// </returns>
        public bool ReleaseLocks(string version, int networkId) {
            using (var comReleaser = new ComReleaser()) {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                // For version v1 and networkId 3, this matches only v1's locks on network 3,
                // whatever user holds them.
                queryFilter.WhereClause = "LockVersion=" + version.EscapeSingleQuotes().Enquote() + " AND " + "NetworkId=" + networkId;
                return Delete(queryFilter);
            }
        }

        /// <summary>
        /// Returns null for a null identity, a non-versioned table, or a route with no lock rows.
        /// Otherwise it wraps every row for the route, from any user or version, in a
        /// RouteLockState that knows the current user.
        /// </summary>
        public RouteLockState GetRouteLockStatus(RouteIdentity routeIdentity) {
            if (routeIdentity == null) {
                return null;
            }
            var version = (GdbDataObject as RouteLockData).IfNotNull(rld => rld.DataObjectTable).GetWorkspace() as IVersion;
            if (version == null) {
                return null;
            }

            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.WhereClause = "NetworkId=" + routeIdentity.NetworkId + " AND " 
                                      + "RouteId=" + routeIdentity.RouteId.EscapeSingleQuotes().Enquote();

            var routeLocks = GetMultipleAsList(queryFilter);

            if (routeLocks.IsEmpty()) {
                return null;
            }

            return new RouteLockState(routeIdentity, routeLocks, _currentUser);
        }

        /// <summary>
        /// Batch form of GetRouteLockStatus. Routes with no lock rows get no state, and the result
        /// is null, not an empty list, when nothing is found at all.
        /// </summary>
        public IEnumerable<RouteLockState> GetMultipleRouteLockStates(ICollection<RouteIdentity> routeIdentities) {
            if (routeIdentities.IsEmpty()) {
                return null;
            }
            var version = (GdbDataObject as RouteLockData).IfNotNull(rld => rld.DataObjectTable).GetWorkspace() as IVersion;
            if (version == null) {
                return null;
            }

            string networkIdFieldName = "NetworkId";
            string routeIdFieldName = "RouteId";

            // Grouping by NetworkId lets each query fix one network and list that network's route
            // ids in an IN clause.
            var groupedByNetworkId = routeIdentities.GroupBy(item => item.NetworkId);

            // A single filter is reused; its WhereClause is overwritten for every chunk.
            IQueryFilter queryFilter = new QueryFilterClass();

            List<RouteLock> routeLocks = new List<RouteLock>();

            foreach (var group in groupedByNetworkId) {
                // Null or empty route ids are dropped, and a network left with none is skipped
                // without a query.
                var routeIds = group.Select(routeIdentity => routeIdentity.RouteId).Where(routeId => !string.IsNullOrEmpty(routeId)).ToList();
                if (routeIds.IsEmpty()) {
                    continue;
                }
                // IN lists are capped at 1000 ids. For 2500 route ids this runs three queries,
                // covering indexes 0–999, 1000–1999 and 2000–2499.
                for (int i = 0; i < routeIds.Count; i += 1000) {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(networkIdFieldName).Append('=').Append(group.Key).Append(
                            " AND "
                        ).Append(
                            routeIdFieldName)
                         .Append(" IN (")
                         .Append(routeIds.AsCommaSeparatedString(i,
                                                                    Math.Min(i + 1000, routeIds.Count),
                                                                    isEscapeSingleQuotes: true, isStringType: true))
                         .Append(')');
                    queryFilter.WhereClause = builder.ToString();

                    IList<RouteLock> chunkOfLocks = GetMultipleAsList(queryFilter);
                    if (chunkOfLocks.IsEmpty()) {
                        continue;
                    }
                    routeLocks.AddRange(chunkOfLocks);
                }
            }

            if (routeLocks.IsEmpty()) {
                return null;
            }
            
            // Rows from all chunks are regrouped by network and route, giving one RouteLockState
            // per key with all of that route's rows.
            return routeLocks
                .GroupBy(item => new RouteIdentity(item.NetworkId, item.RouteId))
                .Select(routeLockGroup => new RouteLockState(routeLockGroup.Key, routeLockGroup, _currentUser)).ToList();
        }

        /// <summary>
        /// For a non-versioned workspace, this returns true and leaves routeLock null. Otherwise
        /// routeLock is set to the inserted lock even when acquisition fails and that lock is
        /// deleted again.
        /// </summary>
        public bool TryAcquireRouteLock(Network network, string routeId, out RouteLock routeLock) {
            routeLock = null;
            var version = (GdbDataObject as RouteLockData).IfNotNull(rld => rld.DataObjectTable).GetWorkspace() as IVersion;
            if (version == null) {
                return true;
            }

            routeLock = new RouteLock
            {
                NetworkId = network.NetworkId,
                RouteId = routeId,
                LockUser = _currentUser,
                LockVersion = version.VersionName,
                LockDateTime = DateTime.Now.Round(),
                EventFeatureClass = null
            };
            // The row is inserted before reading, so two sessions racing for the same route can
            // each see the other's row and back off, instead of both passing a check made before
            // either insert.
            Add(routeLock);
            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.WhereClause = "NetworkId=" + network.NetworkId + " AND " +
                "RouteId=" + routeId.EscapeSingleQuotes().Enquote();
            var routeLocks = GetMultipleAsList(queryFilter);
            var eventLocks = new List<RouteLock>();
            // Counts rows held by this user in this version, including the row just added. With 3
            // rows of which 2 are own, 1 foreign row remains and the acquisition fails.
            int ownLockCount = 0;
            foreach (var rl in routeLocks) {
                if (rl.LockUser.IsEqual(routeLock.LockUser, StringComparison.OrdinalIgnoreCase) && 
                    rl.LockVersion == routeLock.LockVersion) 
                {
                    ownLockCount++;
                    // Own rows with an EventFeatureClass are event-level locks. The route lock
                    // just added has none, so it is never collected here.
                    if (!string.IsNullOrEmpty(rl.EventFeatureClass)) {
                        eventLocks.Add(rl);
                    }
                }
            }
            // Any row not held by this user in this version belongs to someone else or
            // another version, so the new lock is removed again and acquisition fails.
            if (routeLocks.Count - ownLockCount > 0) {
                Delete(routeLock);
                return false;
            }
            // Now there could be a lock or two with an EventFeatureClass.
            // It should be safe to delete them.
            if (eventLocks.Count > 0) {
                Delete(eventLocks);
            }

            return true;
        }

        /// <summary>
        /// Inserts all requested locks, passing callback and minimumProcessingTime through to Add.
        /// It then reads back the states of the affected routes. If any route has a lock held by
        /// another user or in another version, all requested rows are deleted and false is
        /// returned. locksAguired is set when such a conflict is found.
        /// </summary>
        public bool TryAcquireRouteLocks(ICollection<RouteLock> locksToAcquire, Action<string> callback = null, int minimumProcessingTime = 100) {
            if (locksToAcquire.IsEmpty()) {
                return true;
            }
            var version = (GdbDataObject as RouteLockData).IfNotNull(rld => rld.DataObjectTable).GetWorkspace() as IVersion;

            if (version == null) {
                return true;
            }

            Add(locksToAcquire, callback, minimumProcessingTime);
            // Distinct avoids querying the same route twice when several requested locks share it.
            var routeIdentities = locksToAcquire.Select(l => new RouteIdentity(l.NetworkId, l.RouteId)).Distinct().ToList();
            var routeLockStates = GetMultipleRouteLockStates(routeIdentities);
            bool locksAguired = false;
            if (routeLockStates != null) {
                string currentVersionName = version.VersionName;
                foreach (RouteLockState state in routeLockStates) {
                    // The conflict test for each route is left to RouteLockState, given the
                    // current version name.
                    if (state.LockExistsForAnotherUserOrInAnotherVersion(currentVersionName)) {
                        locksAguired = true;
                        break;
                    }
                }
            }

            if (locksAguired) {
                Delete(locksToAcquire);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A requested event lock conflicts with another user's or another version's row on its
        /// route when that row is route-level (empty EventFeatureClass) or names the same event
        /// feature class, compared case-insensitively. Another user's lock on a different event
        /// class of the same route does not block.
        /// </summary>
        public bool TryAcquireEventLocks(ICollection<RouteLock> locksToAcquire) {
            if (locksToAcquire.IsEmpty()) {
                return true;
            }
            var version = (GdbDataObject as RouteLockData).IfNotNull(rld => rld.DataObjectTable).GetWorkspace() as IVersion;

            if (version == null) {
                return true;
            }

            Add(locksToAcquire);
            var routeIdentities = locksToAcquire.Select(l => new RouteIdentity(l.NetworkId, l.RouteId)).Distinct().ToList();
            var routeLockStates = GetMultipleRouteLockStates(routeIdentities);
            bool locksAguired = false;
            if (routeLockStates != null) {
                string currentVersionName = version.VersionName;

                foreach (RouteLock routeLock in locksToAcquire) {
                    var routeIdentity = new RouteIdentity(routeLock.NetworkId, routeLock.RouteId);
                    RouteLockState state = routeLockStates.FirstOrDefault(rls => rls.RouteIdentity == routeIdentity);
                    if (state != null && state.RouteLocks != null && state.RouteLocks.Any(rl => 
                        rl != null &&
                        (string.IsNullOrEmpty(rl.EventFeatureClass)
                        || rl.EventFeatureClass.IsEqual(routeLock.EventFeatureClass, StringComparison.OrdinalIgnoreCase)
                        ) && (!rl.LockUser.IsEqual(_currentUser, StringComparison.OrdinalIgnoreCase) ||
                        rl.LockVersion != currentVersionName))) {
                            locksAguired = true;
                            break;
                    }
                }
            }

            if (locksAguired) {
                // On any conflict, every requested row is removed, not just the conflicting one,
                // so acquisition is all or nothing.
                Delete(locksToAcquire);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each given lock, deletes every event-level row of its route held by that lock's user
        /// and version, leaving route-level rows alone. It works from the passed states without
        /// re-querying, so rows added after those states were built are not seen.
        /// </summary>
        public void DeleteExtraEventLocks(IEnumerable<RouteLockState> routeLockStates, ICollection<RouteLock> routeLocks) {
            if (routeLockStates == null || routeLocks.IsEmpty()) {
                return;
            }
            var locksToDelete = new List<RouteLock>();
            foreach (RouteLock routeLock in routeLocks) {
                var routeIdentity = new RouteIdentity(routeLock.NetworkId, routeLock.RouteId);
                RouteLockState state = routeLockStates.FirstOrDefault(rls => rls.RouteIdentity == routeIdentity);
                if (state != null) {
                    locksToDelete.AddRange(state.RouteLocks.Where(
                            rl => 
                                rl != null && 
                                rl.LockUser.IsEqual(routeLock.LockUser, StringComparison.OrdinalIgnoreCase) &&
                                rl.LockVersion == routeLock.LockVersion &&
                                !string.IsNullOrEmpty(rl.EventFeatureClass)));
                }
            }
            if (!locksToDelete.IsEmpty()) {
                Delete(locksToDelete);
            }
        }

        /// <summary>
        /// Sets LockUser to the current user and LockDateTime to lockDate for the listed object
        /// ids, using UpdateSearchedRows in batches of 1000 ids. Nothing happens for an empty list
        /// or an unset table.
        /// </summary>
        public void TransferLocksToCurrentUser(IList<int> lockOids, DateTime? lockDate = null) {
            if (lockOids.IsEmpty()) {
                return;
            }
            var table = (GdbDataObject as RouteLockData).IfNotNull(rld => rld.DataObjectTable);
            if (table == null) {
                return;
            }
            var workspace = (table as IDataset).IfNotNull(ds => ds.Workspace);
            if (!lockDate.HasValue) {
                // Without an explicit date, the database clock is used rather than the local one
                // that TryAcquireRouteLock uses.
                lockDate = GdbUtil.GetDatabaseCurrentTime(workspace).Round();
            }
            var fields = table.Fields;
            FieldInfo fiLockUser = new FieldInfo("LockUser", fields);
            FieldInfo fiLockDateTime = new FieldInfo("LockDateTime", fields);
            IQueryFilter queryFilter = new QueryFilterClass();
            // SubFields limits the update to these two columns, so the other values in the buffer
            // are not written.
            queryFilter.SubFields = fiLockUser.Name + "," + fiLockDateTime.Name;
            var locksToTransfer = table.CreateRowBuffer()
                .SetValue(fiLockUser, _currentUser)
                .SetValue(fiLockDateTime, lockDate);
            for (int i = 0; i < lockOids.Count; i += 1000) {
                queryFilter.WhereClause = lockOids.BuildSqlInClause(i, Math.Min(i + 1000, lockOids.Count), table.OIDFieldName, false);
                table.UpdateSearchedRows(queryFilter, locksToTransfer);
            }
        }

        /// <summary>
        /// Gathers the locks' object ids and transfers them; no date is passed, so the database's
        /// current time is used.
        /// </summary>
        public void TransferLocksToCurrentUser(ICollection<RouteLock> locks) {
            if (locks.IsEmpty()) {
                return;
            }
            List<int> lockOids = locks.Select(rl => rl.ObjectId).ToList();
            TransferLocksToCurrentUser(lockOids);

        }
    }
}
