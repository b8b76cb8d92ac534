/*
 * A wizard that creates or edits an intersection class for an LRS network, with an
 * IntersectionClassSetupController supplying the data and doing the geodatabase work. The
 * constructor hands the controller's LRS, network and intersection class to two property pages.
 * Next on the general page validates it and passes the featurized and regenerate flags on to the
 * intersection page. Next on the intersection page validates it and then saves: route locks may be
 * taken, the class is put into the network, feature class and domain work is done, the LRS is
 * written inside an edit session, indexes are built and locks are released. The shared flag
 * _isValidated carries each page's outcome to the Finish handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Controls;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Wizard;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    public partial class IntersectionClassSetupForm : Form
    {
        /// <summary>
        /// May be null, in which case the constructor stops after setting the page texts and the
        /// pages get no LRS or network data.
        /// </summary>
        private readonly IntersectionClassSetupController _intersectionClassSetupController;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Assigned the controller's IntersectionClass reference and handed to both property pages;
        /// SaveLRS puts this same object into the parent network's list.
        /// </summary>
        public IntersectionClass ResultedIntersectionClass { get; private set; }
        /// <summary>
        /// Starts true; each page's CloseFromNext handler overwrites it, and
        /// wizard1_CloseFromFinish cancels the finish while it is false.
        /// </summary>
        private bool _isValidated = true;

        public IntersectionClassSetupForm(IntersectionClassSetupController intersectionClassSetupController)
        {
            InitializeComponent();
            //GlobalizationHelper class handles the window right to left property setting for certain locales
            GlobalizationHelper.SetRightToLeft(this);

            infoPage1.PageText = Resources.WizardCreateALRSIntersectionClass;
            infoPage1.PageTitle = Resources.WelcomeToALRSIntersectionClassSetup;

            header2.Title = Resources.IntersectionInputs;
            header2.Description = Resources.SelectFeatureClassesToIntersect;

            header1.Title = Resources.GeneralProperties;
            header1.Description = Resources.SelectIntersectionClassProperties;

            _intersectionClassSetupController = intersectionClassSetupController;

            if (_intersectionClassSetupController == null)
                return;

            // An empty or null title leaves the caption that came from the form's resources.
            if (!string.IsNullOrEmpty(intersectionClassSetupController.IntersectionClassSetupDialogTitle))
                Text = intersectionClassSetupController.IntersectionClassSetupDialogTitle;

            ResultedIntersectionClass = _intersectionClassSetupController.IntersectionClass;

            intersectionClassGeneralPropertyPage1.LRS = _intersectionClassSetupController.ParentLrs;
            // The general page gets every network of the parent LRS; a change of selection there
            // comes back through intersectionClassGeneralPropertyPage1_NetworkChanged.
            intersectionClassGeneralPropertyPage1.Networks = _intersectionClassSetupController.ParentLrs.Networks;
            intersectionClassGeneralPropertyPage1.ParentNetwork = _intersectionClassSetupController.ParentNetwork;
            intersectionClassGeneralPropertyPage1.ResultedIntersectionClass = ResultedIntersectionClass;
            intersectionClassGeneralPropertyPage1.IsNewIntersectionClass = _intersectionClassSetupController.IsNewIntersectionClass;

            intersectionIntersectionPropertyPage1.LRS = _intersectionClassSetupController.ParentLrs;
            intersectionIntersectionPropertyPage1.ParentNetwork = _intersectionClassSetupController.ParentNetwork;
            intersectionIntersectionPropertyPage1.IsNewIntersectionClass = _intersectionClassSetupController.IsNewIntersectionClass;
            intersectionIntersectionPropertyPage1.ResultedIntersectionClass = ResultedIntersectionClass;
        }

        private void wizard1_CloseFromFinish(object sender, CancelEventArgs e)
        {
            // Keeps the wizard open when the last validation or lock acquisition returned false.
            e.Cancel = !_isValidated;
        }

        /// <summary>
        /// Returns false only when route locks can't be checked or acquired, which leaves the form
        /// open. Every other path, including a save that throws, closes the form and returns true,
        /// with DialogResult telling success (OK) from failure or cancellation (Cancel).
        /// </summary>
        private bool SaveIntersectionClassAndCloseWizard()
        {
            var esriCursor = new ESRI.ArcGIS.Framework.MouseCursorClass();
            // The outer finally restores this cursor with SetCursor(0) on every exit, including
            // the early returns.
            esriCursor.SetCursor(2);
            ProgressDialogObjects progressDialogObjects = null;
            try
            {
                if (_intersectionClassSetupController != null)
                {
                    // Copied before the lock decision because the condition below reads it.
                    _intersectionClassSetupController.DeferIntersectionPointGeneration = intersectionIntersectionPropertyPage1.DeferIntersectionPointGeneration;

                    if (_intersectionClassSetupController.IsNewIntersectionClass)
                    {
                        _intersectionClassSetupController.IsNewInputAFeatureClass = !string.IsNullOrWhiteSpace(_intersectionClassSetupController.IntersectionClass.FeatureClassName);

                        // Read both by the lock condition below and by SaveLRS when deciding
                        // whether to regenerate shapes.
                        _intersectionClassSetupController.RegenerateIntersections = intersectionClassGeneralPropertyPage1.RegenerateFeatureShapes;
                    }
                }

                // Stays null when no locks are taken, so the release step in the finally does
                // nothing.
                IList<RouteLock> acquiredRouteLocks = null;
                // Locks are sought only when conflict prevention is on, generation isn't deferred,
                // the workspace is a remote database, and intersections will be computed. That
                // last condition means the class is being edited, a new class has no feature class
                // yet, or regeneration was asked for. Example: a new class over an existing
                // feature class without regeneration takes no locks.
                if (_intersectionClassSetupController.ParentLrs.ConflictPreventionEnabled &&
                    !_intersectionClassSetupController.DeferIntersectionPointGeneration &&
                    _intersectionClassSetupController.ParentLrs.FeatureWorkspace is IRemoteDatabaseWorkspace &&
                    (!_intersectionClassSetupController.IsNewIntersectionClass ||
                     string.IsNullOrEmpty(_intersectionClassSetupController.IntersectionClass.FeatureClassName) ||
                     _intersectionClassSetupController.RegenerateIntersections))
                {
                    bool hasMultipleInputLrsNetworks = false;
                    // Looks for an input whose local table name starts with "lrsn_" but matches no
                    // persisted network feature class of the parent LRS; one such input is enough
                    // to stop the search.
                    foreach (IntersectingFeatureClassProperties intersectionFeatureClass in ResultedIntersectionClass.IntersectingFeatureClassNames)
                    {
                        var featureClassName = intersectionFeatureClass.FeatureClassName.GetLocalTableName(true);
                        if (featureClassName.StartsWith("lrsn_", StringComparison.CurrentCultureIgnoreCase) &&
                            _intersectionClassSetupController.ParentLrs.Networks.FindIndex(
                                net => net.PersistedFeatureClassName.GetLocalTableName(true).IsEqual(featureClassName, StringComparison.OrdinalIgnoreCase)) < 0)
                        {
                            hasMultipleInputLrsNetworks = true;
                            break;
                        }
                    }

                    IEnumerable<Core.Lrs> inputLrsList;
                    if (hasMultipleInputLrsNetworks)
                    {
                        // When such an input exists, every LRS in the workspace is loaded so its
                        // networks can be included; otherwise only the parent LRS is used.
                        inputLrsList = LrsRepository.GetMultipleAsList(_intersectionClassSetupController.ParentLrs.FeatureWorkspace, null);
                    }
                    else
                    {
                        inputLrsList = new List<Core.Lrs>{_intersectionClassSetupController.ParentLrs};
                    }

                    IEnumerable<Network> intersectedNetworks = _intersectionClassSetupController.GetIntersectedNetworks(inputLrsList);

                    var windowWrapper = new Win32WindowWrapper(Handle);
                    Int32 hwnd = windowWrapper.Handle.ToInt32();
                    // This progress dialog exists only on the locking path and is hidden in the
                    // outer finally.
                    progressDialogObjects = new ProgressDialogObjects("", "", 1, true, hwnd, ESRI.ArcGIS.Framework.esriProgressAnimationTypes.esriProgressFinite);

                    IEnumerable<RouteIdentity> routeIdentitiesToLock;
                    IEnumerable<RouteLockState> lockStates;
                    // A two-step lock: the first call works out which routes need locks and their
                    // current states, and the second takes them. A false from either returns
                    // before anything is saved.
                    if (!_intersectionClassSetupController.CanAcquireRouteLocks(this, inputLrsList, intersectedNetworks, null,
                        true, progressDialogObjects.StepProgressor, out routeIdentitiesToLock, out lockStates))
                        return false;
                    if (!_intersectionClassSetupController.TryAcquireRouteLocks(this, routeIdentitiesToLock, lockStates, true, out acquiredRouteLocks))
                        return false;
                }

                try
                {
                    // The form is hidden for the whole save and is closed at the end whatever the
                    // outcome.
                    Hide();
                    SaveLRS();
                }
                finally
                {
                    // Runs whether or not SaveLRS threw, so locks taken above are released after
                    // failures too.
                    if (!acquiredRouteLocks.IsEmpty())
                    {
                        var lrs = _intersectionClassSetupController.ParentLrs;
                        if (lrs != null)
                        {
                            //Only release locks if routelocks were saved to the same workspace
                            //and the lrs being externally edited is not the default version.
                            var targetDefaultVersionName = lrs.DefaultVersionName;
                            var versionName = Core.ExtensionMethods.Maybe.IfNotNull(lrs.FeatureWorkspace as IVersion, version => version.VersionName);
                            // Locks are deleted only when the workspace's version name is
                            // non-empty and equals the LRS default version name; otherwise they
                            // stay in place.
                            if (!string.IsNullOrEmpty(targetDefaultVersionName) &&
                                !string.IsNullOrEmpty(versionName) &&
                                versionName == targetDefaultVersionName)
                            {
                                var repo = new RouteLockRepository(
                                    lrs.FeatureWorkspace,
                                    lrs.UserSchemaPrefix,
                                    null);
                                repo.Delete(acquiredRouteLocks);
                            }
                        }
                    }
                }

                // Reached only when SaveLRS returned without throwing.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                DialogResult = DialogResult.Cancel;
                // OperationCanceledException gets no message here; SaveLRS throws it after already
                // showing its own error, and progress-dialog cancellation can also surface this
                // way.
                if (!(ex is OperationCanceledException))
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
                }
            }
            finally
            {
                esriCursor.SetCursor(0);
                if (progressDialogObjects != null && progressDialogObjects.ProgressDialog != null)
                {
                    progressDialogObjects.ProgressDialog.HideDialog();
                }
            }

            // Runs after caught errors as well, so a failed save still closes the wizard.
            Close();
            return true;
        }

        /// <summary>
        /// Does nothing unless the controller's SaveIntersectionClass flag is set. Otherwise it
        /// updates the in-memory network, does feature class and domain work for new classes,
        /// writes the LRS inside an edit session, and builds indexes when the schema changed.
        /// </summary>
        private void SaveLRS()
        {
            if (_intersectionClassSetupController != null && _intersectionClassSetupController.SaveIntersectionClass)
            {
                // Only the first network whose NetworkId matches the parent network is touched. A
                // new class is appended. An edited class replaces the entry with the same
                // IntersectionClassId, and if no id matches the list stays unchanged.
                foreach (Network net in _intersectionClassSetupController.ParentLrs.Networks)
                {
                    if (net.NetworkId == _intersectionClassSetupController.ParentNetwork.NetworkId)
                    {
                        if (_intersectionClassSetupController.IsNewIntersectionClass)
                        {
                            net.IntersectionClasses.Add(ResultedIntersectionClass);
                            break;
                        }
                        for (var i = 0; i < net.IntersectionClasses.Count; i++)
                        {
                            if (net.IntersectionClasses[i].IntersectionClassId == ResultedIntersectionClass.IntersectionClassId)
                            {
                                net.IntersectionClasses[i] = ResultedIntersectionClass;
                                break;
                            }
                        }
                        break;
                    }
                }

                WorkspaceEditing workspaceEditing = null;

                var windowWrapper = new Win32WindowWrapper(Handle);
                Int32 hwnd = windowWrapper.Handle.ToInt32();
                // A second progress dialog, separate from the one the caller may have opened for
                // locking, hidden in this method's finally.
                var progressDialogObjects = new ProgressDialogObjects("", "", 1, true, hwnd, ESRI.ArcGIS.Framework.esriProgressAnimationTypes.esriProgressFinite);

                // Decides whether the finally builds indexes: it is true for every new class, and
                // for edits it is set by UpdateIntersections.
                bool geodatabaseSchemaAltered = false;
                try
                {
                    if (_intersectionClassSetupController.IsNewIntersectionClass)
                    {
                        geodatabaseSchemaAltered = true;

                        // A new class without a feature class name gets a new feature class, with
                        // a measure field if the intersection page asks for one. One with a name
                        // is regenerated only when regeneration was requested, and otherwise left
                        // as is. These steps run before the edit session starts, so
                        // StopEditing(false) below does not cover them.
                        if (string.IsNullOrEmpty(_intersectionClassSetupController.IntersectionClass.FeatureClassName))
                            _intersectionClassSetupController.CreateIntersectionFeatureClass(
                                intersectionIntersectionPropertyPage1.AddMeasureField, progressDialogObjects);
                        else if (_intersectionClassSetupController.RegenerateIntersections)
                        {
                            _intersectionClassSetupController.RegenerateIntersectionClassShapes(progressDialogObjects);
                        }
                        try
                        {
                            var domainManager = new DomainManager(_intersectionClassSetupController.ParentLrs.FeatureWorkspace);
                            short keyValue;
                            // Registers the feature class name as a coded value in the
                            // "dReferentMethod" domain when it isn't there yet.
                            if (ResultedIntersectionClass.FeatureClassName != null && 
                                !domainManager.IsNameExists("dReferentMethod", ResultedIntersectionClass.FeatureClassName, out keyValue))
                            {
                                // The new code is one above the larger of 10 and the current
                                // maximum: a maximum of 7 gives 11, and a maximum of 15 gives 16.
                                keyValue = Math.Max((short)10, domainManager.GetMaxCodedValue("dReferentMethod"));
                                domainManager.AddCodedValue("dReferentMethod", ++keyValue, ResultedIntersectionClass.FeatureClassName);
                            }
                        }
                        catch (System.Runtime.InteropServices.COMException comException)
                        {
                            MessageBoxHelper.ShowErrorMesssageBox(Logger, comException,
                                string.Format(Resources.IntersectionFeatureClassNameNotAddedToDomain,
                                "dReferentMethod"));
                            // The caller treats this exception as a cancellation and shows no
                            // second message. The index step in the finally still runs, because
                            // geodatabaseSchemaAltered is already true.
                            throw new OperationCanceledException();
                        }
                    }

                    // The edit session and operation wrap UpdateIntersections and the repository
                    // update, so a failure in either is discarded by StopEditing(false) in the
                    // catch.
                    workspaceEditing = new WorkspaceEditing(_intersectionClassSetupController.ParentLrs.FeatureWorkspace as IWorkspaceEdit2);
                    workspaceEditing.StartEditing(true);
                    workspaceEditing.StartEditOperation();

                    if (!_intersectionClassSetupController.IsNewIntersectionClass) //Update all the intersection feature class names, and the associated route event feature class names
                    {
                        // The out argument replaces the earlier value, so for edits indexes are
                        // rebuilt only when this call reports a schema change.
                        _intersectionClassSetupController.UpdateIntersections(progressDialogObjects, out geodatabaseSchemaAltered);
                    }

                    // Persists the whole parent LRS, including the network list changed at the top
                    // of this method.
                    _intersectionClassSetupController.ParentLrsRepository.Update(_intersectionClassSetupController.ParentLrs);

                    if (progressDialogObjects.StepProgressor != null)
                    {
                        // Cancel is turned off before the commit starts, and DoEvents lets the
                        // dialog repaint with the new message before the blocking stop calls.
                        progressDialogObjects.ProgressDialog.CancelEnabled = false;
                        progressDialogObjects.StepProgressor.Message = Resources.CommittingEdits;
                        Application.DoEvents();
                    }

                    workspaceEditing.StopEditOperation();
                    workspaceEditing.StopEditing(true);
                }
                catch (Exception)
                {
                    // Shows the rollback message, discards the session when one was started, and
                    // rethrows to the caller's catch, which sets DialogResult.Cancel.
                    if (progressDialogObjects.StepProgressor != null)
                    {
                        progressDialogObjects.ProgressDialog.CancelEnabled = false;
                        progressDialogObjects.StepProgressor.Message = Resources.RollingBackEdits;
                    }
                    if (workspaceEditing != null)
                        workspaceEditing.StopEditing(false);
                    throw;
                }
                finally
                {
                    // Index building sits in the finally, so it also runs after a failed edit once
                    // the schema has been altered.
                    if (geodatabaseSchemaAltered)
                    {
                        if (progressDialogObjects.StepProgressor != null)
                        {
                            progressDialogObjects.StepProgressor.Message = Resources.BuildingIndexes;
                        }
                        Application.DoEvents();
                        var intersectionClassManager = new IntersectionClassManager(
                            _intersectionClassSetupController.ParentLrs,
                            _intersectionClassSetupController.ParentNetwork,
                            ResultedIntersectionClass);
                        intersectionClassManager.AddIndices();
                    }

                    if (progressDialogObjects.ProgressDialog != null)
                        progressDialogObjects.ProgressDialog.HideDialog();
                }
            }
        }

        private void eventDefinitionNamePropertyPage1_NetworkChanged(object sender, NetworkChangedArgs e)
        {

        }

        private void EventSetupForm_Load(object sender, EventArgs e)
        {
            // When editing an existing class, the wizard opens directly on the general properties
            // page with Back disabled, so the welcome page can't be reached.
            if (!_intersectionClassSetupController.IsNewIntersectionClass)
            {
                wizard1.ActivatePage(wizardPageGeneralProperties);
                wizard1.BackEnabled = false;
            }
        }

        private void wizardPageEventType_ShowFromBack(object sender, EventArgs e)
        {
            if (!_intersectionClassSetupController.IsNewIntersectionClass)
                wizard1.BackEnabled = false;
        }

        private void wizard1_CloseFromCancel(object sender, CancelEventArgs e)
        {
            // Sets the same controller flag the save path sets, so the controller holds it even
            // when the user cancels a new class.
            if (_intersectionClassSetupController != null && _intersectionClassSetupController.IsNewIntersectionClass)
            {
                _intersectionClassSetupController.IsNewInputAFeatureClass = !string.IsNullOrWhiteSpace(_intersectionClassSetupController.IntersectionClass.FeatureClassName);
            }
        }

        private void wizardPageGeneralProperties_CloseFromNext(object sender, PageEventArgs e)
        {
            // Besides choosing the next page, this result decides whether Finish is later allowed.
            _isValidated = intersectionClassGeneralPropertyPage1.ValidateControl();

            if (_isValidated)
            {
                // When valid, the intersection page is told whether the class is featurized, which
                // is true only for a new class that already names a feature class, and whether
                // shapes are to be regenerated.
                e.Page = wizardPageIntersectionProperties;

                intersectionIntersectionPropertyPage1.IsIntersectionClassFeaturized = _intersectionClassSetupController.IsNewIntersectionClass &&
                                                                                      !string.IsNullOrWhiteSpace(_intersectionClassSetupController.IntersectionClass.FeatureClassName);

                intersectionIntersectionPropertyPage1.RegenerateIntersections = intersectionClassGeneralPropertyPage1.RegenerateFeatureShapes;
            }
            else
            {
                // Pointing the next page at the current one keeps the user on the general page
                // until it validates.
                e.Page = wizardPageGeneralProperties;
            }
        }

        private void wizardPageIntersectionProperties_CloseFromNext(object sender, PageEventArgs e)
        {
            // The save runs only after the page validates. Its true result on failed saves leaves
            // _isValidated true, so Finish proceeds on the already closed form.
            _isValidated = intersectionIntersectionPropertyPage1.ValidateControl() && SaveIntersectionClassAndCloseWizard();
        }

        private void intersectionClassGeneralPropertyPage1_NetworkChanged(object sender, NetworkChangedArgs e)
        {
            // Keeps the controller and the intersection page on the network chosen in the general
            // page.
            _intersectionClassSetupController.ChangeParentNetwork(e.Network);
            intersectionIntersectionPropertyPage1.ChangeNetwork(e.Network);
        }
    }
}
