/*
 * Tracks which routes an edit session's calibration point changes touch, and decides whether those
 * edits may be saved under route locks. Callers feed each edited calibration point through
 * ProcessCalibrationPoint, which fills a shared set of route identities. The check methods then
 * compare that set with existing route lock states for the current user and version, and show a
 * message box when a check fails. AcquireLocks chains these steps: it prompts the user, runs the
 * reconcile check, then creates new locks through the repository. Reset clears the set for the
 * next round.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.FieldNames;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ExtensionMethods = ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public class CalibrationPointEditingLockEnforcement
    {
        /// <summary>
        /// The route identities collected from edited calibration points. The hash set folds
        /// repeated additions of the same route into one entry, as RouteIdentity equality defines
        /// it. Every check and lock request below reads from this set.
        /// </summary>
        private readonly HashSet<RouteIdentity> _routesToLock = new HashSet<RouteIdentity>();
        public HashSet<RouteIdentity> RoutesToLock => _routesToLock;

        public void Reset()
        {
            _routesToLock.Clear();
        }

        public bool EditExists()
        {
            // True once at least one route identity has been collected since the last Reset.
            return !_routesToLock.IsEmpty();
        }

        public void ProcessCalibrationPoint(LrsFeatureLayer calibrationPointLayer, IObject obj)
        {
            // Only feature classes are handled; other object classes add nothing to the set.
            var featureClass = obj.Class as IFeatureClass;
            if (featureClass == null)
            {
                return;
            }

            // for simplicity we will enforce locking if network id or route id field is changed. 
            // If other fields are changed the redundant locking may occur, but it shouldn't do any harm

            var fieldNames = calibrationPointLayer.Lrs.IfNotNull(lrs => lrs.FieldNames)
                .IfNotNull(entitiesFieldNames => entitiesFieldNames.CalibrationPoint);
            if (fieldNames == null)
            {
                return;
            }
            // FindField returns -1 for a missing field, so either field being absent ends
            // processing without adding a route.
            var routeIdFieldIndex = featureClass.FindField(fieldNames.RouteId);
            var networkIdFieldIndex = featureClass.FindField(fieldNames.NetworkId);
            if (routeIdFieldIndex < 0 || networkIdFieldIndex < 0)
            {
                return;
            }
            var currentNetworkId = obj.Value[networkIdFieldIndex].ToNullableInt();
            // A DBNull route id turns into an empty string here, so the check below skips it.
            var currentRouteId = obj.Value[routeIdFieldIndex].ToString();

            if (currentNetworkId.HasValue && !string.IsNullOrEmpty(currentRouteId))
            {
                var currentRouteIdentity = new RouteIdentity(currentNetworkId.Value, currentRouteId);
                _routesToLock.Add(currentRouteIdentity);

            }

            // The pre-edit values are added as well. A point moved from route A to route B
            // therefore puts both A and B in the set, because both routes change.
            var rowChanges = obj as IRowChanges;
            if (rowChanges != null)
            {
                var originalNetworkId = rowChanges.OriginalValue[networkIdFieldIndex].ToNullableInt();
                var originalRouteId = rowChanges.OriginalValue[routeIdFieldIndex].ToString();
                if (originalNetworkId.HasValue && !string.IsNullOrEmpty(originalRouteId))
                {
                    var originalRouteIdentity = new RouteIdentity(originalNetworkId.Value, originalRouteId);
                    _routesToLock.Add(originalRouteIdentity);
                }
            }
        }

        public bool IsUserOwnsAllRequiredLocks(IEnumerable<RouteLockState> routeLockStates,
            string currentVersionName)
        {
            // The set counts as covered only when the extension call returns no routes for the
            // collected set, user and version.
            var conflictingRoutes = routeLockStates.GetRoutesWithoutExistingRouteLockForCurrentUser(_routesToLock, currentVersionName);

            return conflictingRoutes.IsEmpty();
        }

        /// <summary>
        /// Any non-null lock held by another user, or by this user in another version, counts as a
        /// conflict. Only the passed lock states are scanned; the collected routes serve just to
        /// skip the check when the set is empty. When it finds a conflict it shows a message and
        /// returns true.
        /// </summary>
        public bool ConflictLockExists(IEnumerable<RouteLockState> routeLockStates, string currentVersionName)
        {
            if (routeLockStates == null || _routesToLock.IsEmpty())
            {
                return false;
            }
            var currentUser = RouteLockState.GetWindowsUser();

            var conflictingLocks = new List<RouteLock>();

            foreach (var routeLockState in routeLockStates)
            {
                // Each pass concatenates onto the running list and builds a new list, so locks
                // from every RouteLockState are gathered in order.
                conflictingLocks = conflictingLocks.Concat(routeLockState.RouteLocks.Where(routeLock =>
                    routeLock != null &&
                    (!routeLock.LockUser.IsEqual(currentUser, StringComparison.OrdinalIgnoreCase) ||
                     routeLock.LockVersion != currentVersionName))).ToList();
            }
            if (conflictingLocks.IsEmpty())
            {
                return false;
            }

            string message = null;
            if (conflictingLocks.Count == 1)
            {
                var conflictingLock = conflictingLocks[0];
                // The user check comes first. A lock owned by another user reports the owner even
                // if its version also differs. The version message appears only for the current
                // user's own lock in another version.
                if (!conflictingLock.LockUser.IsEqual(currentUser, StringComparison.OrdinalIgnoreCase))
                {
                    message = string.Format(Resources.CannotEditCalibrationPointsLockOwnedByOtherUser,
                        conflictingLock.LockUser, conflictingLock.RouteId, conflictingLock.LockDateTime);
                }
                else if (conflictingLock.LockVersion != currentVersionName)
                {
                    message = string.Format(Resources.YouLockedInAnotherVersion, conflictingLock.RouteId,
                        conflictingLock.LockVersion);
                }
            }
            else
            {
                message = Resources.SeveralLocksAreOwnedByOtherUsers + System.Environment.NewLine;
                // At most five locks are listed under the header line. With 7 conflicts, the
                // message has the header plus lines for the first 5.
                var countToDisplay = Math.Min(5, conflictingLocks.Count);
                for (var i = 0; i < countToDisplay; i++)
                {
                    var conflictingLock = conflictingLocks[i];
                    message += System.Environment.NewLine + string.Format(Resources.RouteIdLockedByUser,
                                   conflictingLock.RouteId, conflictingLock.LockUser, conflictingLock.LockDateTime);
                }
            }

            System.Windows.Forms.MessageBox.Show(message, Resources.MessageTitle, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Information);

            return true;
        }

        /// <summary>
        /// Returns true and shows a message when a parent version of a route the user would still
        /// need to lock has changed. For each such route, its network's LRS default version is
        /// checked against the current version with IsParentVersionChanged.
        /// </summary>
        public bool IsReconcileRequired(IVersionedWorkspace versionedWorkspace,
            IDictionary<int, Lrs> lrsPerNetwork, IEnumerable<RouteLockState> routeLockStates,
            string currentVersionName)
        {
            // A null workspace, an empty LRS map or an empty collected set means no reconcile is
            // needed.
            if (versionedWorkspace == null || lrsPerNetwork.IsEmpty() || _routesToLock.IsEmpty())
            {
                return false;
            }

            var conflictingRoutes =
                routeLockStates.GetRoutesWithoutExistingRouteLockForCurrentUser(_routesToLock,
                    currentVersionName);

            if (conflictingRoutes.IsEmpty())
            {
                return false;
            }

            // The default version names go into a set, so networks that share a version are
            // checked once. Networks missing from lrsPerNetwork are skipped.
            var networkIds = conflictingRoutes.Select(ri => ri.NetworkId).Distinct();
            var expectedVersions = new HashSet<string>();
            if (networkIds != null)
                foreach (int networkId in networkIds)
                {
                    Lrs lrs;
                    lrsPerNetwork.TryGetValue(networkId, out lrs);
                    if (lrs != null)
                    {
                        expectedVersions.Add(lrs.DefaultVersionName);
                    }
                }

            var changedVersions = new List<string>();

            foreach (var expectedVersion in expectedVersions)
            {
                if (versionedWorkspace.IsParentVersionChanged(expectedVersion, currentVersionName))
                {
                    changedVersions.Add(expectedVersion);
                }
            }

            if (!changedVersions.IsEmpty())
            {
                string message;

                if (conflictingRoutes.Count == 1)
                {
                    var routeId = conflictingRoutes[0].RouteId;
                    // With a single route, the route id fills two placeholders in the resource
                    // string. Only the first changed version is named.
                    message = string.Format(Resources.ReconcileIsRequiredSingleRoute, routeId,
                        changedVersions[0], routeId);
                }
                else// multiple routes
                {
                    if (changedVersions.Count == 1)
                    {
                        message = string.Format(Resources.ReconcileIsRequiredMultipleRoutesSingleVersion,
                            changedVersions[0]);
                    }
                    else
                    {
                        // Several changed versions are joined with commas. For example, versions
                        // "A" and "B" give "A, B".
                        var versions = changedVersions[0];
                        for (var i = 1; i < changedVersions.Count; i++)
                        {
                            versions += ", " + changedVersions[i];
                        }

                        message =
                            string.Format(Resources.ReconcileIsRequiredMultipleRoutesMultipleVersions, versions);
                    }

                }

                System.Windows.Forms.MessageBox.Show(message, Resources.MessageTitle, System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the edits may go ahead. newCalibrationPointLocks is non-null only when
        /// new locks were actually acquired. It stays null when nothing needed locking, when the
        /// repository is null, or when any step fails.
        /// </summary>
        public bool AcquireLocks(IVersionedWorkspace versionedWorkspace,
            IDictionary<int, Lrs> lrsPerNetwork, IEnumerable<RouteLockState> routeLockStates,
            string currentVersionName, RouteLockRepository rlr, out ICollection<RouteLock> newCalibrationPointLocks) // can be null
        {
            newCalibrationPointLocks = null;
            var conflictingRoutes =
                routeLockStates.GetRoutesWithoutExistingRouteLockForCurrentUser(_routesToLock,
                    currentVersionName);

            // With nothing left to lock, or no repository to lock through, the method succeeds
            // without creating locks.
            if (conflictingRoutes.IsEmpty() || rlr == null)
            {
                return true;
            }

            // show dialog to prompt the user to acquire locks

            //Check registry key to see if we need to show the dialog
            var doNotPromptToAcquireLocksKey = RegistryHelper.GetRegistryKey(
                @"SOFTWARE\EsriLocationReferencing",
                "DoNotPromptToAcquireLocks", 0);

            // The prompt is shown unless the registry value exists and is non-zero. A missing key
            // or a value of 0 both prompt.
            if (!doNotPromptToAcquireLocksKey.HasValue || doNotPromptToAcquireLocksKey.Value == 0)
            {
                string message;

                if (conflictingRoutes.Count == 1)
                {
                    var routeId = conflictingRoutes[0].RouteId;
                    message = string.Format(Resources.DoYouWantToAcquireSingleRouteLock, routeId);
                }
                else
                {
                    message = string.Format(Resources.DoYouWantToAcquireMultipleRouteLock);
                }

                var acquireLockPromptForm = new AcquireLockPromptForm(message);
                // The process main window handle is wrapped so that the dialog is modal to the
                // host application.
                var win32Window = new Win32WindowWrapper(
                    Process.GetCurrentProcess().MainWindowHandle);
                var result = acquireLockPromptForm.ShowDialog(win32Window);
                // Any answer other than Yes, including closing the dialog, cancels the edit with
                // no locks taken.
                if (result != System.Windows.Forms.DialogResult.Yes)
                {
                    return false;
                }
            }

            // check 3 requirements to acquire locks:
            // 1) no reconcile required
            // 2) no route is locked by other user or version
            // 3) can acquire lock for all required routes
            if (IsReconcileRequired(versionedWorkspace, lrsPerNetwork, routeLockStates, currentVersionName))
            {
                return false;
            }
            
            // One lock is built for each route that still needs one, stamped with the Windows
            // user, the current version and the local time.
            newCalibrationPointLocks = new List<RouteLock>();
            var windowsUser = RouteLockState.GetWindowsUser();
            foreach (var rl in conflictingRoutes)
            {
                newCalibrationPointLocks.Add(new RouteLock
                    {
                        NetworkId = rl.NetworkId,
                        RouteId = rl.RouteId,
                        LockUser = windowsUser,
                        LockVersion = currentVersionName,
                        LockDateTime = System.DateTime.Now
                    });
            }

            // If acquisition fails, fresh lock states for the whole collected set are read back.
            // ConflictLockExists is then used only to show the user who holds the blocking locks.
            // Its return value is ignored, and the method reports failure either way.
            if (!rlr.TryAcquireRouteLocks(newCalibrationPointLocks, null, 100))
            {
                newCalibrationPointLocks = null;
                var conflictingLocksNew = rlr.GetMultipleRouteLockStates(_routesToLock);
                ConflictLockExists(conflictingLocksNew, currentVersionName);
                return false;
            }

            return true;

        }

        public void RemoveRouteIdentities(int networkId)
        {
            // Drops every collected route of the given network, leaving the other networks' routes
            // in the set.
            _routesToLock.RemoveWhere(ri => ri.NetworkId == networkId);
        }
    }
}
