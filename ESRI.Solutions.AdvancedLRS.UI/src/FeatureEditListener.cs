/*
 * Tracks edits to features in LRS layers that have conflict prevention turned on, and enforces
 * route locks before each edit operation finishes. The editor's create, change and delete events
 * all go to ProcessFeatureModification, which hands each feature to either calibration-point or
 * event lock enforcement; those objects collect the routes the operation touched. When the
 * operation is about to stop, OnOperationStopping reads the current route lock states. It then
 * returns, acquires the missing locks, or aborts the operation. Start must run first, because it
 * builds the network-to-LRS map and records the edit version name that every lock check uses. Stop
 * detaches the handlers and clears that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public class FeatureEditListener
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IAdvancedLrsExtension _advancedLrsExtension;
        private readonly IEditor _editor;
        /// <summary>
        /// Maps each network id to the LRS that contains it; when two LRSs list the same network
        /// id, the first one the repository returns is kept.
        /// </summary>
        private readonly Dictionary<int, Lrs> _lrsPerNetwork = new Dictionary<int, Lrs>();
        private readonly CalibrationPointEditingLockEnforcement _calibrationPointLockEnforcement = new CalibrationPointEditingLockEnforcement();
        private readonly EventEditingLockEnforcement _eventEditingLockEnforcement = new EventEditingLockEnforcement();

        /// <summary>
        /// Static, so one flag covers every instance; while it is true, every create, change and
        /// delete event is ignored.
        /// </summary>
        public static bool PauseListening { get; set; } = false;
        /// <summary>
        /// Null when the edit workspace is not an IVersion; this value is passed to every
        /// ownership, conflict and reconcile check.
        /// </summary>
        private string _editVersionName;

        private FeatureEditListener()
        {
        }

        public FeatureEditListener(IEditor editor, IAdvancedLrsExtension advancedLrsExtension)
        {
            _editor = editor;
            _advancedLrsExtension = advancedLrsExtension;
        }

        /// <summary>
        /// Rebuilds the network map from the LRSs registered in the edit workspace, skipping null
        /// LRS entries and null networks.
        /// </summary>
        private void GetLrsList()
        {
            _lrsPerNetwork.Clear();

            IFeatureWorkspace editWorkspace = _editor.EditWorkspace as IFeatureWorkspace;
            IList<Lrs> registeredLrSes = LrsRepository.GetMultipleAsList(editWorkspace, null);

            foreach (Lrs foundLrs in registeredLrSes)
            {
                if (foundLrs == null)
                {
                    continue;
                }

                foreach (Network network in foundLrs.Networks)
                {
                    if (network == null)
                    {
                        continue;
                    }

                    if (!_lrsPerNetwork.ContainsKey(network.NetworkId))
                    {
                        _lrsPerNetwork.Add(network.NetworkId, foundLrs);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the LRSs registered in the edit workspace and starts following the editor's
        /// feature and operation events. Stop undoes it.
        /// </summary>
        public void Start()
        {
            // The map is filled and both enforcement objects are cleared before any handler is
            // attached, so the first event already sees the current LRS set.
            GetLrsList();
            Reset();

            var version = _editor.EditWorkspace as IVersion;
            _editVersionName = version != null ? version.VersionName : null;

            var editEvents = _editor as IEditEvents_Event;
            if (editEvents != null)
            {
                editEvents.OnCreateFeature += OnFeatureCreate;
                editEvents.OnChangeFeature += OnFeatureChange;
                editEvents.OnDeleteFeature += OnFeatureDelete;
            }

            var editEvents2 = _editor as IEditEvents2_Event;
            // BeforeStopOperation is only available on the second events interface; if the editor
            // lacks it, no lock check runs for the routes collected.
            if (editEvents2 != null)
                editEvents2.BeforeStopOperation += OnOperationStopping;
        }

        public void Stop()
        {
            var editEvents = _editor as IEditEvents_Event;
            if (editEvents != null)
            {
                editEvents.OnCreateFeature -= OnFeatureCreate;
                editEvents.OnChangeFeature -= OnFeatureChange;
                editEvents.OnDeleteFeature -= OnFeatureDelete;
            }

            var editEvents2 = _editor as IEditEvents2_Event;
            if (editEvents2 != null)
                editEvents2.BeforeStopOperation -= OnOperationStopping;

            // Clears collected routes and the map so a later Start begins from empty state.
            Reset();
            _lrsPerNetwork.Clear();
            _editVersionName = null;
        }

        private void Reset()
        {
            _calibrationPointLockEnforcement.Reset();
            _eventEditingLockEnforcement.Reset();
        }

        /// <summary>
        /// Create, change and delete are all handled the same way; the enforcement objects receive
        /// the object without being told which event fired.
        /// </summary>
        private void OnFeatureCreate(IObject obj)
        {
            ProcessFeatureModification(obj);
        }

        private void OnFeatureChange(IObject obj)
        {
            ProcessFeatureModification(obj);
        }

        private void OnFeatureDelete(IObject obj)
        {
            ProcessFeatureModification(obj);
        }

        /// <summary>
        /// Runs before the editor commits an operation and decides whether it may proceed. Setting
        /// abortOperation makes the finally block roll the operation back.
        /// </summary>
        private void OnOperationStopping()
        {
            var abortOperation = false;
            try
            {
                // Conflict detection logic
                if (_lrsPerNetwork.IsEmpty() ||
                    !(_calibrationPointLockEnforcement.EditExists() || _eventEditingLockEnforcement.EditExists()))
                {
                    // Nothing to check when no LRS is known or neither enforcement object recorded
                    // an edit in this operation.
                    return;
                }

                // The lock repository comes from the first non-null LRS, so its workspace and
                // schema prefix serve the lock table for all networks in the map.
                Lrs lrs = _lrsPerNetwork.Values.FirstOrDefault(validLrs => (validLrs != null));
                if (lrs == null)
                {
                    return;
                }

                foreach (int networkId in _lrsPerNetwork.Keys)
                {
                    // Only networks whose LRS has conflict prevention off get past this check;
                    // their routes are dropped from both collections.
                    if (!_lrsPerNetwork.TryGetValue(networkId, out var networkLrs) || (networkLrs == null) ||
                        networkLrs.ConflictPreventionEnabled)
                    {
                        continue;
                    }

                    // Remove RouteIdentities for this network that have edits even though conflict detection isn't enabled
                    _calibrationPointLockEnforcement.RemoveRouteIdentities(networkId);
                    _eventEditingLockEnforcement.RemoveRouteIdentities(networkId);
                }

                // Union of both sets, so a route touched by both calibration points and events is
                // queried once.
                HashSet<RouteIdentity> routeIdentities = new HashSet<RouteIdentity>(_calibrationPointLockEnforcement.RoutesToLock);
                routeIdentities.UnionWith(_eventEditingLockEnforcement.RoutesToLock);

                if (routeIdentities.Count == 0)
                {
                    return;
                }

                RouteLockRepository routeLockRepository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);

                // A null result from the repository is treated as "no locks exist".
                List<RouteLockState> routeLockStates = routeLockRepository.GetMultipleRouteLockStates(routeIdentities)?.ToList() ?? new List<RouteLockState>();

                // See if all locks have already been acquired
                if (_calibrationPointLockEnforcement.IsUserOwnsAllRequiredLocks(routeLockStates, _editVersionName) &&
                    _eventEditingLockEnforcement.IsUserOwnsAllRequiredLocks(routeLockStates, _editVersionName))
                {
                    return;
                }

                // See if another user owns one or more locks
                if (_calibrationPointLockEnforcement.ConflictLockExists(routeLockStates, _editVersionName) ||
                    _eventEditingLockEnforcement.ConflictLockExists(routeLockStates, _editVersionName))
                {
                    abortOperation = true;
                    return;
                }

                // Null when the LRS workspace is not versioned; it is passed on unchanged.
                IVersionedWorkspace versionedWorkspace = lrs.FeatureWorkspace as IVersionedWorkspace;
                // See if edit version needs to be reconciled and potentially abort operation
                if (_calibrationPointLockEnforcement.IsReconcileRequired(versionedWorkspace, _lrsPerNetwork, routeLockStates, _editVersionName) ||
                    _eventEditingLockEnforcement.IsReconcileRequired(versionedWorkspace, _lrsPerNetwork, routeLockStates, _editVersionName))
                {
                    abortOperation = true;
                    return;
                }

                // Acquire for CalibrationPoints because it takes precedence
                if (_calibrationPointLockEnforcement.AcquireLocks(versionedWorkspace, _lrsPerNetwork, routeLockStates, _editVersionName, routeLockRepository, out var addedLocks))
                {
                    routeLockStates = AddLocks(routeLockStates, addedLocks).ToList();

                    if (_eventEditingLockEnforcement.AcquireLocks(versionedWorkspace, _lrsPerNetwork, routeLockStates, _editVersionName, routeLockRepository, out var eventAddedLocks))
                    {
                        // After both acquisitions succeed, the merged states and the
                        // calibration-point locks go to DeleteExtraEventLocks.
                        routeLockRepository.DeleteExtraEventLocks(routeLockStates, addedLocks);
                    }
                    else
                    {
                        abortOperation = true;

                        // If event acquisition fails, the calibration-point locks written in this
                        // pass are deleted, so the aborted operation leaves none behind.
                        if (!addedLocks.IsEmpty())
                        {
                            // Since the operation is about to be aborted, the added locks should be deleted locally
                            routeLockRepository.Delete(addedLocks);
                        }
                    }
                }
                else
                {
                    abortOperation = true;
                }
            }
            finally
            {
                // Because this runs in finally, it happens on every early return and on
                // exceptions, so routes collected in one operation never carry into the next.
                Reset();

                if (abortOperation)
                {
                    try
                    { 
                        // Rolls back the pending edits, then refreshes and redraws the application
                        // view.
                        _editor.AbortOperation();
                        HelperMethods.RefreshAndRedraw(_advancedLrsExtension.IfNotNull(ext => ext.Application));
                    }
                    catch (Exception ex)
                    { 
                        // Do not throw the exception as the user is most likely trying to cancel the edit after seeing the message
                        MessageBox.Show(ex.Message, Resources.AbortOperationError);
                    }
                }
            }
        }

        /// <summary>
        /// Folds newly written locks into the lock states, grouped by network id and route id. For
        /// example, given states for (1, A) and new locks two for (1, A) and one for (2, B): both A
        /// locks are appended to the existing A state, and a new state for B is added. An empty
        /// newLocks returns the input unchanged. Existing RouteLockState objects are modified in
        /// place, because ToList copies references only.
        /// </summary>
        private IEnumerable<RouteLockState> AddLocks(IEnumerable<RouteLockState> routeLockStates, ICollection<RouteLock> newLocks)
        {
            if (newLocks.IsEmpty())
            {
                return routeLockStates;
            }

            List<RouteLockState> resultRouteLockStates = routeLockStates == null ? new List<RouteLockState>() : routeLockStates.ToList();

            // Group newly added locks by routeIdentity
            var routeLockStatesGroupedByRouteIdentity = newLocks.GroupBy(item => {
                        return new RouteIdentity(item.NetworkId, item.RouteId);
                    }).Select(routeLockGroup =>
                {
                    // Convert grouped locks by route identity to RouteLockState
                    return new RouteLockState(routeLockGroup.Key, routeLockGroup);
                });

            // Iterate through each new RouteLockState because there could be multiple locks for a single route if both CalPoints and Events exist
            foreach (RouteLockState newRouteLockState in routeLockStatesGroupedByRouteIdentity)
            {
                if ((newRouteLockState == null) || (newRouteLockState.RouteIdentity == null) || (newRouteLockState.RouteLocks == null))
                {
                    continue;
                }

                // The match uses RouteIdentity's == operator.
                RouteLockState childRouteLockState = resultRouteLockStates.Find(rls => rls.RouteIdentity == newRouteLockState.RouteIdentity);
                if (childRouteLockState == null)
                {
                    resultRouteLockStates.Add(newRouteLockState);
                }
                else
                {
                    childRouteLockState.RouteLocks = childRouteLockState.RouteLocks.Concat(newRouteLockState.RouteLocks);
                }
            }

            return resultRouteLockStates;
        }

        /// <summary>
        /// Filters an edited object down to features in a known LRS layer with conflict prevention
        /// on, then routes it by entity type.
        /// </summary>
        private void ProcessFeatureModification(IObject obj)
        {
            if (PauseListening)
            {
                return;
            }
            // Non-feature objects, and calls made while the extension or its document handler is
            // missing, are ignored.
            if (!(obj is IFeature feature) || _advancedLrsExtension == null ||
                _advancedLrsExtension.MxDocumentEventsHandler == null)
            {
                return;
            }
            if (!(obj.Class is IFeatureClass featureClass))
            {
                return;
            }

            try
            {
                List<LrsFeatureLayer> lrsLayers = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers;
                if (lrsLayers.IsEmpty())
                {
                    return;
                }

                // The layer is matched by the same feature class object, so a class not loaded as
                // an LRS layer is never tracked.
                LrsFeatureLayer lrsFeatureLayer = lrsLayers.Find(layer =>
                    (layer.FeatureLayer != null) && ReferenceEquals(layer.FeatureLayer.FeatureClass, featureClass));

                // Conflict prevention is checked on the layer's own LRS, before
                // OnOperationStopping checks it again per network.
                if (lrsFeatureLayer == null || lrsFeatureLayer.Lrs == null || !lrsFeatureLayer.Lrs.ConflictPreventionEnabled)
                {
                    return;
                }

                // Entity types other than Event and CalibrationPoints are not tracked.
                switch (lrsFeatureLayer.EntityType)
                {
                    case LrsEntityType.Event:
                        _eventEditingLockEnforcement.ProcessEvent(lrsFeatureLayer, obj);
                        break;
                    case LrsEntityType.CalibrationPoints:
                        _calibrationPointLockEnforcement.ProcessCalibrationPoint(lrsFeatureLayer, obj);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the editor event always completes; the
                // feature's route is then not collected for locking.
                Logger.ErrorException("Error occured while processing modified feature", ex);
            }
        }
    }
}
