/*
 * Wraps an IWorkspaceEdit2 so that nested code can start and stop edit sessions and edit
 * operations without closing ones it did not open. Two flags record whether this instance started
 * the current session and the current operation. The stop and abort methods act only when the
 * matching flag is set and the workspace is still in that state. The expected order is
 * StartEditing, then StartEditOperation, then StopEditOperation or AbortEditOperation, then
 * StopEditing. Each method returns false only for a null workspace or a thrown exception, which is
 * logged; a call that does nothing because of the current state still returns true.
 */
using System;
using System.Runtime.InteropServices;
using Geodatabase = ESRI.ArcGIS.Geodatabase;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// Manages Edit session and/or edit operation
    /// </summary>
    [ComVisible(false)]
    public class WorkspaceEditing
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// May be null; every method then returns false without acting.
        /// </summary>
        private readonly Geodatabase.IWorkspaceEdit2 _workspaceEdit;
        /// <summary>
        /// Ownership flags, true only from a successful start by this instance until this instance
        /// stops it.
        /// </summary>
        private bool _isEditSessionStartedByUs;
        private bool _isEditOperationStartedByUs;

        private WorkspaceEditing()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workspaceEdit">Workspace that will be of use by this class</param>
        public WorkspaceEditing(Geodatabase.IWorkspaceEdit2 workspaceEdit)
        {

            _workspaceEdit = workspaceEdit;
        }

        /// <summary>
        /// Sterts editing session
        /// </summary>
        /// <param name="withUndoRedo">accepts or disables undo redo functionality</param>
        /// <returns>Success of editing session</returns>
        public bool StartEditing(bool withUndoRedo = false)
        {
            if (_workspaceEdit == null)
            {
                return false;
            }

            // A session this instance already started stays owned. Otherwise the ownership flags
            // are reset; if the workspace is already being edited, this instance owns nothing.
            if (_isEditSessionStartedByUs && _workspaceEdit.IsBeingEdited())
            {
                return true;
            }
            _isEditSessionStartedByUs = false;
            _isEditOperationStartedByUs = false;
            if (!_workspaceEdit.IsBeingEdited())
            {
                try
                {

                    Logger.Info("Starting the edit session...");
                    Logger.Trace(Environment.StackTrace);
                    // withUndoRedo is passed straight to the workspace. The ownership flag is set
                    // only after StartEditing succeeds, so a throw leaves this instance owning
                    // nothing.
                    _workspaceEdit.StartEditing(withUndoRedo);
                    _isEditSessionStartedByUs = true;
                }
                catch (Exception exc)
                {
                    Logger.ErrorException(exc.Message, exc);
                    return false;
                }
            }
            else
            {
                Logger.Info("Cannot start the edit session because the workspace is already beeing edited");
                Logger.Trace(Environment.StackTrace);
            }

            return true;
        }

        /// <summary>
        /// Starts an editing operation
        /// </summary>
        /// <returns>Success of editing operation</returns>
        public bool StartEditOperation()
        {
            if (_workspaceEdit == null)
            {
                return false;
            }
            // This flag is cleared on every call. Calling this again while an operation started
            // here is still open makes the instance lose ownership, and StopEditOperation then
            // leaves that operation open.
            _isEditOperationStartedByUs = false;
            // An operation starts only inside an edit session and when no operation is open;
            // otherwise nothing starts and true is still returned.
            if (_workspaceEdit.IsBeingEdited() && !_workspaceEdit.IsInEditOperation)
            {
                try
                {
                    Logger.Info("Starting the edit operation...");
                    Logger.Trace(Environment.StackTrace);
                    _workspaceEdit.StartEditOperation();
                    _isEditOperationStartedByUs = true;
                }
                catch (Exception exc)
                {
                    Logger.ErrorException(exc.Message, exc);
                    return false;
                }
            }
            else
            {
                Logger.Info("Cannot start the edit operation because the workspace is not beeing edited or the workspace already has started an edit operation");
                Logger.Trace(Environment.StackTrace);
            }

            return true;
        }

        /// <summary>
        /// Stops editing operation
        /// </summary>
        /// <returns>Success of editing operation</returns>
        public bool StopEditOperation()
        {
            if (_workspaceEdit == null)
            {
                return false;
            }

            // All three conditions must hold, so an operation opened by other code is never
            // stopped here.
            if (_isEditOperationStartedByUs && _workspaceEdit.IsBeingEdited() && _workspaceEdit.IsInEditOperation)
            {
                try
                {
                    Logger.Info("Stopping the edit operation...");
                    Logger.Trace(Environment.StackTrace);
                    _workspaceEdit.StopEditOperation();
                    _isEditOperationStartedByUs = false;
                }
                catch (Exception exc)
                {
                    Logger.ErrorException(exc.Message, exc);
                    return false;
                }
            }
            else
            {
                Logger.Info("Cannot stop the edit operation because it is not started by us, or workspace is not beeing edited, or workspace is not in the edit operation");
                Logger.Trace(Environment.StackTrace);
            }
            return true;
        }

        /// <summary>
        /// Aborts an editing operation
        /// </summary>
        /// <returns>Success of editing operation</returns>
        public bool AbortEditOperation()
        {
            if (_workspaceEdit == null)
            {
                return false;
            }

            // Aborting drops the operation's edits instead of keeping them; the same ownership
            // rule as StopEditOperation applies.
            if (_isEditOperationStartedByUs && _workspaceEdit.IsBeingEdited() && _workspaceEdit.IsInEditOperation)
            {
                try
                {
                    Logger.Info("Aborting the edit operation...");
                    Logger.Trace(Environment.StackTrace);
                    _workspaceEdit.AbortEditOperation();
                    _isEditOperationStartedByUs = false;
                }
                catch (Exception exc)
                {
                    Logger.ErrorException(exc.Message, exc);
                    return false;
                }
            }
            else
            {
                Logger.Info("Cannot abort the edit operation because it is not started by us, or workspace is not beeing edited, or workspace is not in the edit operation");
                Logger.Trace(Environment.StackTrace);
            }
            return true;
        }

        /// <summary>
        /// Stops an editing session
        /// </summary>
        /// <param name="saveEdits">Save or discard uncommited edits</param>
        /// <returns>Success of editing session</returns>
        public bool StopEditing(bool saveEdits = true)
        {
            if (_workspaceEdit == null)
            {
                return false;
            }

            // A session that another caller started is left running, and the call still returns
            // true.
            if (_isEditSessionStartedByUs && _workspaceEdit.IsBeingEdited())
            {
                try
                {
                    // Any open edit operation is stopped before the session ends, even one this
                    // instance did not start; whether its edits persist is then decided by
                    // saveEdits.
                    if (_workspaceEdit.IsInEditOperation)
                    {
                        Logger.Info("Stopping the edit operation...");
                        Logger.Trace(Environment.StackTrace);
                        _workspaceEdit.StopEditOperation();
                        _isEditOperationStartedByUs = false;
                    }

                    Logger.Info("Stopping the edit session...");
                    Logger.Trace(Environment.StackTrace);
                    _workspaceEdit.StopEditing(saveEdits);
                    _isEditSessionStartedByUs = false;
                }
                catch (Exception exc)
                {
                    Logger.ErrorException(exc.Message, exc);
                    return false;
                }
            }
            else
            {
                Logger.Info("Cannot stop the edit session because it is not started by us or the workspace is not in the edit session");
                Logger.Trace(Environment.StackTrace);
            }

            return true;
        }
    }
}
