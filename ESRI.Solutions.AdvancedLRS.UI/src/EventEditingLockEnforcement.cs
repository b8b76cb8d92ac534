using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Keeps, per event table name, the routes whose events were edited in this session, and uses
    /// them to check, warn about and acquire route locks for the current Windows user and version.
    /// </summary>
    public class EventEditingLockEnforcement
    {
        /// <summary>
        /// Keyed by the local event table name; a table is added only once it has at least one
        /// non-empty route id.
        /// </summary>
        private readonly Dictionary<string, HashSet<RouteIdentity>> _routesToLock = new Dictionary<string, HashSet<RouteIdentity>>();

        /// <summary>
        /// The routes for which events have been edited, and need to be locked.
        /// </summary>
        public HashSet<RouteIdentity> RoutesToLock
        {
            get
            {
                // Builds a new set on every read, so routes tracked under several event tables
                // appear once, and changing the returned set does not change the tracked routes.
                var retval = new HashSet<RouteIdentity>();
                foreach (string eventTable in _routesToLock.Keys)
                {
                    HashSet<RouteIdentity> routesToLockForEvent;
                    if (_routesToLock.TryGetValue(eventTable, out routesToLockForEvent) && routesToLockForEvent != null)
                    {
                        retval.UnionWith(routesToLockForEvent);
                    }
                }
                return retval;
            }
        }



        /// <summary>
        /// Empty the tracked set of routes that need locking.
        /// </summary>
        public void Reset() { _routesToLock.Clear(); }

        /// <summary>
        /// Whether there have been edits.
        /// </summary>
        public bool EditExists() { return !_routesToLock.IsEmpty(); }


        /// <summary>
        /// Process an event edit, updating the tracked set of routes that need locking.
        /// </summary>
        /// <param name="eventLayer">The event layer being edited.</param>
        /// <param name="obj">The event being stored.</param>
        public void ProcessEvent(LrsFeatureLayer eventLayer, IObject obj)
        {
            var featureClass = obj.Class as IFeatureClass;
            string eventTableName = (featureClass as IDataset)

                                        .IfNotNull(dataset => dataset.Name).GetLocalTableName(true);

            var networks = eventLayer.Lrs.IfNotNull(lrs => lrs.Networks);

            // Edits to tables with no name or layers without networks are ignored, and no route is
            // tracked for them.
            if (string.IsNullOrEmpty(eventTableName) || networks.IsEmpty()) { return; }

            // find the networkId and routeId fieldname for this event table
            string routeIdFieldName = null;
            // Stays at -1 only when no event table matches, and in that case the method returns
            // before the value is used.
            int networkId = -1;
            foreach (Network n in networks)
            {
                var eventTables = n.IfNotNull(net => net.EventTables);

                if (!eventTables.IsEmpty())
                {
                    foreach (EventTable et in eventTables)
                    {
                        // The first event table whose feature class name matches, ignoring case,
                        // wins; later networks with the same table are not checked.
                        if (et.FeatureClassName.IsEqual(eventTableName, StringComparison.OrdinalIgnoreCase))
                        {
                            routeIdFieldName = et.RouteIdFieldName;
                            networkId = n.NetworkId;
                            break;
                        }
                    }
                    // Stops the outer network loop once a match is found in an inner event table.
                    if (routeIdFieldName != null) { break; }
                }
            }

            if (routeIdFieldName == null) { return; }

            // get the value of the field from the row
            int index = featureClass.FindField(routeIdFieldName);
            // The route id field is not on the feature class, so nothing is tracked.
            if (index < 0) { return; }
            // ToString is called on the stored value directly, so a null route id value would
            // throw here rather than being skipped.
            string routeId = ((IRow)obj).Value[index].ToString();


            HashSet<RouteIdentity> routes;
            _routesToLock.TryGetValue(eventTableName, out routes);

            // add the route Id
            if (!string.IsNullOrEmpty(routeId))
            {
                if (routes == null)
                {
                    routes = new HashSet<RouteIdentity>();
                    _routesToLock.Add(eventTableName, routes);
                }
                var routeIdentity = new RouteIdentity(networkId, routeId);
                routes.Add(routeIdentity);
            }

            // if the route changed, lock the original route too
            var rowChanges = obj as IRowChanges;
            if (rowChanges != null)
            {
                // Reuses the field index of the current route id, so the original value is read
                // from the same route id field. When the route id of an event changed, both the
                // old and the new route are tracked, so the route the event left is locked as
                // well.
                string oldRouteId = rowChanges.OriginalValue[index].ToString();
                if (!string.IsNullOrEmpty(oldRouteId))
                {
                    if (routes == null)
                    {
                        routes = new HashSet<RouteIdentity>();
                        _routesToLock.Add(eventTableName, routes);
                    }
                    var routeIdentity = new RouteIdentity(networkId, oldRouteId);
                    routes.Add(routeIdentity);
                }
            }
        }

        /// <summary>
        /// Check whether the current user already has locks for all the routes to be locked.
        /// locks are considered valid if they are in the current version.
        /// if the lock cannot be checked - eg because there is no database connection,
        /// a warning is returned, but the process is allowed to continue.
        /// </summary>
        public bool IsUserOwnsAllRequiredLocks(IEnumerable<RouteLockState> routeLockStates, string currentVersionName)
        {
            return 
                RouteLockStateExtension.GetRoutesWithoutExistingEventLockForCurrentUser(
                    routeLockStates,
                    _routesToLock,
                    currentVersionName).IsEmpty();
        }


        public bool ConflictLockExists(IEnumerable<RouteLockState> routeLockStates, string currentVersionName)
        {
            // No lock states or no tracked edits means there is nothing to compare, so no conflict
            // is reported and no message is shown.
            if (routeLockStates == null || _routesToLock.IsEmpty()) { return false; }

            string currentUser = RouteLockState.GetWindowsUser();

            // collect all the route locks that we need
            var allRouteLocks = new List<RouteLock>();
            foreach (string eventFeatureClass in _routesToLock.Keys)
            {
                // Get routes list for the current event featureClass
                HashSet<RouteIdentity> routesForCurentEvent;
                if (!_routesToLock.TryGetValue(eventFeatureClass, out routesForCurentEvent) || routesForCurentEvent == null)
                    continue;
                
                // For each route on the list
                foreach (RouteIdentity routeIdentity in routesForCurentEvent)
                {
                    // find the required state
                    RouteLockState rls = routeLockStates.FirstOrDefault(lockState => lockState.RouteIdentity == routeIdentity);
                    if (rls == null)
                        continue;
                    
                    //if there is a lock owned by another user, we have a conflict
                    if (rls.RouteLocks != null)
                        allRouteLocks = allRouteLocks.Concat(rls.RouteLocks.Where(rl => rl != null 
                            && (string.IsNullOrEmpty(rl.EventFeatureClass) || rl.EventFeatureClass.IsEqual(eventFeatureClass, StringComparison.OrdinalIgnoreCase))  // lock event is empty or the same as we look for
                            && (!rl.LockUser.IsEqual(currentUser, StringComparison.OrdinalIgnoreCase) || rl.LockVersion != currentVersionName))).ToList(); // not mine lock or lock not for current version
                }
            }

            // no conflicting locks
            if (allRouteLocks.IsEmpty()) { return false; }


            // return message if locked
            allRouteLocks = allRouteLocks.Distinct().ToList();
            string message = null;
            // With exactly one conflict the message names the holder or the other version; if
            // neither condition holds, the message stays null.
            if (allRouteLocks.Count == 1) // there is persume 1 conflict - Add to message
            {
                // Get the conflict lock
                var rl = allRouteLocks[0];
                if (!rl.LockUser.IsEqual(currentUser, StringComparison.OrdinalIgnoreCase)) // If the current user is not the conflict locker add this to message
                {
                    message = string.Format(Properties.Resources.CannotEditEventsLockOwnedByOtherUser, rl.LockUser, rl.RouteId, rl.LockDateTime);
                }
                else if (rl.LockVersion != currentVersionName) // If the event that need locking from this working version is already locked for the current user by different version(s)
                {
                    message = string.Format(Properties.Resources.CannotEditEventsYouLockedInAnotherVersion, rl.RouteId, rl.LockVersion);
                }
            }
            else
            {
                // more than one lock conflict
                message = Properties.Resources.CannotEditEventSeveralLocksAreOwnedByOtherUsers
                           + Environment.NewLine;
                // At most five conflicting locks are listed; with 12 conflicts only the first 5
                // appear.
                int countMin = Math.Min(5, allRouteLocks.Count);
                for (int i = 0; i < countMin; i++)
                {
                    RouteLock rl = allRouteLocks[i];
                    message += Environment.NewLine + string.Format(Properties.Resources.EventLocksRequiredRouteIdLockedByUser, rl.RouteId, rl.EventFeatureClass, rl.LockUser, rl.LockDateTime);
                }
            }
            MessageBox.Show(message, Properties.Resources.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            return true;
        }

        /// <summary>
        /// check if the current version is reconciled against the parent - as we might acquire locks that are not going to be reflected in the avl
        /// returns true if reconcile is required.
        /// </summary>
        /// <returns>true if reconcile is required</returns>
        public bool IsReconcileRequired(IVersionedWorkspace versionedWorkspace, IDictionary<int, Lrs> lrsPerNetwork, IEnumerable<RouteLockState> routeLockStates, string currentVersionName)
        {
            if (versionedWorkspace == null || lrsPerNetwork.IsEmpty()) { return false; }

            // find all the locks we need
            IList<RouteIdentity> routesWithoutLocks =
                RouteLockStateExtension.GetRoutesWithoutExistingEventLockForCurrentUser(
                    routeLockStates,
                    _routesToLock,
                    currentVersionName);
            if (routesWithoutLocks.IsEmpty()) { return false; }

            // Only the networks of routes that still need locks decide which parent versions are
            // checked.
            IEnumerable<int> networkIds = routesWithoutLocks.Select(ri => ri.NetworkId).Distinct();

            var parentVersionNames = new HashSet<string>();
            if (networkIds != null)
            {
                foreach (int networkId in networkIds)
                {
                    Lrs lrs;
                    // Networks without an entry in lrsPerNetwork are skipped, so their parent
                    // versions are never checked.
                    lrsPerNetwork.TryGetValue(networkId, out lrs);
                    if (lrs != null)
                        parentVersionNames.Add(lrs.DefaultVersionName);
                }
            }

            var versionNamesWithChanges = new List<string>();
            foreach (string parentVersionName in parentVersionNames)
            {
                if (versionedWorkspace.IsParentVersionChanged(parentVersionName, currentVersionName))
                {
                    versionNamesWithChanges.Add(parentVersionName);
                }       
            }

            if (!versionNamesWithChanges.IsEmpty())
            {
                string message;
                // With exactly one route, its message is shown even when several parent versions
                // changed; only the first version is named.
                if (routesWithoutLocks.Count == 1)
                {
                    string routeId = routesWithoutLocks[0].RouteId;
                    message = string.Format(Properties.Resources.EventLocksRequiredReconcileIsRequiredSingleRoute, routeId, versionNamesWithChanges[0]);
                }
                else if (versionNamesWithChanges.Count == 1)
                {
                    message = string.Format(Properties.Resources.EventLocksRequiredReconcileSingleVersionRequired, versionNamesWithChanges[0]);
                }
                else
                {
                    string versionNames = versionNamesWithChanges[0];
                    for (int i = 1; i < versionNamesWithChanges.Count; i++)
                    {
                        versionNames += (", " + versionNamesWithChanges[i]);
                    }
                    message = string.Format(Properties.Resources.EventLocksRequiredReconcileMultipleVersionsRequired, versionNames);
                }
                MessageBox.Show(message, Properties.Resources.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Acquire the locks in RoutesToLock, return true if successful.  
        /// </summary>
        /// <param name="newEventLocks">the locks that were requested, or null if none were needed or acquiring them failed</param>
        internal bool AcquireLocks(IVersionedWorkspace versionedWorkspace, IDictionary<int, Lrs> lrsPerNetwork, IEnumerable<RouteLockState> routeLockStates, string currentVersionName, RouteLockRepository rlr, out ICollection<RouteLock> newEventLocks)
        {
            newEventLocks = null;
            // With nothing tracked, or no repository, there is nothing to request, so this counts
            // as success with no new locks.
            if (_routesToLock.IsEmpty() || rlr == null) { return true; }

            newEventLocks = new List<RouteLock>();
            string currentUser = RouteLockState.GetWindowsUser();
            foreach (string eventName in _routesToLock.Keys)
            {
                HashSet<RouteIdentity> routesForCurentEvent;
                if (!_routesToLock.TryGetValue(eventName, out routesForCurentEvent) || routesForCurentEvent == null) { continue; }
                
                foreach (RouteIdentity routeIdentity in routesForCurentEvent)
                {
                    bool hasLock = false;
                    if (routeLockStates != null)
                    {
                        // Check if lock exist - it might be lock by this users but of a different version - this will be determine by the stored proc (if the called one is used)
                        RouteLockState rls = routeLockStates.FirstOrDefault(lockState => lockState != null && lockState.RouteIdentity == routeIdentity);
                        if (rls != null)
                        {
                            // An existing lock counts only when the current user holds it in the
                            // current version for this event table; otherwise a new lock request
                            // is built for the route.
                            hasLock = rls.LockExistsForCurrentUserInCurrentVersion(currentVersionName, eventName); // check that lock exist in working version (owned by this user which is done upstream
                        }
                    }
                    if (!hasLock)
                    {
                        var rl = new RouteLock
                        {
                            NetworkId = routeIdentity.NetworkId,
                            RouteId = routeIdentity.RouteId,
                            LockUser = currentUser,
                            LockVersion = currentVersionName,
                            LockDateTime = DateTime.Now,
                            EventFeatureClass= eventName // actual value added 
                        };
                        newEventLocks.Add(rl);
                    }
                }
            }
            // Every required lock is already held, so no prompt is shown and no lock is requested.
            if (newEventLocks.IsEmpty())
            {
                newEventLocks = null;
                return true;
            }

            // check the registry whether we should be warning
            int? enabled = RegistryHelper.GetRegistryKey("SOFTWARE\\EsriLocationReferencing", "DoNotPromptToAcquireLocks", 0);
            // if configure to bypass prompt move on
            if (!enabled.HasValue || enabled.Value == 0) //Prompt for acquire locks via message box
            {
                string message;
                if (newEventLocks.Count == 1)
                {
                    RouteLock rl = newEventLocks.First();
                    message = string.Format(Properties.Resources.DoYouWantToAcquireSingleEventLock, rl.RouteId, rl.EventFeatureClass);
                }
                else
                {
                    message = string.Format(Properties.Resources.DoYouWantToAcquireMultipleEventLock);
                }
                var dialog = new AcquireLockPromptForm(message);
                var w32wrapper = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);

                // the user has explicitly asked for the locks, but we warn if the version is not up to date.
                if (dialog.ShowDialog(w32wrapper) != DialogResult.Yes)
                    return false;
            }

            // The reconcile check runs after the prompt, so a user who declines is never shown the
            // reconcile warning; when a reconcile is required no locks are requested.
            if (IsReconcileRequired(versionedWorkspace, lrsPerNetwork, routeLockStates, currentVersionName))
                return false;

            // attempt to acquire the locks
            if (!rlr.TryAcquireEventLocks(newEventLocks))
            {
                // Clears the out value so a failed acquire never hands back locks that were not
                // granted.
                newEventLocks = null;

                // Lock states are fetched again after a failed acquire, because another user may
                // have taken a lock since the states passed in were read; the conflict check then
                // shows the user who holds it.
                var newStates = rlr.GetMultipleRouteLockStates(RoutesToLock);
                ConflictLockExists(newStates, currentVersionName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Drops tracked routes of the given network from every event table; a table whose set ends
        /// up empty still keeps its key, so EditExists stays true.
        /// </summary>
        public void RemoveRouteIdentities(int networkId)
        {
            foreach (HashSet<RouteIdentity> routes in _routesToLock.Values)
            {
                if (routes != null)
                {
                    routes.RemoveWhere(ri => ri.NetworkId == networkId);
                }
            }
        }
    }
}
