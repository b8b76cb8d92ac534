/*
 * A COM-registered ArcMap command that applies the pending route edit logs held by the highways
 * extension to the events of the affected networks. It runs only during a versioned edit session.
 * OnClick pauses the centerline and editor-events listeners and opens one edit operation if none
 * is open. It first turns calibration point changes into time-sliced, recalibrated routes and new
 * edit log entries, then refreshes intersections for cartographic realignment logs and trims the
 * undo entries that step pushed, and finally updates each local featurized event table per LRS and
 * network. On success the consumed logs move into the extension's processed slots; on failure the
 * open operation is aborted, and the finally block restores the listeners' earlier pause states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Editor;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// A command that applies the pending route edits to the events of the affected networks.
    /// </summary>
    [Guid("D7FC38C2-1E63-488F-BBA8-8CB76C67D253")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.UpdateEventsCmd")]
    [ComVisible(true)]
    public sealed class UpdateEventsCmd : BaseCommand
    {
        #region Private Members

        /// <summary>
        /// NLog logger shared by all instances; it records the timing of each apply phase and every
        /// failure caught in OnClick.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set from the hook in OnCreate. Enabled and OnClick both read it, so they depend on
        /// OnCreate having run with a non-null hook.
        /// </summary>
        private IApplication _application;
        /// <summary>
        /// Fetched at the start of OnClick. applyRouteEdits casts it to
        /// HighwayDataManagementExtension and reads its Lrs and EditLogs, and the finally block
        /// restores its editor-events pause flag through it.
        /// </summary>
        private IHighwaysToolsShared _ext;

        // Applying the pending centerline and calibration point edits to the routes. Its event
        // behavior is looked up like an activity's, but it is no member of ActivityTypes, so the
        // event behavior rules never list it and findEventBehavior falls back to its default.
        private const ActivityTypes ApplyEditsToRoute = ActivityTypes.RetireEvent + 1;

        /// <summary>
        /// Pairs a persisted network route with the LRS and network it was read from, so
        /// PopulateFirstLastMs can match calibration results by LRS id, network id, route id and
        /// date range.
        /// </summary>
        class NetworkRouteInfo
        {
            public AdvancedLRS.Core.Lrs Lrs { get; set; }
            public Network Network { get; set; }
            public NetworkRoute Route { get; set; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Registers the component in the "ArcGIS Component Category" Component Category.
        /// </summary>
        [ComRegisterFunction(), ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Unregisters the component in the "ArcGIS Component Category" Component Category.
        /// </summary>
        [ComUnregisterFunction(), ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #endregion

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Add code to register to the Editor Commands category
        /// </summary>
        /// <param name="registerType">TheRegType.</param>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces in the format string become literal braces, so the key has the
            // form HKEY_CLASSES_ROOT\CLSID\{guid} with this class's GUID inside; MxCommands then
            // registers that key in the ArcMap commands category.
            String catId = String.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            MxCommands.Register(catId);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Add code to unregister from the Editor Commands category
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            // Builds the same key as registration, so unregistration removes exactly the entry
            // that registration added.
            String catId = String.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(catId);
        }

        /// <summary>
        /// Only sets the display fields (category, caption, message, tooltip, name, 16-pixel
        /// bitmap) from resources; the application reference and the behavior flags are set later
        /// in OnCreate.
        /// </summary>
        public UpdateEventsCmd()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.ApplyUpdates;
            m_message = Resources.CartoRealignUpdateEventsCmdMessage;

            m_toolTip = Resources.ApplyUpdates;
            m_name = "Roads and HighwaysUpdateEvents";

            m_bitmap = Resources.UpdateEvent16;
        }

        /// <summary>
        /// Gets the Enabled property.
        /// </summary>
        public override bool Enabled
        {
            // The checks run in order and any failure returns false: the extension must be enabled
            // and reachable, the editor must be in an editing state, and the edit workspace must
            // not be in a non-versioned edit session.
            get
            {
                if (!_application.IsRoadsAndHighwaysExtensionEnabled())
                    return false;

                IHighwaysToolsShared roadsAndHighwaysExt = _application.GetHighwaysToolsSharedExt();
                if (roadsAndHighwaysExt == null)
                    return false;

                IEditor2 editor = _application.GetEditor();
                if (editor == null || editor.EditState != esriEditState.esriStateEditing)
                    return false;

                if (editor.EditWorkspace.IsInNonVersionedEditSessionMode())
                    return false;

                // Applies only when the extension is the data-management type. The command is
                // disabled when there are no edit logs, the centerline listener exists, and it has
                // no manual calibration point edits flagged. If the listener is null, the command
                // stays enabled even with empty logs.
                HighwayDataManagementExtension highwayDataManagementExt = roadsAndHighwaysExt as HighwayDataManagementExtension;
                if (highwayDataManagementExt != null)
                {
                    CenterlineEditListener centerlineEditListener = highwayDataManagementExt.CenterlineEditListener;
                    if (highwayDataManagementExt.EditLogs.IsEmpty() && 
                        centerlineEditListener != null && 
                        !centerlineEditListener.CalibrationPointManualEditsFlag)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// A null hook leaves _application unset. m_enabled becomes true only for an ArcMap
        /// application hook. The three internal flags are reset to true here, so code that drives
        /// the command directly must set them after OnCreate, or this call overwrites them.
        /// </summary>
        public override void OnCreate(object hook)
        {
            if (hook == null)
                return;

            //Get the IApplication reference
            _application = hook as IApplication;
            m_enabled = hook is IMxApplication;

            ShowMessageBox = true;
            IsCancelEnabled = true;
            ApplyCalibrationPointEditChanges = true;
        }

        /// <summary>
        /// When false, the "no edits applied" message box after a successful run is suppressed.
        /// </summary>
        internal bool ShowMessageBox { get; set; }
        /// <summary>
        /// Passed to the progress dialog to decide whether it offers a cancel button.
        /// </summary>
        internal bool IsCancelEnabled { get; set; }
        /// <summary>
        /// When false, OnClick skips the calibration point synchronization step and applies only
        /// the edit logs already present.
        /// </summary>
        internal bool ApplyCalibrationPointEditChanges { get; set; }

        public override void OnClick()
        {
            // Changes the cursor for the duration of the apply; the finally block resets it with
            // SetCursor(0).
            IMouseCursor mouseCursor = new MouseCursorClass();
            mouseCursor.SetCursor(2);

            // The dialog is owned by the ArcMap window. Its TrackCancel is passed to the
            // long-running steps, and applyRouteEdits turns a cancel into
            // OperationCanceledException after each event table.
            var progressDialogObjects = new ProgressDialogObjects(
                Resources.ApplyEventEdits, "",
                -1, IsCancelEnabled,
                HelperMethods.GetOwnerWindowHandle(_application),
                esriProgressAnimationTypes.esriProgressGlobe);

            // Range 0 to 100 with step 1; on success the Position assignment further down forces
            // the bar to its maximum, however far the steps moved it.
            progressDialogObjects.StepProgressor.MinRange = 0;
            progressDialogObjects.StepProgressor.MaxRange = 100;
            progressDialogObjects.StepProgressor.Message = Resources.UpdatingEvents;
            progressDialogObjects.StepProgressor.StepValue = 1;

            // Set only after every step and the StopOperation have run. The finally block uses it
            // to choose between aborting the open operation and redrawing the map.
            var isSuccessful = false;

            // The current pause states are saved so the finally block restores them rather than
            // forcing them off; a caller that had already paused a listener keeps it paused.
            var existingEditWithCenterlineListener = Listeners.CenterlineEditListener.PauseListening;
            var existingEditWithMxEditorEventsListener = MxEditorEventsHandler.PauseListening;

            string customUndoRedoOpName = Resources.ApplyUpdates;

            // The edit workspace is viewed both as a feature workspace for repository reads and as
            // an IWorkspaceEdit2 to test whether an edit operation is open.
            IEditor editor = _application.GetEditor();
            IFeatureWorkspace ws = editor.EditWorkspace as IFeatureWorkspace;
            IWorkspaceEdit2 wse = ws as IWorkspaceEdit2;
            // True only when this command started the edit operation, so StopOperation is called
            // only on an operation the command owns.
            bool operationStartedHere = false;

            try
            {
                // Start time of the calibration phase; the same variable is reused to time the
                // intersection and event phases.
                DateTime before = DateTime.Now;
                // _ext must be assigned before applyRouteEdits runs, since that method reads it
                // instead of taking the extension as a parameter.
                _ext = _application.GetHighwaysToolsSharedExt();
                _ext.MxEditorEventsPauseListening = true;
                Listeners.CenterlineEditListener.PauseListening = true;

                // Starts an edit operation only when none is open, so all writes of this apply
                // land in one undo step named by customUndoRedoOpName; operationStartedHere records that
                // this command owns the operation and must stop it.
                if (editor != null && wse != null && wse.IsBeingEdited() && !wse.IsInEditOperation)
                {
                    editor.StartOperation();// keep entire apply edit operation separate from user actions
                    operationStartedHere = true;
                }

                HighwayDataManagementExtension ext = (HighwayDataManagementExtension) _ext;
                // These snapshots are taken before the calibration step appends to
                // ext.EditOperations. The snapshots, not the live lists, are what get stored in
                // the processed slots afterwards.
                List<EditLog> editLogs = new List<EditLog>(ext.EditLogs);
                List<RouteEditActivityInfo> editOperations = new List<RouteEditActivityInfo>(ext.EditOperations);

                if (ApplyCalibrationPointEditChanges)
                {
                    // Runs before the reads of ext.EditLogs below, so any log entries it writes to
                    // the extension are seen by the intersection filter and by applyRouteEdits.
                    synchRoutesWithCalibrationPointChanges(progressDialogObjects, operationName: customUndoRedoOpName);
                }

                // Covers extension lookup, operation start and the calibration step; it is added
                // into the total reported at the end.
                double timeDiff = (DateTime.Now - before).TotalSeconds;
                string msg = string.Format(Resources.CPChangesVerified, Math.Round(timeDiff, 1));
                Logger.Info(msg);
               
                double intersectionsTimeDiff = 0;

                // Only logs whose activity is a cartographic realignment drive intersection
                // updates. When there are none, lrsCollection stays null and applyRouteEdits loads
                // each LRS by id instead.
                List<EditLog> cartoEditLogs = ext.EditLogs.Where(log => log.RouteEditModel.RouteEditActivity is CartoRealignRouteInfo).ToList();
                List<Lrs> lrsCollection = null;
                if (!cartoEditLogs.IsEmpty())
                {
                    // The stack count taken before updateIntersections marks where that step's
                    // undo entries begin.
                    IOperationStack operationStack = ((IMxDocument) _application.Document).OperationStack;
                    var operationStackCount = 0;
                    if (operationStack != null)
                    {
                        operationStackCount = operationStack.Count;
                    }

                    before = DateTime.Now;
                    updateIntersections(progressDialogObjects, ws, cartoEditLogs, out lrsCollection);
                    intersectionsTimeDiff = (DateTime.Now - before).TotalSeconds;
                    msg = string.Format(Resources.IntersectionsUpdated, Math.Round(intersectionsTimeDiff, 1));
                    Logger.Info(msg);

                    if (operationStack != null)
                    {
                        // Cut off Editor's "Update Intersections operations from Undo / Redo stack 
                        for (int i = operationStack.Count - 1; i >= operationStackCount; i--)
                        {
                            Logger.Info("Trimming Operation Stack:" + operationStack[i].MenuString);
                            operationStack.Remove(i);
                        }
                    }
                }

                before = DateTime.Now;
                // Returns false when there are no edit logs or none carries an LRS id; the result
                // is used only to decide on the "no edits applied" message.
                bool atLeastOneLrsWasModified = applyRouteEdits(progressDialogObjects, ws, lrsCollection);

                //clear edit activities
                ext.ProcessedEditLogs[ext.ApplyEditOperationIx] = editLogs;
                ext.ProcessedEditOperations[ext.ApplyEditOperationIx] = editOperations;
                ext.EditLogs = new List<EditLog>();
                ext.EditOperations = new List<RouteEditActivityInfo>();
                ext.ApplyEditOperationIx++;

                // Stopped with the custom name only when this command opened the operation; an
                // operation opened by a caller is left for that caller to finish.
                if (editor != null && wse != null && wse.IsBeingEdited() && wse.IsInEditOperation && operationStartedHere)
                    editor.StopOperation(customUndoRedoOpName);// keep entire apply edit operation separate from user actions

                // Set after StopOperation, so an exception anywhere earlier leads the finally
                // block to abort the operation.
                isSuccessful = true;

                double eventUpdateTimeDiff = (DateTime.Now - before).TotalSeconds;
                msg = string.Format(Resources.EditsApplied, Math.Round(eventUpdateTimeDiff, 1));
                Logger.Info(msg);

                // The reported total is the sum of the calibration, intersection and event phase
                // timings.
                msg = String.Format(Resources.BuildLrsSuccessMsg, Math.Round(eventUpdateTimeDiff + timeDiff + intersectionsTimeDiff, 1));
                Logger.Info(msg);

                // Shown only when nothing was applied and only when ShowMessageBox is true.
                if (ShowMessageBox && !atLeastOneLrsWasModified)
                {
                    MessageBox.Show(Resources.NoEditsApplied, Resources.UpdateEvents,
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                // make sure always display 100% in progress bar
                progressDialogObjects.StepProgressor.Position = progressDialogObjects.StepProgressor.MaxRange;

                // Runs after isSuccessful is set, so a failure here is reported by a catch block
                // but does not abort the operation that was already stopped.
                HighwayDataManagementExtension roadsandHighwaysExt = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
                if (roadsandHighwaysExt != null && roadsandHighwaysExt.CalibrationPointEditListener != null)
                {
                    roadsandHighwaysExt.CalibrationPointEditListener.EmptyCalibrationPointsToDeleteList();
                }
            }
            catch (OperationCanceledExceptionWithoutUserPrompt ocx)
            {
                // Thrown in synchRoutesWithCalibrationPointChanges when the user answers No to the
                // non-monotonic route question, so only a log entry is written and no second
                // prompt appears.
                Logger.ErrorException("Apply edits operation canceled by user", ocx);
                // Do Not Display any message to the user as the User has already aborted the operation
            }
            catch (OperationCanceledException ocex)
            {
                // A cancel from the progress dialog; the user gets an information dialog, and the
                // finally block aborts the open operation.
                Logger.ErrorException("Apply edits operation canceled by user.", ocex);

                TaskDialog.MessageBox(
                    new Win32WindowWrapper(new IntPtr(_application.hWnd)),
                            String.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ProductNameApplyEdits,
                            "Roads and Highways"),
                     Resources.OperationCancelled,
                    "",
                    "",
                    null,
                    null,
                    TaskDialogButtons.OK,
                    SysIcons.Information,
                    SysIcons.Information);

            }
            catch (TableOpenException toex)
            {
                // The dialog details show the table name and workspace path carried by the
                // exception.
                Logger.ErrorException("TableOpenException on Apply Route Edits", toex);

                TaskDialog.MessageBox(
                    new Win32WindowWrapper(new IntPtr(_application.hWnd)),
                            String.Format(Resources.EventBehaviorApplyEditError, "Roads and Highways"),
                     Resources.EditOperationError,
                    String.Format(Resources.TableError, toex.TableName, toex.WorkspacePath),
                    String.Format(Resources.ExceptionAndStackMessage, toex.Message, Environment.NewLine, toex.StackTrace),
                    null,
                    null,
                    TaskDialogButtons.OK,
                    SysIcons.Error,
                    SysIcons.Error);
            }
            catch (UnauthorizedAccessException uaex)
            {
                Logger.ErrorException("UnauthorizedAccessException on Apply Cartographic Realignment Edits", uaex);

                TaskDialog.MessageBox(
                    new Win32WindowWrapper(new IntPtr(_application.hWnd)),
                            String.Format(Resources.EventBehaviorApplyEditError, "Roads and Highways"),
                     Resources.AccessError,
                     Resources.AccessErrorContent,
                    String.Format(Resources.ExceptionAndStackMessage, uaex.Message, Environment.NewLine, uaex.StackTrace),
                    null,
                    null,
                    TaskDialogButtons.OK,
                    SysIcons.Error,
                    SysIcons.Error);
            }
            catch (MissingEventFieldException mex)
            {
                // The LRS, network and event names in this exception are filled in by
                // applyReferenceOffsetEventBehavior before it rethrows.
                Logger.ErrorException("MissingEventFieldException on Apply", mex);

                TaskDialog.MessageBox(
                    new Win32WindowWrapper(new IntPtr(_application.hWnd)),
                            string.Format(Resources.EventBehaviorApplyEditError, "Roads and Highways"),
                     Resources.MisconfiguredEvent,
                    string.Format(Resources.MisconfiguredEventContent, mex.MissingFieldName, mex.ALRSName, mex.NetworkName, mex.EventName),
                    string.Format(Resources.StackMessage, mex.StackTrace),
                    null,
                    null,
                    TaskDialogButtons.OK,
                    SysIcons.Error,
                    SysIcons.Error);
            }
            catch (Exception ex)
            {
                // Any other failure shows its message and stack trace; the finally block then
                // aborts the open operation.
                Logger.ErrorException("Event Behavior Apply Edit Error", ex);

                TaskDialog.MessageBox(
                    new Win32WindowWrapper(new IntPtr(_application.hWnd)),
                            string.Format(Resources.EventBehaviorApplyEditError, "Roads and Highways"),
                     Resources.EditOperationError,
                    ex.Message,
                    string.Format(Resources.StackMessage, ex.StackTrace),
                    null,
                    null,
                    TaskDialogButtons.OK,
                    SysIcons.Error,
                    SysIcons.Error);
            }
            finally
            {
                // The dialog is hidden on every path, including cancels and failures.
                if (progressDialogObjects != null && progressDialogObjects.ProgressDialog != null)
                    progressDialogObjects.ProgressDialog.HideDialog();

                // On failure, any open edit operation is aborted, discarding the writes made
                // inside it; on success, the map is refreshed and redrawn.
                if (!isSuccessful)
                {
                    if (editor != null && wse != null && wse.IsBeingEdited() && wse.IsInEditOperation)
                        editor.AbortOperation();
                }
                else
                {
                    HelperMethods.RefreshAndRedraw(_application);
                }

                mouseCursor.SetCursor(0);

                // Restores the pause states saved before the try.
                _ext.MxEditorEventsPauseListening = existingEditWithMxEditorEventsListener;
                Listeners.CenterlineEditListener.PauseListening = existingEditWithCenterlineListener;
            }
        }

        /// <summary>
        /// Groups the realignment logs into LRS id → network id → set of route ids, skipping logs
        /// that lack an LRS id, network id or route id; repeated route ids collapse in the HashSet.
        /// For example, logs (A,1,R1), (A,1,R1) and (A,2,R9) give {A: {1: {R1}, 2: {R9}}}. It then
        /// loads every LRS in the workspace once, hands that list back through lrsCollection for
        /// reuse, and, for each network that needs it, updates every intersection class for only
        /// the grouped routes.
        /// </summary>
        private void updateIntersections(ProgressDialogObjects progressDialogObjects, IFeatureWorkspace featureWorkspace, List<EditLog> cartoRealignEditLogs, out List<Lrs> lrsCollection)
        {
            // An out parameter must be assigned on every path; it is replaced by the full list
            // once the logs are grouped.
            lrsCollection = null;
            Dictionary<Guid, Dictionary<int, HashSet<string>>> lrsRoutesHash = new Dictionary<Guid, Dictionary<int, HashSet<string>>>();
            foreach (var cartoRealignEditLog in cartoRealignEditLogs)
            {
                if (cartoRealignEditLog.LrsId != null)
                {
                    if (cartoRealignEditLog.NetworkId != null && !string.IsNullOrWhiteSpace(cartoRealignEditLog.RouteId))
                    {
                        if (lrsRoutesHash.ContainsKey((Guid)cartoRealignEditLog.LrsId))
                        {
                            if (lrsRoutesHash[(Guid)cartoRealignEditLog.LrsId].ContainsKey((int)cartoRealignEditLog.NetworkId))
                            {
                                lrsRoutesHash[(Guid)cartoRealignEditLog.LrsId][(int)cartoRealignEditLog.NetworkId].Add(cartoRealignEditLog.RouteId);
                            }
                            else
                            {
                                lrsRoutesHash[(Guid)cartoRealignEditLog.LrsId].Add((int)cartoRealignEditLog.NetworkId, new HashSet<string>() { cartoRealignEditLog.RouteId });
                            }
                        }
                        else
                        {
                            var networkIdToRouteIdsHash = new Dictionary<int, HashSet<string>>();
                            networkIdToRouteIdsHash.Add((int)cartoRealignEditLog.NetworkId, new HashSet<string>() { cartoRealignEditLog.RouteId });
                            lrsRoutesHash.Add((Guid)cartoRealignEditLog.LrsId, networkIdToRouteIdsHash);
                        }
                    }
                }
            }

            DateTime before = DateTime.Now;
            // Loaded even when no log qualified, so the caller receives a non-null collection
            // whenever this method returns normally.
            lrsCollection = LrsRepository.GetMultipleAsList(featureWorkspace);
            double timeDiff = (DateTime.Now - before).TotalSeconds;
            Logger.Info("LrsRepository.GetMultipleAsList. Time taken:" + Math.Round(timeDiff, 1) + " seconds");

            foreach (Guid lrsId in lrsRoutesHash.Keys)
            {
                // LRS ids, and below them network ids, that are not found in the loaded data are
                // skipped without a message.
                Lrs lrs = lrsCollection.Find(l => l.LrsId == lrsId);
                if (lrs == null)
                    continue;

                foreach (int networkId in lrsRoutesHash[lrsId].Keys)
                {
                    Network network = lrs.Networks.FirstOrDefault(net => net.NetworkId == networkId);
                    if (network == null)
                        continue;

                    if (isIntersectionUpdateRequired(lrs, network))
                    {
                        foreach (IntersectionClass intersectionClass in network.IntersectionClasses)
                        {
                            var intersectionClassManager = new IntersectionClassManager(lrs, network, intersectionClass);
                            // The first argument is null; the route id list limits the update to
                            // the realigned routes of this network.
                            intersectionClassManager.UpdateIntersections(null,
                                lrsRoutesHash[lrsId][networkId].ToList(),
                                trackCancel: progressDialogObjects.TrackCancel,
                                stepProgressor: progressDialogObjects.StepProgressor
                                , gpMessages: null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one event table depends on intersections. That is either a table
        /// with no reference offset that stores referent locations and whose behavior for
        /// ApplyEditsToRoute resolves to ModifyMAndRealign, or a table whose reference-offset
        /// parent feature class has the same local name, ignoring case, as one of the network's
        /// intersection classes. No intersection classes or no event tables gives false without
        /// querying behaviors.
        /// </summary>
        private bool isIntersectionUpdateRequired(Lrs lrs, Network network)
        {
            if (network.IntersectionClasses.IsEmpty() || network.EventTables.IsEmpty())
                return false;

            // Behaviors are loaded once per network and reused for every event table.
            List<EventBehavior> eventBehaviors = loadEventBehaviors(lrs, network);
            foreach (var eventTable in network.EventTables)
            {
                if (eventTable.ReferenceOffsetType == EventReferenceOffsetType.None &&
                    eventTable.StoreReferentLocationWithEventRecords)
                {
                    if (findEventBehavior(eventTable, eventBehaviors, ApplyEditsToRoute) == EventBehaviorType.ModifyMAndRealign)
                        return true;
                }
                else if (eventTable.ReferenceOffsetType == EventReferenceOffsetType.FeatureClass)
                {
                    string eventFcName = eventTable.ReferenceOffsetParentFeatureClassStringName;
                    foreach (var intersection in network.IntersectionClasses)
                    {
                        // Both names are reduced by GetLocalTableName before the case-insensitive
                        // comparison.
                        if (eventFcName.GetLocalTableName(true).IsEqual(intersection.FeatureClassName.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads all behavior rows for this LRS and network. The LRS id is bracketed, upper-cased
        /// and quoted in the where clause; the network id is numeric and left unquoted.
        /// </summary>
        private List<EventBehavior> loadEventBehaviors(Lrs lrs, Network network)
        {
            IQueryFilter queryFilter = new QueryFilterClass()
            {
                WhereClause = "LrsId=" + lrs.LrsId.ToBracketedUpperCaseString().Enquote(true) +
                    " AND NetworkId=" + network.NetworkId
            };
            var repository = new EventBehaviorRepository(new AdvancedLrsDataset(lrs.FeatureWorkspace), lrs.UserSchemaPrefix);
            return repository.GetMultipleAsList(queryFilter);
        }

        /// <summary>
        /// A configured row for this table and activity wins. Otherwise real activities default to
        /// ModifyMAndClip, while ApplyEditsToRoute defaults by table: tables storing referent
        /// locations get ModifyMAndRealign and the others ClipUndershotAndOvershot. For example, no
        /// rows and StoreReferentLocationWithEventRecords true gives ModifyMAndRealign.
        /// </summary>
        private EventBehaviorType findEventBehavior(EventTable eventInfo, List<EventBehavior> eventBehaviors, ActivityTypes activityType)
        {
            EventBehavior eventBehavior =  eventBehaviors.FirstOrDefault(eb => eb.EventTableId == eventInfo.EventId && eb.ActivityType == activityType);
            if (eventBehavior != null)
                return eventBehavior.BehaviorType;

            if (activityType != ApplyEditsToRoute)
                return EventBehaviorType.ModifyMAndClip;

            return !eventInfo.StoreReferentLocationWithEventRecords ?
                   EventBehaviorType.ClipUndershotAndOvershot : EventBehaviorType.ModifyMAndRealign;
        }

        /// <summary>
        /// Sorts the extension's edit logs by transaction date in place. For each distinct LRS id,
        /// and for each distinct network id under it, it creates one EventRelocationController over
        /// that network's logs and processes the network's local featurized event tables. Returns
        /// false when there are no logs or none has an LRS id; otherwise true, even if every
        /// network was skipped.
        /// </summary>
        private bool applyRouteEdits(ProgressDialogObjects progressDialogObjects, IFeatureWorkspace featureWorkspace, List<Lrs> lrsCollection)
        {
            List<EditLog> editLogs = (_ext as HighwayDataManagementExtension).EditLogs;

            if (editLogs.IsEmpty())
            {
                return false;
            }

            Lrs lrs = null;
            if (_ext.Lrs == null)
            {
                // Without a current LRS in the extension, the first log carrying an LRS id picks
                // it, preferring the collection loaded by updateIntersections over a geodatabase
                // read.
                Guid? currentLrsId = editLogs.First(log => log.LrsId != null).LrsId;
                if (lrsCollection != null)
                    lrs = lrsCollection.Find(lrs1 => lrs1.LrsId == currentLrsId);
                if (lrs == null)
                    lrs = LrsRepository.GetSingleByObjectId(featureWorkspace, (Guid)currentLrsId);
            }
            else
            {
                lrs = _ext.Lrs;
            }

            // The sort reorders the extension's own list, and the per-network lists built below
            // keep this date order.
            editLogs.Sort(delegate(EditLog firstOperation, EditLog secondOperation)
                 {
                     return firstOperation.TransactionDate.CompareTo(secondOperation.TransactionDate);
                 }
            );


            // Null ids are dropped, and Distinct keeps the ids in their first-appearance order
            // after the sort.
            List<Guid?> lrsIds = editLogs.Where(el => el.LrsId != null).Select(log => log.LrsId).Distinct().ToList();

            if (lrsIds.IsEmpty())
            {
                return false;
            }

            // ensure all feature layers are refreshed
            _ext.RefreshLrs();

            // The LRS resolved above is reused when its id matches; any other id is looked up in
            // the loaded collection first and read from the geodatabase only if missing there.
            foreach (var lrsId in lrsIds)
            {
                List<int?> networkIds =
                    editLogs.Where(el => el.LrsId == lrsId && el.NetworkId != null).
                    Select(log => log.NetworkId).Distinct().ToList();
                if (networkIds.IsEmpty())
                {
                    continue;
                }

                Lrs lrs1 = null;
                if (lrs.LrsId == lrsId)
                {// Check in-memory LRS before fetching the object from geodatabase!
                    lrs1 = lrs;
                }
                else
                {
                    if (lrsCollection != null)
                        lrs1 = lrsCollection.Find(l => l.LrsId == (Guid) lrsId);
                    if (lrs1 == null)
                        lrs1 = LrsRepository.GetSingleByObjectId(featureWorkspace, (Guid) lrsId);

                }


                foreach (var networkId in networkIds)
                {
                    Network network = lrs1.Networks.FirstOrDefault(net => net.NetworkId == networkId.Value);
                    if (network == null)
                        continue;
                    // A network with no event tables has nothing to update.
                    if (network.EventTables.IsEmpty())
                    {
                        continue;
                    }

                    // The controller and applyReferenceOffsetEventBehavior share this list; the
                    // latter re-sorts it by operation time for each reference-offset table.
                    List<EditLog> logsByNetwork = editLogs.Where(
                        log => log.LrsId == lrsId && log.NetworkId == networkId).ToList();

                    AdvancedLRS.Core.EventRelocation.EventRelocationController eventRelocationController = 
                        new AdvancedLRS.Core.EventRelocation.EventRelocationController(lrs1, network, logsByNetwork);

                    // Tables are processed by key: 1 is no reference offset and no stored referent
                    // locations, 2 is line-and-offset, 3 is no reference offset with stored
                    // referent locations, and 4 is any other reference offset type. OrderBy is
                    // stable, so tables with the same key keep their configured order.
                    foreach (var eventInfo in network.EventTables.OrderBy(evt => 
                     evt.ReferenceOffsetType == EventReferenceOffsetType.None && !evt.StoreReferentLocationWithEventRecords ? 1 : 
                     evt.ReferenceOffsetType == EventReferenceOffsetType.LineAndOffset ? 2 :
                     evt.ReferenceOffsetType == EventReferenceOffsetType.None && evt.StoreReferentLocationWithEventRecords ? 3 : 4 ))
                    {
                        if (!eventInfo.IsLocal || !eventInfo.IsFeaturized)
                            continue;
                        // Only local featurized event tables can be processed

                        string msg = string.Format(Resources.UpdateEventTableName, eventInfo.Name);
                        progressDialogObjects.StepProgressor.Message = msg;
                        Logger.Info(msg);

                        DateTime before;
                        before = DateTime.Now;

                        // Reference offset types other than None and LineAndOffset go through the
                        // per-activity behaviors; the rest go through the relocation controller.
                        if (eventInfo.ReferenceOffsetType != EventReferenceOffsetType.None && eventInfo.ReferenceOffsetType != EventReferenceOffsetType.LineAndOffset)
                        {
                            applyReferenceOffsetEventBehavior(lrs1, network, eventInfo, logsByNetwork, progressDialogObjects);
                        }
                        else
                        {
                            eventRelocationController.Execute(eventInfo, exporter: null, trackCancel: progressDialogObjects.TrackCancel);
                            // A cancel is checked only after a table finishes, and it raises
                            // OperationCanceledException for OnClick to report.
                            if (progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                                throw new OperationCanceledException(); // Cancelclicked 
                            double updateTime = Math.Round((DateTime.Now - before).TotalSeconds, 1);
                            msg = string.Format(Resources.EventEditsApplied, eventInfo.Name, updateTime);
                            Logger.Info(msg);
                        }

                     
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Replays each log's activity on one reference-offset event table in operation-time order.
        /// The same handledEvents list is assigned to every activity in a run of logs with equal
        /// operation times, and the list is cleared when the time changes; e.g. times t1, t1, t2
        /// share the list for the first two, then clear it before the t2 log. Returns early for
        /// None and LineAndOffset tables.
        /// </summary>
        private void applyReferenceOffsetEventBehavior(
            Lrs lrs,
            Network network,
            EventTable eventInfo,
            List<EditLog> editLogs,
            ProgressDialogObjects progressDialogObjects)
        {
            if (eventInfo.ReferenceOffsetType == EventReferenceOffsetType.None || eventInfo.ReferenceOffsetType == EventReferenceOffsetType.LineAndOffset)
                return;// handled elsewhere

            // Sorting mutates the list passed in, which is the per-network list shared across this
            // network's tables.
            editLogs.Sort(delegate (EditLog firstOperation, EditLog secondOperation)
            {
                return firstOperation.RouteEditModel.RouteEditActivity.OperationTime.CompareTo(secondOperation.RouteEditModel.RouteEditActivity.OperationTime);
            }
            );

            IFeatureClass fc = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
            ITable eventFc = DynamicFeatureClass.GetEventFeatureClass(lrs, network, eventInfo, eventInfo.Name) as ITable;
            // When the event table cannot be opened, the error is logged and the method returns
            // without processing or throwing.
            if (eventFc == null)
            {
                Logger.Error("Cannot open event table: " + eventInfo.TableName);
                return;
            }


            // Behaviors here are narrowed to this event table.
            IList<EventBehavior> behaviors = loadEventBehaviors(lrs, network, eventInfo);
            List<HandledEventHelper> handledEvents = new List<HandledEventHelper>();

            try
            {
                DateTime currentGroupOpTime = DateTime.MinValue;
                foreach (EditLog editLog in editLogs)
                {
                    // Only activities that report their events should be modified for this table
                    // are applied.
                    if (editLog.RouteEditModel.RouteEditActivity.ShouldEventsBeModifed(behaviors, eventInfo))
                    {
                        if (currentGroupOpTime != editLog.RouteEditModel.RouteEditActivity.OperationTime)
                            handledEvents.Clear();
                        currentGroupOpTime = editLog.RouteEditModel.RouteEditActivity.OperationTime;
                        editLog.RouteEditModel.RouteEditActivity.ProcessedEvents = handledEvents;

                        editLog.RouteEditModel.RouteEditActivity.ApplyBehavior(behaviors, eventInfo, eventFc, lrs, network, fc, progressDialogObjects);
                    }
                }
            }
            catch (MissingEventFieldException mex)
            {
                // Fills in context that the thrower lacks, then rethrows with throw; to keep the
                // stack trace, so OnClick can name the LRS, network and event.
                mex.ALRSName = lrs.Name;
                mex.EventName = eventInfo.Name;
                mex.NetworkName = network.Name;
                throw;
            }

        }

        /// <summary>
        /// Same query as the per-network overload, narrowed further by the event table id, which is
        /// bracketed, upper-cased and quoted in the same way.
        /// </summary>
        private IList<EventBehavior> loadEventBehaviors(Lrs lrs, Network network, EventTable eventInfo)
        {
            IQueryFilter queryFilter = new QueryFilterClass()
            {
                WhereClause = "LrsId=" + lrs.LrsId.ToBracketedUpperCaseString().Enquote(true) +
                    " AND NetworkId=" + network.NetworkId + " AND EventTableId=" +
                    eventInfo.EventId.ToBracketedUpperCaseString().Enquote(true)
            };
            var repository = new EventBehaviorRepository(new AdvancedLrsDataset(lrs.FeatureWorkspace), lrs.UserSchemaPrefix);
            return repository.GetMultipleAsList(queryFilter);
        }

        /// <summary>
        /// Turns pending calibration point edits into route changes. It recalibrates downstream
        /// points, analyzes the modified points, gets the routes to recalibrate, reads their
        /// persisted shapes before any change, time-slices every route, and then recalibrates each
        /// one over its temporal ranges. For each affected segment it adds a CalibrateRouteInfo to
        /// the edit operations and the edit log with one shared template id, then saves the
        /// listener's operation under the given name. It returns quietly when the extension or
        /// listener is missing.
        /// </summary>
        private void synchRoutesWithCalibrationPointChanges(ProgressDialogObjects progressDialogObjects, string operationName)
        {
            var ext = _application.GetHighwaysToolsSharedExt()
                       as HighwayDataManagementExtension;
            if (ext == null)
            {
                Logger.Error("Cannot obtain HighwayDataManagementExtension object.");
                return;
            }

            CalibrationPointEditListener calibrationPointEditListener = ext.CalibrationPointEditListener;
            if(calibrationPointEditListener == null)
            {
                Logger.Error("Cannot obtain CalibrationPoint EditListener.");
                return;
            }
            progressDialogObjects.StepProgressor.Message = Resources.CalibrationCheck;
            calibrationPointEditListener.RecalibrateDownstreamCalibrationPoints(progressDialogObjects.TrackCancel);
            Int32 analyzeResult = calibrationPointEditListener.GetModifiedCalibrationPointInfo(progressDialogObjects.TrackCancel);

            progressDialogObjects.StepProgressor.Message = Resources.TimesliceAndRecalibrate;
            var routeReferencesToSlice = calibrationPointEditListener.GetRoutesToRecalibrate(analyzeResult);

            // Read before TimeSliceRoute and UpdateNetworkRoutes modify the routes, so
            // PopulateFirstLastMs can fill missing first and last measures from the pre-edit
            // shapes.
            var existingNetworkRoutes = GetExistingNetworkRoutes(routeReferencesToSlice);

            if (routeReferencesToSlice != null && routeReferencesToSlice.Count > 0)
            {
                foreach (var routeInfo in routeReferencesToSlice)
                {
                    // Every route is sliced before any recalibration starts.
                    TimeSliceRoute(routeInfo.Lrs, routeInfo.Network, routeInfo.RouteId, routeInfo.TemporalRanges);
                }

                UpdateNetworkRoutes(routeReferencesToSlice);
            }

            List<Lrs> relatedLrsCollection;
            List<CalibrateRouteInfo> affectedSegments = calibrationPointEditListener.GetAffectedSegments(routeReferencesToSlice, out relatedLrsCollection);

            if (affectedSegments != null && affectedSegments.Count > 0)
            {
                DateTime before = DateTime.Now;

                // One template id is shared by all entries written in this call.
                Guid templateId = Guid.NewGuid();
                foreach (Lrs lrs in relatedLrsCollection)
                {
                    IList<CalibrateRouteInfo> cris = affectedSegments.Where(cr => cr.LrsId == lrs.LrsId).ToList();
                    HashSet<string> hashSetOfFlaggedRouteIdsForMessageDisplay = new HashSet<string>();
                    foreach (var cri in cris)
                    {
                        DateTime? operationDate = null;
                        try
                        {
                            // The operation date is the earliest later operation on the same
                            // network and new route id. Otherwise it is the end date of the sliced
                            // range that starts at this operation time, unless that range is
                            // open-ended. For example, segments at t1 and t3 on one new route give
                            // the t1 entry t3; the t3 entry with range t3 to t5 gets t5, and with
                            // range t3 to MaxValue it stays null.
                            CalibrateRouteInfo firstPrecedent = cris.Where(cr => cr.NetworkId == cri.NetworkId && 
                                    cr.NewRouteId == cri.NewRouteId && cr.OperationTime > cri.OperationTime)
                                .OrderBy(d => d.OperationTime).FirstOrDefault();
                            if (firstPrecedent != null)
                            {
                                operationDate = firstPrecedent.OperationTime;
                            }
                            else
                            {
                                RouteInfo ri = routeReferencesToSlice.FirstOrDefault(r => r.Network != null && r.Network.NetworkId == cri.NetworkId && r.RouteId == cri.RouteId);
                                if (ri != null && ri.TemporalRanges != null)
                                {
                                    TemporalRange tr = ri.TemporalRanges.FirstOrDefault(r => r.FromDate == cri.OperationTime);
                                    if (tr != null && tr.ToDate != DateTime.MaxValue)
                                    {
                                        operationDate = tr.ToDate;
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            Logger.ErrorException(x.Message, x);
                        }

                        PopulateFirstLastMs(cri, existingNetworkRoutes);
                        // RouteInfo from tracsing in temporal mode, not populated. It is up to the callers to make sure routes are translated if
                        // in non-default temporal view...

                        if ((!double.IsNaN(cri.CalibratedPortion.OldFromMeasure) && double.IsNaN(cri.CalibratedPortion.NewFromMeasure)) ||
                            (!double.IsNaN(cri.CalibratedPortion.OldToMeasure) && double.IsNaN(cri.CalibratedPortion.NewToMeasure)))
                        {
                            string message = string.Format(Resources.ResultantNonMonotonicRoute, cri.RouteId);
                            if (!hashSetOfFlaggedRouteIdsForMessageDisplay.Contains(cri.RouteId))
                            {
                                hashSetOfFlaggedRouteIdsForMessageDisplay.Add(cri.RouteId);
                                if (MessageBox.Show(message, "Roads and Highways", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                    throw new OperationCanceledExceptionWithoutUserPrompt(message);
                            }
                        }
                        // After a Yes answer, or when no question was needed, the segment is added
                        // to the extension's edit operations and written to the edit log.
                        ext.EditOperations.Add(cri);
                        RouteEditActivityInfoWriter.AddToTheEditLog(ext, lrs, cri, templateId, operationDate);
                    }
                }

                // Saved under the same name as the command's own undo operation.
                calibrationPointEditListener.SaveOperation(operationName);

                double updateTime = (DateTime.Now - before).TotalSeconds;
                string msg = string.Format("Timeslice routes for CalibrationPoint edits. Time taken: {0} seconds", Math.Round(updateTime, 1));
                Logger.Debug(msg);
            }
        }

        /// <summary>
        /// A persistence manager is created for each route info, and the route is recalibrated once
        /// for each of its temporal ranges, at the range's start date.
        /// </summary>
        private void UpdateNetworkRoutes(List<RouteInfo> routeInfos)
        {
            foreach (var routeInfo in routeInfos)
            {
                var manager = new AdvancedLRS.Core.NetworkPersistenceManager(routeInfo.Lrs, routeInfo.Network);
                foreach (var temporalRange in routeInfo.TemporalRanges)
                {
                    manager.RecalibrateRoute(routeInfo.RouteId, temporalRange.FromDate);
                }
            }
        }

        /// <summary>
        /// Splits the persisted records of one route id at the temporal range bounds, so each range
        /// gets its own record. For an overlapping record that starts earlier, a clone keeps the
        /// earlier part and the record starts at the range start. If it ends later, a clone takes
        /// the later part and the record ends at the range end. For example, record 2000–2020 and
        /// range 2005–2010 give 2000–2005, 2005–2010 and 2010–2020. Errors are logged and rethrown.
        /// </summary>
        private void TimeSliceRoute(AdvancedLRS.Core.Lrs lrs, Network network, string routeId, List<TemporalRange> temporalRanges)
        {
            try
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                // The route id is quoted into a where clause on the network's persisted route id
                // field.
                queryFilter.WhereClause = (network.PersistedFeatureClassRouteIdFieldName + "=" + routeId.Enquote(true));
                var networkRouteRepository = new NetworkRouteRepository(lrs, network.NetworkId);

                List<NetworkRoute> networkRoutes = networkRouteRepository.GetMultipleAsList(queryFilter);

                foreach (var temporalRange in temporalRanges)
                {
                    for (int i = 0; i < networkRoutes.Count; i++)
                    {
                        NetworkRoute networkRoute = networkRoutes[i];

                        DateTime? fromDate = networkRoute.FromDate;
                        DateTime? toDate = networkRoute.ToDate;
                        if (GenericUtils.TimeSpansOverlap(temporalRange.FromDate, temporalRange.ToDate, fromDate, toDate))
                        {
                            if (GenericUtils.CompareFromDates(fromDate, temporalRange.FromDate) == -1)
                            {
                                NetworkRoute newRouteItem = networkRoute.Clone();
                                newRouteItem.FromDate = fromDate;
                                newRouteItem.ToDate = temporalRange.FromDate;
                                networkRouteRepository.Add(newRouteItem);
                                // Inserting the clone keeps the in-memory list in step with the
                                // table for the later ranges of this loop.
                                networkRoutes.Insert(i + 1, newRouteItem);
                                networkRoute.FromDate = temporalRange.FromDate;
                                networkRouteRepository.Update(networkRoute);
                                // Sequences are looked up at the route's original start date;
                                // the second split below looks them up at the current start date.
                                SyncUpCenterlineSequences(lrs, network, fromDate, newRouteItem, networkRoute);
                            }

                            if (GenericUtils.CompareToDates(toDate, temporalRange.ToDate) == 1)
                            {
                                NetworkRoute newRouteItem = networkRoute.Clone();
                                newRouteItem.FromDate = temporalRange.ToDate;
                                newRouteItem.ToDate = toDate;
                                networkRouteRepository.Add(newRouteItem);
                                networkRoutes.Insert(i + 1, newRouteItem);
                                networkRoute.ToDate = temporalRange.ToDate;
                                networkRouteRepository.Update(networkRoute);
                                // For both splits route1 is the earlier piece and route2 the later
                                // one; this second split looks sequences up at the record's
                                // current start date.
                                SyncUpCenterlineSequences(lrs, network, networkRoute.FromDate, networkRoute, newRouteItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the centerline sequences of route1's id as of tvd, ends each one at route1's end
        /// date, and adds a copy spanning route2's dates with the same roadway, route and network
        /// ids. A route split in two therefore gets its sequences split at the same date.
        /// </summary>
        private void SyncUpCenterlineSequences(AdvancedLRS.Core.Lrs lrs, Network network, DateTime? tvd, NetworkRoute route1, NetworkRoute route2)
        {
            var repository = new CenterlineSequenceRepository(lrs);
            repository.TemporalViewDate = tvd;

            List<CenterlineSequence> sequences = repository.GetMultipleByRouteId(network.NetworkId, route1.RouteId, true);
            foreach (var sequence in sequences)
            {
                sequence.ToDate = route1.ToDate;
                repository.Update(sequence);

                var newSequence = new CenterlineSequence()
                {
                    FromDate = route2.FromDate,
                    ToDate = route2.ToDate,
                    RoadwayId = sequence.RoadwayId,
                    RouteId = sequence.RouteId,
                    NetworkId = sequence.NetworkId,
                };
                repository.Add(newSequence);
            }
        }

        /// <summary>
        /// Sorts the route infos in place and, at the first entry of each LRS and network run,
        /// queries that network's feature class once with an IN clause over the run's non-empty
        /// route ids. Each returned route is wrapped with its LRS and network. Errors are logged,
        /// and whatever was collected before the error is returned.
        /// </summary>
        private IList<NetworkRouteInfo> GetExistingNetworkRoutes(List<RouteInfo> routes)
        {
            IList<NetworkRouteInfo> ret = new List<NetworkRouteInfo>();
            if (routes.IsEmpty())
                return ret;

            routes.Sort();

            try
            {
                for (int i = 0; i < routes.Count; i++)
                {
                    var routeInfo = routes[i];

                    // A query is issued only when the LRS or network differs from the previous
                    // entry, so the sort must bring entries with equal pairs together to avoid
                    // repeat queries.
                    if (i == 0 || routeInfo.Lrs.LrsId != routes[i - 1].Lrs.LrsId || routeInfo.Network.NetworkId != routes[i - 1].Network.NetworkId)
                    {
                        IList<string> routeIds = routes.Where(r => r.Lrs.LrsId == routeInfo.Lrs.LrsId && r.Network.NetworkId == routeInfo.Network.NetworkId).Select(r => r.RouteId).Where(rid => !string.IsNullOrEmpty(rid)).ToList();
                        if (!routeIds.IsEmpty())
                        {
                            IFeatureClass fc = AdvancedLRS.Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(routeInfo.Lrs, routeInfo.Network);
                            string rteIdFieldFieldInFeatureClass = routeInfo.Network.PersistedFeatureClassRouteIdFieldName;
                            // Whether the route id field is a string is passed to
                            // BuildSqlInClause, so the values are written to match the field's
                            // type.
                            bool isRouteIdFieldTyString = fc.Fields.IsStringFieldType(rteIdFieldFieldInFeatureClass);
                            IQueryFilter queryFilter = new QueryFilterClass()
                            {
                                WhereClause = routeIds.BuildSqlInClause(rteIdFieldFieldInFeatureClass, isRouteIdFieldTyString)
                            };

                            var repository = new NetworkRouteRepository(routeInfo.Lrs, routeInfo.Network.NetworkId, false, fc as ITable);
                            foreach (var networkRoute in repository.GetMultipleAsList(queryFilter))
                            {
                                ret.Add(new NetworkRouteInfo() { Lrs = routeInfo.Lrs, Network = routeInfo.Network, Route = networkRoute });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error while querying existing network route features.", ex);
            }

            return ret;
        }

        /// <summary>
        /// Finds the pre-edit route with the same LRS, network and route id whose date range holds
        /// the operation time (start inclusive, end exclusive, by the &gt;= 0 and &lt; 0 tests) and
        /// whose shape is a non-empty polyline. FirstM and LastM are filled from the shape's start
        /// and end M only when they are NaN or infinite. With no match both stay unchanged, and an
        /// error reading one M is logged without affecting the other.
        /// </summary>
        private void PopulateFirstLastMs(CalibrateRouteInfo cri, IList<NetworkRouteInfo> routes)
        {
            NetworkRouteInfo networkRouteInfo = routes.FirstOrDefault(r => r.Lrs.LrsId == cri.LrsId && r.Network.NetworkId == cri.NetworkId &&
                                        r.Route.RouteId == cri.RouteId && GenericUtils.CompareFromDates(cri.OperationTime, (DateTime?)r.Route.FromDate) >= 0 &&
                                        GenericUtils.CompareToDates(cri.OperationTime, (DateTime?)r.Route.ToDate) < 0 &&
                                        r.Route.Shape is IPolyline && !r.Route.Shape.IsNullOrEmpty());
            if (networkRouteInfo == null)
                return;

 
            IPolyline p = (IPolyline) networkRouteInfo.Route.Shape;
            if (cri.FirstM.IsNaNOrInfinity())
            {
                try
                {
                    cri.FirstM = p.FromPoint.M;
                    Logger.Debug("setting CalibrateRouteInfo.FirstM to route start M (" + cri.FirstM + ")");
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Error while populating FirstM", ex);
                }
            }

            if (cri.LastM.IsNaNOrInfinity())
            {
                try
                {
                    cri.LastM = p.ToPoint.M;
                    Logger.Debug("setting CalibrateRouteInfo.LastM to route end M (" + cri.LastM + ")");
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Error while populating LastM", ex);
                }
            }
            
          
        }
        #endregion
    }
}
