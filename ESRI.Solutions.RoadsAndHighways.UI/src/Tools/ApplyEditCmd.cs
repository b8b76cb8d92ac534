/*
 * Runs the Apply command for an LRS editing activity in ArcMap. Apply checks the edit session, the
 * workspace and the selected activity, refreshes the network settings, and opens a non-modal input
 * form for the activity type. When that form closes with OK, AfterDialogShow runs the activity
 * inside one editor operation: it stops the operation on success and aborts it on failure or
 * exception. Apply sets _ext and _editor2, and the close handler later reads them, so Apply must
 * run first. The two listener pause flags are set for the whole operation and cleared in the
 * finally block.
 */
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using NLog;
using Exception = System.Exception;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    using System;
    using Core;
    using AdvancedLRS.Core.ExtensionMethods;
    using Extension;
    using Listeners;
    using UI;
    using UI.Utils;

    /// <summary>
    /// Holds the application and, from the first Apply call onward, the extension and editor that
    /// the form-closed path reuses after the form is dismissed.
    /// </summary>
    public sealed class ApplyEditCmd
    {
        #region Private Members

        /// <summary>
        /// One logger shared by all instances; every catch block in AfterDialogShow writes the
        /// exception here before showing its dialog.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IApplication _application;
        /// <summary>
        /// Set in Apply only after validation passes; AfterDialogShow starts, stops and aborts
        /// operations on this editor.
        /// </summary>
        private IEditor2 _editor2;
        /// <summary>
        /// Assigned at the start of Apply, before validation, and read by the cleanup, refresh and
        /// apply steps that follow.
        /// </summary>
        private IHighwaysToolsShared _ext;

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the application; the extension and editor are looked up on each Apply call,
        /// not here.
        /// </summary>
        public ApplyEditCmd(IApplication application)
        {
            _application = application;
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Runs its checks in order and returns false at the first one that fails. A missing
        /// document, active view or editor fails with no message; the remaining checks show a
        /// message before failing, except the workspace check when no LRS is loaded. Returns true
        /// only when every check passes.
        /// </summary>
        private static bool AppLevelValidation(IApplication application)
        {
            var mxDoc = application.Document as IMxDocument;
            #region userinputs

            if (mxDoc == null)
                return false;
            if (mxDoc.FocusMap as IActiveView == null)
                return false;
            var editor2 = application.GetEditor();
            if (editor2 == null)
                return false;
            // Anything other than an active edit session is rejected, because the apply needs an
            // editor operation to run in.
            if (editor2.EditState != esriEditState.esriStateEditing)
            {
                MsgHelper.ShowProblemMesssage(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.NotEditing, ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply, String.Empty);
                return false;
            }

            var ext = application.GetHighwaysToolsSharedExt();

            // The helper shows its own message when the workspaces differ, so nothing is shown
            // here.
            if (AreEditWorkspaceAndLrsWorkspaceSame(ext, editor2).Equals(false))
                return false;

            // A key below 1, for example 0, is treated as no activity selected.
            if (ext.ActivityKey < 1)
            {
                MsgHelper.ShowInfoMesssage(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.NoActivitySelected, ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply);
                return false;
            }

            // Both sides are upper-cased, so "unk", "Unk" and "UNK" all match and are rejected.
            if (ext.ActivityValue.ToUpper() == "Unk".ToUpper())
            {
                MsgHelper.ShowInfoMesssage(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.UnkActivitySelected, ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply);
                return false;
            }

            if (ext.Network == null)
            {
                MsgHelper.ShowInfoMesssage(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.NoNetworkSelectedNetworkNotRecalibrated, ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply);
                return false;
            }
            // The versioning check is skipped when no LRS is loaded. The workspace check above
            // already fails when no LRS is loaded, however.
            if (ext.Lrs != null)
            {
                // The centerline sequence table must be versioned before the apply can run.
                if (ext.Lrs.CenterlineSequenceTable.IsUnversioned())
                {
                    MsgHelper.ShowInfoMesssage(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.CenterlineSequenceTableUnversioned, ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply);
                    return false;
                }
            }
            #endregion userinputs
            return true;
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Does nothing if the shared extension is not a HighwayDataManagementExtension, or if its
        /// activity form is already visible. This stops a second Apply from opening another form.
        /// </summary>
        public void Apply()
        {
            _ext = _application.GetHighwaysToolsSharedExt();
            var highwayDataManagementExt = _ext as HighwayDataManagementExtension;
            if (highwayDataManagementExt == null || highwayDataManagementExt.ActivityFormIsVisible)
                return;

            if (AppLevelValidation(_application))
            {
                // Runs after validation, so _ext.Lrs and _ext.Network are known to be set, and
                // before the form opens, so the form sees the current precision and gap
                // calibration.
                RefreshNetworkProperties();
                _editor2 = _application.GetEditor();
                Form activityInputForm = null;
                // Only the six listed activity types get a form. Any other type leaves
                // activityInputForm null, and nothing else happens.
                switch (_application.GetHighwaysToolsSharedExt().ActivityType)
                {
                    case AdvancedLRS.Core.ActivityTypes.CreateRoute:
                        activityInputForm = new CreateRouteForm(_application);
                        break;
                    case AdvancedLRS.Core.ActivityTypes.ExtendRoute:
                        activityInputForm = new ExtendRouteForm(_application);
                        break;
                    case AdvancedLRS.Core.ActivityTypes.RetireRoute:
                        activityInputForm = new RetireRouteForm(_application);
                        break;
                    case AdvancedLRS.Core.ActivityTypes.RealignRoute:
                        activityInputForm = new RealignRouteForm(_application);
                        break;
                    case AdvancedLRS.Core.ActivityTypes.ReassignRoute:
                        activityInputForm = new ReassignRouteForm(_application);
                        break;
                    case AdvancedLRS.Core.ActivityTypes.ReverseRoute:
                        activityInputForm = new ReverseRouteForm(_application);
                        break;
                }
                if (activityInputForm != null)
                {
                    // The handler is the only route to AfterDialogShow, because Show returns
                    // straight away. The handler also removes itself, so each form fires it once.
                    activityInputForm.FormClosed += activityInputForm_FormClosed;
                    // The window wrapper built from the ArcMap window handle makes ArcMap the
                    // owner of the form.
                    activityInputForm.Show(new AdvancedLRS.UI.Win32WindowWrapper(new IntPtr(_application.hWnd)));
                    // Not good just using showDialog. If we use application.ShowDialog we will be competing with the 
                    // Windows explorer for modal windows.
                }
                    
            }

        }
         /// <summary>
         /// Detaches itself, hides the form and lets pending messages run. It then reads the
         /// activity data and the DialogResult from the form and passes both to AfterDialogShow.
         /// </summary>
         private void activityInputForm_FormClosed(object sender, FormClosedEventArgs e)
         {
             var activityInputForm = sender as Form;
             if (activityInputForm == null)
             {
                 return;
             }
             activityInputForm.FormClosed -= activityInputForm_FormClosed;
             activityInputForm.Hide();  // Make sure the form has a chance to clean up.
             // Processes queued window messages so the hide and any cleanup it triggers finish
             // before the edit begins.
             Application.DoEvents();
             ActivityDataObject dataObject = null;
             // Only forms that implement IRouteEditForm supply activity data; for any other form,
             // null is passed on.
             var routeEditForm = activityInputForm as IRouteEditForm;
             if (routeEditForm != null)
             {
                 dataObject = routeEditForm.EditActivityData;
             }
             // Read after the form has closed. A form closed without setting a result shows up
             // here as something other than OK.
             var dialogResult = activityInputForm.DialogResult;
             AfterDialogShow(dataObject, dialogResult);
         }
       /// <summary>
       /// Any result other than OK is treated as a cancel: temporary graphics and extension objects
       /// are cleaned up and no edit operation is started. With OK, the activity is applied inside
       /// one operation, and every path out of the try block runs the finally cleanup.
       /// </summary>
       private void AfterDialogShow(ActivityDataObject dataObject, DialogResult dialogResult)
        {
            if (dialogResult != DialogResult.OK)
            {
                UtilsCleanup.CleanUp(_application, removeGraphics: true, userExtObjectsCleanup: true, lrsExtObjectsCleanup: false, keepCenterlinesSelected: _ext.KeepCenterlinesSelected);    // Cancel
                return;
            }

            #region editsession

            // Static flags that other code reads. They are set before the operation starts so they
            // stay set while the apply edits data, and the finally block always clears them.
            CenterlineEditListener.PauseListening = true;
            AdvancedLRS.UI.Extension.MxEditorEventsHandler.PauseListening = true;
            // True only while an operation is open. It is cleared after StopOperation or
            // AbortOperation, so the finally block aborts only when an exception escaped in
            // between.
            var editOperationHasBeenStarted = false;
            AdvancedLRS.UI.Utils.ProgressDialogObjects progressDialogObjects = null;
            try
            {
                // The progress dialog is created before the operation starts and is hidden in the
                // finally block on every path.
                progressDialogObjects = new AdvancedLRS.UI.Utils.ProgressDialogObjects(AdvancedLRS.UI
                        .Properties.Resources.ApplyingEdits, "", -1, false,
                    AdvancedLRS.UI.Utils.HelperMethods.GetOwnerWindowHandle(_application),
                    esriProgressAnimationTypes.esriProgressGlobe);
                // The flag is set right after StartOperation, so an exception from RefreshLrs or
                // the apply itself leads to an abort in the finally block.
                _editor2.StartOperation();
                editOperationHasBeenStarted = true;
                // Reloads the LRS inside the open operation, just before the apply reads it.
                _ext.RefreshLrs();
                var result = new TransCoreApply().Apply(_ext, dataObject);
                // Shows the translated result on status bar panel 0, whatever the outcome.
                _application.StatusBar.set_Message(0, ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ApplyResult + CorePublicConsts.TranslateEnumTransCoreApplyReturnValues(result));
                if (result == EnumTransCoreApplyReturnValues.Success)
                {
                    // Add the calibration point changes to the ignore changes list.
                    // This prevents them from being updated on save edits
                    var calibrationPointsListener = (_ext as HighwayDataManagementExtension).IfNotNull(hdme => hdme.CalibrationPointEditListener);
                    // Takes the calibration point class name from its dataset browse name and
                    // falls back to the configured name when that gives null or an empty string.
                    string cpFCName = (_ext.Lrs.CalibrationPointFeatureClass as IDataset).IfNotNull(d => d.BrowseName);
                    if (string.IsNullOrEmpty(cpFCName))
                    {
                        cpFCName = _ext.Lrs.CalibrationPointFCName;
                    }
                    // Registers the calibration points this activity changed, keyed by class name
                    // and activity value, so the listener passes over them later.
                    calibrationPointsListener.AddCalibrationPointToIgnoreList(
                        cpFCName,
                        _ext.RedlineSelected.GetModifiedCalibrationPoints(),
                        _ext.ActivityValue);

                    // Redraws the map geography first, then stops the operation with the activity
                    // value as its name.
                    Redraw();
                    _editor2.StopOperation(_ext.ActivityValue);
                    editOperationHasBeenStarted = false;
                }
                else
                {
                    // Cancelled gets its own text; any other result that is not Success is
                    // reported as Failed. The operation is aborted in both cases.
                    var reason = ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Failed;
                    if (result == EnumTransCoreApplyReturnValues.Cancelled)
                    {
                        reason = ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Cancelled;
                    }
                    MsgHelper.ShowErrorMesssage(string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ApplyReason, reason), ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ErrorTitle);
                    _editor2.AbortOperation();
                    editOperationHasBeenStarted = false;
                }
            }
            catch (ESRI.Solutions.AdvancedLRS.Core.Exceptions.TableOpenException toe)
            {
                // The specific catches come before the general Exception catch so each gets its
                // own dialog. None of them rethrows, so control goes on to the finally block,
                // which aborts the open operation. This dialog names the table and its workspace
                // path.
                Logger.ErrorException("TableOpenException on Apply", toe);
                AdvancedLRS.UI.Forms.TaskDialog.MessageBox(
                    new AdvancedLRS.UI.Win32WindowWrapper(new IntPtr(_application.hWnd)),
                    string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ErrorTitle, "Roads and Highways"),
                    ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.EditOperationError,
                    string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.TableError, toe.TableName,
                        toe.WorkspacePath),
                    string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ExceptionAndStackMessage, toe.Message,
                        Environment.NewLine,
                        toe.StackTrace),
                    null,
                    null,
                    AdvancedLRS.UI.Forms.TaskDialogButtons.OK,
                    AdvancedLRS.UI.Forms.SysIcons.Error,
                    AdvancedLRS.UI.Forms.SysIcons.Error);
            }
            catch (ESRI.Solutions.AdvancedLRS.Core.Exceptions.InsufficientPermissionsCreateTableException ipctEx)
            {
                // Logs the create-table permission failure and shows the edit-log error text.
                Logger.ErrorException("InsufficientPermissionsCreateTableException on Apply", ipctEx);
                AdvancedLRS.UI.Forms.TaskDialog.MessageBox(
                    new AdvancedLRS.UI.Win32WindowWrapper(new IntPtr(_application.hWnd)),
                    string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ErrorTitle, "Roads and Highways"),
                    ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.EditOperationError,
                    string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.EditLogError, "Roads and Highways"),
                    string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ExceptionAndStackMessage, ipctEx.Message,
                        Environment.NewLine,
                        ipctEx.StackTrace),
                    null,
                    null,
                    AdvancedLRS.UI.Forms.TaskDialogButtons.OK,
                    AdvancedLRS.UI.Forms.SysIcons.Error,
                    AdvancedLRS.UI.Forms.SysIcons.Error);
            }
            catch (UnauthorizedAccessException uaEx)
            {
                // Shows the access error text along with the exception message and stack trace.
                Logger.ErrorException("UnauthorizedAccessException on Apply", uaEx);
                AdvancedLRS.UI.Forms.TaskDialog.MessageBox(
                    new AdvancedLRS.UI.Win32WindowWrapper(new IntPtr(_application.hWnd)),
                    string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ErrorTitle, "Roads and Highways"),
                    ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.AccessError,
                    ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.AccessErrorContent,
                    string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ExceptionAndStackMessage, uaEx.Message,
                        Environment.NewLine,
                        uaEx.StackTrace),
                    null,
                    null,
                    AdvancedLRS.UI.Forms.TaskDialogButtons.OK,
                    AdvancedLRS.UI.Forms.SysIcons.Error,
                    AdvancedLRS.UI.Forms.SysIcons.Error);
            }
            catch (ESRI.Solutions.AdvancedLRS.Core.Exceptions.MissingEventFieldException meEx)
            {
                // Lists the missing field with the LRS, network and event names taken from the
                // exception.
                Logger.ErrorException("MissingEventFieldException on Apply", meEx);
                AdvancedLRS.UI.Forms.TaskDialog.MessageBox(
                        new AdvancedLRS.UI.Win32WindowWrapper(new IntPtr(_application.hWnd)),
                        string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ErrorTitle, "Roads and Highways"),
                        ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.MisconfiguredEvent,
                        string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.MisconfiguredEventContent, meEx.MissingFieldName,
                            meEx.ALRSName,
                            meEx.NetworkName,
                            meEx.EventName),
                        string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.StackMessage, meEx.StackTrace),
                        null,
                        null,
                        AdvancedLRS.UI.Forms.TaskDialogButtons.OK,
                        AdvancedLRS.UI.Forms.SysIcons.Error,
                        AdvancedLRS.UI.Forms.SysIcons.Error);
            }
            catch (Exception ex)
            {
                // Catches everything else and shows the raw exception message and stack trace.
                Logger.ErrorException("Exception on Apply", ex);
                AdvancedLRS.UI.Forms.TaskDialog.MessageBox(
                        new AdvancedLRS.UI.Win32WindowWrapper(new IntPtr(_application.hWnd)),
                        string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ErrorTitle, "Roads and Highways"),
                        ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.EditOperationError,
                        ex.Message,
                        string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.StackMessage, ex.StackTrace),
                        null,
                        null,
                        AdvancedLRS.UI.Forms.TaskDialogButtons.OK,
                        AdvancedLRS.UI.Forms.SysIcons.Error,
                        AdvancedLRS.UI.Forms.SysIcons.Error);
            }
            finally
            {
                if ((progressDialogObjects != null) && (progressDialogObjects.ProgressDialog != null))
                    progressDialogObjects.ProgressDialog.HideDialog();
                // Aborts only an operation left open by an exception; the success and failure
                // paths have already cleared the flag.
                if (editOperationHasBeenStarted)
                    _editor2.AbortOperation();
                // Uses the same cleanup as the cancel path, so graphics and extension objects are
                // cleared whatever the outcome.
                UtilsCleanup.CleanUp(_application, removeGraphics: true, userExtObjectsCleanup: true, lrsExtObjectsCleanup: false, keepCenterlinesSelected: _ext.KeepCenterlinesSelected);

                // Clears the pause flags last, after the abort and cleanup, so those steps also
                // run with the listeners paused.
                CenterlineEditListener.PauseListening = false;
                AdvancedLRS.UI.Extension.MxEditorEventsHandler.PauseListening = false;
            }

            #endregion //editsession

        }
        /// <summary>
        /// Passing null for the data and the envelope refreshes the geography phase of the whole
        /// view. Nothing happens if there is no active view.
        /// </summary>
        private void Redraw()
        {
            var activeView = _application.GetActiveView();
            if (activeView != null) activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
        }
        /// <summary>
        /// Reloads the LRS by its id from the repository and finds the network whose id matches the
        /// selected network. Gap calibration and its offset are copied from the stored network
        /// record. Display precision is read from the persisted network feature class instead. Any
        /// exception is ignored, so the values already on _ext.Network stay in place.
        /// </summary>
        private void RefreshNetworkProperties()
        {
            //refresh network Properties 
            //TO support  MeasuresDisplayPrecision and 
            //gapCalibration GapCalibrationOffset properties 
            //which can be updated by BCM user (BCM change does not trigger OBJECTID change in the network table row)
            try
            {
                var network = new LrsRepository(_ext.Lrs.FeatureWorkspace, _ext.Lrs.UserSchemaPrefix).GetSingleByObjectId(_ext.Lrs.LrsId).Networks.Find(n => n.NetworkId == _ext.Network.NetworkId);
                if (network != null && _ext.Network != null)
                {
                    _ext.Network.MeasuresDisplayPrecision = _ext.PersistedNetworkFeatureClass.GetMeasuresDisplayPrecision();
                    _ext.Network.GapCalibration = network.GapCalibration;
                    _ext.Network.GapCalibrationOffset = network.GapCalibrationOffset;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Determine if the edit workspace and the CS and LineEvent workspace are the same workspace.
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="editor2"></param>
        /// <returns></returns>
        private static bool AreEditWorkspaceAndLrsWorkspaceSame(IHighwaysToolsShared ext, IEditor2 editor2)
        {
            // Returns false with no message when no LRS is loaded, or when its feature workspace
            // is not an IWorkspace.
            var featureWorkspace = ext.Lrs == null ? null : ext.Lrs.FeatureWorkspace as IWorkspace;
            var editWorkspace = editor2.EditWorkspace;
            var editorWorkspaceIsValid = false;
            if (featureWorkspace != null)
            {
                // Compares the two workspace references directly: true only when the editor is
                // editing the same workspace object that the LRS uses.
                if (featureWorkspace != editWorkspace)
                {
                    MsgHelper.ShowProblemMesssage(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.DifferentWorkspace, ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply, String.Empty);
                }
                else
                {
                    editorWorkspaceIsValid = true;
                }
            }

            return editorWorkspaceIsValid;
        }
        #endregion //private functions
    }
}
