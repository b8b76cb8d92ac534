/*
 * Tracks calibration point edits made during an ArcMap edit session and turns them into route
 * recalibration work. Start hooks the editor's undo, redo and stop-editing events and the edited
 * version's reconcile and post events. The handlers keep two parallel stacks in step with the
 * application's operation stack: a list of changed calibration points with a cursor, and a list of
 * named operations with a cursor. Callers record changes through the Add methods and
 * SaveOperation. GetModifiedCalibrationPointInfo, GetRoutesToRecalibrate and GetAffectedSegments
 * read the entries at or above the cursor to find routes and measure ranges whose measures
 * changed. Before a save or a post, pending changes are detected and an events update command
 * runs, after which every list and cursor is reset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.RouteCalibration;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Tools;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.Listeners
{
  // listen to CalibrationPoint edit events

  public class CalibrationPointEditListener
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Stack of recorded changes. Entries below _changedCalibrationPointsIx belong to operations
    /// that are currently done. Entries at or above it are either the current operation's freshly
    /// scanned changes or a redo tail left when an undo moved the cursor down.
    /// </summary>
    private readonly List<ChangedCalibrationPoint> _changedCalibrationPoints = new List<ChangedCalibrationPoint>();
    /// <summary>
    /// Points whose downstream neighbours must have their measures shifted. Each entry carries two
    /// flags. IsProcessed is set by RecalibrateDownstreamCalibrationPoints and toggled by undo and
    /// redo. IsValidEdit is cleared when, after an undo, the stored row is missing or has another
    /// measure.
    /// </summary>
    private readonly List<ChangedCalibrationPoint> _recalibrateDownstreamCalibrationPoints = new List<ChangedCalibrationPoint>();
    /// <summary>
    /// Deletions reported by callers. They are merged into the changed list only when the workspace
    /// scan has not already recorded the same deletion, matched by class name ignoring case and by
    /// ObjectId.
    /// </summary>
    private readonly List<ChangedCalibrationPoint> _deletedCalibrationPoints = new List<ChangedCalibrationPoint>();
    /// <summary>
    /// Manually added points, at most one per ObjectId. They count as changes and are merged into
    /// the changed list only while OnPost is running.
    /// </summary>
    private readonly List<ChangedCalibrationPoint> _manuallyAddedCalibrationPoints = new List<ChangedCalibrationPoint>();

    /// <summary>
    /// One entry per saved operation, holding its menu text and how many entries of
    /// _changedCalibrationPoints it owns. _undoRedoOperationsIx points just past the last operation
    /// that is currently done.
    /// </summary>
    private readonly List<CalibrationPointsOperation> _undoRedoOperations = new List<CalibrationPointsOperation>();
    /// <summary>
    /// Returns the live list itself, so callers read and can alter the same entries this class
    /// updates.
    /// </summary>
    internal List<ChangedCalibrationPoint> RecalibrateDownstreamCps { get { return _recalibrateDownstreamCalibrationPoints; } }
    /// <summary>
    /// OperationName is compared with IOperation.MenuString in OnUndo and OnRedo, so it must equal
    /// the menu text of the matching application operation. NumberOfAffectedCalibrationPoints is
    /// the distance the changed-point cursor moves when that operation is undone or redone.
    /// </summary>
    private class CalibrationPointsOperation
    {
      public string OperationName;
      public int NumberOfAffectedCalibrationPoints;
    }
    
    private readonly IEditor _editor;
    private readonly IApplication _application;
    private readonly HighwayDataManagementExtension _extension;
    private List<Lrs> _allLrs;
    private Dictionary<int, Lrs> _lrsPerNetwork;
    /// <summary>
    /// Boundary in _changedCalibrationPoints between changes of done operations and the rest. Undo
    /// subtracts an operation's count from it and redo adds that count back.
    /// </summary>
    private int _changedCalibrationPointsIx;
    private int _undoRedoOperationsIx;
    /// <summary>
    /// Redo tails cut off by TrimAndSaveRedoStack, kept so RestoreDeletedRedoStack can append them
    /// again. Each is null when the last trim cut nothing.
    /// </summary>
    private List<ChangedCalibrationPoint> _deletedRedoCalibrationPoints;
    private List<CalibrationPointsOperation> _deletedRedoOperations;
    /// <summary>
    /// Set just before OnPost calls Post itself, so the nested OnPost raised by that call returns
    /// at once instead of applying the edits a second time.
    /// </summary>
    private bool _isSecondPost;
    /// <summary>
    /// True only while OnPost runs. It lets OnBeginReconcile pass the inner Reconcile, makes
    /// manually added points count as changes, and makes BeforeStopEditing rethrow its failures.
    /// </summary>
    private bool IsPosting;
    /// <summary>
    /// The version events Start listened to, kept so Stop unhooks the same version.
    /// </summary>
    private IVersionEvents2_Event _versionEvents;
    
    /// <summary>
    /// The LRS lookup is built only here, so it reflects the datasets of the edit workspace at
    /// construction time.
    /// </summary>
    public CalibrationPointEditListener(IEditor editor, IApplication application, HighwayDataManagementExtension extension)
    {
      _editor = editor;
      _application = application;
      _extension = extension;

      GetAllLrs();
    }

    /// <summary>
    /// Follows the editor's undo, redo and stop-editing events and the reconcile and post events
    /// of the version being edited. Stop undoes it.
    /// </summary>
    internal void Start()
    {
      // Each interface cast may yield null, so each group of handlers is attached only when the
      // editor supports that interface.
      var editEvents = _editor as IEditEvents_Event;
      if (editEvents != null)
      {
        editEvents.OnUndo += OnUndo;
        editEvents.OnRedo += OnRedo;
      }
      var editEvents2 = _editor as IEditEvents2_Event;
      if (editEvents2 != null)
        editEvents2.BeforeStopEditing += BeforeStopEditing;
      // A null editor or a workspace without version events leaves _versionEvents null, and
      // reconcile and post are then not followed.
      _versionEvents = _editor?.EditWorkspace as IVersionEvents2_Event;
      if (_versionEvents != null)
      {
        _versionEvents.OnBeginReconcile += OnBeginReconcile;
        _versionEvents.OnPost += OnPost;
      }
    }

    internal void Stop()
    {
      var editEvents = _editor as IEditEvents_Event;
      if (editEvents != null)
      {
        editEvents.OnUndo -= OnUndo;
        editEvents.OnRedo -= OnRedo;
      }
      var editEvents2 = _editor as IEditEvents2_Event;
      if (editEvents2 != null)
        editEvents2.BeforeStopEditing -= BeforeStopEditing;
      // Clearing the stored reference makes a second Stop skip the version unhook.
      if (_versionEvents != null)
      {
        _versionEvents.OnBeginReconcile -= OnBeginReconcile;
        _versionEvents.OnPost -= OnPost;
        _versionEvents = null;
      }
    }

    /// <summary>
    /// Builds _allLrs and the network-id-to-LRS map that every later lookup uses. With no edit
    /// workspace the list stays empty and _lrsPerNetwork stays null. LRS datasets without a schema
    /// version are dropped before mapping. When two LRS share a network id, the first keeps the key
    /// and the clash is logged. Any failure is logged, and whatever was built up to that point
    /// remains.
    /// </summary>
    private void GetAllLrs()
    {
      try
      {
        _allLrs = new List<Lrs>();

        if (_editor.EditWorkspace == null)
          return;

        _allLrs = LrsRepository.GetMultipleAsList(_editor.EditWorkspace as IFeatureWorkspace, null);
        // Remove LRS Dataset without valid LRS Schema
        for (int ix = _allLrs.Count - 1; ix >= 0; ix--)
        {
          if (_allLrs[ix].SchemaVersion == null)
          {
            _allLrs.RemoveAt(ix);
          }
        }

        _lrsPerNetwork = new Dictionary<int, Lrs>();
        foreach (Lrs lrs in _allLrs)
        {
          foreach (Network network in lrs.Networks)
          {
            if (_lrsPerNetwork.ContainsKey(network.NetworkId) == false)
              _lrsPerNetwork.Add(network.NetworkId, lrs);
            else
              Logger.Error("Found duplicate LRS Networks in the same workspace. LrsId={0}, NetworkId={1}", lrs.LrsId, network.NetworkId);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.InfoException("getAllLrs() failed: " + ex.Message, ex);
      }
    }

    /// <summary>
    /// A user-started reconcile raises an exception carrying the StopReconcile message while
    /// unapplied calibration point changes exist. OnPost's own Reconcile runs with IsPosting set,
    /// so it skips the check.
    /// </summary>
    private void OnBeginReconcile(string targetVersionName)
    {
      if (IsPosting)
        return;

      // This call has side effects: it cuts the redo tail and appends any newly scanned workspace
      // changes to _changedCalibrationPoints.
      if (FindUnappliedCalibrationPointChanges())
        throw new Exception(Resources.StopReconcile);
    }

    /// <summary>
    /// Returns the calibration point changes in 'Edit/Undo' stack which will be removed when the 'Edit/Undo' operation is performed.
    /// This is a WORKAROUND to be able to intercept the executing 'Undo' operation.
    /// </summary>
    private void OnUndo()
    {
      // Any missing link in the chain (document, operation stack, undo operation) leaves all
      // tracking untouched.
      IMxDocument mxDocument = _application.Document as IMxDocument;
      if (mxDocument == null)
        return;

      IOperationStack operationStack = mxDocument.OperationStack;
      if (operationStack == null)
        return;

      // The top of the undo stack is compared by menu text with the operation at
      // _undoRedoOperationsIx - 1, the newest one this class recorded as done. A mismatch means
      // the undo belongs to another tool, and the cursors stay put.
      IOperation operationToBeUndone = operationStack.UndoOperation;
      if (operationToBeUndone != null)
      {
        // Example: with operations [A owning 3, B owning 2], operation index 2 and cursor 5,
        // undoing B moves the cursor to 3 and the index to 1. Entries 3 and 4 then sit above the
        // cursor as the redo tail.
        if ((_undoRedoOperationsIx > 0) && (_undoRedoOperationsIx <= _undoRedoOperations.Count) &&
             (operationToBeUndone.MenuString.Equals(_undoRedoOperations[_undoRedoOperationsIx - 1].OperationName)))
        {
          // move the changedCalibrationPointsIx to the bottom of the stack of changes which will be removed when the 'Edit/Undo' operation is performed.
          _changedCalibrationPointsIx -= _undoRedoOperations[_undoRedoOperationsIx - 1].NumberOfAffectedCalibrationPoints;
          
          // A negative cursor means the stored counts and the list disagree. The error is logged
          // and the cursor is pinned at 0, so the list reads below stay in range.
          if (_changedCalibrationPointsIx < 0)
          {
            Logger.Error("Invalid Undo/Redo operation index: " + _changedCalibrationPointsIx.ToString());
            _changedCalibrationPointsIx = 0;
          }

          // Entries now above the cursor are being undone. Any queued downstream item holding the
          // same point object (reference equality) is marked unprocessed, so a later recalibration
          // can apply its shift again.
          for (int ix = _changedCalibrationPointsIx; ix < _changedCalibrationPoints.Count; ix++)
          {
            ChangedCalibrationPoint changedCP = _changedCalibrationPoints[ix];
            if (changedCP.NewCalibrationPoint != null)
            {
              for (int i = 0; i < _recalibrateDownstreamCalibrationPoints.Count; i++)
              {
                if (_recalibrateDownstreamCalibrationPoints[i].NewCalibrationPoint == changedCP.NewCalibrationPoint)
                  _recalibrateDownstreamCalibrationPoints[i].IsProcessed = false;
              }
            }
          }

          _undoRedoOperationsIx--;
        }

        // check to see if we were the operation that was undone
        HighwayDataManagementExtension extension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
        // The extension keeps snapshots of edit logs and route edit operations keyed by
        // ApplyEditOperationIx. Undoing Apply Updates steps back one snapshot and makes that
        // snapshot's lists current again.
        if (extension != null)
        {
          if (operationToBeUndone.MenuString.Equals(Resources.ApplyUpdates))
          {
            extension.ApplyEditOperationIx--;
            extension.EditLogs = extension.ProcessedEditLogs[extension.ApplyEditOperationIx];
            extension.EditOperations = extension.ProcessedEditOperations[extension.ApplyEditOperationIx];
          }
          else
          {
            // Edit Undo did not remove "Apply Updates" operation
            if (extension.ApplyEditOperationIx >= 0 && extension.EditLogs.Count > 0)
            {
              List<EditLog> editLogs;
              extension.ProcessedEditLogs.TryGetValue(extension.ApplyEditOperationIx, out editLogs);
              if (editLogs.IsEmpty())
                extension.ProcessedEditLogs[extension.ApplyEditOperationIx] = new List<EditLog>(extension.EditLogs);
              else
              {  
                extension.EditLogs.ForEach(log =>
                {
                  if (editLogs.Exists(el => el.ObjectId == log.ObjectId) == false)
                    editLogs.Add(log);
                }); 
                extension.ProcessedEditLogs[extension.ApplyEditOperationIx] = editLogs;
              }

              List<RouteEditActivityInfo> editOperations;
              extension.ProcessedEditOperations.TryGetValue(extension.ApplyEditOperationIx, out editOperations);
              if (editOperations.IsEmpty())
                extension.ProcessedEditOperations[extension.ApplyEditOperationIx] = new List<RouteEditActivityInfo>(extension.EditOperations);
              else
              {
                extension.EditOperations.ForEach(eop =>
                {
                  if (!editOperations.Contains(eop))
                    editOperations.Add(eop);
                }); 
                extension.ProcessedEditOperations[extension.ApplyEditOperationIx] = editOperations;
              }
              
              // Each mapped network opens an edit log repository on its LRS and re-reads its
              // current logs by ObjectId. A log whose row no longer exists was removed by the
              // undo, so it and its route edit activity leave the current lists. Logs with
              // ObjectId of zero or less are not checked, and the backward loop keeps RemoveAt
              // safe.
              foreach (KeyValuePair<int, Lrs> kvp in _lrsPerNetwork)
              {
                int networkID = kvp.Key;
                Lrs lrs = kvp.Value;

                EditLogRepository logRepository = new EditLogRepository(new AdvancedLrsDataset(lrs.FeatureWorkspace), lrs.UserSchemaPrefix);
                // Check if edit logs are still available.
                for (int i = extension.EditLogs.Count - 1; i >= 0; i--)
                {
                  EditLog editLog = extension.EditLogs[i];
                  if (editLog.ObjectId > 0)
                  {
                    if (editLog.NetworkId.Value == networkID)
                    {
                      if (logRepository.GetSingleByObjectId(editLog.ObjectId) == null)
                      {
                        extension.EditLogs.RemoveAt(i);
                        extension.EditOperations.Remove(editLog.RouteEditModel.RouteEditActivity);
                      }
                    }
                  }
                }
              }
            }
          }
        }

        // Verify if the undone steps are still valid
        for (int i = 0; i < _recalibrateDownstreamCalibrationPoints.Count; i++)
        {
          // Each pending queued point is re-read from its calibration point table. If the row is
          // gone or its measure differs from the queued one, the item is marked invalid.
          // RecalibrateDownstreamCalibrationPoints then skips the item and finally removes it.
          // Items with ObjectId of zero or less are not checked. The point's network must be a key
          // of _lrsPerNetwork for the lookup to succeed.
          ChangedCalibrationPoint recalibrateDownstreamCP = _recalibrateDownstreamCalibrationPoints[i];
          if (recalibrateDownstreamCP.IsProcessed == false && recalibrateDownstreamCP.NewCalibrationPoint != null && recalibrateDownstreamCP.NewCalibrationPoint.ObjectId > 0)
          {
            Lrs lrs = _lrsPerNetwork[recalibrateDownstreamCP.NewCalibrationPoint.NetworkId.Value];

            if (lrs != null)
            {
              CalibrationPointRepository calibrationPointRepository = new CalibrationPointRepository(lrs, false);
              CalibrationPoint calibrationPoint = calibrationPointRepository.GetSingleByObjectId(recalibrateDownstreamCP.NewCalibrationPoint.ObjectId);
              if (calibrationPoint != null && calibrationPoint.LRMMeasure == recalibrateDownstreamCP.NewCalibrationPoint.LRMMeasure)
                continue;

              recalibrateDownstreamCP.IsValidEdit = false;
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the calibration point changes in 'Edit/Redo' stack which will be applied when the 'Edit/Redo' operation is performed.
    /// This is a WORKAROUND to be able to intercept the executing 'Redo' operation.
    /// </summary>
    private void OnRedo()
    {
      IMxDocument mxDocument = _application.Document as IMxDocument;
      if (mxDocument == null)
        return;

      IOperationStack operationStack = mxDocument.OperationStack;
      if (operationStack == null)
        return;

      // This mirrors OnUndo. The top of the redo stack is compared with the operation at
      // _undoRedoOperationsIx, the first one beyond the done range.
      IOperation operationToBeRedone = operationStack.RedoOperation;
      if (operationToBeRedone != null)
      {
        // Example: with operations [A owning 3, B owning 2], index 1 and cursor 3, redoing B moves
        // the cursor to 5 and the index to 2. Entries 3 and 4 are then the changes coming back.
        if ((_undoRedoOperationsIx >= 0) && (_undoRedoOperationsIx < _undoRedoOperations.Count) &&
             (operationToBeRedone.MenuString.Equals(_undoRedoOperations[_undoRedoOperationsIx].OperationName)))
        {
          // calculate the top of the stack of changes which will be applied when the 'Edit/Redo' operation is performed.
          int oldChangedCalibrationPointsIx = _changedCalibrationPointsIx;
          _changedCalibrationPointsIx += _undoRedoOperations[_undoRedoOperationsIx].NumberOfAffectedCalibrationPoints;

          if (_changedCalibrationPointsIx < 0)
          {
            Logger.Error("Invalid Undo/Redo operation index: " + _changedCalibrationPointsIx.ToString());
            _changedCalibrationPointsIx = 0;
          }

          // Queued downstream items for the redone entries are marked processed again, because
          // their measure shifts return with the redo rather than being applied twice.
          for (int ix = oldChangedCalibrationPointsIx; ix < _changedCalibrationPointsIx; ix++)
          {
            ChangedCalibrationPoint changedCP = _changedCalibrationPoints[ix];
            if (changedCP.NewCalibrationPoint != null)
            {
              for (int i = 0; i < _recalibrateDownstreamCalibrationPoints.Count; i++)
              {
                if (_recalibrateDownstreamCalibrationPoints[i].NewCalibrationPoint == changedCP.NewCalibrationPoint)
                  _recalibrateDownstreamCalibrationPoints[i].IsProcessed = true;
              }
            }
          }

          _undoRedoOperationsIx++;
        }

        // When redoing "Apply Updates" we need to switch the current edit logs and edit operations to those associated with the "Apply Updates" operation
        HighwayDataManagementExtension extension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
        // Redoing Apply Updates advances to the next snapshot and starts with empty current lists,
        // which matches the state right after that apply ran.
        if (extension != null)
        {
          if (operationToBeRedone.MenuString.Equals(Resources.ApplyUpdates))
          {
            extension.ApplyEditOperationIx++;
            extension.EditLogs = new List<EditLog>();
            extension.EditOperations = new List<RouteEditActivityInfo>();
          }
          else
          {
            // For other redos, logs of the current snapshot that are not yet current and whose
            // rows still exist in the log table are added back, together with their route edit
            // activity. Logs are matched per network and by ObjectId.
            if (extension.ApplyEditOperationIx < extension.ProcessedEditLogs.Count)
            {
              List<EditLog> processedEditLogs;
              extension.ProcessedEditLogs.TryGetValue(extension.ApplyEditOperationIx, out processedEditLogs);

              if (processedEditLogs.IsEmpty() == false)
              {
                foreach (KeyValuePair<int, Lrs> kvp in _lrsPerNetwork)
                {
                  int networkID = kvp.Key;
                  Lrs lrs = kvp.Value;

                  EditLogRepository logRepository = new EditLogRepository(new AdvancedLrsDataset(lrs.FeatureWorkspace), lrs.UserSchemaPrefix);
                  foreach (EditLog editLog in processedEditLogs)
                  {
                    if (editLog.ObjectId > 0)
                    {
                      if (editLog.NetworkId.Value == networkID)
                      {
                        if (extension.EditLogs.Exists(el => el.ObjectId == editLog.ObjectId) == false)
                        {
                          if (logRepository.GetSingleByObjectId(editLog.ObjectId) != null) // check if log entry is not deleted
                          {
                            extension.EditLogs.Add(editLog);
                            extension.EditOperations.Add(editLog.RouteEditModel.RouteEditActivity);
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }

        // Verify if the redone steps are still valid
        for (int i = 0; i < _recalibrateDownstreamCalibrationPoints.Count; i++)
        {
          // Items that an undo marked invalid become valid again once the stored row exists with
          // the queued measure. Items whose rows still differ stay invalid.
          ChangedCalibrationPoint recalibrateDownstreamCP = _recalibrateDownstreamCalibrationPoints[i];
          if (recalibrateDownstreamCP.IsValidEdit == false && recalibrateDownstreamCP.NewCalibrationPoint != null && recalibrateDownstreamCP.NewCalibrationPoint.ObjectId > 0)
          {
            Lrs lrs = _lrsPerNetwork[recalibrateDownstreamCP.NewCalibrationPoint.NetworkId.Value];

            if (lrs != null)
            {
              CalibrationPointRepository calibrationPointRepository = new CalibrationPointRepository(lrs, false);
              CalibrationPoint calibrationPoint = calibrationPointRepository.GetSingleByObjectId(recalibrateDownstreamCP.NewCalibrationPoint.ObjectId);
              if (calibrationPoint != null && calibrationPoint.LRMMeasure == recalibrateDownstreamCP.NewCalibrationPoint.LRMMeasure)
                recalibrateDownstreamCP.IsValidEdit = true;
            }
          }
        }

      }
    }

    /// <summary>
    /// Applies pending work before a post goes through. When unapplied calibration point changes or
    /// edit logs exist, a message is shown and BeforeStopEditing(true) applies them inside an edit
    /// operation. The version is then reconciled with the target and, if allowed, posted again from
    /// here. IsPosting stays true throughout, so the inner Reconcile is not blocked and apply
    /// failures are rethrown. _isSecondPost swallows the nested OnPost raised by that inner Post.
    /// </summary>
    private void OnPost(string targetVersionName)
    {
      if (_isSecondPost)
      {
        _isSecondPost = false;
        return;
      }

      WorkspaceEditing wsEditing = null;
      try
      {
        IsPosting = true;

        // The edit operation is opened before the scan so any apply done below runs inside it.
        wsEditing = new WorkspaceEditing(_editor.EditWorkspace as IWorkspaceEdit2);
        wsEditing.StartEditing(false);
        wsEditing.StartEditOperation();
        
        // With nothing to apply, the empty operation is closed and the post continues without any
        // extra work.
        if (!FindUnappliedCalibrationPointChanges() && _extension.EditLogs.IsEmpty())
        {
          wsEditing.StopEditOperation();
          return;
        }

        MessageBox.Show(Resources.ApplyUpdatesAndPostMessage + targetVersionName + "'.");
        // Besides applying, this call clears every tracked list and cursor in its finally block,
        // so undo and redo tracking starts over after it.
        BeforeStopEditing(true);

        wsEditing.StopEditOperation();

        var version = _editor.EditWorkspace as IVersionEdit;
        version.Reconcile(targetVersionName);
        // Post runs only when CanPost allows it, for example after the reconcile above succeeds.
        // Otherwise the outer post continues with the reconciled version.
        if (version.CanPost())
        {
          _isSecondPost = true;
          version.Post(targetVersionName);
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
        // A failed apply is rolled back, so no half-applied edits stay in an open operation.
        wsEditing?.AbortEditOperation();
        // The rethrow lets the failure reach whoever started the post, after the operation has
        // been aborted.
        throw;
      }
      finally
      {
        // Reset even on failure, so later reconciles are checked again.
        IsPosting = false;
      }
    }

    /// <summary>
    /// Applies pending event and calibration point updates when editing stops with save. A discard,
    /// or a Roads and Highways extension that is not enabled, skips the apply. The finally block
    /// resets every tracked list and both cursors in every case: save, discard, skip or failure. No
    /// entries from this session carry into the next one.
    /// </summary>
    private void BeforeStopEditing(bool save)
    {
      try
      {
        if (save == false)
          return;

        // check if RnH extension is loaded
        if (_application.IsRoadsAndHighwaysExtensionEnabled() == false)
          return;

        double elapsedSeconds = 0;

        // determine if there are any edit or calibration point updates
        DateTime now = DateTime.Now;

        bool foundCPUpd = FindUnappliedCalibrationPointChanges();

        // Only the scan is timed here. ApplyEventBehaviors reports its own time, and the sum is
        // logged at debug level when the command ran.
        elapsedSeconds = (DateTime.Now - now).TotalSeconds;
        // Apply event behaviors if event edits are not yet applied
        if (ApplyEventBehaviors(foundCPUpd, out double processingTime))
        {
          double secondsElapsed = elapsedSeconds + processingTime;
          string msg = string.Format(Resources.BuildLrsSuccessMsg, Math.Round(secondsElapsed, 1));
          Logger.Debug(msg);
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException("BeforeStopEditing() failed: " + ex.Message, ex);
        // Errors are swallowed during a normal stop but rethrown during OnPost, so the post's
        // handler can abort its edit operation.
        if (IsPosting)
          throw;
      }
      finally
      {
        _changedCalibrationPoints.Clear();
        _changedCalibrationPointsIx = 0;
        _undoRedoOperations.Clear();
        _undoRedoOperationsIx = 0;
        _recalibrateDownstreamCalibrationPoints.Clear();
        _deletedCalibrationPoints.Clear();
        _manuallyAddedCalibrationPoints.Clear();
      }
    }

    /// <summary>
    /// Returns true when something still needs applying. It first cuts the redo tail, saving it,
    /// and then lets ChangedCalibrationPointManager append the workspace changes it finds; the
    /// appended entries stay in the list. Reported deletions count unless the list already holds
    /// the same deletion. While posting, manual points count unless any entry for the same point
    /// exists. If none of these count, pending valid downstream items decide.
    /// </summary>
    private bool FindUnappliedCalibrationPointChanges()
    {
      TrimAndSaveRedoStack();

      int prevChangedCPCount = _changedCalibrationPoints.Count;

      var changedCpMgr = new ChangedCalibrationPointManager(_allLrs);
      changedCpMgr.GetAllChanges(_editor.EditWorkspace, _changedCalibrationPoints, _extension, null);

      int changedCPCount = _changedCalibrationPoints.Count - prevChangedCPCount;

      // Example: with two reported deletions, one of which already appears in the list with no new
      // point, deletedCPCount ends at 1 and the method returns true.
      int deletedCPCount = _deletedCalibrationPoints.Count;
      // Copy deleted CPs to the list of changed CPs
      if (_deletedCalibrationPoints.Count > 0)
      {
        foreach (var cp in _deletedCalibrationPoints)
        {
          if (_changedCalibrationPoints.Any(ccp => ccp.FeatureClassName.IsEqual(cp.FeatureClassName, StringComparison.OrdinalIgnoreCase) &&
                                                  ccp.ObjectId == cp.ObjectId &&
                                                  ccp.NewCalibrationPoint == null
            ))
          {
            deletedCPCount--;
          }
        }
      }

      int manualChangedCpCount = 0;

      if (IsPosting)
      {
        manualChangedCpCount = _manuallyAddedCalibrationPoints.Count;
        if (_manuallyAddedCalibrationPoints.Count > 0)
        {
          foreach (var cp in _manuallyAddedCalibrationPoints)
          {
            if (_changedCalibrationPoints.Any(ccp => ccp.FeatureClassName.IsEqual(cp.FeatureClassName, StringComparison.OrdinalIgnoreCase) &&
                                                    ccp.ObjectId == cp.ObjectId))
            {
              manualChangedCpCount--;
            }
          }
        }
      }

      if (changedCPCount <= 0 && deletedCPCount <= 0 && manualChangedCpCount <= 0)
      {
        // Only items that are still valid and not yet shifted keep the session dirty. Processed or
        // invalidated items do not.
        int recalibrateDownstreamCPsCount = _recalibrateDownstreamCalibrationPoints.Where(ccp => ccp.IsValidEdit && ccp.IsProcessed == false).Count();
        return recalibrateDownstreamCPsCount > 0;
      }
      
      return true;
    }

    /// <summary>
    /// Runs UpdateEventsCmd with no message box and with cancel disabled, when edit logs exist or
    /// hasCpEdits is true. ApplyCalibrationPointEditChanges tells the command whether to include
    /// calibration point changes. Returns whether the command ran. processingTime reports its
    /// wall-clock seconds, or 0 when it did not run.
    /// </summary>
    private bool ApplyEventBehaviors(bool hasCpEdits, out double processingTime)
    {
      IHighwaysToolsShared extension = _application.GetHighwaysToolsSharedExt();

      processingTime = 0;
      bool executedUpdateEventsCmd = false;
      if (extension.EditLogs.IsEmpty() == false || hasCpEdits)
      {
        Logger.Info("BeforeStopEditing() found unapplied edits");
        DateTime now = DateTime.Now;

        var cmd = new UpdateEventsCmd();
        cmd.OnCreate(_application);
        cmd.ShowMessageBox = false;
        cmd.IsCancelEnabled = false;
        cmd.ApplyCalibrationPointEditChanges = hasCpEdits;
        cmd.OnClick();

        executedUpdateEventsCmd = true;
        processingTime = (DateTime.Now - now).TotalSeconds;
      }
      return executedUpdateEventsCmd;
    }
    #region "Undo/Redo"
    /// <summary>
    /// Records a finished operation that changed the given points. Any redo tail is dropped first,
    /// one entry per point is pushed, and AddUndoOperation moves both cursors to the top. The new
    /// entries then sit below the cursor, so readers that start at the cursor, such as
    /// GetAffectedSegments, skip them.
    /// </summary>
    public void AddCalibrationPointToIgnoreList(string featureClassName, List<CalibrationPoint> calibrationPoints, string operationName)
    {
      TrimRedoStack();
      foreach (CalibrationPoint cp in calibrationPoints)
      {
        var ccp = new ChangedCalibrationPoint {FeatureClassName = featureClassName, NewCalibrationPoint = cp, ObjectId = cp.ObjectId};
        _changedCalibrationPoints.Add(ccp);
      }

      // The count stored with the operation must equal the entries just pushed, since OnUndo and
      // OnRedo move the cursor by exactly this number.
      int numberOfAffectedCalibrationPoints = 0;
      if (calibrationPoints !=null)
        numberOfAffectedCalibrationPoints = calibrationPoints.Count;

      AddUndoOperation(operationName, numberOfAffectedCalibrationPoints);
    }

    /// <summary>
    /// Queues a point for downstream recalibration. A pending entry (valid and not processed) with
    /// the same ObjectId is replaced, so only the point's latest state is kept. Processed or
    /// invalid entries with that id stay, and a new entry is appended beside them. Matching uses
    /// ObjectId only, not the class name.
    /// </summary>
    public void AddCalibrationPointToRecalibrateDownstreamList(string featureClassName, CalibrationPoint calibrationPoint)
    {
      var ccp = new ChangedCalibrationPoint {FeatureClassName = featureClassName, NewCalibrationPoint = calibrationPoint, ObjectId = calibrationPoint.ObjectId};
      int index = _recalibrateDownstreamCalibrationPoints.FindIndex(ccp1 => ccp1.ObjectId == calibrationPoint.ObjectId && ccp1.IsProcessed == false && ccp1.IsValidEdit);
      if (index < 0)
        _recalibrateDownstreamCalibrationPoints.Add(ccp);
      else
        _recalibrateDownstreamCalibrationPoints[index] = ccp;
    }

    /// <summary>
    /// Records a deletion as an entry holding the old point and no new point. Its affected time
    /// ranges are computed from the old point at this moment. Repeated calls for one point add
    /// repeated entries.
    /// </summary>
    public void AddCalibrationPointToDeletedList(string featureClassName, CalibrationPoint calibrationPoint)
    {
      var ccp = new ChangedCalibrationPoint { FeatureClassName = featureClassName, OldCalibrationPoint = calibrationPoint, NewCalibrationPoint = null, ObjectId = calibrationPoint.ObjectId };
      ccp.CalculateAffectedTimeRanges();
      _deletedCalibrationPoints.Add(ccp);
    }

    /// <summary>
    /// Keeps one entry per ObjectId and replaces an earlier one. These entries are consumed only
    /// while OnPost runs.
    /// </summary>
    public void AddCalibrationPointToManualCPList(string featureClassName, CalibrationPoint calibrationPoint)
    {
      var ccp = new ChangedCalibrationPoint { FeatureClassName = featureClassName, NewCalibrationPoint = calibrationPoint, ObjectId = calibrationPoint.ObjectId };
      ccp.CalculateAffectedTimeRanges();
      int index = _manuallyAddedCalibrationPoints.FindIndex(ccp1 => ccp1.ObjectId == calibrationPoint.ObjectId);
      if (index < 0)
        _manuallyAddedCalibrationPoints.Add(ccp);
      else
        _manuallyAddedCalibrationPoints[index] = ccp;
    }

    /// <summary>
    /// Clears the deletion and manual lists only. The changed list, the downstream queue and both
    /// cursors are untouched.
    /// </summary>
    public void EmptyCalibrationPointsToDeleteList()
    {
      _deletedCalibrationPoints.Clear();
      _manuallyAddedCalibrationPoints.Clear();
    }

    /// <summary>
    /// Processes the pending valid queued points in queue order. For each one, the measures of
    /// calibration points beyond it along the route are shifted by the gap between its own measure
    /// and the route measure at its location. Each point's measure changes at most once per call,
    /// and the walk stops at the next queued point of the same class. Calibration point rows may
    /// first be split in time so the shift stays within the queued point's dates. Invalid queue
    /// items are removed at the end, while processed ones stay for undo and redo to toggle.
    /// </summary>
    public void RecalibrateDownstreamCalibrationPoints(ITrackCancel trackCancel = null)
    {
      if (_recalibrateDownstreamCalibrationPoints.Count == 0)
        return;

      // A point can only be updated (i.e. it's M-value can change) once during recalibration
      var updatedCalibrationPointsList = new List<int>();

      // Find all downstream calibration points to ignore
      var allRecalibrateDownstreamCPs = new Hashtable();
      // Maps the ObjectId of each pending queued point to its class name. These points act as
      // barriers that end a walk. Hashtable.Add throws if two pending items share an ObjectId.
      _recalibrateDownstreamCalibrationPoints.ForEach(rcp =>
                                              {
                                                if (rcp.IsValidEdit && !rcp.IsProcessed && rcp.NewCalibrationPoint != null)
                                                {
                                                  allRecalibrateDownstreamCPs.Add(rcp.NewCalibrationPoint.ObjectId, rcp.FeatureClassName);
                                                }
                                              });
      // Apply incrementally affected time ranges
      var processedPairs = new Dictionary<int, List<int>>();
      // processedPairs maps a split original's ObjectId to the ObjectIds of its time-slice copies,
      // so a queued point's walk skips copies of itself.
      foreach (var ccp in _recalibrateDownstreamCalibrationPoints)
      {
        if (ccp.IsProcessed == false && ccp.IsValidEdit)
        {
          Lrs lrs = _lrsPerNetwork[ccp.NewCalibrationPoint.NetworkId.Value];
          int networkId = ccp.NewCalibrationPoint.NetworkId.Value;
          Network network = lrs.Networks.Find(net => net.NetworkId == networkId);
          string routeId = ccp.NewCalibrationPoint.RouteId;

          var routeManager = new RouteManager(lrs, network, routeId);
          List<TemporalRange> timeRanges = routeManager.GetTemporalRanges(routeId, ccp.NewCalibrationPoint.FromDate, ccp.NewCalibrationPoint.ToDate);
          timeRanges.Sort();

          var calibrationPointRepository = new CalibrationPointRepository(lrs, false);
          int ObjectId = ccp.NewCalibrationPoint.ObjectId;
          // True when the point's start and end dates are equal, a zero-length span. The flag is
          // passed on to the ordering helper below.
          bool timeSliceOnRetire = ((ccp.NewCalibrationPoint.FromDate.HasValue && ccp.NewCalibrationPoint.ToDate.HasValue) &&
                                    (ccp.NewCalibrationPoint.FromDate.Value == ccp.NewCalibrationPoint.ToDate.Value)) ? true : false;
          // get slice times for different calibration points when time slices are created for route but not for its CP's
          var timeSlicedCalibrationPoints = new List<KeyValuePair<int, int>>();
          // Rows on the route that extend beyond the queued point's dates are split at those
          // dates. Each split comes back as a pair of original and copy ObjectIds.
          TimeSliceCalibrationPoints(lrs, network, routeId, ccp.NewCalibrationPoint.FromDate, ccp.NewCalibrationPoint.ToDate, timeSlicedCalibrationPoints);

          // Cache/Update the processed pairs
          foreach (var sp in timeSlicedCalibrationPoints)
          {
            // When a split original is itself a queued barrier of this LRS's calibration point
            // class, its new copy becomes a barrier too and is recorded as its pair.
            if (allRecalibrateDownstreamCPs.Contains(sp.Key) && allRecalibrateDownstreamCPs[sp.Key].ToString().IsEqual(lrs.UserSchemaPrefix + lrs.CalibrationPointFCName, StringComparison.OrdinalIgnoreCase))
            {
              allRecalibrateDownstreamCPs.Add(sp.Value, lrs.UserSchemaPrefix + lrs.CalibrationPointFCName);
              if (processedPairs.ContainsKey(sp.Key))
                processedPairs[sp.Key].Add(sp.Value);
              else
                processedPairs[sp.Key] = new List<int> { sp.Value };
            }
          }
          // now look for calibration points that have measure > measure of oldCalibrationPoint
          List<CalibrationPoint> newCalibrationPointsOnRoute = calibrationPointRepository.GetMultipleByRouteId(network.NetworkId, routeId, null, false, null, 100, false);

          // The measures on the route are read after the split, so the copies are included.
          // cpLights below takes its CalibrationPoint values from this list.
          bool processedLeftCPs = false;
          double measureDifference = 0;

          foreach (TemporalRange timeRange in timeRanges)
          {
            // Update the Calibration Points in the time ranges that overlap with the calibration point
            if (GenericUtils.TimeSpansOverlap(timeRange.FromDate, timeRange.ToDate, ccp.NewCalibrationPoint.FromDate, ccp.NewCalibrationPoint.ToDate))
            {
              // The range start is the query time. A range with an open start but a set end uses
              // five seconds before the end, so the time falls inside the range. A range with both
              // ends open leaves the time null.
              DateTime? calculatedTime = null;
              if (timeRange.NullableFromDate != null || timeRange.NullableToDate != null)
                calculatedTime = (timeRange.NullableFromDate != null) ? timeRange.NullableFromDate : timeRange.NullableToDate.Value.AddSeconds(-5);
              // Get the shape while the route was active at affected time slice
              IPolyline routeShape = GetRouteShape(lrs, network, routeId, true, calculatedTime);
              if (routeShape.IsNullOrEmpty())
                continue;
              var srTolerance = routeShape.SpatialReference as ISpatialReferenceTolerance;
              double xyTolerance = 0;
              if (srTolerance != null && srTolerance.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK && !srTolerance.XYTolerance.IsNaNOrInfinity())
                xyTolerance = srTolerance.XYTolerance;

              // The delta is computed once per queued point, from the first overlapping range
              // whose shape yields a measure, and then reused for later ranges. Example: a point
              // with measure 12.5 at a location where the route reads 10.0 gives a delta of +2.5
              // for every downstream point.
              if (!processedLeftCPs)
              {
                // Get the Measure of the delta by which the affected location is different than the event changes
                var measureIdentifier = new MeasureIdentifier(null, 9, false);
                double mValue = measureIdentifier.GetMAtPoint(routeShape, ccp.NewCalibrationPoint.Shape as IPoint);
                if (mValue.IsNaNOrInfinity())
                  continue;
                measureDifference = ccp.NewCalibrationPoint.LRMMeasure.Value - mValue;

                processedLeftCPs = true;
              }

              // Now move the next calibration points measures forward
              double oldDistance = RouteUtils.GetDistanceAlongRoute(ccp.NewCalibrationPoint.Shape as IPoint, routeShape, xyTolerance, false);
              // A point that cannot be placed on this range's shape skips the range. The delta
              // already found is still kept for later ranges.
              if (oldDistance.IsNaNOrInfinity())
                continue;
              List<OrderedCalibrationPoint> sortedCalibrationPoints = RouteUtils.GetOrderedCalibrationPoints(lrs, network, routeId, calculatedTime, routeShape, timeSliceOnRetire);
              var calibrator = new RouteCalibrator(lrs, -1);

              // By sorting the calibration points by measure if the points are entered out of order, or smartly by location information
              List<OrderedCalibrationPoint> percursoryAffectedCalibrationPoints = sortedCalibrationPoints.Where(cp => allRecalibrateDownstreamCPs.ContainsKey(cp.ObjectId) == false && updatedCalibrationPointsList.Contains(cp.ObjectId) == false).ToList();

              // The direction comes from the points that are neither barriers nor already updated.
              // The lengths that GetLongestAscendingSubsequence returns with its flag set and
              // cleared are compared. When the flagged length is not smaller, measures are treated
              // as increasing along the route. Otherwise the ordered list is reversed so the walk
              // runs the other way.
              bool isCPIncreasing = true;
              if (percursoryAffectedCalibrationPoints.IsEmpty() == false)
              {
                var cpLights = new List<OrderedCalibrationPoint>();
                foreach (var cp in percursoryAffectedCalibrationPoints)
                {
                  cpLights.Add(new OrderedCalibrationPoint
                  {
                    ObjectId = cp.ObjectId, DistanceAlongRoute = cp.DistanceAlongRoute,
                    CalibrationPoint = newCalibrationPointsOnRoute.Find(obj => obj.ObjectId == cp.ObjectId)
                  });
                }
                int longestCPCount = RouteUtils.GetLongestAscendingSubsequence(cpLights, true);
                int longestCPMeasureCount = RouteUtils.GetLongestAscendingSubsequence(cpLights, false);

                isCPIncreasing = longestCPCount >= longestCPMeasureCount;
              }

              if (!isCPIncreasing)
                sortedCalibrationPoints.Reverse();
              foreach (OrderedCalibrationPoint cp in sortedCalibrationPoints)
              {
                if (cp.ObjectId == ObjectId || updatedCalibrationPointsList.Contains(cp.ObjectId))
                  continue;
                // processed the reverse pair
                if (processedPairs.ContainsKey(ObjectId) && processedPairs[ObjectId].Contains(cp.ObjectId))
                  continue;
                int compare = cp.DistanceAlongRoute.CompareTo(oldDistance);
                // Only points on the downstream side are shifted, including any at exactly the
                // same distance as the queued point. Downstream means greater distance when
                // measures increase and smaller distance otherwise.
                if ((isCPIncreasing && ((compare > 0) || compare == 0 )) || (!isCPIncreasing && ((compare <0) || compare == 0)))
                {
                  // Reaching another queued point of this class ends the walk. That point's own
                  // queue item shifts the stretch beyond it.
                  if (allRecalibrateDownstreamCPs.Contains(cp.CalibrationPoint.ObjectId) && allRecalibrateDownstreamCPs[cp.CalibrationPoint.ObjectId].ToString().IsEqual(lrs.UserSchemaPrefix + lrs.CalibrationPointFCName, StringComparison.OrdinalIgnoreCase))
                  {
                    break;
                  }
                  if (cp.CalibrationPoint.LRMMeasure == null)
                    continue;
                  if (double.IsNaN(cp.CalibrationPoint.LRMMeasure.Value))
                    continue;

                    // The shifted measure is rounded to the network's display precision before
                    // saving. Example: 105.123 plus 2.5 with precision 2 is stored as 107.62.
                    CalibrationPoint newCalibrationPoint = cp.CalibrationPoint;
                    newCalibrationPoint.LRMMeasure = Math.Round(newCalibrationPoint.LRMMeasure.Value + measureDifference, network.MeasuresDisplayPrecision);

                    calibrationPointRepository.Update(newCalibrationPoint);
                    updatedCalibrationPointsList.Add(newCalibrationPoint.ObjectId);
                }
              }
            }
          }

          // The item is marked processed even when every range was skipped, so a later call does
          // not retry it.
          ccp.IsProcessed = true;
        }
      }

      // Only invalid items are dropped. Processed ones remain, so OnUndo can mark them unprocessed
      // again.
      _recalibrateDownstreamCalibrationPoints.RemoveAll(ccp => ccp.IsValidEdit == false);
    }

    /// <summary>
    /// Splits each calibration point on the route whose dates overlap [startDate, retireDate] at
    /// the range edges, so the part inside the range becomes its own row. Example: a point from T0
    /// with an open end and a range T1 to T2 yields a copy T0 to T1 and a copy from T2 with an open
    /// end, and the original is left at T1 to T2. Each split adds the pair of original and copy
    /// ObjectId, with the copy's id read after Add. Any exception is logged and returns false, and
    /// the splits done up to that point remain.
    /// </summary>
    private bool TimeSliceCalibrationPoints(Lrs lrs, Network network, string routeId, DateTime? startDate, DateTime? retireDate, List<KeyValuePair<int, int>> timeSlicedPairs)
    {
      try
      {
        var calibrationPointRepository = new CalibrationPointRepository(lrs, false);

        List<CalibrationPoint> calibrationPoints = calibrationPointRepository.GetMultipleByRouteId(network.NetworkId, routeId, null, false, null, 100, false);

        foreach (CalibrationPoint calibrationPoint in calibrationPoints)
        {
          if (GenericUtils.TimeSpansOverlap(startDate, retireDate, calibrationPoint.FromDate, calibrationPoint.ToDate))
          {
            DateTime? cpFromDate = calibrationPoint.FromDate;
            DateTime? cpToDate = calibrationPoint.ToDate;
            
            // if start date is greater than calibration point start date, time slice
            if (GenericUtils.CompareFromDates(cpFromDate, startDate) == -1)
            {
              // The original starts earlier than the range. The copy keeps the earlier part and
              // the original is moved to begin at startDate.
              var cp = new CalibrationPoint(calibrationPoint) { FromDate = cpFromDate, ToDate = startDate, Shape = calibrationPoint.Shape };
              // [cpFromDate - startDate] <- [startDate - cpToDate]
              calibrationPointRepository.Add(cp);
              cpFromDate = startDate; // [startDate - cpToDate]
              calibrationPoint.FromDate = cpFromDate;
              calibrationPointRepository.Update(calibrationPoint);

              timeSlicedPairs.Add(new KeyValuePair<int,int>(calibrationPoint.ObjectId, cp.ObjectId));
            }

            // if retire date is less than calibration point retire date, time slice
            if (GenericUtils.CompareToDates(cpToDate, retireDate) == 1)
            {
              // The original ends later than the range. The copy keeps the later part and the
              // original is cut to end at retireDate.
              var  cp = new CalibrationPoint(calibrationPoint) { FromDate = retireDate, ToDate = cpToDate, Shape = calibrationPoint.Shape };
              // [startDate - cpFromDate] -> [cpFromDate - cpToDate]
              calibrationPointRepository.Add(cp);
              cpToDate = retireDate; // [startDate - cpFromDate]
              calibrationPoint.ToDate = cpToDate;
              calibrationPointRepository.Update(calibrationPoint);

              timeSlicedPairs.Add(new KeyValuePair<int, int>(calibrationPoint.ObjectId, cp.ObjectId));
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
        return false;
      }
    }
    
    /// <summary>
    /// Find Lrs and Network(s) associated with "changed" measures (and shapes).
    /// </summary>
    public List<RouteInfo> GetRoutesToRecalibrate(int cpChangedCount)
    {
      if (_changedCalibrationPoints == null || _changedCalibrationPoints.Count == 0)
        return null;

      if (_lrsPerNetwork == null || _lrsPerNetwork.Count == 0)
        return null;

      // cpChangedCount is the number of entries from the cursor that belong to the current
      // operation. GetModifiedCalibrationPointInfo returns this count: after its trim, the entries
      // it appends start exactly at the cursor.
      if (cpChangedCount == 0)
        return null;
      
      try
      {
        int changedCpIdxFrom = _changedCalibrationPointsIx;
        int changedCpIdxTo = _changedCalibrationPointsIx + cpChangedCount;
        // An out-of-range window falls back to scanning the whole list. Example: cursor 4 and
        // count 3 on a list of 6 gives an end of 7, so entries 0 to 5 are used instead.
        if (changedCpIdxFrom < 0 || changedCpIdxFrom > _changedCalibrationPoints.Count || changedCpIdxTo < 0 || changedCpIdxTo > _changedCalibrationPoints.Count)
        {
          changedCpIdxFrom = 0;
          changedCpIdxTo = _changedCalibrationPoints.Count;
        }

        var routesToRecalibrate = new List<RouteInfo>();
        for (int ix = changedCpIdxFrom; ix < changedCpIdxTo; ix++)
        {
          ChangedCalibrationPoint changedCP = _changedCalibrationPoints[ix];
          if (changedCP != null)
          {
            // Both the old and the new point contribute a route, so a point moved between routes
            // marks both. Routes are de-duplicated by LRS, network and route id, with the id
            // compared ignoring case.
            if (changedCP.OldCalibrationPoint != null && changedCP.OldCalibrationPoint.NetworkId.HasValue)
            {
              if (_lrsPerNetwork.ContainsKey(changedCP.OldCalibrationPoint.NetworkId.Value))
              {
                Lrs lrs = _lrsPerNetwork[changedCP.OldCalibrationPoint.NetworkId.Value];
                int networkIndex = lrs.Networks.FindIndex(n => n.NetworkId == changedCP.OldCalibrationPoint.NetworkId.Value);
                if (networkIndex >= 0)
                {
                  Network network = lrs.Networks[networkIndex];
                  if (!routesToRecalibrate.Exists(o => o.Lrs.LrsId == lrs.LrsId && o.Network.NetworkId == network.NetworkId && o.RouteId.Equals(changedCP.OldCalibrationPoint.RouteId, StringComparison.InvariantCultureIgnoreCase)))
                  {
                    routesToRecalibrate.Add(new RouteInfo(lrs, network, changedCP.OldCalibrationPoint.RouteId, changedCP.OldCalibrationPoint.FromDate, changedCP.OldCalibrationPoint.ToDate));
                  }
                }
              }
            }

            if (changedCP.NewCalibrationPoint != null && changedCP.NewCalibrationPoint.NetworkId.HasValue)
            {
              if (_lrsPerNetwork.ContainsKey(changedCP.NewCalibrationPoint.NetworkId.Value))
              {
                Lrs lrs = _lrsPerNetwork[changedCP.NewCalibrationPoint.NetworkId.Value];
                int networkIndex = lrs.Networks.FindIndex(n => n.NetworkId == changedCP.NewCalibrationPoint.NetworkId.Value);
                if (networkIndex >= 0)
                {
                  Network network = lrs.Networks[networkIndex];
                  if (!routesToRecalibrate.Exists(o => o.Lrs.LrsId == lrs.LrsId && o.Network.NetworkId == network.NetworkId && o.RouteId.Equals(changedCP.NewCalibrationPoint.RouteId, StringComparison.InvariantCultureIgnoreCase)))
                  {
                    routesToRecalibrate.Add(new RouteInfo(lrs, network, changedCP.NewCalibrationPoint.RouteId, changedCP.NewCalibrationPoint.FromDate, changedCP.NewCalibrationPoint.ToDate));
                  }
                }
              }
            }
          }
        }

        // Each route's range is widened here to the route's full set of temporal ranges.
        GetRoutesTimeslices(routesToRecalibrate);
        
        return routesToRecalibrate;
      }
      catch (Exception ex)
      {
        Logger.InfoException("GetRoutesToRecalibrate() failed: " + ex.Message, ex);
        // Any failure returns null, the same result as having nothing to recalibrate.
        return null;
      }
    }

    /// <summary>
    /// Replaces each route's temporal ranges with the route's own ranges as returned by
    /// RouteManager, after merging in the route's first existing range. After sorting, ranges are
    /// queried in one batch for all listed routes of the same LRS and network. The batch is
    /// refreshed whenever the LRS or network differs from the previous route. Routes missing from
    /// the result keep their ranges.
    /// </summary>
    private void GetRoutesTimeslices(List<RouteInfo> routes)
    {
      if (routes == null)
        return;

      routes.Sort();

      Dictionary<string, List<TemporalRange>> routeTemporalRanges = null;
      for (int i = 0; i < routes.Count; i++)
      {
        RouteInfo route = routes[i];
        // If it is a different LRS, then refresh the cache
        if (i == 0 || route.Lrs.LrsId != routes[i - 1].Lrs.LrsId || route.Network.NetworkId != routes[i - 1].Network.NetworkId)
        {
          var routeIds = new List<string>();
          routes.FindAll(r => r.Lrs.LrsId == route.Lrs.LrsId && r.Network.NetworkId == route.Network.NetworkId).ForEach(ri => routeIds.Add(ri.RouteId));

          var routeManager = new RouteManager(route.Lrs, route.Network, null);
          routeTemporalRanges = routeManager.GetTemporalRanges(routeIds);
        }

        if (routeTemporalRanges != null && routeTemporalRanges.ContainsKey(route.RouteId))
        {
          routeTemporalRanges[route.RouteId].MergeTemporalRange(route.TemporalRanges[0]);
          route.TemporalRanges = routeTemporalRanges[route.RouteId];
        }
      }
    }

    /// <summary>
    /// Gets the number of calibration point edits and populates the _changedCalibrationPoints member variable with detailed information for "modified" changes
    /// </summary>
    /// <param name="trackCancel"></param>
    public int GetModifiedCalibrationPointInfo(ITrackCancel trackCancel = null)
    {
      // Cancellation is checked before any state changes, so a cancelled call leaves every list as
      // it was.
      if (trackCancel != null && !trackCancel.Continue())
      {
        throw new OperationCanceledException();
      }

      // The saved tail can be put back by RestoreDeletedRedoStack if the caller abandons this
      // operation.
      TrimAndSaveRedoStack();

      var changedCpMgr = new ChangedCalibrationPointManager(_allLrs);

      int prevChangedCPCount = _changedCalibrationPoints.Count;

      changedCpMgr.GetAllChanges(_editor.EditWorkspace, _changedCalibrationPoints, _extension, trackCancel);

      // Copy deleted CPs to the list of changed CPs
      if (_deletedCalibrationPoints.Count > 0)
      {
        foreach (var cp in _deletedCalibrationPoints)
        {
          // Outside a post, a reported deletion is added only when the scan already holds entries
          // for the same point and none of them is a deletion. During a post, it is also added
          // when no entry exists.
          List<ChangedCalibrationPoint> existingChangedCPs = _changedCalibrationPoints.Where(ccp => ccp.FeatureClassName.IsEqual(cp.FeatureClassName, StringComparison.OrdinalIgnoreCase) && ccp.ObjectId == cp.ObjectId).ToList();
          if (!IsPosting || existingChangedCPs.Count != 0)
          {
            if (existingChangedCPs.Count <= 0)
              continue;

            // Don't delete CPs in already processed events if it was added in the same edit-session i.e. undo/redo scenario
            if (existingChangedCPs.Any(ccp => ccp.NewCalibrationPoint == null))
              continue;
          }

          try
          {
            // A null GetFeature result or a failed lookup both count as the row being gone, so the
            // deletion entry is appended. A row that still exists means the deletion was undone.
            if (_lrsPerNetwork[cp.OldCalibrationPoint.NetworkId.Value].CalibrationPointFeatureClass.GetFeature(cp.ObjectId) == null)
              _changedCalibrationPoints.Add(cp);
          }
          catch (Exception)
          {
            _changedCalibrationPoints.Add(cp);
          }
        }
      }  

      // Copy manually added CPs to the list of changed CPs
      if (_manuallyAddedCalibrationPoints.Count > 0 && IsPosting)
      {
        // Manual points are added only while posting, and only when no entry with the same class
        // and ObjectId exists.
        foreach (var cp in _manuallyAddedCalibrationPoints)
        {
          if (_changedCalibrationPoints.Where(ccp => ccp.FeatureClassName.IsEqual(cp.FeatureClassName, StringComparison.OrdinalIgnoreCase) && ccp.ObjectId == cp.ObjectId).ToList().Count == 0)
            _changedCalibrationPoints.Add(cp);
        }
      }  

      // The returned count includes merged deletions and manual points, not just scanned changes.
      return _changedCalibrationPoints.Count - prevChangedCPCount;
    }

    /// <summary>
    /// Delete anything from the changed calibration point list that is already present in Redo stack
    /// </summary>
    private void TrimAndSaveRedoStack()
    {
      // Both saved tails are reset first, so a call that cuts nothing also forgets a tail saved by
      // an earlier call.
      _deletedRedoCalibrationPoints = null;
      if (_changedCalibrationPointsIx < _changedCalibrationPoints.Count)
      {
        // Example: cursor 3 on a list of 5 saves and removes entries 3 and 4.
        _deletedRedoCalibrationPoints = _changedCalibrationPoints.GetRange(_changedCalibrationPointsIx, _changedCalibrationPoints.Count - _changedCalibrationPointsIx);
        _changedCalibrationPoints.RemoveRange(_changedCalibrationPointsIx, _changedCalibrationPoints.Count - _changedCalibrationPointsIx);
      }

      _deletedRedoOperations = null;
      if (_undoRedoOperationsIx < _undoRedoOperations.Count)
      {
        _deletedRedoOperations = _undoRedoOperations.GetRange(_undoRedoOperationsIx, _undoRedoOperations.Count - _undoRedoOperationsIx);
        _undoRedoOperations.RemoveRange(_undoRedoOperationsIx, _undoRedoOperations.Count - _undoRedoOperationsIx);
      }
    }

    /// <summary>
    /// Turns every entry above the cursor into one named undoable operation and moves both cursors
    /// to the top. Example: a list of 7 with the cursor at 4 records an operation owning 3 entries
    /// and leaves the cursor at 7.
    /// </summary>
    public void SaveOperation(string operationName)
    {
      int numberOfAffectedCalibrationPoints = _changedCalibrationPoints.Count - _changedCalibrationPointsIx;
      AddUndoOperation(operationName, numberOfAffectedCalibrationPoints);
    }

    /// <summary>
    /// Restore the the deleted redo stack
    /// </summary>
    public void RestoreDeletedRedoStack()
    {
      // Anything added above the cursor since the trim is dropped, and the saved tail is appended.
      // Both cursors then move to the very top, so the restored entries count as done rather than
      // as a redo tail.
      TrimRedoStack();

      if (_deletedRedoCalibrationPoints != null)
      {
        _changedCalibrationPoints.AddRange(_deletedRedoCalibrationPoints);
        _changedCalibrationPointsIx = _changedCalibrationPoints.Count;
        _deletedRedoCalibrationPoints = null;
      }

      if (_deletedRedoOperations != null)
      {
        _undoRedoOperations.AddRange(_deletedRedoOperations);
        _undoRedoOperationsIx = _undoRedoOperations.Count;
        _deletedRedoOperations = null;
      }
    }

    /// <summary>
    /// Discards the redo tails without saving them, and leaves any earlier saved tail untouched.
    /// </summary>
    private void TrimRedoStack()
    {
      if (_changedCalibrationPointsIx < _changedCalibrationPoints.Count)
      {
        _changedCalibrationPoints.RemoveRange(_changedCalibrationPointsIx, _changedCalibrationPoints.Count - _changedCalibrationPointsIx);
      }

      if (_undoRedoOperationsIx < _undoRedoOperations.Count)
      {
        _undoRedoOperations.RemoveRange(_undoRedoOperationsIx, _undoRedoOperations.Count - _undoRedoOperationsIx);
      }
    }

    private void AddUndoOperation(string operationName, int numberOfAffectedCalibrationPoints)
    {
      // Both cursors go to the tops of their lists, so no redo tail remains after this call.
      _changedCalibrationPointsIx = _changedCalibrationPoints.Count;

      var undoRedoOperation = new CalibrationPointsOperation {NumberOfAffectedCalibrationPoints = numberOfAffectedCalibrationPoints, OperationName = operationName};
      _undoRedoOperations.Add(undoRedoOperation);
      _undoRedoOperationsIx = _undoRedoOperations.Count;
    }
    #endregion

    #region "Derived from RouteEventListener"
    /// <summary>
    /// Describes the change at the given index. It reports the LRS of the new point's network, that
    /// network plus the old one when the network id changed, the new route id and the new point's
    /// date range. An out-of-range index leaves the defaults: null LRS, an empty network list, an
    /// empty route id and a null range. The entry must have a new point, and the old network is
    /// searched in the new point's LRS only.
    /// </summary>
    public void GetModifiedRouteInfo(int index, out Lrs lrs, out List<Network> networks, out string routeId, out TemporalRange cpTemporalRange)
    {
      lrs = null;
      networks = new List<Network>();
      routeId = string.Empty;
      cpTemporalRange = null;

      if (0 <= index && index < _changedCalibrationPoints.Count)
      {
        ChangedCalibrationPoint changedCP = _changedCalibrationPoints[index];
        lrs = _lrsPerNetwork[changedCP.NewCalibrationPoint.NetworkId.Value];
        int networkId = changedCP.NewCalibrationPoint.NetworkId.Value;
        Network network = lrs.Networks.Find(net => net.NetworkId == networkId);
        routeId = changedCP.NewCalibrationPoint.RouteId;

        if (network != null)
          networks.Add(network);

        if (changedCP.IsNetworkIdChanged())
        {
          networkId = changedCP.OldCalibrationPoint.NetworkId.Value;
          network = lrs.Networks.Find(net => net.NetworkId == networkId);
          if (network != null)
            networks.Add(network);
        }

        DateTime? fromDate = changedCP.NewCalibrationPoint.FromDate;
        DateTime? toDate = changedCP.NewCalibrationPoint.ToDate;

        cpTemporalRange = new TemporalRange(fromDate, toDate);
      }
    }

    #endregion
    #region Calibrate Event
    /// <summary>
    /// Find route portions with "changed" measures (and shapes).
    /// </summary>
    public List<CalibrateRouteInfo> GetAffectedSegments(List<RouteInfo> temporalRouteRanges, out List<Lrs> lrsList)
    {
      // Null input returns null, with lrsList empty.
      lrsList = new List<Lrs>();
      if (temporalRouteRanges == null)
        return null;
      
      var allFeaturesAffected = new List<CalibrateRouteInfo>();

      foreach (RouteInfo routeInfo in temporalRouteRanges)
      {
        // Routes missing an id, an LRS or a network are skipped, and so are routes without any
        // time slices or shapes.
        if (string.IsNullOrEmpty(routeInfo.RouteId) || routeInfo.Lrs == null  || routeInfo.Network == null)
          continue;

        if (!lrsList.Contains(routeInfo.Lrs))
          lrsList.Add(routeInfo.Lrs);

        var routeShapes = new RouteShapes(routeInfo);
        routeShapes.PopulateRouteShapes();

        // The loops below pair shapes with slices by position, with Shapes[i] belonging to
        // TimeSlices[i].
        List<DateTime> timeSlices = routeShapes.TimeSlices;
        List<IPolyline> routeShapesForTime = routeShapes.Shapes;
        if (timeSlices == null || timeSlices.Count == 0 || routeShapesForTime == null || routeShapesForTime.Count == 0)
          continue;

        var multiversionedCalibrationPointRepository = new CalibrationPointRepository(routeInfo.Lrs, false);
        List<CalibrationPoint> newCalibrationPointsOnRoute = multiversionedCalibrationPointRepository.GetMultipleByRouteId(routeInfo.Network.NetworkId, routeInfo.RouteId, null, false, null, 100, false);

        // Get route version for now, which must have the same CPs as those of the current route version (at devVersion)
        List<CalibrationPoint> oldCalibrationPoints = GetOldCalibrationPoints(routeInfo.RouteId, newCalibrationPointsOnRoute);

        // For each slice, timeSliceToCurrentVersionCalibrationPoints gets the reconstructed
        // pre-operation points and timeSliceToOldVersionCalibrationPoints gets the stored ones.
        // Both keep only points on this route and network with a finite measure that are active at
        // the slice, with the start inclusive and the end exclusive. Example: a point valid from
        // T1 to T2 is included at slice T1 but not at slice T2.
        var timeSliceToCurrentVersionCalibrationPoints = new Dictionary<DateTime, List<CalibrationPoint>>();
        var timeSliceToOldVersionCalibrationPoints = new Dictionary<DateTime, List<CalibrationPoint>>();
        foreach (DateTime timeSlice in timeSlices)
        {
          timeSliceToCurrentVersionCalibrationPoints.Add(timeSlice, oldCalibrationPoints.FindAll(cp =>
          (cp.FromDate == null || cp.FromDate <= timeSlice) && (cp.ToDate == null || timeSlice < cp.ToDate)
          && cp.LRMMeasure != null && !cp.LRMMeasure.Value.IsNaNOrInfinity() && cp.RouteId == routeInfo.RouteId && cp.NetworkId == routeInfo.Network.NetworkId));
          timeSliceToOldVersionCalibrationPoints.Add(timeSlice, newCalibrationPointsOnRoute.FindAll(cp =>
            (cp.FromDate == null || cp.FromDate <= timeSlice) && (cp.ToDate == null || timeSlice < cp.ToDate)
            && cp.LRMMeasure != null && !cp.LRMMeasure.Value.IsNaNOrInfinity() && cp.RouteId == routeInfo.RouteId && cp.NetworkId == routeInfo.Network.NetworkId));
        }

        // Each slice's shape is cloned twice, so the two calibrations below work on separate
        // geometries. A shape that cannot be cloned leaves null entries.
        var oldShapes = new List<IPolyline>(routeShapesForTime.Count);
        var newShapes = new List<IPolyline>(routeShapesForTime.Count);
        foreach (IPolyline routeShape in routeShapesForTime)
        {
          IPolyline clonedOldShape = null;
          IPolyline clonedNewShape = null;
          var clone = routeShape as IClone;
          if (clone != null)
          {
            clonedOldShape = clone.Clone() as IPolyline;
            clonedNewShape = clone.Clone() as IPolyline;
          }
          oldShapes.Add(clonedOldShape);
          newShapes.Add(clonedNewShape);
        }

        var timeSliceToAffectedPoints = new Dictionary<DateTime, List<List<AffectedPoint>>>();
        var routeCalibrator = new RouteCalibrator(routeInfo.Lrs, -1);
        // Now calibrate the OldRouteShape and the NewRouteShape with the routeVersion calibration points at that time
        for (int i = 0; i < timeSlices.Count; i++)
        {
          // The first map calibrates oldShapes and the second calibrates newShapes. The pair then
          // yields, per route part, the end points and calibration points with both measures at
          // each spot.
          DateTime timeSlice = timeSlices[i];

          List<CalibrationPoint> oldCalibrationPointsForTime;
          timeSliceToCurrentVersionCalibrationPoints.TryGetValue(timeSlice, out oldCalibrationPointsForTime);
          oldShapes[i] = CalibrateRouteShapes(routeCalibrator, oldShapes[i], oldCalibrationPointsForTime);
          WriteDebugInfo(oldShapes[i]);

          List<CalibrationPoint> newCalibrationPointsForTime;
          timeSliceToOldVersionCalibrationPoints.TryGetValue(timeSlice, out newCalibrationPointsForTime);
          newShapes[i] = CalibrateRouteShapes(routeCalibrator, newShapes[i], newCalibrationPointsForTime);
          WriteDebugInfo(newShapes[i]);

          // Get the route part end points and the calibration points of both route shapes, grouped by route part
          List<List<AffectedPoint>> timeSlicedAffectedPoints = GetRouteCalibrationPoints(routeCalibrator, oldShapes[i], newShapes[i], oldCalibrationPointsForTime, newCalibrationPointsForTime);
          timeSliceToAffectedPoints.Add(timeSlice, timeSlicedAffectedPoints);
        }

        #region "Deal with CPs newly added and maybe modified"
        // Per-slice extra affected points taken from the individual changes of the current
        // operation, which are entries from the cursor to the end.
        var timeSliceAffectedPointsCache = new Dictionary<DateTime, List<AffectedPoint>>();

        for (int ix = _changedCalibrationPointsIx; ix < _changedCalibrationPoints.Count; ix++)
        {
          ChangedCalibrationPoint ccp = _changedCalibrationPoints[ix];

          if (ccp == null)
            continue;

          if (ccp.OldCalibrationPoint == null == false || ccp.NewCalibrationPoint == null == false)
          {
            // Find out if the route id changed from oldRouteID TO invalidRouteID or newRouteID FROM invalidRouteID
            string oldRouteID = null;
            string newRouteID = null;

            if (ccp.OldCalibrationPoint != null)
              oldRouteID = ccp.OldCalibrationPoint.RouteId;
            if (ccp.NewCalibrationPoint != null)
              newRouteID = ccp.NewCalibrationPoint.RouteId;

            // Only changes whose old or new point lies on this route are considered.
            if (oldRouteID != routeInfo.RouteId && newRouteID != routeInfo.RouteId)
              continue;

            for (int i = 0; i < timeSlices.Count; i++)
            {
              DateTime timeslice = timeSlices[i];

              List<CalibrationPoint> oldCalibrationPointsForTime;
              timeSliceToCurrentVersionCalibrationPoints.TryGetValue(timeslice, out oldCalibrationPointsForTime);
              List<CalibrationPoint> newCalibrationPointsForTime;
              timeSliceToOldVersionCalibrationPoints.TryGetValue(timeslice, out newCalibrationPointsForTime);

              // Check to see if the calibration point temporal range covers the time slice
              double oldDistance = double.NaN;
              double oldMValue   = double.NaN;
              int    oldPart     = -1;
              // The old point's distance along the pre-operation shape, its part and its measure
              // are found only when the point is active at this slice. Otherwise they stay NaN and
              // -1. Work continues when at least one side has both a finite distance and a finite
              // measure.
              if (ccp.OldCalibrationPoint != null && oldRouteID == routeInfo.RouteId)
              {
                if ((ccp.OldCalibrationPoint.FromDate.HasValue == false || ccp.OldCalibrationPoint.FromDate.Value <= timeslice) &&
                    (ccp.OldCalibrationPoint.ToDate.HasValue == false || timeslice < ccp.OldCalibrationPoint.ToDate.Value))
                {
                  oldDistance = RouteUtils.GetDistanceAlongRoute(ccp.OldCalibrationPoint.Shape as IPoint, oldShapes[i], routeCalibrator.SearchTolerance, oldShapes[i].Supports3D());
                  // Need to do for looping and lollipop events
                  oldPart     = GetPartId(routeCalibrator, oldShapes[i], ccp.OldCalibrationPoint);
                  if (ccp.OldCalibrationPoint.LRMMeasure.HasValue)
                  {
                    oldMValue = ccp.OldCalibrationPoint.LRMMeasure.Value;
                    FixSelfClosingLoopDistance(oldShapes[i], oldMValue, oldShapes[i].Supports3D(), ref oldDistance);
                  }
                }
              }

              double newDistance = double.NaN;
              double newMValue   = double.NaN;
              int    newPart     = -1;
              // The same lookup is done for the new point on the calibrated new shape.
              if (ccp.NewCalibrationPoint != null && newRouteID == routeInfo.RouteId)
              {
                if ((ccp.NewCalibrationPoint.FromDate.HasValue == false || ccp.NewCalibrationPoint.FromDate.Value <= timeslice) &&
                    (ccp.NewCalibrationPoint.ToDate.HasValue == false || timeslice < ccp.NewCalibrationPoint.ToDate.Value))
                {
                  newDistance = RouteUtils.GetDistanceAlongRoute(ccp.NewCalibrationPoint.Shape as IPoint, newShapes[i], routeCalibrator.SearchTolerance, newShapes[i].Supports3D());
                  // Need to do for looping and lollipop events
                  newPart     = GetPartId(routeCalibrator, newShapes[i], ccp.NewCalibrationPoint);
                  if (ccp.NewCalibrationPoint.LRMMeasure.HasValue)
                  {
                    newMValue = ccp.NewCalibrationPoint.LRMMeasure.Value;
                    FixSelfClosingLoopDistance(newShapes[i], newMValue, newShapes[i].Supports3D(), ref newDistance);
                  }
                }
              }

              // If there is an error in calibration process, we need to handle defensively
              if (!oldDistance.IsNaNOrInfinity() && !oldMValue.IsNaNOrInfinity() || !newDistance.IsNaNOrInfinity() && !newMValue.IsNaNOrInfinity())
              {
                // If the calibration point is updated but we can't find associated distance or m-value, then the calibration point is at the end point
                if (oldDistance.IsNaNOrInfinity() || oldMValue.IsNaNOrInfinity())
                {
                  // Ignore duplicate calibration points at the shared point of lollipop and self-closing loop routes
                  if (routeCalibrator.ExcludeDupCalibrationPointForLollipop(newCalibrationPointsForTime, newShapes[i], ccp.ObjectId) ||
                      routeCalibrator.ExcludeDupCalibrationPointsForSelfclosingLoop(newCalibrationPointsForTime, newShapes[i], ccp.ObjectId))
                    continue;
                  // An added point has no old side. It takes the new distance and reads the old
                  // measure from the old shape there. First, a duplicate at the shared node of a
                  // lollipop or self-closing loop route is skipped for this slice.
                  oldDistance = newDistance;
                  double point2dDistance = oldDistance;
                  if (oldShapes[i].Supports3D())
                    point2dDistance = LollipopUtils.Get2dDistance(oldShapes[i], oldDistance);
                  oldMValue = oldShapes[i].GetMAtPoint(point2dDistance);
                }

                // A deleted point has no new side. It takes the old distance and reads the new
                // measure from the new shape there. An old point at a lollipop's shared node whose
                // measure lies strictly between the shape's end measures is skipped.
                if (newDistance.IsNaNOrInfinity() || newMValue.IsNaNOrInfinity())
                {
                  newDistance = oldDistance;
                  double point2dDistance = newDistance;
                  if (newShapes[i].Supports3D())
                    point2dDistance = LollipopUtils.Get2dDistance(newShapes[i], newDistance);
                  newMValue = newShapes[i].GetMAtPoint(point2dDistance);
                  if (LollipopUtils.IsLollipopSharedPoint(oldShapes[i], ccp.OldCalibrationPoint.Shape as IPoint) && oldMValue > oldShapes[i].FromPoint.M && oldMValue < oldShapes[i].ToPoint.M)
                  {
                    // We need to index points at the start/end of lollipop since the points could be in both the loop and the stem part
                    continue;
                  }
                }

                // A slice's list is created on first use and shared by every change that touches
                // that slice.
                List<AffectedPoint> affectedPointsForTimeSlice;
                if (!timeSliceAffectedPointsCache.TryGetValue(timeslice, out affectedPointsForTimeSlice))
                {
                  affectedPointsForTimeSlice = new List<AffectedPoint>();
                  timeSliceAffectedPointsCache.Add(timeslice, affectedPointsForTimeSlice);
                }
                // When the point did not move, one affected point is added. When it moved, two are
                // added, each pairing the point's measure on one shape with the other shape's
                // measure at the same distance. Example: a point moved from distance 100 with
                // measure 1.0 to distance 150 with measure 1.5 adds (100, 1.0, new shape's measure
                // at 100) and (150, old shape's measure at 150, 1.5).
                if (oldDistance == newDistance)
                {
                  if (!affectedPointsForTimeSlice.Exists(ap => ap.DistanceAlongRoute == oldDistance && ap.Part == oldPart && ap.OldMeasure == oldMValue && ap.NewMeasure == newMValue))
                  {
                    var affectedPoint = new AffectedPoint(oldDistance, oldPart, oldMValue, newMValue);
                    affectedPointsForTimeSlice.Add(affectedPoint);
                  }
                }
                else
                {
                  double oldMValue2 = oldShapes[i].GetMAtPoint(newDistance);
                  double newMValue2 = newShapes[i].GetMAtPoint(oldDistance);

                  if (!affectedPointsForTimeSlice.Exists(ap => ap.DistanceAlongRoute == oldDistance && ap.Part == oldPart && ap.OldMeasure == oldMValue && ap.NewMeasure == newMValue2))
                  {
                    var affectedPoint = new AffectedPoint(oldDistance, oldPart, oldMValue, newMValue2);
                    affectedPointsForTimeSlice.Add(affectedPoint);
                  }

                  if (!affectedPointsForTimeSlice.Exists(ap => ap.DistanceAlongRoute == newDistance && ap.Part == newPart && ap.OldMeasure == oldMValue2 && ap.NewMeasure == newMValue))
                  {
                    var affectedPoint = new AffectedPoint(newDistance, newPart, oldMValue2, newMValue);
                    affectedPointsForTimeSlice.Add(affectedPoint);
                  }
                }
              }
            }
          }
        }

        // Each extra affected point is bracketed by its nearest neighbours in its part's list. Two
        // segments are emitted: left neighbour to point, and point to right neighbour. A missing
        // neighbour gives NaN, and AddCalibrateRouteInfo drops that segment.
        foreach (DateTime timeSlice in timeSlices)
        {
          List<List<AffectedPoint>> partIdToAffectedPoints;
          if (timeSliceToAffectedPoints.TryGetValue(timeSlice, out partIdToAffectedPoints) == false || partIdToAffectedPoints == null)
            continue;

          List<AffectedPoint> addlAffectedPoints;
          if (timeSliceAffectedPointsCache.TryGetValue(timeSlice, out addlAffectedPoints) == false || addlAffectedPoints == null)
            continue;

          foreach (AffectedPoint affectedPoint in addlAffectedPoints)
          {
            double leftCP_oldMeasure, rightCP_oldMeasure, leftCP_newMeasure, rightCP_newMeasure;
            GetClosestCalibrationPoints2(partIdToAffectedPoints, affectedPoint.Part, affectedPoint.DistanceAlongRoute, routeCalibrator.SearchTolerance, out leftCP_oldMeasure, out rightCP_oldMeasure, out leftCP_newMeasure, out rightCP_newMeasure);

            AddCalibrateRouteInfo(allFeaturesAffected, routeInfo, leftCP_oldMeasure, leftCP_newMeasure, affectedPoint.OldMeasure, affectedPoint.NewMeasure, timeSlice, routeCalibrator.SearchTolerance, _extension.DoNotApplyEventBehaviorsForManualCPChanges);
            AddCalibrateRouteInfo(allFeaturesAffected, routeInfo, affectedPoint.OldMeasure, affectedPoint.NewMeasure, rightCP_oldMeasure, rightCP_newMeasure, timeSlice, routeCalibrator.SearchTolerance, _extension.DoNotApplyEventBehaviorsForManualCPChanges);
          }
        }
        #endregion
      }

      // Log the modified calibration points and the affected segments
      DumpModifiedCalibrationPoints(_changedCalibrationPoints, allFeaturesAffected);
      // The trace dump above lists every changed entry, not only the current operation's.
      return allFeaturesAffected;
    }

    /// <summary>
    /// Returns the index of the route part a point falls on, using the calibrator's filter-and-sort
    /// with that single point. Returns -1 when an input is null or the point is filtered out. On a
    /// multipart route, a point equal to both ends of a closed last part is forced onto that last
    /// part.
    /// </summary>
    private int GetPartId(RouteCalibrator routeCalibrator, IPolyline polyline, CalibrationPoint calibrationPoint)
    {
      if (routeCalibrator == null || polyline == null || calibrationPoint == null)
        return -1;

      List<CalibrationPoint> calibrationPoints = new List<CalibrationPoint>();
      calibrationPoints.Add(calibrationPoint);
      
      bool use3D = polyline.Supports3D();

      List<CalibrationPointLight> lightCalibrationPoints = GetLightCalibrationPoints(calibrationPoints);
      double distance;
      List<InMemoryCP> sortedCalibrationPoints = routeCalibrator.FilterAndSortCalibrationPointsByDistanceAlongCurve(polyline, lightCalibrationPoints, use3D, out distance, true, true);
      if (sortedCalibrationPoints.IsEmpty() == false)
      {
        var routeParts = polyline as IGeometryCollection;
        if (routeParts != null && routeParts.GeometryCount > 1)
        {
          var lastGeom = routeParts.Geometry[routeParts.GeometryCount - 1] as IPath;
          var location = calibrationPoint.Shape as IRelationalOperator;
          if (lastGeom != null && lastGeom.IsClosed && location != null && location.Equals(lastGeom.FromPoint) && location.Equals(lastGeom.ToPoint))
          {
            sortedCalibrationPoints[0].Part = routeParts.GeometryCount - 1;
          }
        }
        return sortedCalibrationPoints[0].Part;  
      }

      return -1;
    }
		
    /// <summary>
    /// Immutable sample at a distance along the route within one part, holding the measure there
    /// before and after the change. Used for both part end points and calibration points.
    /// </summary>
    private class AffectedPoint
    {
      public readonly double DistanceAlongRoute;
      public readonly int    Part;
      public readonly double OldMeasure;
      public readonly double NewMeasure;

      public AffectedPoint(double distanceAlongRoute, int part, double oldMeasure, double newMeasure)
      {
        DistanceAlongRoute = distanceAlongRoute;
        Part = part;
        OldMeasure = oldMeasure;
        NewMeasure = newMeasure;
      }
    }

    /// <summary>
    /// Adds one segment with its old and new end measures unless an old end is NaN or infinite,
    /// neither end changed, or either side has zero length. Since &amp;&amp; binds tighter than ||,
    /// the first test is both ends being unchanged. A segment already present with the same ids and
    /// time and all four measures within searchTolerance is skipped. Example: old 10 to 20, new 10
    /// to 22 is added; old 10 to 20, new 10 to 20 is not; old 10 to 10 is not.
    /// </summary>
    private static void AddCalibrateRouteInfo(List<CalibrateRouteInfo> results, RouteInfo routeInfo, double oldFrom, double newFrom, double oldTo, double newTo, DateTime operationTime, double searchTolerance, bool doNotApplyEventBehaviors)
    {
      if (oldFrom.IsNaNOrInfinity() || oldTo.IsNaNOrInfinity())
        return;
      
      // Ignore old and new measures that are equal
      if (oldFrom == newFrom && oldTo == newTo || oldFrom == oldTo || newFrom == newTo)
      {
        return;
      }

      var cpa = new ModifiedSegment
      {
        OldFromMeasure = oldFrom,
        NewFromMeasure = newFrom,
        OldToMeasure   = oldTo,
        NewToMeasure   = newTo
      };

      var newCri = new CalibrateRouteInfo
      {
        LrsId          = routeInfo.Lrs.LrsId,
        NetworkId      = routeInfo.Network.NetworkId,
        RouteId        = routeInfo.RouteId,
        NewRouteId     = routeInfo.RouteId,
        OperationTime  = operationTime,
        CalibratedPortion = cpa,
        IsExtendRoute = false,
        DoNotApplyEventBehaviors = doNotApplyEventBehaviors
      };

      // Don't add duplicate entries
      if (!results.Exists(item =>
                          item.LrsId         == newCri.LrsId
                          && item.NetworkId  == newCri.NetworkId 
                          && item.RouteId    == newCri.RouteId
                          && item.NewRouteId == newCri.NewRouteId
                          && item.OperationTime           == newCri.OperationTime
                          && Math.Abs(item.CalibratedPortion.OldFromMeasure - newCri.CalibratedPortion.OldFromMeasure) < searchTolerance
                          && Math.Abs(item.CalibratedPortion.NewFromMeasure - newCri.CalibratedPortion.NewFromMeasure) < searchTolerance
                          && Math.Abs(item.CalibratedPortion.OldToMeasure   - newCri.CalibratedPortion.OldToMeasure)   < searchTolerance
                          && Math.Abs(item.CalibratedPortion.NewToMeasure   - newCri.CalibratedPortion.NewToMeasure)   < searchTolerance))
      {
        results.Add(newCri);
      }
    }
    #endregion

    /// <summary>
    /// Starts from the stored points and replays every change below the cursor in list order. A
    /// matching ObjectId is replaced by its new point, or removed when the new point is null or
    /// sits on another route. An unmatched new point on this route is added. Later entries override
    /// earlier ones.
    /// </summary>
    private List<CalibrationPoint> GetCalibrationPointsModifiedBeforeOperation(string routeId, List<CalibrationPoint> currentCalibrationPoints)
    {
      List<CalibrationPoint> results = new List<CalibrationPoint>(currentCalibrationPoints);
      // Apply the changes made before the current operation
      for (int i = 0; i < _changedCalibrationPointsIx; i++)
      {
        ChangedCalibrationPoint changedCalibrationPoint = _changedCalibrationPoints[i];
        if (changedCalibrationPoint != null)
        {
          int index = results.FindIndex(cp => cp.ObjectId == changedCalibrationPoint.ObjectId);
          if (index > -1)
          {
            if ((changedCalibrationPoint.NewCalibrationPoint == null) ||
                (changedCalibrationPoint.NewCalibrationPoint.RouteId != routeId))
              results.RemoveAt(index);
            else
              results[index] = changedCalibrationPoint.NewCalibrationPoint;
          }
          else
          {
            if (changedCalibrationPoint.NewCalibrationPoint != null && changedCalibrationPoint.NewCalibrationPoint.RouteId == routeId)
              results.Add(changedCalibrationPoint.NewCalibrationPoint);
          }
        }
      }

      return results;
    }

    /// <summary>
    /// Reconstructs the route's points as they stood before the current operation. After the
    /// replay, each change at or above the cursor is reverted: its old point is put back, a point
    /// it added (no old point) is removed, and a point it deleted is added. Example: an entry
    /// changing a measure from 5 to 7 turns the stored 7 back into 5.
    /// </summary>
    private List<CalibrationPoint> GetOldCalibrationPoints(string routeId, List<CalibrationPoint> currentCalibrationPoints)
    {
      List<CalibrationPoint> results = GetCalibrationPointsModifiedBeforeOperation(routeId, currentCalibrationPoints);

      // Restore the old calibration points of the changes made by the current operation
      for (int i = _changedCalibrationPointsIx; i < _changedCalibrationPoints.Count; i++)
      {
        ChangedCalibrationPoint changedCalibrationPoint = _changedCalibrationPoints[i];
        if (changedCalibrationPoint != null)
        {
          int index = results.FindIndex(cp => cp.ObjectId == changedCalibrationPoint.ObjectId);
          if (index < 0)
          {
            if (changedCalibrationPoint.OldCalibrationPoint != null)
              results.Add(changedCalibrationPoint.OldCalibrationPoint);
          }
          else
          {
            if (changedCalibrationPoint.OldCalibrationPoint == null)
              results.RemoveAt(index);
            else
              results[index] = changedCalibrationPoint.OldCalibrationPoint;
          }
        }
      }

      return results;
    }

    /// <summary>
    /// Calibrates a shape with the points reduced to X, Y, Z and measure, skipping entries without
    /// a measure or point shape. Any exception, including one from a null list, is logged and
    /// yields null.
    /// </summary>
    private static IPolyline CalibrateRouteShapes(RouteCalibrator routeCalibrator, IPolyline routeShape, List<CalibrationPoint> calibrationPoints)
    {
      // apply calibration points on route geometry
      try
      {
        List<CalibrationPointLight> lightCPs = new List<CalibrationPointLight>();
        foreach (CalibrationPoint cp in calibrationPoints)
        {
          if (cp == null)
            continue;

          if (cp.LRMMeasure != null == false)
            continue;

          var p = cp.Shape as IPoint;
          if (p == null)
            continue;

          lightCPs.Add(new CalibrationPointLight { X = p.X, Y = p.Y, M = cp.LRMMeasure.Value, Z = p.Z });
        }
        return routeCalibrator.CalibrateRouteCustom(routeShape, lightCPs) as IPolyline;
      }
      catch (Exception ex)
      {
        Logger.ErrorException("Error calibrating shape", ex);
      }
      return null;
    }

    /// <summary>
    /// Builds segments per changed point directly from route shapes at each relevant time. It
    /// expands the current changes, fills in missing measures and keeps entries whose new and old
    /// points both have measures. For each overlapping time, it emits a segment from the left
    /// neighbour to the point and one from the point to the right neighbour. The grouping below
    /// assumes the sort places entries of the same class, network, route and start date next to
    /// each other.
    /// </summary>
    private List<CalibrateRouteInfo> ConvertChangedFeatures(List<RouteInfo> temporalRouteRanges, out List<Lrs> lrsList)
    {
      List<ChangedCalibrationPoint> changedFeatures = PreprocessChangedFeatures(temporalRouteRanges);

      CalculateMissingMValues(changedFeatures);

      List<ChangedCalibrationPoint> editedFeatures = changedFeatures.FindAll(cp =>
      {
        if (cp.NewCalibrationPoint != null)
          return (cp.NewCalibrationPoint.LRMMeasure != null && cp.OldCalibrationPoint != null && cp.OldCalibrationPoint.LRMMeasure != null);

        return false;
      });

      editedFeatures.Sort();

      List<CalibrateRouteInfo> calibrateInfos = new List<CalibrateRouteInfo>();

      lrsList = new List<Lrs>();

      // Set when a right segment was not cut at the next edited point of its group. It makes the
      // next entry emit a left segment even though that entry is not first in its group.
      bool optimize = false;

      // Reconstruct the old route shape during a particular timeline and calibrate
      for (int ix = 0; ix < editedFeatures.Count; ix++)
      {
        ChangedCalibrationPoint ccp = editedFeatures[ix];
        bool removalOfCP = (ccp.NewCalibrationPoint == null);

        Lrs lrs = _lrsPerNetwork[ccp.NewCalibrationPoint.NetworkId.Value];
        DateTime cpFromDate = ccp.NewCalibrationPoint.FromDate.Value;

        // Determine whether the calibration point starts or ends a group of edits on the same route and start date
        bool isFirstOfGroup = ix == 0;
        // An entry is first or last of its group when its neighbour in the sorted list differs in
        // class, network, route id or start date.
        bool isLastOfGroup = ix == editedFeatures.Count - 1;
        if (ix > 0)
        {
          ChangedCalibrationPoint previous = editedFeatures[ix - 1];
          DateTime previousFromDate = previous.NewCalibrationPoint.FromDate.Value;
          if (!(ccp.FeatureClassName.Equals(previous.FeatureClassName) &&
                ccp.NewCalibrationPoint.NetworkId == previous.NewCalibrationPoint.NetworkId &&
                ccp.NewCalibrationPoint.RouteId.Equals(previous.NewCalibrationPoint.RouteId) &&
                cpFromDate == previousFromDate))
            isFirstOfGroup = true;
        }
        if (ix < editedFeatures.Count - 1)
        {
          ChangedCalibrationPoint next = editedFeatures[ix + 1];
          DateTime nextFromDate = next.NewCalibrationPoint.FromDate.Value;
          if (!(ccp.FeatureClassName.Equals(next.FeatureClassName) &&
                ccp.NewCalibrationPoint.NetworkId == next.NewCalibrationPoint.NetworkId &&
                ccp.NewCalibrationPoint.RouteId.Equals(next.NewCalibrationPoint.RouteId) &&
                cpFromDate == nextFromDate))
            isLastOfGroup = true;
        }

        int networkId = ccp.NewCalibrationPoint.NetworkId.Value;
        Network network = lrs.Networks.Find(obj => obj.NetworkId == networkId);

        if (network == null)
        {
          Logger.Info("Unable to find network with NetworkId = " + networkId);
          continue;
        }

        string routeId = ccp.NewCalibrationPoint.RouteId;
        DateTime cpToDate = ccp.NewCalibrationPoint.ToDate.Value;
        // A to-date of DateTime.MinValue is read as open-ended.
        if (cpToDate == DateTime.MinValue)
          cpToDate = DateTime.MaxValue;
        // Check to see if there are any route changes
        List<RouteInfo> changedRouteRanges = temporalRouteRanges.FindAll(trr => trr.RouteId == routeId);
        // Only points whose route also appears in the route ranges are processed.
        if (changedRouteRanges == null || changedRouteRanges.Count == 0)
          continue;

        // In case of UpdateGeometry, we can potentially have many edits on the same route id, so merge all them
        for (int ctr = 1; ctr < changedRouteRanges.Count; ctr++)
        {
          // All ranges for the route are merged into the first match's list and normalised. This
          // alters that RouteInfo, which the caller shares.
          changedRouteRanges[0].TemporalRanges.AddRange(changedRouteRanges[ctr].TemporalRanges);
        }

        changedRouteRanges[0].TemporalRanges.NormalizeTemporalRanges();

        // Check to see if there is an overlap
        List<TemporalRange> overlapTimeRanges = changedRouteRanges[0].TemporalRanges.FindAll(range => (range.FromDate <= cpFromDate && cpFromDate < range.ToDate) || ((range.FromDate <= cpToDate) && (cpToDate < range.ToDate)));
        // A range is kept when it contains either the point's start or its end, with the start
        // inclusive and the end exclusive.
        if (overlapTimeRanges == null || overlapTimeRanges.Count == 0)
          continue;

        // Each distinct date of the overlaps becomes a query time for a historic route shape.
        foreach (DateTime timeInterval in overlapTimeRanges.GetOverlaps(cpFromDate, cpToDate, true).GetUniqueDates())
        {
          DateTime? time = timeInterval;

          // Need to get historic route shape at a time
          IPolyline routeShape = GetRouteShape(lrs, network, routeId, true, time);
          if (routeShape == null)
          {
            Logger.Info("getRouteShape() returned null");
            continue;
          }

          // Get all the calibration points along the route including the new Calibration Point
          List<OrderedCalibrationPoint> sortedCalibrationPoints = RouteUtils.GetOrderedCalibrationPoints(lrs, network, routeId, time, routeShape, false);

          CalibrateRouteInfo cri;
          ModifiedSegment cpa;

          // Instead of cpa.OldFromMeasure, using fromCP_old.LRMMeasure
          CalibrationPoint fromCP_old;
          CalibrationPoint toCP_old;
          double fromMeasure_old;
          double toMeasure_old;
          // At the point's own end date, the neighbours are found by the point's location on the
          // shape. At other times they are found by ObjectId in the ordered list.
          if (removalOfCP == false)
          {
            if (time == cpToDate)
              // Need to get the snap back value from the new version of 'old calibration points'
              GetClosestCalibrationPoints(sortedCalibrationPoints, ccp.NewCalibrationPoint.Shape as IPoint, routeShape, out fromCP_old, out toCP_old, out fromMeasure_old, out toMeasure_old);
            else
              // Need to get the snap back value from the 'old calibration points'
              GetClosestCalibrationPoints(sortedCalibrationPoints, ccp.ObjectId, out fromCP_old, out toCP_old, out fromMeasure_old, out toMeasure_old);
          }
          else
          {
            GetClosestCalibrationPoints(sortedCalibrationPoints, ccp.OldCalibrationPoint.Shape as IPoint, routeShape, out fromCP_old, out toCP_old, out fromMeasure_old, out toMeasure_old);
          }

          // The left segment runs from the left neighbour, whose measure stays unchanged, to this
          // point. It is emitted for the first entry of a group or when the previous entry set
          // optimize.
          if ((isFirstOfGroup || optimize == true) && fromCP_old != null)
          {
            cpa = new ModifiedSegment
            {
              OldFromMeasure = fromCP_old.LRMMeasure.Value,
              NewFromMeasure = fromCP_old.LRMMeasure.Value
            };
            // At the end date the old and new measures are swapped, so the segment moves measures
            // from the new value back to the old one at that time.
            if (time == cpToDate)
            {
              cpa.OldToMeasure = ccp.NewCalibrationPoint.LRMMeasure.Value;
              cpa.NewToMeasure = ccp.OldCalibrationPoint.LRMMeasure.Value;
            }
            else
            {
              cpa.OldToMeasure = ccp.OldCalibrationPoint.LRMMeasure.Value;
              cpa.NewToMeasure = ccp.NewCalibrationPoint.LRMMeasure.Value;
            }

            cri = new CalibrateRouteInfo
            {
              LrsId = lrs.LrsId,
              NetworkId = ccp.NewCalibrationPoint.NetworkId.Value,
              RouteId = ccp.OldCalibrationPoint != null ? ccp.OldCalibrationPoint.RouteId : ccp.NewCalibrationPoint.RouteId,
              NewRouteId = ccp.NewCalibrationPoint != null ? ccp.NewCalibrationPoint.RouteId : ccp.OldCalibrationPoint.RouteId,
              OperationTime = time ?? DateTime.Now,
              CalibratedPortion = cpa,
              IsExtendRoute = false
            };

            lrsList.Add(lrs);
            calibrateInfos.Add(cri);
          }

          optimize = false;

          // The right segment runs from this point to the right neighbour, whose measure stays
          // unchanged, unless it is cut short at the next edited point.
          if (toCP_old != null)
          {
            cpa = new ModifiedSegment
            {
              OldToMeasure = toCP_old.LRMMeasure.Value,
              NewToMeasure = toCP_old.LRMMeasure.Value
            };
            if (time == cpToDate)
            {
              cpa.OldFromMeasure = ccp.NewCalibrationPoint.LRMMeasure.Value;
              cpa.NewFromMeasure = ccp.OldCalibrationPoint.LRMMeasure.Value;
            }
            else
            {
              cpa.OldFromMeasure = ccp.OldCalibrationPoint.LRMMeasure.Value;
              cpa.NewFromMeasure = ccp.NewCalibrationPoint.LRMMeasure.Value;
            }

            // When the next edited calibration point belongs to the same group, end the segment at it
            if (!isLastOfGroup)
            {
              // If the next edited point is the right neighbour itself, the segment ends at that
              // point's old and new measures.
              if (toCP_old.ObjectId == editedFeatures[ix + 1].ObjectId)
              {
                cpa.OldToMeasure = editedFeatures[ix + 1].OldCalibrationPoint.LRMMeasure.Value;
                cpa.NewToMeasure = editedFeatures[ix + 1].NewCalibrationPoint.LRMMeasure.Value;
              }
              else
              {
                IPoint point = editedFeatures[ix + 1].NewCalibrationPoint.Shape as IPoint;
                if (point == null)
                {
                  point = editedFeatures[ix + 1].OldCalibrationPoint.Shape as IPoint;
                }

                double distance = RouteUtils.GetDistanceAlongRoute(point, routeShape, 0, false);
                // toMeasure_old holds the right neighbour's distance along the route, as returned
                // through the out parameter. If the next edited point lies before that neighbour,
                // the segment ends at the next point. Otherwise it keeps the neighbour and sets
                // optimize.
                if (toMeasure_old > distance)
                {
                  cpa.OldToMeasure = editedFeatures[ix + 1].OldCalibrationPoint.LRMMeasure.Value;
                  cpa.NewToMeasure = editedFeatures[ix + 1].NewCalibrationPoint.LRMMeasure.Value;
                }
                else
                {
                  optimize = true;
                }
              }
            }

            cri = new CalibrateRouteInfo
            {
              LrsId = lrs.LrsId,
              NetworkId = ccp.NewCalibrationPoint.NetworkId.Value,
              RouteId = ccp.OldCalibrationPoint != null ? ccp.OldCalibrationPoint.RouteId : ccp.NewCalibrationPoint.RouteId,
              NewRouteId = ccp.NewCalibrationPoint != null ? ccp.NewCalibrationPoint.RouteId : ccp.OldCalibrationPoint.RouteId,
              OperationTime = time ?? DateTime.Now,
              CalibratedPortion = cpa,
              IsExtendRoute = false
            };

            lrsList.Add(lrs);
            calibrateInfos.Add(cri);
          }
        }
      }
      return calibrateInfos;
    }

    /// <summary>
    /// Expands each change of the current operation into entries for every temporal range of its
    /// route that the change overlaps. A route or network move yields deletion entries, and a shape
    /// change yields a deletion plus an addition. Any other change yields a copy. Changes on routes
    /// absent from temporalRouteRanges produce nothing.
    /// </summary>
    private List<ChangedCalibrationPoint> PreprocessChangedFeatures(List<RouteInfo> temporalRouteRanges)
    {
      List<ChangedCalibrationPoint> changedFeatures = new List<ChangedCalibrationPoint>();
      for (int ix = _changedCalibrationPointsIx; ix < _changedCalibrationPoints.Count; ix++)
      {
        ChangedCalibrationPoint ccp = _changedCalibrationPoints[ix];
        if (ccp == null)
        {
          Logger.Error("changedCalibrationPoint is null!");
          continue;
        }

        bool shapeChanged = ccp.IsShapeChanged();
        bool measureChanged = ccp.IsMeasureChanged();
        bool routeIDChanged = ccp.IsRouteIdChanged();
        bool networkIDChanged = ccp.IsNetworkIdChanged();
        bool dateChanged = ccp.IsDateChanged();
        // Deletion entries have no NewCalibrationPoint, so their old point gives the network and
        // route.
        CalibrationPoint keyCalibrationPoint = ccp.NewCalibrationPoint ?? ccp.OldCalibrationPoint;
        int networkId = keyCalibrationPoint.NetworkId.Value;
        string routeId = keyCalibrationPoint.RouteId;

        // Without a new point, the dates are taken from the old point.
        bool acceptedCP = (ccp.NewCalibrationPoint == null);
        bool deletedCP = (ccp.OldCalibrationPoint == null);

        Lrs lrs = null;
        // The LRS comes from the new point's network and falls back to the old point's network.
        // The route lookup below needs it to be found.
        if (ccp.NewCalibrationPoint == null || !_lrsPerNetwork.TryGetValue(ccp.NewCalibrationPoint.NetworkId.Value, out lrs))
        {
          if (ccp.OldCalibrationPoint != null)
            _lrsPerNetwork.TryGetValue(ccp.OldCalibrationPoint.NetworkId.Value, out lrs);
        }

        // When the old point is present but not valid, the change counts as neither a move nor a
        // shape or measure change, so it falls through to a plain copy.
        if (!deletedCP && !ccp.OldCalibrationPoint.IsValid())
        {
          measureChanged = networkIDChanged = routeIDChanged = shapeChanged = false;
        }

        DateTime? ccpDTFrom = null;
        DateTime? ccpDTTo = null;

        object ccpDateFrom = null;
        object ccpDateTo = null;

        if (acceptedCP == false)
        {
          ccpDateFrom = ccp.NewCalibrationPoint.FromDate;
          ccpDateTo = ccp.NewCalibrationPoint.ToDate;
        }
        else
        {
          ccpDateFrom = ccp.OldCalibrationPoint.FromDate;
          ccpDateTo = ccp.OldCalibrationPoint.ToDate;
        }

        if (ccpDateFrom != null)
          ccpDTFrom = Convert.ToDateTime(ccpDateFrom);
        if (ccpDateTo != null)
          ccpDTTo = Convert.ToDateTime(ccpDateTo);

        // Check to see if there are any route changes
        RouteInfo routeRangesObj = temporalRouteRanges.Find(ri => ri.Lrs.LrsId == lrs.LrsId && ri.Network.NetworkId == networkId && ri.RouteId.Equals(routeId));
        // One set of entries is produced for each of the route's ranges that overlaps the point's
        // dates. Example: two overlapping ranges give two copies of a measure-only change.
        if (routeRangesObj != null && routeRangesObj.TemporalRanges != null)
        {
          for (int i = 0; i < routeRangesObj.TemporalRanges.Count; i++)
          {
            if (GenericUtils.TimeSpansOverlap(ccpDTFrom, ccpDTTo, routeRangesObj.TemporalRanges[i].FromDate, routeRangesObj.TemporalRanges[i].ToDate))
            {
              DateTime? cpFromDate = routeRangesObj.TemporalRanges[i].FromDate;
              if (cpFromDate == DateTime.MinValue || cpFromDate == DateTime.MaxValue)
                cpFromDate = null;

              // For a move, the new point is removed from the entries, so they describe the point
              // leaving its previous route or network.
              if (routeIDChanged || networkIDChanged)
              {
                // delete the calibration point from its previous location
                ChangedCalibrationPoint cci = new ChangedCalibrationPoint(ccp);
                cci.NewCalibrationPoint = null;
                changedFeatures.Add(cci);

                cci = new ChangedCalibrationPoint(ccp);
                cci.NewCalibrationPoint = null;
                changedFeatures.Add(cci);
              }
              else if (shapeChanged)
              {
                // For a shape change, one entry keeps only the old point and one keeps only the
                // new point.
                ChangedCalibrationPoint cci = new ChangedCalibrationPoint(ccp);
                cci.NewCalibrationPoint = null;
                changedFeatures.Add(cci);

                cci = new ChangedCalibrationPoint(ccp) { OldCalibrationPoint = null };
                changedFeatures.Add(cci);
              }
              else
              {
                ChangedCalibrationPoint cci = new ChangedCalibrationPoint(ccp);
                changedFeatures.Add(cci);
              }
            }
          }
        }
      }

      return changedFeatures;
    }
    
    private void CalculateMissingMValues(List<ChangedCalibrationPoint> changedFeatures)
    {
      // Make sure calibration points have been changed, then if they lack M-Values, we need to go in once
      // and calibrate the shape of the route to figure out what 'measure' the CP should take

      Dictionary<int, CalibrationPoint> objectID2CPMap = new Dictionary<int, CalibrationPoint>();//cache to avoid row lookup

      // Old points of the changes are gathered by ObjectId, keeping the first seen. ObjectIds of
      // entries without an old point go into deletedCalibrationPoints. Both are passed to
      // RouteGeometry.Locate when the route shape is built.
      HashSet<int> deletedCalibrationPoints = new HashSet<int>();
      foreach (ChangedCalibrationPoint ccp in changedFeatures)
      {
        if (ccp.OldCalibrationPoint != null)
        {
          CalibrationPoint cp = ccp.OldCalibrationPoint;
          if (objectID2CPMap.ContainsKey(cp.ObjectId) == false)
            objectID2CPMap.Add(cp.ObjectId, cp);
        }
        else if (ccp.ObjectId > 0)
        {
          var calibrationPointOID = ccp.ObjectId;
          if (calibrationPointOID > 0)
            deletedCalibrationPoints.Add(calibrationPointOID);
        }
      }

      // Find calibration points that lack a valid measure
      List<ChangedCalibrationPoint> changedCPList = changedFeatures.FindAll(cp =>
            (cp.NewCalibrationPoint != null &&
             (cp.NewCalibrationPoint.LRMMeasure == null || (cp.NewCalibrationPoint.LRMMeasure.Value.IsNaNOrInfinity())))
            ||
            (cp.OldCalibrationPoint != null &&
             (cp.OldCalibrationPoint.LRMMeasure == null || (cp.OldCalibrationPoint.LRMMeasure.Value.IsNaNOrInfinity())))
        );

      // Entries are selected when either side lacks a finite measure. Each selected entry must
      // have a new point, since its dates, network, route and location are read from it.
      if (changedCPList.IsEmpty())
        return;

      // The route shape is located at the new point's start date. The measure there comes from the
      // new point's location on that shape.
      for (int ix = changedCPList.Count - 1; ix >= 0; ix--)
      {
        ChangedCalibrationPoint ccp = changedCPList[ix];
        DateTime? fromDate = ccp.NewCalibrationPoint.FromDate;

        Lrs lrs = _lrsPerNetwork[ccp.NewCalibrationPoint.NetworkId.Value];
        int networkId = ccp.NewCalibrationPoint.NetworkId.Value;
        Network network = lrs.Networks.Find(obj => obj.NetworkId == networkId);

        if (network == null)
        {
          Logger.Info("Unable to find network with NetworkId = " + networkId);
          continue;
        }

        string routeId = ccp.NewCalibrationPoint.RouteId;
        bool isTimeSlicedRouteCPChanged = (ccp.NewCalibrationPoint != null);
        bool timeSliceOnRetire = ((ccp.NewCalibrationPoint.FromDate.HasValue && ccp.NewCalibrationPoint.ToDate.HasValue) &&
                                  (ccp.NewCalibrationPoint.FromDate.Value == ccp.NewCalibrationPoint.ToDate.Value)) ? true : false;

        IPolyline routeShape;
        if (ccp.NewCalibrationPoint != null)
        {
          routeShape = RouteGeometry.Locate(lrs, network.NetworkId, routeId, objectID2CPMap, deletedCalibrationPoints, fromDate, timeSliceOnRetire) as IPolyline;
        }
        else
        {
          routeShape = GetRouteShape(lrs, network, routeId, isTimeSlicedRouteCPChanged, fromDate);
        }
        if (routeShape == null)
        {
          Logger.Info("getRouteShape() returned null");
          continue;
        }

        if (routeShape.IsEmpty)
        {
          Logger.Info("getRouteShape() returned IsEmpty");
          continue;
        }
        MeasureIdentifier measureIdentifier = new MeasureIdentifier(lrs, 9, false);
        
        IPoint calculatedPoint = ccp.NewCalibrationPoint.Shape as IPoint;

        double mValue = measureIdentifier.GetMAtPoint(routeShape, calculatedPoint);
        if (double.IsNaN(mValue))
        {
          Logger.Info("No valid measure found");
          continue;
        }

        // When the new point exists the result is stored there, even if only the old point lacked
        // a measure.
        if (ccp.NewCalibrationPoint != null)
          ccp.NewCalibrationPoint.LRMMeasure = mValue;
        else if (ccp.OldCalibrationPoint != null)
          ccp.OldCalibrationPoint.LRMMeasure = mValue;
      }
    }

    /// <summary>
    /// Finds the neighbours of the point with the given ObjectId in the ordered list. Its last
    /// occurrence gives the position. The left neighbour is the nearest point strictly before it
    /// and the right neighbour the nearest strictly after it, both excluding the point itself.
    /// Missing neighbours stay null with distance 0, and an absent ObjectId leaves all four outputs
    /// that way. Example: distances 0, 40 and 90 with the point at 40 give 0 on the left and 90 on
    /// the right.
    /// </summary>
    private void GetClosestCalibrationPoints(List<OrderedCalibrationPoint> sortedCalibrationPoints, int objectID,
                                                    out CalibrationPoint leftCalibrationPoint, out CalibrationPoint rightCalibrationPoint,
                                                    out double leftPointDistance, out double rightPointDistance)
    {
      leftCalibrationPoint = null;
      rightCalibrationPoint = null;
      leftPointDistance = 0;
      rightPointDistance = 0;

      List<OrderedCalibrationPoint> oldPoints = sortedCalibrationPoints.FindAll(cp => cp.ObjectId == objectID);
      if (oldPoints.IsEmpty() == true)
        return;
      
      double positionOnRoute = oldPoints[oldPoints.Count - 1].DistanceAlongRoute;
      
      List<OrderedCalibrationPoint> leftCps = sortedCalibrationPoints.FindAll(cp => cp.DistanceAlongRoute < positionOnRoute && cp.ObjectId != objectID);
      if (leftCps.Count > 0)
      {
        leftCps.Sort();
        leftCalibrationPoint = leftCps[leftCps.Count - 1].CalibrationPoint;
        leftPointDistance = leftCps[leftCps.Count - 1].DistanceAlongRoute;
      }

      List<OrderedCalibrationPoint> rightCps = sortedCalibrationPoints.FindAll(cp => cp.DistanceAlongRoute > positionOnRoute && cp.ObjectId != objectID);
      if (rightCps.Count > 0)
      {
        rightCps.Sort();
        rightCalibrationPoint = rightCps[0].CalibrationPoint;
        rightPointDistance = rightCps[0].DistanceAlongRoute;
      }
    }

    /// <summary>
    /// Same neighbour search, but the position is the location's distance along the shape with zero
    /// tolerance. Points at exactly that distance count as neither left nor right.
    /// </summary>
    private void GetClosestCalibrationPoints(List<OrderedCalibrationPoint> sortedCalibrationPoints, IPoint calibrationPoint, IPolyline routeShape,
                                                    out CalibrationPoint leftCalibrationPoint, out CalibrationPoint rightCalibrationPoint,
                                                    out double leftPointDistance, out double rightPointDistance)
    {
      leftCalibrationPoint = null;
      rightCalibrationPoint = null;
      leftPointDistance = 0;
      rightPointDistance = 0;
      
      double positionOnRoute = RouteUtils.GetDistanceAlongRoute(calibrationPoint, routeShape, 0, false);

      List<OrderedCalibrationPoint> leftCps = sortedCalibrationPoints.FindAll(cp => cp.DistanceAlongRoute < positionOnRoute);
      if (leftCps.Count > 0)
      {
        leftCps.Sort();
        leftCalibrationPoint = leftCps[leftCps.Count - 1].CalibrationPoint;
        leftPointDistance = leftCps[leftCps.Count - 1].DistanceAlongRoute;
      }

      List<OrderedCalibrationPoint> rightCps = sortedCalibrationPoints.FindAll(cp => cp.DistanceAlongRoute > positionOnRoute);
      if (rightCps.Count > 0)
      {
        rightCps.Sort();
        rightCalibrationPoint = rightCps[0].CalibrationPoint;
        rightPointDistance = rightCps[0].DistanceAlongRoute;
      }
    }

    /// <summary>
    /// Picks the part list whose first-to-last span covers the distance within tolerance. With part
    /// -1 any part may match; otherwise both span ends must be on that part. Left is the last point
    /// below distance minus tolerance and right is the first point above distance plus tolerance.
    /// Example: list distances 0, 50 and 120, distance 50 and tolerance 0.001 give 0 and 120.
    /// Outputs stay NaN when nothing matches.
    /// </summary>
    private void GetClosestCalibrationPoints2(List<List<AffectedPoint>> affectedPoints, int part, double distance, double searchTolerance,
                                              out double leftOldM, out double rightOldM,
                                              out double leftNewM, out double rightNewM)
    {
      leftOldM = rightOldM = leftNewM = rightNewM = double.NaN;

      List<AffectedPoint> affectedPointsForTimeSlice;
      if (part == -1)
      {
        affectedPointsForTimeSlice = affectedPoints.Find(ap => ap != null && ap.Count > 1 && ap[0].DistanceAlongRoute <= distance + searchTolerance && distance - searchTolerance <= ap[ap.Count - 1].DistanceAlongRoute);
      }
      else
      {
        affectedPointsForTimeSlice = affectedPoints.Find(ap => ap != null && ap.Count > 1 && ap[0].DistanceAlongRoute <= distance + searchTolerance && distance - searchTolerance <= ap[ap.Count - 1].DistanceAlongRoute && ap[0].Part == part && ap[ap.Count - 1].Part == part);
      }
      if (affectedPointsForTimeSlice == null)
        return;

      AffectedPoint leftCP = affectedPointsForTimeSlice.FindLast(cp => cp.DistanceAlongRoute < distance - searchTolerance);
      if (leftCP != null)
      {
        leftOldM = leftCP.OldMeasure;
        leftNewM = leftCP.NewMeasure;
      }

      AffectedPoint rightCP = affectedPointsForTimeSlice.Find(cp => cp.DistanceAlongRoute > distance + searchTolerance);
      if (rightCP != null)
      {
        rightOldM = rightCP.OldMeasure;
        rightNewM = rightCP.NewMeasure;
      }
    }

    
    #region "Debug section"
    /// <summary>
    /// For debug only.
    /// </summary>
    private void DumpModifiedCalibrationPoints(List<ChangedCalibrationPoint> changedCalibrationPoints, List<CalibrateRouteInfo> listCRI)
    {
      // Writes both lists at trace level. The LRS name comes from the new point's network and
      // falls back to the old point's network. A network missing from the map is logged as an
      // error.
      if (changedCalibrationPoints == null || listCRI == null)
        return;

      Logger.Trace("changedCalibrationPoints contents; Records count = " + changedCalibrationPoints.Count);
      Logger.Trace("FC   ObjectID   LRS Name   ShapeChanged   MeasureChanged   RouteIDChanged   NetworkIDChanged");
      foreach (ChangedCalibrationPoint cpUpd in changedCalibrationPoints)
      {
        string lrsName = null;
        if (cpUpd.NewCalibrationPoint != null)
        {
          if (cpUpd.NewCalibrationPoint.NetworkId.HasValue)
          {
            if (_lrsPerNetwork.ContainsKey(cpUpd.NewCalibrationPoint.NetworkId.Value))
            {
              if (_lrsPerNetwork[cpUpd.NewCalibrationPoint.NetworkId.Value] is Lrs lrs)
              {
                lrsName = lrs.Name;
              }
            }
            else
            {
              Logger.Error("New CalibrationPoint Network key={0}", cpUpd.NewCalibrationPoint.NetworkId.Value);
            }
          }
        }

        if (lrsName == null && cpUpd.OldCalibrationPoint != null)
        {
          if (cpUpd.OldCalibrationPoint.NetworkId.HasValue)
          {
            if (_lrsPerNetwork.ContainsKey(cpUpd.OldCalibrationPoint.NetworkId.Value))
            {
              if (_lrsPerNetwork[cpUpd.OldCalibrationPoint.NetworkId.Value] is Lrs lrs)
              {
                lrsName = lrs.Name;
              }
            }
            else
            {
              Logger.Error("Old CalibrationPoint Network key={0}", cpUpd.OldCalibrationPoint.NetworkId.Value);
            }
          }
        }

        Logger.Trace("{0}   {1}   {2}   {3}   {4}   {5}   {6}", 
                      cpUpd.FeatureClassName,
                      cpUpd.ObjectId,
                      lrsName,
                      cpUpd.IsShapeChanged(),
                      cpUpd.IsMeasureChanged(),
                      cpUpd.IsRouteIdChanged(),
                      cpUpd.IsNetworkIdChanged());
      }
      
      Logger.Trace("List<CalibrateRouteInfo> contents; Entries count = " + listCRI.Count);
      Logger.Trace("OldFromMeasure   OldToMeasure   NewFromMeasure   NewToMeasure   LrsId   NetworkId   RouteId   NewRouteId   OperationTime");
      foreach (CalibrateRouteInfo cri in listCRI)
      {
        Logger.Trace("{0}   {1}   {2}   {3}   {4}   {5}   {6}   {7}   {8}", 
                      cri.CalibratedPortion.OldFromMeasure,
                      cri.CalibratedPortion.OldToMeasure,
                      cri.CalibratedPortion.NewFromMeasure,
                      cri.CalibratedPortion.NewToMeasure,
                      cri.LrsId,
                      cri.NetworkId,
                      cri.RouteId,
                      cri.NewRouteId,
                      cri.OperationTime);
      }
    }

    private void WriteDebugInfo(IPolyline polyline)
    {
      // Does nothing unless a debugger is attached. Then it walks the segments, summing 2D and 3D
      // lengths.
      if (Debugger.IsAttached == false)
        return;

      var segments = polyline as ISegmentCollection;

      if (segments == null || segments.SegmentCount == 0)
        return;

      double routeLength = 0;
      double routeLength3D = 0 ;

      for (int index = 0; index < segments.SegmentCount; index++)
      {
        ISegment segment = segments.Segment[index];
        
        routeLength += segment.Length;
        
        if (segment is ICurve3D)
        {
          routeLength3D += (segment as ICurve3D).Length3D;
          double len3D = (segment as ICurve3D).Length3D;
          string strLen = len3D.ToString();
          string strLen3D = routeLength3D.ToString();
        }
      }
    }

    #endregion

    private IPolyline GetRouteShape(Lrs lrs, Network network, string routeID, bool loadFromCache, DateTime? tvd)
    {
      // With loadFromCache false, the geometry comes from RouteGeometry.Locate at tvd.
      if (!loadFromCache)
      {
        // locate
        return RouteGeometry.Locate(lrs, network.NetworkId, routeID, tvd, null, false);
      }

      IPolyline polyline = null;
      // Otherwise the network feature class is queried by route id, quoted by Enquote when the
      // field holds strings, with a temporal filter at tvd. The first match's shape copy is
      // returned, or null if none matches. The cursor is released when the using block ends.
      using (ComReleaser comReleaser = new ComReleaser())
      {
        // query
        IFeatureClass routeFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network, null);
        IQueryFilter routeQueryFilter = new QueryFilterClass();
        bool isStringFieldType = routeFC.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
        routeQueryFilter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + " = " + routeID.Enquote(isStringFieldType);

        routeQueryFilter.AppendTemporalFilter(network.FromDateFieldName, network.ToDateFieldName, tvd, routeFC.GetWorkspace(), false);

        IFeatureCursor cursor = routeFC.Search(routeQueryFilter, false);
        comReleaser.ManageLifetime(cursor);
        IFeature feature = cursor.NextFeature();
        comReleaser.ManageLifetime(cursor);
        if (feature != null)
        {
          polyline = feature.ShapeCopy as IPolyline;
        }
      }
      return polyline;
    }

    /// <summary>
    /// Builds one time slice's affected points, sorted per part. First come each part's start and
    /// end. Next come the old calibration points with their measures on the new shape. Last come
    /// new points left unmatched, with the old shape's measure at their position. Returns null when
    /// GetRouteEndCalibrationPoints fails, for example when part counts differ.
    /// </summary>
    private List<List<AffectedPoint>> GetRouteCalibrationPoints(RouteCalibrator routeCalibrator, IPolyline oldShape, IPolyline newShape, List<CalibrationPoint> oldPoints, List<CalibrationPoint> newPoints)
    {
      bool use3D = oldShape.Supports3D();

      // Add route part end points
      double searchTolerance;
      List<List<AffectedPoint>> affectedPoints = GetRouteEndCalibrationPoints(oldShape, newShape, use3D);
      if (affectedPoints.IsEmpty())
        return null;

      List<CalibrationPointLight> lightOldPoints = GetLightCalibrationPoints(oldPoints);
      if (oldShape.IsSelfclosingLoop())
      {
        routeCalibrator.ExcludeDupCalibrationPointsForSelfclosingLoop(lightOldPoints, oldShape.FromPoint);
      }
      // On a self-closing loop, duplicate points at the start node are excluded before sorting. On
      // a lollipop that starts from its loop, distances are adjusted after sorting.
      List<InMemoryCP> sortedCalibrationPoints = routeCalibrator.FilterAndSortCalibrationPointsByDistanceAlongCurve(oldShape, lightOldPoints, use3D, out searchTolerance, true, false);
      FixLollipopDistances(oldShape, sortedCalibrationPoints);

      List<CalibrationPointLight> lightNewPoints = GetLightCalibrationPoints(newPoints);
      if (newShape.IsSelfclosingLoop())
      {
        routeCalibrator.ExcludeDupCalibrationPointsForSelfclosingLoop(lightNewPoints, newShape.FromPoint);
      }
      List<InMemoryCP> newSortedCalibrationPoints = routeCalibrator.FilterAndSortCalibrationPointsByDistanceAlongCurve(newShape, lightNewPoints, use3D, out searchTolerance, true, false);
      FixLollipopDistances(newShape, newSortedCalibrationPoints);

      // Add the old calibration points with their measures on the new shape
      foreach (InMemoryCP oldInMemoryCP in sortedCalibrationPoints)
      {
        // Get new version's measure - find a match and remove from search point collection for linear search efficiency
        int index = newSortedCalibrationPoints.FindIndex(newCP => newCP.Part == oldInMemoryCP.Part && newCP.Distance == oldInMemoryCP.Distance);
        double newMeasure = double.NaN;
        if (index > -1)
        {
          newMeasure = newSortedCalibrationPoints[index].Measure;
          newSortedCalibrationPoints.RemoveAt(index);
        }
        else
        {
          newMeasure = newShape.GetMAtPoint(oldInMemoryCP.Distance);
        }

        var affectedPoint = new AffectedPoint(oldInMemoryCP.Distance, oldInMemoryCP.Part, oldInMemoryCP.Measure, newMeasure);
        AddAffectedPoint(affectedPoints, affectedPoint);
      }

      // Add remaining new calibration points
      foreach (InMemoryCP newInMemoryCP in newSortedCalibrationPoints)
      {
        double newDistance = newInMemoryCP.Distance;
        // Distances on a 3D shape run along 3D length, so they are converted to 2D before the old
        // measure is read.
        if (use3D)
          newDistance = LollipopUtils.Get2dDistance(newShape, newInMemoryCP.Distance);
        double oldMeasure = oldShape.GetMAtPoint(newDistance);
        var affectedPoint = new AffectedPoint(newInMemoryCP.Distance, newInMemoryCP.Part, oldMeasure, newInMemoryCP.Measure);
        AddAffectedPoint(affectedPoints, affectedPoint);
      }

      return affectedPoints;
    }
    
    /// <summary>
    /// On a single-part lollipop that starts from its loop, a point at the loop's end node gets the
    /// route's full length (3D when supported) as its distance, so it sorts last. The list is then
    /// re-sorted by distance, with ties broken by measure.
    /// </summary>
    private void FixLollipopDistances(IPolyline routePolyline, List<InMemoryCP> sortedCalibrationPoints)
    {
      IPolyline stem;
      IPolyline loop;
      bool startsFromLoop;
      if (routePolyline.IsSinglePartLollipop(out stem, out loop, out startsFromLoop) && startsFromLoop)
      {
        foreach (InMemoryCP cp in sortedCalibrationPoints)
        {
          IPoint calibrationPoint = new PointClass {X = cp.X, Y = cp.Y};
          ((IMAware) calibrationPoint).MAware = true;
          calibrationPoint.M = cp.Measure;
          ((IZAware)calibrationPoint).ZAware = true;
          calibrationPoint.Z = cp.Z;
          calibrationPoint.SpatialReference = routePolyline.SpatialReference;
          var op = loop.ToPoint as IRelationalOperator;
          if (op != null && op.Equals(calibrationPoint) == true)
          {
            var curve = routePolyline as ICurve3D;
            cp.Distance = routePolyline.Supports3D() && curve != null ? curve.Length3D : routePolyline.Length;
          }
        }
        sortedCalibrationPoints.Sort((firstPair, nextPair) => 
        {
                int cpCmp = firstPair.Distance.CompareTo(nextPair.Distance);
                if (cpCmp == 0)
                  return firstPair.Measure.CompareTo(nextPair.Measure);
                return cpCmp;
        });
      }
    }

    /// <summary>
    /// On a self-closing loop, start and end share one location, so a distance of 0 is ambiguous.
    /// When the measure is nearer the end measure than the start measure, the distance becomes the
    /// full length. Example: a loop from M 0 to M 10 with a point measure of 9.8 at distance 0 gets
    /// the loop's length.
    /// </summary>
    private void FixSelfClosingLoopDistance(IPolyline routePolyline, double mValue, bool use3D, ref double distance)
    {
      if (routePolyline.IsSelfclosingLoop() == false)
        return;
      
      if (distance == 0 && Math.Abs(mValue - routePolyline.ToPoint.M) < Math.Abs(mValue - routePolyline.FromPoint.M))
      {
        distance = use3D ? ((ICurve3D)routePolyline).Length3D : routePolyline.Length;  
      }
    }

    /// <summary>
    /// Reduces points to X, Y, measure and Z, skipping null entries, entries without a measure and
    /// entries whose shape is not a point.
    /// </summary>
    private List<CalibrationPointLight> GetLightCalibrationPoints(List<CalibrationPoint> calibrationPoints)
    {
      var lightCalibrationPoints = new List<CalibrationPointLight>();
      foreach (CalibrationPoint cp in calibrationPoints)
      {
        if (cp == null)
          continue;

        if (cp.LRMMeasure != null == false)
          continue;

        if (cp.Shape!= null == false)
          continue;

        var p = cp.Shape as IPoint;
        if (p == null)
          continue;

        lightCalibrationPoints.Add(new CalibrationPointLight { X = p.X, Y = p.Y, M = cp.LRMMeasure.Value, Z = p.Z });
      }
      return lightCalibrationPoints;
    }

    /// <summary>
    /// Builds one two-point list per part: the part's start and end distances along the old shape,
    /// each with the old and new shape's end measure. Distances accumulate across parts; example:
    /// parts of length 100 and 50 give 0 to 100 and 100 to 150. Returns null when a shape is not a
    /// geometry collection, part counts differ, or a part is not a curve or lacks an end point.
    /// Parts with fewer than two points are skipped.
    /// </summary>
    private List<List<AffectedPoint>> GetRouteEndCalibrationPoints(IPolyline oldShape, IPolyline newShape, bool use3D)
    {
      var oldRouteParts = oldShape as IGeometryCollection;
      if (oldRouteParts == null)
        return null;

      var newRouteParts = newShape as IGeometryCollection;
      if (newRouteParts == null)
        return null;
      
      if (oldRouteParts.GeometryCount != newRouteParts.GeometryCount)
        return null;

      int geometryCount = oldRouteParts.GeometryCount;

      double startDistance = 0;
      var affectedPoints = new List<List<AffectedPoint>>();
      for (int i = 0; i < geometryCount; i++)
      {
        var oldRoutePart = oldRouteParts.Geometry[i] as IPointCollection;
        var newRoutePart = newRouteParts.Geometry[i] as IPointCollection;
        if (oldRoutePart == null || oldRoutePart.PointCount < 2 || newRoutePart == null || newRoutePart.PointCount < 2)
          continue;
        
        var oldPart = oldRoutePart as ICurve;
        var newPart = newRoutePart as ICurve;
        if (oldPart == null || newPart == null)
          return null;

        IPoint oldStartPoint = oldRoutePart.Point[0];
        IPoint oldEndPoint =   oldRoutePart.Point[oldRoutePart.PointCount - 1];
         
        IPoint newStartPoint = newRoutePart.Point[0];
        IPoint newEndPoint = newRoutePart.Point[newRoutePart.PointCount - 1];
        if (oldStartPoint == null || oldEndPoint == null || newStartPoint == null || newEndPoint == null)
          return null;

        // Add route part start and end points
        var timeSliceMeasureDifferences = new List<AffectedPoint>();
        timeSliceMeasureDifferences.Add(new AffectedPoint(startDistance, i, oldStartPoint.M, newStartPoint.M));

        var curve3D = oldPart as ICurve3D;
        if (!use3D || curve3D == null)
          startDistance += oldPart.Length;
        else
          startDistance += curve3D.Length3D;

        timeSliceMeasureDifferences.Add(new AffectedPoint(startDistance, i, oldEndPoint.M, newEndPoint.M));

        affectedPoints.Add(timeSliceMeasureDifferences);
      }

      return affectedPoints;
    }

    /// <summary>
    /// Inserts the point into the list of its part, ignoring parts out of range and exact
    /// duplicates of distance, old and new measure. The list is then re-sorted by distance, then
    /// old measure, then new measure, which the neighbour search relies on.
    /// </summary>
    private static void AddAffectedPoint(List<List<AffectedPoint>> affectedPointsForTimeSlice, AffectedPoint affectedPoint)
    {
      if (affectedPoint.Part < 0 || affectedPoint.Part >= affectedPointsForTimeSlice.Count)
        return;

      List<AffectedPoint> affectedPointsForRouteParts = affectedPointsForTimeSlice[affectedPoint.Part];
      if (!affectedPointsForRouteParts.Exists(ap => ap.DistanceAlongRoute == affectedPoint.DistanceAlongRoute &&
                                                    ap.OldMeasure == affectedPoint.OldMeasure &&
                                                    ap.NewMeasure == affectedPoint.NewMeasure))
      {
        affectedPointsForRouteParts.Add(affectedPoint);
        affectedPointsForRouteParts.Sort(
          (firstPoint, secodnPoint) =>
          {
            int diff = firstPoint.DistanceAlongRoute.CompareTo(secodnPoint.DistanceAlongRoute);
            if (diff != 0)
              return diff;

            diff = firstPoint.OldMeasure.CompareTo(secodnPoint.OldMeasure);
            if (diff != 0)
              return diff;

            return firstPoint.NewMeasure.CompareTo(secodnPoint.NewMeasure);
          });
      }
    }
  }
}
