using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary> Route lock functionality. </summary>
    /// <example>
    ///  ' After app startup,
    ///  If IsExtensionEnabled() AndAlso GetActiveLrs(pApp).IsRouteLocatorInWorkspace Then
    ///    ' Get all the routes in the event.
    ///    Dim routesToLock As HashSet(Of RouteIdentity) = GetLockableRoutes(GetActiveLrs(pApp), selectedEvents)
    ///    If Not LockChecker.AcquireRouteLocks(GetApplicationWindow(), GetActiveLrs(pApp), routesToLock, Resources.AcquiringLocksRequiredBeforeEdit) Then
    ///      If MessageBox.Show(Resources.ContinueWithoutLocks, Resources.QuestionCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) = Windows.Forms.DialogResult.No Then
    ///        Return
    ///      End If
    ///    End If
    ///  End If
    ///  '
    ///  'Proceed with load or whatever
    /// </example>
    public class LockChecker
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Attempt to get route locks when the user is trying to do something that requires them.
        ///   That may be creating measures, measure editing, schema creation, schema deletion, or any other operation that modifies the business tables.
        /// If the locks cannot be acquired, show the reason(s) why and/or allow the user to cancel the operation.
        /// </summary>
        /// <param name="ownerWindow">The main application window.</param>
        /// <param name="lrs">The Lrs of interest.</param>
        /// <param name="routesToLock">The lock candidates.</param>
        /// <param name="lockListFormTitle">Existing locks title.</param>
        /// <returns>True if locks were successfully acquired and the caller should proceed; false if it should cancel the operation.</returns>
        public static bool AcquireRouteLocks(IWin32Window ownerWindow, Lrs lrs, HashSet<RouteIdentity> routesToLock, string lockListFormTitle)
        {
            // No locks are needed, so the caller proceeds, when there are no routes, conflict
            // prevention is off, or the workspace is not an enterprise geodatabase.
            if (routesToLock.IsEmpty()
                || !lrs.ConflictPreventionEnabled
                || (lrs.FeatureWorkspace as IWorkspace).Type != esriWorkspaceType.esriRemoteDatabaseWorkspace) // There is no LRS/locks for LRS in a file geodatabase.
            {
                return true;
            }

            // The lock states are read once here and passed on. The later steps use this same list
            // rather than querying the repository again.
            if (!canAcquireRouteLocks(ownerWindow, lrs, routesToLock, lockListFormTitle, out IEnumerable<RouteLockState> allRouteLockStates))
            {
                return false;
            }

            // At this point, we are confident the user will be able to aquire the desired locks.
            return tryAcquireRouteLocks(ownerWindow, lrs, routesToLock, allRouteLockStates);
        }

        /// <summary>Check whether flow of control can continue to routes locks being acquired.</summary>
        /// <param name="ownerWindow">The main application window.</param>
        /// <param name="lrs">The Lrs of interest.</param>
        /// <param name="routesToLock">The lock candidates.</param>
        /// <param name="lockListFormTitle">Existing locks title.</param>
        /// <param name="allRouteLockStates">The data cache of lock states that is created here and needed in the one place (only) where this is called.</param>
        private static bool canAcquireRouteLocks(IWin32Window ownerWindow, Lrs lrs, HashSet<RouteIdentity> routesToLock,
            string lockListFormTitle, out IEnumerable<RouteLockState> allRouteLockStates)
        {
            // An out parameter must be assigned on every path, including the catch. Every false
            // return leaves it null, and the caller reads it only after true.
            allRouteLockStates = null;
            try
            {
                string errMsg;
                //check to see if user even has connection to create a new references
                if (LrsRouteUtils.ConnectedToSurrogateAncestor(lrs, out string path, out string errorMessage))
                {
                    errMsg = string.Format(Resources.CreateIntersectionsSurrogateVersion, path, ProductEnvironment.GetProductName(), errorMessage) +
                        Environment.NewLine + Environment.NewLine + Properties.Resources.ProceedAnywayYesNo;
                    if (MessageBox.Show(ownerWindow, errMsg, Properties.Resources.Info, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.No)
                    {
                        return false;
                    }
                }

                // Check to see if anyone else is editing the routes we want to edit.
                RouteLockRepository repo = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
                allRouteLockStates = repo.GetMultipleRouteLockStates(routesToLock);
                string currentVersionName = (lrs.FeatureWorkspace as IVersion2).VersionName;

                // If any foreign lock exists, the operation is cancelled. The dialog only informs
                // the user, and its result is ignored.
                if (allRouteLockStates.ConflictLockExists(lrs, currentVersionName, out List<RouteLock> foreignLocks))
                {
                    // Someone else has at least some of the desired locks.
                    List<object> locks = new List<object>();
                    foreignLocks.ForEach(cl => 
                    { 
                        // A lock whose NetworkId is not among lrs.Networks is left out of the
                        // grid. The list can therefore be shorter than foreignLocks, or even
                        // empty, and false is still returned.
                        int networkIndex = lrs.Networks.FindIndex(net => net.NetworkId == cl.NetworkId);
                        if (networkIndex >= 0)
                        {
                            locks.Add(new
                            {
                                Network = lrs.Networks[networkIndex].Name,
                                RouteId = cl.RouteId,
                                EventFeatureClass = cl.EventFeatureClass,
                                LockUser = cl.LockUser,
                                LockVersion = cl.LockVersion,
                                LockDateTime = cl.LockDateTime
                            });
                        }
                    });

                    // The user can view the list of locks and, optionally, put them in the window clipboard and paste the text somewhere.
                    var viewLocksForm = new LockListForm(lockListFormTitle, locks, false);
                    viewLocksForm.ShowDialog();
                    return false;
                }

                // No foreign locks exist.
                if (LrsRouteUtils.ReconcileRequired(lrs, out string locationReferencingList))
                {
                    // Versions are out of sync. Need to reconcile before you can acquire locks.
                    errMsg = string.Format(Properties.Resources.LockAllRoutesBeforeEdit, locationReferencingList);
                    MessageBox.Show(ownerWindow, errMsg, Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                // The user may now attempt to get the desired locks.
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged with no message box, and the false result makes the caller
                // cancel.
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary>Attempt to allow operation to proceed.</summary>
        /// <param name="ownerWindow">The main application window.</param>
        /// <param name="lrs">The Lrs of interest.</param>
        /// <param name="routesToLock">The lock candidates.</param>
        /// <param name="allRouteLockStates">The data cache of lock states that was created when preparing to get the locks.</param>
        private static bool tryAcquireRouteLocks(IWin32Window ownerWindow, Lrs lrs, HashSet<RouteIdentity> routesToLock, IEnumerable<RouteLockState> allRouteLockStates)
        {
            try
            {
                // Form the list of lockable routes: locks we do not already own.
                string lockUserName = RouteLockState.GetWindowsUser();
                string currentVersionName = (lrs.FeatureWorkspace as IVersion2).VersionName;
                // These are only the routes with no lock held by this user in the current version.
                // If that list is empty, every wanted lock is already ours, so nothing is written.
                IList<RouteIdentity> lockableRoutes = allRouteLockStates.GetRoutesWithoutExistingRouteLockForCurrentUser(routesToLock, currentVersionName);
                if (lockableRoutes.IsEmpty())
                {
                    // The user does not need to aquire any locks.
                    return true;
                }

                // Check registry to see whether to bypass echoing list of missing locks to the user.
                int? regVal = RegistryHelper.GetRegistryKey("SOFTWARE\\EsriLocationReferencing", "DoNotPromptToAcquireLocks", 0);
                // A missing value or 0 means the list is shown. Any other value skips the dialog
                // and goes straight to acquiring.
                if (!regVal.HasValue || regVal.Value == 0)
                {
                    var locks = new List<object>();
                    string title = Properties.Resources.AcquiringLocksRequiredBeforeCenterlineEdit;
                    lockableRoutes.ToList().ForEach(obj => 
                    {
                        int networkIndex = lrs.Networks.FindIndex(net => net.NetworkId == obj.NetworkId);
                        if (networkIndex >= 0)
                        {
                            locks.Add(new { Network = lrs.Networks[networkIndex].Name, RouteId = obj.RouteId });
                        }
                    });

                    // When no route matched a known network, true is returned without showing a
                    // dialog or taking any lock.
                    if (locks.Count == 0)
                    {
                        return true;
                    }

                    // The user can view the list of locks to be acquired and, optionally, put them in the window clipboard and paste the text somewhere.
                    var viewLocksForm = new LockListForm(title, locks, true, DataGridViewAutoSizeColumnsMode.Fill);
                    // Cancel stops the operation. Ticking the dialog's checkbox writes the
                    // registry value at once, even if Cancel is then pressed.
                    if (viewLocksForm.ShowDialog() == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                // The reconcile check is repeated here, after the optional prompt, so the state
                // read is the one just before the locks are written.
                if (LrsRouteUtils.ReconcileRequired(lrs, out string locationReferencingList))
                {
                    // Versions are out of sync. Need to reconcile before you can acquire locks.
                    string errMsg = string.Format(Properties.Resources.LockAllRoutesBeforeEdit, locationReferencingList);
                    MessageBox.Show(ownerWindow, errMsg, Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                // The user wants locks. Attempt to take ownership.
                List<RouteLock> locksList = new List<RouteLock>();
                foreach (var route in lockableRoutes)
                {
                    // Each lock names the route with no event feature class, the current Windows
                    // user and version, and the local time.
                    locksList.Add(new RouteLock
                    {
                        NetworkId = route.NetworkId,
                        RouteId = route.RouteId,
                        EventFeatureClass = null,
                        LockUser = lockUserName,
                        LockVersion = currentVersionName,
                        LockDateTime = DateTime.Now,
                    });
                }

                // The user can now take the locks.
                RouteLockRepository repo = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
                // If this fails, no existing lock is deleted and false is returned.
                if (repo.TryAcquireRouteLocks(locksList))
                {
                    // We own the requested locks, now. It is safe to delete any of our existing locks for the same routes and different EventFCs.
                    repo.DeleteExtraEventLocks(allRouteLockStates, locksList);
                }
                else
                {
                    // This would probably mean that someone has stolen locks that we should have seen as restricted when we checked above.
                    string errMsg = Resources.OneOrMoreRoutesLocked;
                    MessageBox.Show(ownerWindow, errMsg, Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary> Route string formatting. </summary>
        /// <param name="routes"> Routes to use in formatting. </param>
        ///  <returns> Route string. </returns>
        public static string FormatRouteIds(HashSet<RouteIdentity> routes)
        {
            // At most five ids are listed, followed by the AndMore text. For 3 routes the result
            // is "A, B, C". For 7 routes it is "A, B, C, D, E, " plus AndMore, and the trailing
            // separator is kept because the string no longer ends with ", ". HashSet order is not
            // defined, so which five appear is not fixed. An empty set gives an empty string.
            string ids = string.Empty;
            int count = 0;
            foreach (var route in routes)
            {
                count++;
                if (count > 5)
                {
                    ids += Properties.Resources.AndMore;
                    break;
                }
                ids += route.RouteId + ", ";
            }
            if (ids.EndsWith(", "))
            {
                ids = ids.Substring(0, ids.Length - 2);
            }

            return ids;
        }
    }
}
