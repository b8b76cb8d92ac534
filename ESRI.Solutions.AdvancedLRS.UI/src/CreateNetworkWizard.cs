/*
 * Walks the user through pages that fill one network model held by the controller. Each Next
 * handler validates the current page's control and sets e.Page to the next page, or back to the
 * same page to keep the user there. Which pages appear depends on the product type and on how the
 * route ID is built, and the Back handlers follow the same rules in reverse. Every path ends in
 * ProcessLastPage, which creates the network. The Finish handler can then open a dialog to load
 * routes into the new network.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    internal partial class CreateNetworkWizard : Form
    {
        /// <summary>
        /// Its Model is the object every page control edits, and the controller also runs the final
        /// creation; it is set once in the constructor.
        /// </summary>
        private readonly NetworkPropertiesController _networkPropertiesController;


        /// <summary>
        /// Does not call InitializeComponent, so an instance built this way has no pages or
        /// controls.
        /// </summary>
        private CreateNetworkWizard()
        {
        }

        internal CreateNetworkWizard(NetworkPropertiesController networkPropertiesController)
        {
            // Must run first because the header fields assigned below are created inside
            // InitializeComponent.
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);
            headerNetworkGeneralProperties.Title = Properties.Resources.GeneralNetworkProperties;
            headerNetworkGeneralProperties.ResizeTitle();
            headerNetworkGeneralProperties.Description = Properties.Resources.NetworkNameAliasUnits;
            headerTheEnd.Title = Properties.Resources.NetworkCreated;
            headerTheEnd.Description = Properties.Resources.ClickFinishToCloseWizard;
            headerGapCalibrationProperties.Title = Properties.Resources.Calibration;
            headerGapCalibrationProperties.Description = Properties.Resources.PreconfigureDefaultsProperties;
            headerRoutePriority.Title = Properties.Resources.RouteDominance;
            headerRoutePriority.Description = Properties.Resources.DefineHowEventsSnapped;
            headerFieldPadding.Title = Properties.Resources.FieldPadding;
            headerFieldPadding.Description = Properties.Resources.ConfigurePaddingRules;
            headerPageRouteId.Title = Properties.Resources.NetworkRouteIDConfiguration;
            headerPageRouteId.ResizeTitle();
            headerPageRouteId.Description = Properties.Resources.ConfigureRouteID;
            headerNetworkFeatureClassColumns.Title = Properties.Resources.NetworkFeatureClassColumns;
            headerNetworkFeatureClassColumns.ResizeTitle();
            headerNetworkFeatureClassColumns.Description = Properties.Resources.ConfigureColumnNames;
            _networkPropertiesController = networkPropertiesController;
            // Only four controls get the model here; the columns and route ID controls get it
            // later when page 1 or page 2 is left, so they load against the feature class chosen
            // on page 1.
            if (_networkPropertiesController != null)
            {
                NetworkPropertiesModel model = _networkPropertiesController.Model;
                networkGeneralPropertiesControl1.Model = model;
                fieldPaddingControl1.Model = model;
                networkGapPropertiesControl1.Model = model;
                routePriorityControl1.Model = model;
                networkGeneralPropertiesControl1.NetworkFCChanged += networkGeneralPropertiesControl1_NetworkFCChanged;
            }
        }

        /// <summary>
        /// Clears the columns and route ID controls when page 1 picks a different feature class, so
        /// they do not keep state built from the old one; they get the model again when pages 1 and
        /// 2 are left.
        /// </summary>
        private void networkGeneralPropertiesControl1_NetworkFCChanged(object sender, NetworkFCChangedArgs e)
        {
            networkColumnsControl1.Model = null;
            networkRouteIdControl1.Model = null;
        }

        private void wizardPage1_NetworkGeneralProperties_CloseFromNext(object sender, Wizard.PageEventArgs e)
        {
            // A failed check sets e.Page to this same page, so the wizard stays here; the same
            // pattern recurs on every page.
            if (networkGeneralPropertiesControl1.ValidateControl())
            {
                e.Page = wizardPage2_FieldNames;
                networkColumnsControl1.Model = _networkPropertiesController.Model;
            }
            else
            {
                e.Page = wizardPage1_NetworkGeneralProperties;
            }
        }

        private void wizardPage2_FieldNames_CloseFromNext(object sender, Wizard.PageEventArgs e)
        {
            if (networkColumnsControl1.ValidateControl())
            {
                networkRouteIdControl1.Model = _networkPropertiesController.Model;
                if (ProductEnvironment.GetProductType() == ProductType.Enterprise)
                {
                    // base is enterprise -- don't show route Id page
                    _networkPropertiesController.Model.ResultedNetwork.AutoGenerateRouteId = true;
                    ProcessLastPage(sender, e, wizardPage2_FieldNames);
                }
                else
                {
                    e.Page = wizardPage3_RouteId;
                }
            }
            else
            {
                e.Page = wizardPage2_FieldNames;
            }
        }

        private void wizardPage3_RouteId_CloseFromNext(object sender, Wizard.PageEventArgs e)
        {
            // This page checks the model with ValidateModel, unlike the other pages, which call
            // ValidateControl.
            if (networkRouteIdControl1.ValidateModel())
            {
                if (_networkPropertiesController.Model.ResultedNetwork.AutoGenerateRouteId || _networkPropertiesController.Model.ResultedNetwork.RouteFieldNames.Count < 2)
                {
                    e.Page = wizardPage5_RoutePriority;
                }
                else
                {
                    e.Page = wizardPage4_FieldPadding;
                }
            }
            else
            {
                e.Page = wizardPage3_RouteId;
            }
        }

        private void wizardPage4_FieldPadding_CloseFromNext(object sender, Wizard.PageEventArgs e)
        {
            if (fieldPaddingControl1.ValidateControl())
            {
                e.Page = wizardPage5_RoutePriority;
                // Reloads the field combo boxes so the priority page reflects the fields that are
                // current after padding was set.
                routePriorityControl1.RefreshFieldNameComboBoxes();
            }
            else
            {
                e.Page = wizardPage4_FieldPadding;
            }
        }

        private void wizardPage4_FieldPadding_CloseFromBack(object sender, Wizard.PageEventArgs e)
        {
            // Back from padding always leads to the route ID page.
            e.Page = wizardPage3_RouteId;
        }

        private void wizardPage5_RoutePriority_CloseFromNext(object sender, Wizard.PageEventArgs e)
        {
            if (routePriorityControl1.ValidateControl())
            {
                // In Enterprise the gap calibration page is skipped and the network is created
                // from here.
                if (ProductEnvironment.GetProductType() == ProductType.Enterprise)
                {
                    ProcessLastPage(sender, e, wizardPage5_RoutePriority);
                }
                else
                {
                    e.Page = wizardPage6_GapCalibration;
                }
            }
            else
            {
                e.Page = wizardPage5_RoutePriority;
            }
        }

        private void wizardPage5_RoutePriority_CloseFromBack(object sender, Wizard.PageEventArgs e)
        {
            // Uses the same test as the route ID page's Next handler, so Back retraces the forward
            // path and skips padding in the same cases.
            if (_networkPropertiesController.Model.ResultedNetwork.AutoGenerateRouteId || _networkPropertiesController.Model.ResultedNetwork.RouteFieldNames.Count < 2)
            {
                e.Page = wizardPage3_RouteId;
            }
            else
            {
                e.Page = wizardPage4_FieldPadding;
            }
        }

        private void wizardPage6_GapCalibration_CloseFromNext(object sender, Wizard.PageEventArgs e)
        {
            ProcessLastPage(sender, e, wizardPage6_GapCalibration);
        }

        /// <summary>
        /// Validates the gap control even when its page was skipped, because that control was given
        /// the model in the constructor. For a new network, any astray route found by the
        /// controller also blocks creation. On failure previousPage, the page that called this,
        /// stays shown.
        /// </summary>
        private void ProcessLastPage(object sender, Wizard.PageEventArgs e, Wizard.WizardPage previousPage)
        {
            bool success = networkGapPropertiesControl1.ValidateControl();
            if (success && _networkPropertiesController.Model.IsNewNetwork && _networkPropertiesController.AstrayRouteExists())
            {
                success = false;
            }
            if (success)
            {
                // Back and Cancel are disabled, and DoEvents lets the screen repaint, before the
                // blocking CreateNewNetwork call starts.
                wizard1.BackEnabled = false;
                wizard1.CancelEnabled = false;
                Application.DoEvents();
                _networkPropertiesController.CreateNewNetwork();
                e.Page = wizardPageTheEnd;
            }
            else
            {
                e.Page = previousPage;
            }
        }

        private void wizardPage6_GapCalibration_CloseFromBack(object sender, Wizard.PageEventArgs e)
        {
            // In Enterprise, Back goes to page 2, the page the Enterprise path left from;
            // otherwise e.Page is left as the wizard set it.
            if (ProductEnvironment.GetProductType() == ProductType.Enterprise)
            {
                e.Page = wizardPage2_FieldNames;
            }
        }

        private void wizardLastPage_ShowFromNext(object sender, EventArgs e)
        {
            // Disables Back and Cancel again as the end page is shown, so the finished network
            // cannot be stepped back into.
            wizard1.BackEnabled = false;
            wizard1.CancelEnabled = false;
            Application.DoEvents();
        }

        private void wizard1_CloseFromFinish(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only non-derived networks are offered a route load.
            if (!_networkPropertiesController.Model.ResultedNetwork.IsDerived)
            {
                DialogResult dr = MessageBox.Show(this, Properties.Resources.LoadRoutesYesNo, Properties.Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    // The wizard is hidden, and later dialogs are owned by the process main window
                    // instead of this form.
                    this.Hide();
                    Win32WindowWrapper mainWindow = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
                    // make sure network is unused and free  
                    bool networkExists;
                    string errorMessage;
                    // Loads routes only into an empty network; editing is stopped with true first,
                    // and then the load dialog opens.
                    if (BasicLoadRoutesController.NetworkIsEmpty(_networkPropertiesController.Model.LRS, _networkPropertiesController.Model.ResultedNetwork, out networkExists, out errorMessage))
                    {
                        _networkPropertiesController.StopEditing(true);
                        LoadRoutesForm loadRoutesForm = new LoadRoutesForm(new LoadRoutesController(_networkPropertiesController.Model.LRS), _networkPropertiesController.Model.ResultedNetwork);
                        loadRoutesForm.ShowDialog(mainWindow);
                    }
                    else
                    {
                        // An empty errorMessage means the check itself worked and the network
                        // already has records; otherwise the message is shown as an error.
                        if (String.IsNullOrEmpty(errorMessage))
                        {
                            MessageBox.Show(mainWindow, Properties.Resources.CannotLoadRoutesAlreadyHasRecords, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            MessageBox.Show(mainWindow, errorMessage, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            // Set whatever the user answered and whether routes were loaded.
            this.DialogResult = DialogResult.OK;
        }
    }
}
