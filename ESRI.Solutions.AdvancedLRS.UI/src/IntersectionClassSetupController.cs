using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using ESRI.Solutions.AdvancedLRS.UI.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    // Controller class to act as an intermediary between the Core IntersectionClass implementation,
    // all the underlying database operations performed by it, the IntersectionClassSetup form, and the IntersectionClassSetupObject.
    public class IntersectionClassSetupController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IntersectionClass _intersectionClassBackup;

        /// <summary>
        /// The Lrs object reference.
        /// </summary>
        public Lrs ParentLrs { get; private set; }

        /// <summary>
        /// Gets the parent network.
        /// </summary>
        public Core.Network ParentNetwork { get; private set; }

        /// <summary>
        /// Gets the parent LrsRepository.
        /// </summary>
        public LrsRepository ParentLrsRepository { get; private set; }

        /// <summary>
        /// Gets the reference to the Core Intersection Class
        /// </summary>
        public IntersectionClass IntersectionClass { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is a new intersection class.
        /// </summary>
        public bool IsNewIntersectionClass { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save the intersection class to the
        /// lrs database structure on dialog closure.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [save intersection class]; otherwise, <c>false</c>.
        /// </value>
        public bool SaveIntersectionClass { get; set; }

        /// <summary>
        /// Gets or sets the title of the Intersection Class Setup dialog
        /// </summary>
        public string IntersectionClassSetupDialogTitle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we should regenerate all intersections for
        /// this intersection class.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [regenerate intersections]; otherwise, <c>false</c>.
        /// </value>
        public bool RegenerateIntersections { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this [is new input a feature class].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is new input a feature class]; otherwise, <c>false</c>.
        /// </value>
        public bool IsNewInputAFeatureClass { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we should defer intersection point generation.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [defer intersection point generation]; otherwise, <c>false</c>.
        /// </value>
        public bool DeferIntersectionPointGeneration { get; set; }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IntersectionClassSetupController"/> class.
        /// </summary>
        /// <param name="parentLrs">The parent LRS.</param>
        /// <param name="parentNetwork">The parent network.</param>
        /// <param name="lrsRepository">The LRS repository instance.</param>
        /// <param name="intersectionClass">The intersection class.</param>
        public IntersectionClassSetupController(Lrs parentLrs, Core.Network parentNetwork, LrsRepository lrsRepository, IntersectionClass intersectionClass = null)
        {
            ParentLrs = parentLrs;
            ParentNetwork = parentNetwork;
            ParentLrsRepository = lrsRepository;
            IntersectionClass = intersectionClass;

            SaveIntersectionClass = true;
            RegenerateIntersections = false;
            IsNewInputAFeatureClass = true;
            DeferIntersectionPointGeneration = false;

            if (intersectionClass == null)
            {
                IsNewIntersectionClass = true;
                IntersectionClass = new IntersectionClass();
            }
            else
            {
                //Make a backup of the intersection class to make it easier to determine what changes are made.
                _intersectionClassBackup = IntersectionClass.Clone();
            }

            //Ensure parent network is set to something, even if we are only dealing with 1 network.
            if (ParentNetwork == null && ParentLrs.Networks.Count > 0)
            {
                ParentNetwork = ParentLrs.Networks[0];
            }
        }
        #endregion

        /// <summary>
        /// Changes the parent network.
        /// </summary>
        /// <param name="newNetwork">The new network.</param>
        public void ChangeParentNetwork(Core.Network newNetwork)
        {
            //Only allow changes to the parent network on the creation of a new intersection class
            if (!IsNewIntersectionClass || newNetwork == null || ParentNetwork.NetworkId == newNetwork.NetworkId)
            {
                return;
            }
            var ind = ParentLrs.Networks.FindIndex(obj => obj.NetworkId == newNetwork.NetworkId);
            if (ind < 0)
            {
                return;
            }
            ParentNetwork = newNetwork;
        }


        /// <summary>
        /// Creates the intersection feature class.
        /// </summary>
        /// <param name="addMeasureField">if set to <c>true</c> [add measure field].</param>
        /// <param name="progressDialogObjects">An UI construct used to support a progress dialog.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public bool CreateIntersectionFeatureClass(bool addMeasureField, ProgressDialogObjects progressDialogObjects)
        {
            if (progressDialogObjects != null && progressDialogObjects.ProgressDialog != null)
            {
                progressDialogObjects.ProgressDialog.Title = Resources.CreatingIntersectionFeatureClass;
            }
            // Points are generated here only when not deferred; with
            // DeferIntersectionPointGeneration set, the feature class is created but left empty.
            return IntersectionClassManager.CreateAndPopulateIntersectionFeatureClass(ParentLrs, ParentNetwork, IntersectionClass, !DeferIntersectionPointGeneration, addMeasureField, progressDialogObjects);
        }

        /// <summary>
        /// Regenerates the intersection class shapes.
        /// </summary>
        /// <param name="progressDialogObjects">The progress dialog objects.</param>
        /// <exception cref="System.Exception">Error regenerating intersections</exception>
        public void RegenerateIntersectionClassShapes(ProgressDialogObjects progressDialogObjects)
        {
            if (progressDialogObjects != null && progressDialogObjects.ProgressDialog != null)
            {
                progressDialogObjects.ProgressDialog.Title = Resources.RegeneratingIntersections;
            }

            var workspaceEditing = new WorkspaceEditing(ParentLrs.FeatureWorkspace as IWorkspaceEdit2);
            try
            {
                workspaceEditing.StartEditing(false);
                workspaceEditing.StartEditOperation();

                IntersectionClassManager intersectionClassManager = new IntersectionClassManager(ParentLrs, ParentNetwork, IntersectionClass);
                // Indices are removed before truncating and repopulating so the bulk insert does
                // not maintain them row by row; this method does not rebuild them.
                intersectionClassManager.DeleteIndices();

                if (progressDialogObjects != null)
                {
                    progressDialogObjects.StepProgressor.Message = string.Format(Resources.DeletingIntersectionsFromFeatureClass, IntersectionClass.Name);
                }
                // Every existing point in the class is removed, not only those for changed inputs,
                // because regeneration rebuilds the whole class.
                IFeatureClass ftrCls = DynamicFeatureClass.GetIntersectionFeatureClass(ParentLrs, ParentNetwork, IntersectionClass);
                (ftrCls as ITable).Truncate();

                // If generation is deferred, the truncate is still committed below, leaving the
                // feature class empty.
                if (!DeferIntersectionPointGeneration)
                {
                    if (progressDialogObjects != null)
                    {
                        progressDialogObjects.StepProgressor.Message = string.Format(Resources.PopulatingIntersectionFeatureClass, IntersectionClass.Name);

                        progressDialogObjects.StepProgressor.Position = 0;
                        progressDialogObjects.StepProgressor.MinRange = 0;
                        progressDialogObjects.StepProgressor.StepValue = 1;

                        // since the ArcGIS numbering scheme of progress is based on number of points containing m values which depends heavily upon a database query.
                        // For simplicity (as opposed to a separate database query), I have swagged this number of progress.MaxRange = number of referenced routes*10. 
                        progressDialogObjects.StepProgressor.MaxRange = IntersectionClass.IntersectingFeatureClassNames.Count * 10;
                        // The cancel tracker is detached from the progressor so the step
                        // progressor passed separately drives progress during population.
                        progressDialogObjects.TrackCancel.Progressor = null;
                    }
                    intersectionClassManager.PopulateIntersectionFeatureClass(ftrCls, true, null,
                        trackCancel: progressDialogObjects == null ? null : progressDialogObjects.TrackCancel,
                        stepProgressor: progressDialogObjects == null ? null : progressDialogObjects.StepProgressor);
                }

                if (progressDialogObjects != null && progressDialogObjects.StepProgressor != null)
                {
                    //Don't let the user cancel while committing the edits
                    progressDialogObjects.ProgressDialog.CancelEnabled = false;
                    progressDialogObjects.StepProgressor.Message = Resources.CommittingEdits;
                }

                // The edit operation has to stop before the edit session stops with saving;
                // StopEditing(true) is what commits the truncate and the new points.
                workspaceEditing.StopEditOperation();
                workspaceEditing.StopEditing(true);

            }
            catch (Exception e)
            {
                Logger.ErrorException("Error regenerating intersections", e);
                // On failure the session is stopped without saving, so the truncate is discarded
                // along with any partial population, and the exception is rethrown to the caller.
                workspaceEditing.StopEditOperation();
                workspaceEditing.StopEditing(false);
                throw;
            }
        }

        /// <summary>
        /// Updates the intersections.
        /// </summary>
        /// <param name="progressDialogObjects">The progress dialog objects.</param>
        /// <param name="rebuildIndices">if set to <c>true</c> [rebuild indices].</param>
        internal void UpdateIntersections(ProgressDialogObjects progressDialogObjects, out bool rebuildIndices)
        {
            rebuildIndices = false;
            //If it is a new Intersection class, we don't have to do anything
            if (IsNewIntersectionClass || _intersectionClassBackup == null)
            {
                return;
            }

            List<IntersectingFeatureClassProperties> added;
            List<IntersectingFeatureClassProperties> removed;
            // The backup clone taken in the constructor is the baseline, so added and removed are
            // measured against the state before the dialog opened, not against any intermediate
            // edits.
            getChanges(_intersectionClassBackup.IntersectingFeatureClassNames, IntersectionClass.IntersectingFeatureClassNames, out added, out removed);

            if (added.IsEmpty() && removed.IsEmpty())
            {
                return;
            }

            IntersectionClassManager intersectionClassManager = new IntersectionClassManager(ParentLrs, ParentNetwork, IntersectionClass);

            // Removals run before additions, so an input that was removed and then re-added with
            // different properties loses its old points before the new ones are written.
            if (!removed.IsEmpty())
            {
                intersectionClassManager.DeleteIntersections(removed, progressDialogObjects);
            }

            // When generation is deferred, added inputs get no points here and rebuildIndices
            // stays false; removed inputs are still deleted above regardless of deferral.
            if (!added.IsEmpty() && !DeferIntersectionPointGeneration)
            {
                // Indices are dropped before the bulk insert and the caller is told to rebuild
                // them through the out parameter; if only removals happened, the indices are left
                // in place.
                intersectionClassManager.DeleteIndices();
                intersectionClassManager.AddIntersections(added, progressDialogObjects);
                rebuildIndices = true;
            }
        }

        /// <summary>
        /// Gets the changes.
        /// </summary>
        private void getChanges(List<IntersectingFeatureClassProperties> original, List<IntersectingFeatureClassProperties> modified, out List<IntersectingFeatureClassProperties> adds, out List<IntersectingFeatureClassProperties> deletes)
        {
            adds = new List<IntersectingFeatureClassProperties>();
            deletes = new List<IntersectingFeatureClassProperties>();

            // An empty original list makes every modified item an add, and an empty modified list
            // makes every original item a delete.
            foreach (var item in original)
            {
                // ReSharper disable AccessToModifiedClosure
                if (!modified.Exists(mod => mod.CompareTo(item) == 0))
                {
                    deletes.Add(item);
                }
                // ReSharper restore AccessToModifiedClosure
            }
            foreach (var item in modified)
            {
                // ReSharper disable AccessToModifiedClosure
                if (!original.Exists(orig => orig.CompareTo(item) == 0))
                {
                    adds.Add(item);
                }
                // ReSharper restore AccessToModifiedClosure
            }
        }

        /// <summary>
        /// Returns true if we are able to acquire route locks (or if locking is turned off).
        /// </summary>
        public bool CanAcquireRouteLocks(IWin32Window ownerWindow, IEnumerable<Lrs> lrsInWorkspace, IEnumerable<Core.Network> intersectedNetworks, DateTime? startTime, bool creatingNewIntersections, IStepProgressor stepProgressor, out IEnumerable<RouteIdentity> routesToLock, out IEnumerable<RouteLockState> allRouteLockStates)
        {
            routesToLock = null;
            allRouteLockStates = null;
            try
            {
                // If this not a conflict prevention LRS, we're done checking for Route Locks.
                if (ParentLrs.IfNotNull(l => l.FeatureWorkspace as IVersion2) == null || !ParentLrs.ConflictPreventionEnabled)
                {
                    return true;
                }

                //Check that we are in an appropriate version
                if (LrsRouteUtils.ConnectedToSurrogateAncestor(ParentLrs, out var currentVersionName, out var surrogateAncestorName))
                {
                    var msg = $"{string.Format(Core.Properties.Resources.CreateIntersectionsSurrogateVersion, currentVersionName, ProductEnvironment.GetProductName(), surrogateAncestorName)}{Environment.NewLine}{Environment.NewLine}{Resources.ProceedAnywayYesNo}";
                    if (MessageBox.Show(ownerWindow, msg, Resources.Info, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.No)
                    {
                        return false;
                    }
                }

                var canCreateResult = new IntersectionClassManager(ParentLrs, ParentNetwork, IntersectionClass)
                    .CanAcquireRouteLocks(lrsInWorkspace, intersectedNetworks, startTime, creatingNewIntersections, stepProgressor, null, out routesToLock, out allRouteLockStates,
                        out var errorType, out var errorMsg, out var displayAuxiliaryInformationFile);

                // If the operation cannot be performed due to unresolved locks or rows, exit immediately with appropriate message.
                if (!canCreateResult)
                {
                    // Only ReconcileRequired and ExistingLock get a message; any other error type
                    // returns false with no prompt.
                    switch (errorType)
                    {
                        case CanCreateIntersectionsError.ReconcileRequired:
                            MessageBox.Show(ownerWindow, errorMsg, Resources.ReconcileRequired, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;

                        case CanCreateIntersectionsError.ExistingLock:
                            errorMsg = string.Format(creatingNewIntersections
                                ? Resources.IntersectionsCreateConflictingLockExists
                                : Resources.IntersectionsUpdateConflictingLockExists, errorMsg); 

                            // Yes here only opens the auxiliary information file listing the
                            // conflicting locks; the result is still false either way.
                            if (MessageBox.Show(ownerWindow, errorMsg, Resources.Info, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                            {
                                GenericUtils.ShowInNotepad(displayAuxiliaryInformationFile);
                            }
                            break;
                    }

                    return false;
                }

                return true;

            }
            catch (Exception args)
            {
                Logger.ErrorException(args.Message, args);
                return false;
            }
        }

        /// <summary>
        /// Returns true if lock acquisition succeeds (or if locking is turned off).
        /// </summary>
        public bool TryAcquireRouteLocks(IWin32Window ownerWindow, IEnumerable<RouteIdentity> routesToLock, IEnumerable<RouteLockState> allRouteLockStates, bool creatingNewIntersections, 
                                         out IList<RouteLock> acquiredLocks)
        {
            acquiredLocks = null;
            try
            {
                // If this not a conflict prevention LRS, we're done checking for Route Locks.
                if (ParentLrs.IfNotNull(l => l.FeatureWorkspace as IVersion2) == null || !ParentLrs.ConflictPreventionEnabled)
                {
                    return true;
                }

                string currentVersionName = (ParentLrs.FeatureWorkspace as IVersion2).VersionName;
                // Only routes that do not already hold a lock for this user in the current version
                // need new locks; if none are missing, nothing is prompted or written.
                var additionalLocksToCreate = allRouteLockStates.GetRoutesWithoutExistingRouteLockForCurrentUser(routesToLock, currentVersionName);

                if (additionalLocksToCreate.IsEmpty())
                {
                    return true;
                }

                // Query the registry to find out if we want to prompt the user to confirm
                var noLockPrompt = RegistryHelper.GetRegistryKey("SOFTWARE\\EsriLocationReferencing", "DoNotPromptToAcquireLocks", 0);

                // The prompt is shown when the registry value is absent or zero; any non-zero
                // value skips confirmation and locks straight away.
                if (!noLockPrompt.HasValue || noLockPrompt.Value == 0)
                {
                    // Build a list of networks with lock prompt.
                    var networksLocking = string.Empty;
                    // This builds a readable list such as "A, B and C networks" or "A network";
                    // every network of the LRS is named, not only the intersected ones.
                    for (var i = 0; i < ParentLrs.Networks.Count; i++)
                    {
                        if (i > 0)
                        {
                            networksLocking += i == ParentLrs.Networks.Count - 1 ? " and " : ", ";
                        }
                        networksLocking += ParentLrs.Networks[i].Name;
                    }
                    networksLocking += ParentLrs.Networks.Count > 1 ? " networks" : " network";

                    string msg = null;
                    if (creatingNewIntersections)
                    {
                        msg = string.Format(Resources.IntersectionsCreateConfirmLocking, networksLocking);
                    }
                    else
                    {
                        msg = string.Format(Resources.IntersectionsUpdateConfirmLocking, networksLocking);
                    }

                    var f = new AcquireLockPromptForm(msg);
                    // Any result other than Yes, including closing the dialog, cancels without
                    // acquiring locks, and acquiredLocks stays null.
                    if (f.ShowDialog(ownerWindow) != DialogResult.Yes)
                    {
                        return false;
                    }
                }

                // Lock the required routes before proceeding.
                acquiredLocks = new List<RouteLock>();
                var lockUser = RouteLockState.GetWindowsUser();
                foreach (var routeId in additionalLocksToCreate)
                {
                    // Each lock records the Windows user, the current version and the local time
                    // at creation.
                    acquiredLocks.Add(new RouteLock
                    {
                        NetworkId = routeId.NetworkId, RouteId = routeId.RouteId, LockUser = lockUser, LockVersion = currentVersionName, LockDateTime = DateTime.Now
                    });
                }

                var repo = new RouteLockRepository(ParentLrs.FeatureWorkspace, ParentLrs.UserSchemaPrefix);
                // If the repository refuses, false is returned; acquiredLocks still holds the
                // requested locks in that case, so callers should rely on the return value, not on
                // whether the list is non-null.
                if (!repo.TryAcquireRouteLocks(acquiredLocks))
                {
                    var exceedsMaxRoutesToAcquire = Core.Properties.Resources.OneOrMoreRoutesLocked;
                    MessageBox.Show(ownerWindow, exceedsMaxRoutesToAcquire, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                return true;
            }
            catch (Exception args)
            {
                Logger.ErrorException(args.Message, args);
                return false;
            }
        }

        /// <summary>
        /// Get the Networks which are represented by the selected IntersectingFeatureClasses
        /// </summary>
        /// <returns></returns>
        internal IEnumerable<Core.Network> GetIntersectedNetworks(IEnumerable<Lrs> lrsInWorkspace)
        {
            var iscMgr = new IntersectionClassManager(ParentLrs, ParentNetwork, IntersectionClass);
            return iscMgr.GetIntersectedNetworks(lrsInWorkspace);
        }
    }
}
