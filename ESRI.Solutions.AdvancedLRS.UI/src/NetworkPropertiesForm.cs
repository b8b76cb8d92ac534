/*
 * A dialog that edits the properties of a network already in the LRS. Setting Model passes it to
 * the six tab controls and subscribes to the network's PropertyChanged, so any change marks the
 * form dirty and enables Apply. Leaving the Route Id tab with pending changes runs its validation.
 * OK and Apply both call SaveNetworkProperties, which validates every control and then, in its own
 * edit session, replaces the network in the LRS list, persists the LRS, and updates the domain.
 * After the session it renames the feature class alias; on success it stores a copy in
 * ResultedNetwork.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Form to create new Network
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class NetworkPropertiesForm : Form
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by the Analysing handler and cleared by Analysed or by a confirmed close;
        /// FormClosing reads it.
        /// </summary>
        private bool _isPerformingOperation;
        private bool _isDirty;
        private NetworkPropertiesModel _model;
        /// <summary>
        /// Index of the tab that was selected before the current change; tabControl1_Selecting
        /// reads it.
        /// </summary>
        private Int32 _currentTabIndex;

        public Boolean IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
                // Apply is enabled only while there are unsaved changes.
                btnApply.Enabled = _isDirty;
            }
        }

        /// <summary>
        /// Becomes true after any successful save, so callers can tell, once the dialog closes,
        /// whether the network was written.
        /// </summary>
        public Boolean IsNetworkPropertiesChanged { get; set; }

        public NetworkPropertiesModel Model
        {
            get
            {
                return _model;
            }

            set
            {
                // The reference check avoids rebinding the same model. The handler is removed from
                // the old network first, so the old network's changes no longer mark this form
                // dirty.
                if (!ReferenceEquals(_model, value))
                {
                    if (_model != null && _model.ResultedNetwork != null)
                    {
                        _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;
                    }

                    _model = value;

                    if (_model != null && _model.ResultedNetwork != null)
                    {
                        _model.ResultedNetwork.PropertyChanged += ResultedNetwork_PropertyChanged;
                    }

                    InitializeControls();
                }
            }
        }

        /// <summary>
        /// A copy of the network, taken after each successful save.
        /// </summary>
        public Network ResultedNetwork { get; set; }

        private void ResultedNetwork_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        private void InitializeControls()
        {
            networkGeneralPropertiesControl1.Model = _model;
            networkRouteIdControl1.Model = _model;
            fieldPaddingControl1.Model = _model;
            routePriorityControl1.Model = _model;
            networkGapPropertiesControl1.Model = _model;
            networkColumnsControl1.Model = _model;
        }

        public NetworkPropertiesForm()
        {
            InitializeComponent();
            ESRI.Solutions.AdvancedLRS.UI.Utils.GlobalizationHelper.SetRightToLeft(this);

            //Smallworld mode doesn't need tabs like 'Route Id', 'Padding', 'Route dominance', 'Calibration'
            if (ProductEnvironment.GetProductType() == ProductType.Smallworld)
            {
                // Only General and Columns remain, so tab index 2 never occurs and the Route Id
                // check on tab change never runs.
                tabControl1.Controls.Remove(tabPage3_RouteId);
                tabControl1.Controls.Remove(tabPage4_Padding);
                tabControl1.Controls.Remove(tabPage5_RouteDominance);
                tabControl1.Controls.Remove(tabPage6_Calibration);
            }
            IsNetworkPropertiesChanged = false;
        }

        private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            //when leaving Route Id (currentIndex == 2) with changes, validate them before switching TabPage
            if (IsDirty && _currentTabIndex == 2 && !networkRouteIdControl1.ValidateModel())
            {
                // Cancelling keeps the user on the Route Id tab until its values pass validation.
                e.Cancel = true;
            }
            _currentTabIndex = (sender as TabControl).SelectedIndex;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();

            if (_model != null && _model.ResultedNetwork != null)
            {
                // Unsubscribing keeps the network from holding a reference to this disposed form
                // through its event.
                _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;
                _model = null;
            }
            base.Dispose(disposing);
        }

        private void CreateNewNetworkForm_Load(object sender, EventArgs e)
        {
            if (_model == null || _model.LRS == null)
            {
                // Throws if the dialog is shown before Model is set with an LRS.
                throw new LrsException(Properties.Resources.LRSNotSet);
            }
        }

        private void RefreshTitle()
        {
            // The network name is used in the title only when it is present; otherwise a generic
            // title is used.
            if (_model != null && _model.ResultedNetwork != null && !String.IsNullOrEmpty(_model.ResultedNetwork.Name))
            {
                Text = String.Format(Properties.Resources.NetworkNameLRSNetworkProperties, _model.ResultedNetwork.Name);
            }
            else
            {
                Text = Properties.Resources.LRSNetworkProperties;
            }
        }

        private void RemoveListBoxItems(ListBox listBox, string itemPrefix)
        {
            if (listBox == null || string.IsNullOrEmpty(itemPrefix))
            {
                return;
            }

            // Walks backwards so that RemoveAt does not shift items that have not yet been
            // visited. Matching ignores case and uses the current culture, because the culture
            // argument is null.
            for (var i = listBox.Items.Count - 1; i >= 0; i--)
            {
                var item = listBox.Items[i] as string;
                if (!string.IsNullOrEmpty(item) && item.StartsWith(itemPrefix, true, null))
                {
                    listBox.Items.RemoveAt(i);
                }
            }
        }

        private void networkAnalysisControl1_Analysed(object sender, EventArgs e)
        {
            _isPerformingOperation = false;
        }

        private void networkAnalysisControl1_Analysing(object sender, EventArgs e)
        {
            _isPerformingOperation = true;
        }

        private void NetworkPropertiesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Asks for confirmation only when the user closes the form during an analysis; a No
            // answer cancels the close.
            if (_isPerformingOperation && e.CloseReason == CloseReason.UserClosing)
            {
                if (MessageBox.Show(Properties.Resources.InterruptCurrentOperationYesNo,
                    Properties.Resources.FormClosing, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                _isPerformingOperation = false;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The dialog stays open when saving fails, so the user can correct the values.
            if (!SaveNetworkProperties())
            {
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            SaveNetworkProperties();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private bool SaveNetworkProperties()
        {
            WorkspaceEditing workspaceEditing = null;
            var currentCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                // The checks short-circuit, so validation stops at the first control that fails.
                if (!networkGeneralPropertiesControl1.ValidateControl() || !networkColumnsControl1.ValidateControl() ||
                    !networkRouteIdControl1.ValidateModel() || !fieldPaddingControl1.ValidateControl() || 
                    !routePriorityControl1.ValidateControl() || !networkGapPropertiesControl1.ValidateControl())
                {
                    return false;
                }

                // Each save opens its own edit session, with undo/redo enabled by the true
                // argument.
                workspaceEditing = new WorkspaceEditing(Model.LRS.FeatureWorkspace as IWorkspaceEdit2);
                workspaceEditing.StartEditing(true);
                workspaceEditing.StartEditOperation();

                // Normalizes the stored feature class name with GetLocalTableName before it is
                // persisted.
                Model.ResultedNetwork.PersistedFeatureClassName = Model.ResultedNetwork.PersistedFeatureClassName.GetLocalTableName(true);

                //correct network field properties
                if (Model.ResultedNetwork.RouteFieldNames.Count == 1 && 
                    Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName != Model.ResultedNetwork.RouteFieldNames[0].Name)
                {
                    Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName = Model.ResultedNetwork.RouteFieldNames[0].Name;
                }

                // FindIndex returns -1 when no network has this id; the indexer then throws, and
                // the catch below handles it.
                var networkIndex = Model.LRS.Networks.FindIndex(net => net.NetworkId == Model.ResultedNetwork.NetworkId);
                Model.LRS.Networks[networkIndex] = Model.ResultedNetwork;

                //update network properties in a database
                var repUpdater = new LrsRepository(Model.LRS.FeatureWorkspace, Model.LRS.UserSchemaPrefix);
                repUpdater.Update(Model.LRS);

                //update network name in a domain dLRSNetworks
                var domManager = new DomainManager(Model.LRS.FeatureWorkspace as IWorkspaceDomains);
                // The network id is cast to short as the domain code, as when the network was
                // created.
                domManager.UpdateCodedValue("dLRSNetworks", (short)Model.ResultedNetwork.NetworkId, Model.ResultedNetwork.Name);

                workspaceEditing.StopEditOperation();
                // The LRS and domain edits are saved before the alias is changed.
                workspaceEditing.StopEditing(true);

                //update the network feature class alias name with the new network name
                var nwkFC = DynamicFeatureClass.GetNetworkFeatureClass(Model.LRS, Model.ResultedNetwork, null);
                // The alias is changed only when it differs from the network name, ignoring case,
                // and an exclusive schema lock is obtained; otherwise it is left as it is. The
                // lock is then returned to shared.
                if (!nwkFC.AliasName.IsEqual(Model.ResultedNetwork.Name, StringComparison.OrdinalIgnoreCase) &&
                    (nwkFC as IDataset).ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock))
                {
                    (nwkFC as IClassSchemaEdit).AlterAliasName(Model.ResultedNetwork.Name);
                    (nwkFC as IDataset).ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
                }

                ResultedNetwork = new Network(_model.ResultedNetwork);
                IsNetworkPropertiesChanged = true;
                IsDirty = false;
            }
            catch (Exception ex)
            {
                if (workspaceEditing != null)
                {
                    // Ends the session without saving, so the LRS and domain edits are discarded.
                    workspaceEditing.StopEditing(false);
                }
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, AdvancedLRS.UI.Properties.Resources.SavingNetworkPropertiesFailed, null);
                return false;
            }
            finally
            {
                // The cursor is restored on every path, including a failed validation and an
                // exception.
                Cursor = currentCursor;
            }

            return true;
        }
    }
}
