using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Contains extension methods to simplify lock operations and conflict detection.
    /// </summary>
    public static class RouteLockStateExtension
    {
        /// <summary>
        /// Returns a collection of route identities from the <paramref name="routesToLock"/> collection
        /// for which the given <paramref name="routeLockStates"/> do not have a route lock, owned by the current user, in the given version.
        /// </summary>
        /// <param name="routeLockStates">The route lock states.</param>
        /// <param name="routesToLock">The routes to lock.</param>
        /// <param name="currentVersionName">Name of the current version.</param>
        /// <returns></returns>
        public static IList<RouteIdentity> GetRoutesWithoutExistingRouteLockForCurrentUser(this IEnumerable<RouteLockState> routeLockStates, IEnumerable<RouteIdentity> routesToLock, string currentVersionName)
        {
            // A set, so a route listed twice in routesToLock is reported only once; the returned
            // list order is not guaranteed to follow the input order.
            var missingLocks = new HashSet<RouteIdentity>();
            if (routesToLock != null)
            {
                foreach (var routeIdentity in routesToLock)
                {
                    var lockExists = false;
                    // When routeLockStates is null, every route in routesToLock is reported as
                    // missing a lock.
                    if (routeLockStates != null)
                    {
                        // Matching uses ==, which compares references unless RouteIdentity
                        // overloads the operator; the other overload compares NetworkId and
                        // RouteId explicitly instead.
                        var matchState = routeLockStates.FirstOrDefault(lockState => lockState != null && lockState.RouteIdentity == routeIdentity);
                        if (matchState != null)
                        {
                            //route lock must exist in the current version for current user
                            lockExists = matchState.RouteLockExistsForCurrentUserInCurrentVersion(currentVersionName);
                        }
                    }
                    if (!lockExists)
                    {
                        missingLocks.Add(routeIdentity);
                    }
                }
            }
            // A null routesToLock gives an empty list, never null.
            return missingLocks.ToList();
        }

        /// <summary>
        /// Returns a collection of route-events from the <paramref name="routesToLock"/> collection
        /// for which the given <paramref name="routeLockStates"/> do not have an event lock, owned by the current user, in the given version.
        /// </summary>
        /// <param name="routeLockStates">The route lock states.</param>
        /// <param name="routesToLock">The routes to lock.</param>
        /// <param name="currentVersionName">Name of the current version.</param>
        /// <param name="eventFeatureClass">The event feature class.</param>
        /// <returns></returns>
        public static IList<RouteIdentity> GetRoutesWithoutExistingEventLockForCurrentUser(this IEnumerable<RouteLockState> routeLockStates, IEnumerable<RouteIdentity> routesToLock, string currentVersionName, string eventFeatureClass)
        {
            var missingLocks = new HashSet<RouteIdentity>();
            if (routesToLock != null)
            {
                foreach (var routeIdentity in routesToLock)
                {
                    var lockExists = false;
                    // A null route identity is never matched and is therefore reported as missing
                    // a lock.
                    if (routeLockStates != null && routeIdentity != null)
                    {
                        // Only the first state for a route is checked; a later state for the same
                        // route with a qualifying lock is ignored.
                        var matchState = routeLockStates.FirstOrDefault(lockState => lockState != null && lockState.RouteIdentity != null && lockState.RouteIdentity.NetworkId == routeIdentity.NetworkId && lockState.RouteIdentity.RouteId == routeIdentity.RouteId);
                        if (matchState != null)
                        {
                            //any event lock must exist on the specific route in the current version for current user
                            lockExists = matchState.LockExistsForCurrentUserInCurrentVersion(currentVersionName, eventFeatureClass);
                        }
                    }
                    if (!lockExists)
                    {
                        missingLocks.Add(routeIdentity);
                    }
                }
            }
            return missingLocks.ToList();
        }

        /// <summary>
        /// Returns a collection of route-events from the <paramref name="routesToLock"/> collection
        /// for which the given <paramref name="routeLockStates"/> do not have an event lock, owned by the current user, in the given version.
        /// </summary>
        /// <param name="routeLockStates">The route lock states.</param>
        /// <param name="routesToLock">The routes to lock. The keys in the dictionary represent a specific event from all routes in the HashSet.</param>
        /// <param name="currentVersionName">Name of the current version.</param>
        /// <returns></returns>
        public static IList<RouteIdentity> GetRoutesWithoutExistingEventLockForCurrentUser(this IEnumerable<RouteLockState> routeLockStates, IDictionary<string, HashSet<RouteIdentity>> routesToLock, string currentVersionName)
        {
            var missingLocks = new HashSet<RouteIdentity>();
            if (routesToLock != null)
            {
                // Each event name is checked against its own set of routes, so a route locked for
                // one event can still be reported for another event name.
                foreach (var eventName in routesToLock.Keys)
                {
                    HashSet<RouteIdentity> routesForEvent = null;
                    // A key mapped to a null set is skipped and contributes no routes.
                    if (routesToLock.TryGetValue(eventName, out routesForEvent) && routesForEvent != null)
                    {
                        foreach (var routeIdentity in routesForEvent)
                        {
                            var lockExists = false;
                            if (routeLockStates != null)
                            {
                                var matchState = routeLockStates.FirstOrDefault(lockState => lockState != null && lockState.RouteIdentity == routeIdentity);
                                if (matchState != null)
                                {
                                    //the specific event lock must exist on the route in the current version for current user
                                    lockExists = matchState.LockExistsForCurrentUserInCurrentVersion(currentVersionName, eventName);
                                }
                            }
                            if (!lockExists)
                            {
                                missingLocks.Add(routeIdentity);
                            }
                        }
                    }
                }

            }
            return missingLocks.ToList();
        }

        /// <summary>
        /// Determines whether there are any event locks, that are owned by other users, in the given version.
        /// </summary>
        /// <param name="routeLockStates">The route lock states.</param>
        /// <param name="lrs">The LRS.</param>
        /// <param name="currentVersionName">Name of the current version.</param>
        /// <param name="conflictingLocks">The conflicting locks.</param>
        /// <returns></returns>
        public static bool ConflictLockExists(this IEnumerable<RouteLockState> routeLockStates, Lrs lrs, string currentVersionName, out List<RouteLock> conflictingLocks)
        {
            // The out list is always non-null, even when null states cause an early false return.
            conflictingLocks = new List<RouteLock>();
            if (routeLockStates == null)
            {
                return false;
            }
            // Lock ownership is compared against the Windows user name, ignoring case.
            var currentUser = RouteLockState.GetWindowsUser();
            foreach (var routeLockState in routeLockStates)
            {
                // A lock conflicts when either the user differs or the version differs, so the
                // current user's own lock in another version also counts. A null RouteLocks on any
                // state throws here.
                conflictingLocks = conflictingLocks.Concat(routeLockState.RouteLocks.Where(routeLock => routeLock != null && (!routeLock.LockUser.IsEqual(currentUser, StringComparison.OrdinalIgnoreCase) || routeLock.LockVersion != currentVersionName))).ToList();
            }
            return conflictingLocks.IsEmpty() ? false : true;
        }

        /// <summary>
        /// Determines whether there are any event locks, that are owned by other users, in the given version.
        /// </summary>
        /// <param name="routeLockStates">The route lock states.</param>
        /// <param name="lrs">The LRS.</param>
        /// <param name="currentVersionName">Name of the current version.</param>
        /// <param name="csvLocks">Details of the conflicting locks</param>
        /// <returns></returns>
        public static bool ConflictLockExists(this IEnumerable<RouteLockState> routeLockStates, Lrs lrs, string currentVersionName, out string csvLocks)
        {
            csvLocks = null;
            List<RouteLock> conflictingLocks;
            // The out string stays null when there are no conflicts.
            if (!ConflictLockExists(routeLockStates, lrs, currentVersionName, out conflictingLocks))
            {
                return false;
            }

            var sbLocks = new System.Text.StringBuilder();
            // The header has six columns, matching the six quoted fields written for each lock
            // below.
            sbLocks.AppendLine(string.Format("{0},{1},{2},{3},{4},{5}",
                                             Properties.Resources.Network,
                                             Properties.Resources.RouteID,
                                             Properties.Resources.EventName,
                                             Properties.Resources.User,
                                             Properties.Resources.Version,
                                             Properties.Resources.DateLocked));
            foreach (var rl in conflictingLocks)
            {
                // When the network id is not found in lrs, the numeric id is written in place of
                // the network name.
                Network network = lrs.Networks.Find((n) => { return n.NetworkId == rl.NetworkId; });
                string networkName = (network == null)? rl.NetworkId.ToString() : network.Name;
                
                // Each field is wrapped in double quotes, but quotes inside the values are not
                // escaped.
                sbLocks.Append("\"").Append(networkName).Append("\",\"")
                    .Append(rl.RouteId).Append("\",\"")
                    .Append(rl.EventFeatureClass).Append("\",\"")
                    .Append(rl.LockUser).Append("\",\"")
                    .Append(rl.LockVersion).Append("\",\"")
                    .Append(rl.LockDateTime.ToString()).Append("\"").AppendLine();
            }
            csvLocks = sbLocks.ToString();
            return true;
        }
    }
}
