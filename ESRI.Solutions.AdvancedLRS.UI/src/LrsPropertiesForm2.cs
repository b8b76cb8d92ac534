/*
 * Shows the properties of one linear referencing system in a tabbed dialog, lets the user edit
 * them, and writes them back to the geodatabase. The caller sets LrsWorkspace, LRS and ActiveTab
 * before showing the form. Load then builds the setup controller, fills the controls from LRS
 * through SetCurrentProperties, and opens one edit session that lasts as long as the form.
 * Networks and events that are added or changed wait in memory (list item Tags, _newNetworks and
 * _eventSetupControllers) until Apply or OK calls SaveLrs. SaveLrs checks the inputs, creates the
 * new event tables and network feature classes, updates LRS and its repository, commits and
 * reopens the session, and reloads the controls. Cancel, closing the form, or a failure inside
 * SaveLrs stops the session without saving.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Controls;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Tabbed properties dialog for an Lrs. LrsWorkspace must be set before the form loads. The
    /// network, event and save handlers all read LRS, so they expect it to be set as well.
    /// </summary>
    public class LrsPropertiesForm2 : Form
    {
        /// <summary>
        /// The order must match the tab pages added in InitializeComponent, because the value is
        /// used as SelectedIndex. ConflictPrevention maps to tabNotifications.
        /// </summary>
        internal enum LrsPropertiesTab
        {
            General,
            Schema,
            Networks,
            Events,
            Activities,
            /// <summary>
            /// Selects index 5, the conflict prevention and notifications page. Index 6, the
            /// elevation raster page, has no member here.
            /// </summary>
            ConflictPrevention
        }

        /// <summary>
        /// Passed to MessageBoxHelper with each error message box that this form shows.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stays null until Load runs. Every handler that stops the session tests it for null
        /// first, and btnAddNetwork_Click hands it to the network wizard's controller.
        /// </summary>
        private WorkspaceEditing _workspaceEditing;
        /// <summary>
        /// Built in Load from LrsWorkspace. It fills the centerline Z units box, checks the raster
        /// page before a save, and opens the raster picker.
        /// </summary>
        private AlrsSetupController _alrsSetupController;
        /// <summary>
        /// Holds controllers for events added in this dialog and not yet saved, keyed by EventId.
        /// Removing an event from the list also removes its controller.
        /// </summary>
        private readonly Dictionary<Guid, EventSetupController> _eventSetupControllers = new Dictionary<Guid, EventSetupController>();
        /// <summary>
        /// Networks added in this dialog whose feature classes are created only by SaveLrs.
        /// </summary>
        private readonly List<Network> _newNetworks = new List<Network>();
        /// <summary>
        /// Workspace that holds the LRS tables. SaveLrs creates those tables here when they are
        /// missing, writes the LRS and route lock changes to it, and deletes datasets from it when
        /// a save fails.
        /// </summary>
        public IFeatureWorkspace LrsWorkspace { get; set; }
        /// <summary>
        /// LRS object the dialog edits in memory. SaveLrs copies the control values into it and
        /// rebuilds its Networks list from the network list view.
        /// </summary>
        public Lrs LRS { get; set; }
        /// <summary>
        /// Tab shown when the form loads. Load casts it straight to an index into
        /// tabsLrsProperties.
        /// </summary>
        internal LrsPropertiesTab ActiveTab { get; set; }

        /// <summary>
        /// Builds the controls and sets the defaults that do not depend on LRS, because LRS is read
        /// only from Load onward.
        /// </summary>
        public LrsPropertiesForm2()
        {
            InitializeComponent();
            chkAllowLockTransfer.SetSize();
            chkEnableConflictPrevention.SetSize();
            chkUseRaster.SetSize();
            GlobalizationHelper.SetRightToLeft(this);

            // Shows a default Z factor of 1 as "1.0" in the current culture. SetCurrentProperties
            // replaces it when the LRS uses an elevation raster.
            const double defaultZFactor = 1;
            // The custom format keeps one decimal place, so 1 is shown as 1.0 rather than 1.
            txtZFactor.Text = defaultZFactor.ToString("#.0");

            // Remove Raster tab for desktop
            if (ProductEnvironment.GetProductType() == ProductType.Desktop)
                tabsLrsProperties.Controls.Remove(tabElevationRaster);
        }

        /// <summary>
        /// Runs once when the form is first shown. The order is title, controller, control values,
        /// selected tab, and last the edit session, so nothing is written to the workspace before
        /// the controls are filled.
        /// </summary>
        private void BuildLrsForm_Load(object sender, EventArgs e)
        {
            // A missing workspace makes Load throw LrsException. A missing LRS only sets a title
            // saying it is not set up.
            if (LrsWorkspace == null)
                throw new LrsException(Resources.WorkspaceNotSetUp);
            if (LRS == null)
                Text = Resources.ALRSNotSetUp;

            // The controller must exist before SetCurrentProperties, which uses it for the raster
            // page.
            _alrsSetupController = new AlrsSetupController(LrsWorkspace);
            // With an LRS the title shows its name, and txtName_TextChanged keeps the title in
            // step afterwards.
            if (LRS != null)
                Text = string.Format(Resources.ValueALRSProperties, LRS.Name);

            SetCurrentProperties();
            // This cast relies on LrsPropertiesTab listing the tabs in the same order as
            // tabsLrsProperties. The elevation tab is last, so removing it on desktop does not
            // shift these indices.
            tabsLrsProperties.SelectedIndex = (int)ActiveTab;
            // One edit session stays open for the life of the form. SaveLrs commits it and reopens
            // it, while Cancel and FormClosed stop it without saving.
            _workspaceEditing = new WorkspaceEditing(LrsWorkspace as IWorkspaceEdit2);
            _workspaceEditing.StartEditing(true);
            _workspaceEditing.StartEditOperation();
        }

        /// <summary>
        /// Copies LRS into the controls. Load calls it, and so does the end of each successful
        /// SaveLrs, which is why the list views and the version combo are cleared before they are
        /// filled again.
        /// </summary>
        private void SetCurrentProperties()
        {
            // Without an LRS the controls stay empty.
            if (LRS == null)
                return;

            // The name box and the schema boxes are read-only, so these values are only shown.
            // Setting txtName still raises TextChanged, which updates the title.
            txtName.Text = LRS.Name;
            txtDescription.Text = LRS.Description;
            txtCenterlineFeatureClass.Text = LRS.CenterlineFCName;
            txtCalibrationPointFeatureClass.Text = LRS.CalibrationPointFCName;
            txtRedlineFeatureClass.Text = LRS.RedlineFCName;
            txtCenterlineSequenceTable.Text = LRS.CenterlineSequenceTableName;
            // Both lists are cleared so this method can run again after a save.
            lvLrsDatasets.Items.Clear();
            foreach (Network net in LRS.Networks)
            {
                // Each network item keeps the Network object itself in Tag. The network handlers,
                // the event handlers and SaveLrs all get it back by casting Tag.
                lvLrsDatasets.Items.Add(net.Name).Tag = net;
            }
            lvLrsEvents.Items.Clear();
            // Events are read from the networks in the list view. Each event item's Tag holds its
            // EventId (a Guid), not the EventTable, and the handlers cast it back to Guid.
            foreach (ListViewItem lvi in lvLrsDatasets.Items)
            {
                var lvNet = (Network)lvi.Tag;
                // A network whose EventTables is null adds no rows to the event list.
                if (lvNet.EventTables == null)
                    continue;
                foreach (EventTable eventTable in lvNet.EventTables)
                {
                    var lvEvent = lvLrsEvents.Items.Add(eventTable.Name);
                    lvEvent.Tag = eventTable.EventId;
                    // The second column holds the parent network name, under the chParentNetwork
                    // header.
                    lvEvent.SubItems.Add(lvNet.Name);
                }
            }
            // The reload leaves nothing selected, so this turns off the event Remove and Edit
            // buttons.
            UpdateEventButtonsVisibility();
            // Whether the workspace is versioned decides how the notifications page is set up. A
            // workspace that is not versioned gives null here.
            var vw = LRS.FeatureWorkspace as IVersionedWorkspace;
            // HelperMethods decides from the versioned workspace whether the user may change the
            // conflict prevention check box.
            chkEnableConflictPrevention.Enabled = HelperMethods.IsChkEnableConflictPreventionEnabled(vw);

            if (vw != null)
            {
                // The versions are walked with Reset and then Next until Next returns null. i
                // counts the items, so the LRS default version is selected by its position. For
                // example, versions A, B and C with DefaultVersionName B select index 1. If no
                // version matches, nothing is selected and the combo text stays empty, which
                // SaveLrs rejects while conflict prevention is checked.
                IEnumVersionInfo ves = vw.Versions;
                ves.Reset();
                IVersionInfo v;
                int i = 0;

                // Cleared so that a reload after a save does not list each version twice.
                cboMasterVersion.Items.Clear();
                while (null != (v = ves.Next()))
                {
                    cboMasterVersion.Items.Add(v.VersionName);

                    if (LRS.DefaultVersionName == v.VersionName)
                        cboMasterVersion.SelectedIndex = i;

                    i++;
                }
            }
            else
            {
                // In a workspace that is not versioned, this branch disables the master version
                // and notification controls. The statements after the branch set the Enabled state
                // of the master version combo, its label and lock transfer again from the conflict
                // prevention check box, so only the four e-mail boxes keep the state set here.
                cboMasterVersion.Enabled = false;
                chkAllowLockTransfer.Enabled = false;
                txtSMTPServer.Enabled = false;
                txtEmailId.Enabled = false;
                txtEmailHeader.Enabled = false;
                txtEmailMessage.Enabled = false;
                lblMasterVersion.Enabled = false;
            }

            // Setting Checked raises chkEnableConflictPrevention_CheckedChanged only when the
            // value actually changes. The explicit Enabled assignments that follow cover the case
            // where the value stays the same.
            chkEnableConflictPrevention.Checked = LRS.ConflictPreventionEnabled;
            cboMasterVersion.Enabled = chkEnableConflictPrevention.Checked;
            chkAllowLockTransfer.Checked = LRS.AllowLockTransfer;
            chkAllowLockTransfer.Enabled = chkEnableConflictPrevention.Checked;
            txtSMTPServer.Text = LRS.NotificationSMTPServerName;
            txtEmailId.Text = LRS.NotificationSenderEmailId;
            txtEmailHeader.Text = LRS.NotificationEmailHeader;
            txtEmailMessage.Text = LRS.NotificationEmailText;
            lblMasterVersion.Enabled = chkEnableConflictPrevention.Checked;

            // On a change this also raises chkUseRaster_CheckedChanged, which turns the raster
            // button and the Z factor box on or off.
            chkUseRaster.Checked = LRS.UseElevationDataset;
            // Fills txtCenterlineZUnits from the centerline feature class.
            _alrsSetupController.InitializeWizardPage7_RasterDataset(LRS.CenterlineFeatureClass, txtCenterlineZUnits);
            if (LRS.UseElevationDataset)
            {
                // Replaces the constructor's 1.0 with the stored factor in the current culture's
                // general format, for example 2.5.
                txtZFactor.Text = LRS.ZFactor.ToString();
                // The raster name box is filled only when the stored name is an IDatasetName. Any
                // other IName leaves the box as it was.
                if (LRS.ElevationRasterName is IDatasetName)
                {
                    txtRasterDataset.Text = (LRS.ElevationRasterName as IDatasetName).Name;
                }
            }
        }

        /// <summary>
        /// Runs the create network wizard and adds its result to the list. Nothing is written to
        /// the database at this point.
        /// </summary>
        private void btnAddNetwork_Click(object sender, EventArgs e)
        {
            // New networks cannot be added while the LRS needs an upgrade.
            if (LRS.IsLrsUpgradeRequired())
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, Resources.LRSUpgradeRequired);
                return;
            }

            // Siblings are taken from the list view, so networks added but not yet saved count
            // too.
            var existingNetworks = new List<Network>();
            foreach (ListViewItem item in lvLrsDatasets.Items)
            {
                var network = (Network)item.Tag;
                existingNetworks.Add(network);
            }

            // The model receives the listed networks and every LRS in the workspace as siblings.
            // The LRS list is read from the workspace again each time the button is pressed.
            var networkPropertiesController = new NetworkPropertiesModel()
            {
                IsNewNetwork = true,
                LRS = LRS,
                SiblingNetworks = existingNetworks,
                SiblingLrss = new LrsRepository(LRS.FeatureWorkspace, LRS.UserSchemaPrefix).GetMultipleAsList(minimumProcessingTime: 100),
            };
            // The wizard's controller receives this form's WorkspaceEditing, so it works inside
            // the dialog's open edit session.
            CreateNetworkWizard f = new CreateNetworkWizard(new NetworkPropertiesController(networkPropertiesController, _workspaceEditing));
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                // The network is only kept in memory here. Adding it to _newNetworks makes SaveLrs
                // create its feature class.
                var network = networkPropertiesController.ResultedNetwork;
                // Because the list sorts in ascending order, the new item appears in name order
                // rather than at the end.
                lvLrsDatasets.Items.Add(network.Name).Tag = network;
                _newNetworks.Add(network);
            }
        }

        private void btnRemoveNetwork_Click(object sender, EventArgs e)
        {
            // Every selected network is checked before any is removed, so one blocked network
            // stops the whole removal.
            for (int i = lvLrsDatasets.SelectedIndices.Count - 1; i >= 0; i--)
            {
                ListViewItem lvi = lvLrsDatasets.Items[lvLrsDatasets.SelectedIndices[i]];
                // A network with events, with intersection classes, or with a saved network
                // derived from it shows a warning naming it, and the handler returns with nothing
                // removed. An item whose Tag is not a Network skips these checks.
                if (lvi.Tag is Network network)
                {
                    // The warning gives the network name and how many event tables are still
                    // registered to it.
                    if (!network.EventTables.IsEmpty())
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format(Resources.NetworkNameRegisteredEventCount, network.Name, network.EventTables.Count) +
                                                        Environment.NewLine + Resources.ManuallyRemoveBeforeDeleteNetwork,
                                                        Resources.Warning, MessageBoxButtons.OK,
                                                        MessageBoxIcon.Warning);
                        return;
                    }
                    if (!network.IntersectionClasses.IsEmpty())
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format(Resources.NetworkNameRegisteredIntersectionCount, network.Name, network.IntersectionClasses.Count) +
                                                        Environment.NewLine + Resources.ManuallyRemoveBeforeDeleteNetwork,
                                                        Resources.Warning, MessageBoxButtons.OK,
                                                        MessageBoxIcon.Warning);
                        return;
                    }

                    // Derived networks are looked up in LRS.Networks, which holds the saved
                    // networks, not the list view.
                    var derivedFromNetwork = LRS.Networks.FirstOrDefault(net => net.IsDerived && net.DerivedFromNetwork == network.NetworkId);
                    if (derivedFromNetwork != null)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format(Resources.NetworkNameDerivedNetwork, network.Name, derivedFromNetwork.Name) +
                                        Environment.NewLine + Resources.ManuallyRemoveDerivedNetworkBeforeDeleteNetwork,
                                        Resources.Warning, MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                        return;
                    }
                }
            }

            // The loop runs backwards so the remaining selected indices stay valid after each
            // RemoveAt. Removing from _newNetworks keeps an unsaved network from being created. A
            // saved network disappears from the LRS only when SaveLrs rebuilds LRS.Networks.
            for (int i = lvLrsDatasets.SelectedIndices.Count - 1; i >= 0; i--)
            {
                // The as-cast gives null for a Tag that is not a Network, and removing null from
                // _newNetworks then changes nothing.
                var network = lvLrsDatasets.Items[lvLrsDatasets.SelectedIndices[i]].Tag as Network;
                _newNetworks.Remove(network);
                lvLrsDatasets.Items.RemoveAt(lvLrsDatasets.SelectedIndices[i]);
            }
        }

        /// <summary>
        /// Edits exactly one selected network. Any other number of selected items does nothing.
        /// </summary>
        private void btnEditNetwork_Click(object sender, EventArgs e)
        {
            if (lvLrsDatasets.SelectedIndices.Count != 1)
                return;

            var network = (Network)lvLrsDatasets.Items[lvLrsDatasets.SelectedIndices[0]].Tag;

            // The full list, including the network being edited, goes to the model as its
            // siblings.
            List<Network> existingNetworks = new List<Network>();
            foreach (ListViewItem item in lvLrsDatasets.Items)
            {
                var existingNetwork = (Network)item.Tag;
                existingNetworks.Add(existingNetwork);
            }

            var networkPropertiesController = new NetworkPropertiesModel()
            {
                IsNewNetwork = false,
                LRS = LRS,
                ResultedNetwork = network,
                SiblingNetworks = existingNetworks,
                SiblingLrss = new LrsRepository(LRS.FeatureWorkspace, LRS.UserSchemaPrefix).GetMultipleAsList(minimumProcessingTime: 100)
            };
            // The edit form gets only the model, not the edit session. Its DialogResult is not
            // checked; IsNetworkPropertiesChanged decides whether the list changes.
            NetworkPropertiesForm f = new NetworkPropertiesForm { Model = networkPropertiesController };
            f.ShowDialog(this);
            // The list item is replaced only when the dialog reports a change and the result has a
            // name.
            if ((f.IsNetworkPropertiesChanged) &&
                f.ResultedNetwork != null && !string.IsNullOrEmpty(f.ResultedNetwork.Name))
            {
                var updatedNetwork = f.ResultedNetwork;
                var lvi = lvLrsDatasets.Items[lvLrsDatasets.SelectedIndices[0]];
                // Replacing Tag means the updated object is what SaveLrs puts into LRS.Networks
                // when it rebuilds that list.
                lvi.Tag = updatedNetwork;
                lvi.Text = updatedNetwork.Name;
            }
            // Returns focus to the network list after the dialog closes.
            lvLrsDatasets.Select();
        }

        /// <summary>
        /// Runs the event setup dialog. On OK it attaches the new event to its parent network in
        /// memory and keeps its controller so that SaveLrs can create the event table.
        /// </summary>
        private void btnAddEvent_Click(object sender, EventArgs e)
        {
            EventSetupController tEventSetupController = null;
            try
            {
                // The first network that is not derived is offered as the parent, and this can be
                // null.
                var parentNetwork = LRS.Networks.FirstOrDefault(net => !net.IsDerived);
                var lrsRepository = new LrsRepository(LRS.FeatureWorkspace, LRS.UserSchemaPrefix);
                // The controller starts with the first non-derived network. ParentNetwork is read
                // back from the controller after the dialog, and that network is the one that
                // receives the event.
                tEventSetupController = new EventSetupController(LRS, parentNetwork, lrsRepository);
                // SaveEvent is false, so nothing is written now. SaveLrs stores the event through
                // this controller.
                tEventSetupController.SaveEvent = false;
                Forms.EventSetupForm f = new Forms.EventSetupForm(tEventSetupController) { };
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    // The event is kept only when a parent network exists and the dialog returned
                    // an event with a name. Otherwise OK adds nothing, and the controller is
                    // dropped.
                    if (tEventSetupController.ParentNetwork != null && f.ResultedEvent != null &&
                        !string.IsNullOrEmpty(f.ResultedEvent.Name))
                    {
                        var resultedEvent = f.ResultedEvent;
                        var resultedNetwork = tEventSetupController.ParentNetwork;

                        // The event joins the parent network's EventTables in memory only. Its
                        // table is created later, when SaveLrs runs the stored controller.
                        resultedNetwork.EventTables.Add(resultedEvent);

                        var lvEvent = lvLrsEvents.Items.Add(resultedEvent.Name);
                        lvEvent.Tag = resultedEvent.EventId;
                        lvEvent.SubItems.Add(resultedNetwork.Name);

                        // The rules chosen in the dialog stay on the controller, and SaveLrs
                        // writes them out as EventBehavior rows.
                        tEventSetupController.EventBehaviorRules = f.EventBehaviorRules;
                        // Dictionary.Add throws on a duplicate EventId, which is handled by the
                        // catch below.
                        _eventSetupControllers.Add(resultedEvent.EventId, tEventSetupController);
                    }
                }
            }
            catch (Exception ex)
            {
                // If the controller already created a local feature class for a new event, that
                // class is deleted. A feature class the user picked as input is left alone.
                if (tEventSetupController != null && tEventSetupController.IsNewEvent &&
                    tEventSetupController.EventTable.IsLocal &&
                    !tEventSetupController.IsNewEventInputAFeatureClass)
                {
                    tEventSetupController.ParentLrs.FeatureWorkspace.DeleteDatasets(new List<string>
                    {
                        tEventSetupController.EventTable.FeatureClassName
                    });
                }

                // A cancellation still goes through the cleanup above but shows no error message.
                if (!(ex is OperationCanceledException))
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, Resources.AddNewEventError);
                }
            }
        }

        /// <summary>
        /// Takes the selected events out of _eventSetupControllers, out of their network's
        /// EventTables, and out of the list view.
        /// </summary>
        private void btnRemoveEvent_Click(object sender, EventArgs e)
        {
            // Dropping the controller keeps an unsaved event from being created on save.
            for (int i = 0; i < lvLrsEvents.SelectedIndices.Count; i++)
            {
                var eventId = (Guid)lvLrsEvents.Items[lvLrsEvents.SelectedIndices[i]].Tag;
                if (_eventSetupControllers.ContainsKey(eventId))
            // If event exists in the dictionary then remove it
                    _eventSetupControllers.Remove(eventId);
            }

            // The loop runs backwards so the selected indices stay valid. The event is removed
            // from the first network that contains it.
            for (int i = lvLrsEvents.SelectedIndices.Count - 1; i >= 0; i--)
            {
                var eventId = (Guid)lvLrsEvents.Items[lvLrsEvents.SelectedIndices[i]].Tag;
                foreach (ListViewItem item in lvLrsDatasets.Items)
                {
                    var network = (Network)item.Tag;
                    // Only the first listed network whose EventTables contains the id is changed.
                    // RemoveAll removes every table with that id from that network, and break then
                    // stops the search.
                    if (network.EventTables.Exists(evnt => evnt.EventId == eventId))
                    {
                        for (int j = 0; j < network.EventTables.Count; j++)
                        {
                            if (network.EventTables[j].EventId == eventId)
                            {
                                network.EventTables.RemoveAll(evnt => evnt.EventId == eventId);
                            }
                        }
                        break;
                    }
                }
                // The list row is removed even when no listed network held the event.
                lvLrsEvents.Items.RemoveAt(lvLrsEvents.SelectedIndices[i]);
            }
        }

        /// <summary>
        /// Edits one event on a clone, so the original EventTable is left as it was if the dialog
        /// is cancelled.
        /// </summary>
        private void btnEditEvent_Click(object sender, EventArgs e)
        {
            // Edit needs exactly one selected event. UpdateEventButtonsVisibility enforces the
            // same rule on the button.
            if (lvLrsEvents.SelectedIndices.Count != 1)
                return;

            var eventId = (Guid)lvLrsEvents.Items[lvLrsEvents.SelectedIndices[0]].Tag;

            List<Network> existingNetworks = new List<Network>();
            Network parentNetwork = null;
            EventTable eventTable = null;
            // The loop stops at the first network that holds the event. That network becomes the
            // parent passed to the controller.
            foreach (ListViewItem item in lvLrsDatasets.Items)
            {
                var ridNetwork = (Network)item.Tag;
                existingNetworks.Add(ridNetwork);
                if (ridNetwork.EventTables.Exists(evnt => evnt.EventId == eventId))
                {
                    parentNetwork = ridNetwork;
                    eventTable = parentNetwork.EventTables.Find(evnt => evnt.EventId == eventId);
                    break;
                }
            }

            if (eventTable == null)
                return; // should not happen

            var lrsRepository = new LrsRepository(LRS.FeatureWorkspace, LRS.UserSchemaPrefix);

            // Clone the EventTable so if the cancel button is clicked, we will not have the updates
            EventTable clonedEventTable = eventTable.Clone();

            // This controller is not stored in _eventSetupControllers, so SaveLrs never runs its
            // create path for an edited event.
            var controller = new EventSetupController(LRS, parentNetwork, lrsRepository, clonedEventTable)
            {
                EventSetupDialogTitle = Resources.ALRSEventProperties
            };
            var ed = new UI.EventPropertiesForm(controller);
            if (ed.ShowDialog(this) == DialogResult.OK)
            {
                // On OK the list item shows the clone's name. The Tag keeps the same EventId.
                lvLrsEvents.Items[lvLrsEvents.SelectedIndices[0]].Text = clonedEventTable.Name;
            }
            lvLrsEvents.Select();
        }

        private void lvLrsEvents_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateEventButtonsVisibility();
        }

        /// <summary>
        /// Remove works on any selection, but Edit needs exactly one item. For example, two
        /// selected items enable Remove and disable Edit.
        /// </summary>
        private void UpdateEventButtonsVisibility()
        {
            var isAnythingSelected = lvLrsEvents.SelectedIndices.Count > 0;
            var isOneSelected = lvLrsEvents.SelectedIndices.Count == 1;
            btnRemoveEvent.Enabled = isAnythingSelected;
            btnEditEvent.Enabled = isOneSelected;
        }

        private void txtEmailMessage_TextChanged(object sender, EventArgs e)
        {
            // Shows how many characters are left out of 255. For example, 200 characters shows 55,
            // and the count goes negative past 255.
            lblEmailText.Text = string.Format(Resources.EmailTextAndLength, (255 - txtEmailMessage.Text.Length).ToString());
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Edits since the last Apply are discarded.
            if (_workspaceEditing != null)
                _workspaceEditing.StopEditing(false);
            Close();
        }

        /// <summary>
        /// Saves and keeps the form open, with a fresh edit session for further changes.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            SaveLrs();
            // After a save the title no longer shows the name.
            Text = Resources.LRSProperties;
        }

        /// <summary>
        /// Close runs after SaveLrs returns, including when a check stopped the save early.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            SaveLrs();
            Close();
        }

        /// <summary>
        /// Every check runs before anything is written, so a failed check returns with no changes
        /// made. After that, each feature class created here is recorded in createdFeatureClasses.
        /// If a later step throws, the catch block discards the edit session and deletes those
        /// datasets.
        /// </summary>
        private void SaveLrs()
        {
            var originalCursor = Cursor;
            // The original cursor is put back in finally on every path, including each early
            // return after a failed check.
            Cursor = Cursors.WaitCursor;
            List<string> createdFeatureClasses = new List<string>();
            ProgressDialogObjects cd = null;
            try
            {
                // openDataset is also passed to EventBehaviorRepository when behavior rules are
                // saved below.
                var openDataset = new AdvancedLrsDataset(LrsWorkspace);
                // The LRS tables are created on first save if the workspace does not have them
                // yet.
                if (!openDataset.IsLrsTablesExist())
                {
                    openDataset.CreateLrsTables();
                }
                // FindField returns -1 for a missing field, so a negative index means the mapped
                // roadway id field is absent from the centerline feature class. The next check
                // does the same for the centerline sequence table.
                if (LRS.CenterlineFeatureClass.FindField(LRS.FieldNames.Centerline.RoadwayId) < 0)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Resources.CannotFindFieldFeatureClass, Resources.CenterlineID, LRS.FieldNames.Centerline.RoadwayId, Core.Properties.Resources.Centerline),
                                                    Resources.SaveALRSError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (LRS.CenterlineSequenceTable.FindField(LRS.FieldNames.CenterlineSequence.RoadwayId) < 0)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Resources.CannotFindFieldTable, Resources.CenterlineID, LRS.FieldNames.CenterlineSequence.RoadwayId, Core.Properties.Resources.CenterlineSequence),
                                                        Resources.SaveALRSError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Both values are captured before LRS.ConflictPreventionEnabled and LRS.Networks
                // are overwritten below, because the lock cleanup at the end needs the state from
                // before the save. For example, protection enabled before and unchecked now gives
                // true, together with the ids of the networks as they were before this save.
                var updateConflictPreventionForNetworks = LRS.ConflictPreventionEnabled && !chkEnableConflictPrevention.Checked;
                var networkIdsForConflictPrevention = LRS.Networks.Select(n => n.NetworkId.ToString()).ToList();
                // Turning protection off asks for confirmation, and No returns with nothing saved.
                // Turning it on only shows a warning, and the save goes on.
                if (LRS.ConflictPreventionEnabled && !chkEnableConflictPrevention.Checked)
                {
                    if (System.Windows.Forms.MessageBox.Show(Resources.ConflictPreventionDisabledNotProtected + Environment.NewLine + Environment.NewLine + Resources.ProceedYesNo,
                                                        Resources.Alert, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }
                }
                else if (!LRS.ConflictPreventionEnabled && chkEnableConflictPrevention.Checked)
                {
                    System.Windows.Forms.MessageBox.Show(Resources.EnableConflictPreventionNotProtected,
                                                    Resources.Alert, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // A master version is required only in a versioned workspace.
                if (chkEnableConflictPrevention.Checked && LRS.FeatureWorkspace is IVersionedWorkspace && string.IsNullOrEmpty(cboMasterVersion.Text))
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Resources.NotificationsValue, Resources.InvalidVersionName),
                                                    Resources.SaveALRSError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // An SMTP server needs a sender address. A sender address is checked for format
                // whenever it is filled in, even without a server.
                if (!string.IsNullOrWhiteSpace(txtSMTPServer.Text) && string.IsNullOrWhiteSpace(txtEmailId.Text))
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Resources.NotificationsValue, Resources.InvalidEmailID),
                                                        Resources.SaveALRSError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (!string.IsNullOrWhiteSpace(txtEmailId.Text))
                {
                    try
                    {
                        // A FormatException thrown during the e-mail check is handled the same way
                        // as an address that fails the check.
                        var regularUtilities = new RegexUtilities();
                        if (!regularUtilities.IsValidEmail(txtEmailId.Text))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format(Resources.NotificationsValue, Resources.InvalidEmailID),
                                                            Resources.SaveALRSError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    catch (FormatException)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format(Resources.NotificationsValue, Resources.InvalidEmailID),
                                                         Resources.SaveALRSError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                string invalidMessage;
                // A true result with a message is a warning the user may accept. A false result is
                // an error that blocks the save.
                if (_alrsSetupController.ValidateWizardPage7_RasterDataset(chkUseRaster.Checked, LRS.ElevationRasterName, txtZFactor.Text, out invalidMessage))
                {
                    if (!string.IsNullOrEmpty(invalidMessage))
                    {
                        if (System.Windows.Forms.MessageBox.Show(this, invalidMessage, Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            return;
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(this, _alrsSetupController.ValidationErrorMsg,
                        Resources.SaveALRSError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // The progress dialog is owned by this form's window handle and is given the count
                // of new networks.
                IWin32Window window = new Win32WindowWrapper(Handle);
                cd = new ProgressDialogObjects(Resources.UpdatingALRSProperties, "",
                                                                _newNetworks.Count, true, window.Handle.ToInt32(),
                                                                esriProgressAnimationTypes.esriProgressGlobe);
                cd.StepProgressor.Message = Resources.UpdatingALRSProperties;

                // Update/Create all Events or FeatureClassEvents
                foreach (Guid eventId in _eventSetupControllers.Keys)
                {
                    // Null controllers and controllers for events that already exist are skipped.
                    // Only new events are created in this loop.
                    var tEventSetupController = _eventSetupControllers[eventId];
                    if (tEventSetupController == null || !tEventSetupController.IsNewEvent)
                        continue;

                    // The date fields go in first. If they cannot be added, the exception sends
                    // the whole save to the rollback in the catch block.
                    var tIsAdded = tEventSetupController.AddDateFields();
                    if (!tIsAdded)
                        throw new Exception(Resources.CannotAddFromToDateFields);

                    // Rules are written only when the user set at least one in the dialog.
                    if (!tEventSetupController.EventBehaviorRules.IsEmpty())
                    {
                        //save behavior rules for the event
                        var eventBehaviorRepository = new EventBehaviorRepository(openDataset, LRS.UserSchemaPrefix);
                        // A rule is written for every ActivityTypes value. Activities without a
                        // chosen rule default to MaintainSegment. This only happens when the user
                        // set at least one rule.
                        foreach (ActivityTypes activityType in Enum.GetValues(typeof(ActivityTypes)))
                        {
                            // For example, with a rule set only for one activity type, every other
                            // ActivityTypes value is written as MaintainSegment.
                            EventBehaviorType eventBehaviorType = EventBehaviorType.MaintainSegment;
                            if (tEventSetupController.EventBehaviorRules.ContainsKey(activityType))
                                eventBehaviorType = (EventBehaviorType)tEventSetupController.EventBehaviorRules[activityType];

                            // Each query matches at most the rows for this LRS, network, event and
                            // activity type, so each activity is looked up on its own.
                            var eventBehaviorsQueryFilter = new QueryFilterClass();
                            // GUIDs are written in "B" format and upper case, for example
                            // {0A1B...-...}, with quotes. NetworkId and ActivityType are numbers
                            // and are not quoted. The result looks like: LrsId='{..}' and
                            // NetworkId=3 and EventTableId='{..}' and ActivityType=2.
                            eventBehaviorsQueryFilter.WhereClause =
                                "LrsId='" + LRS.LrsId.ToString("B").ToUpper() + "' and NetworkId=" +
                                tEventSetupController.ParentNetwork.NetworkId + " and EventTableId='" + eventId.ToString("B").ToUpper() +
                                "' and ActivityType=" + (int)activityType;

                            List<EventBehavior> currentEventBehaviors = new List<EventBehavior>(eventBehaviorRepository.GetMultiple(eventBehaviorsQueryFilter));
                            // If a row already exists, the first one is updated. Otherwise a new
                            // row is added, so there is one row per activity after saving.
                            if (currentEventBehaviors.Count > 0)
                            {
                                // Only the first matching row is updated. Any further matches keep
                                // their old behavior type.
                                var currentEventBehavior = currentEventBehaviors[0];
                                currentEventBehavior.BehaviorType = eventBehaviorType;
                                eventBehaviorRepository.Update(currentEventBehavior);
                            }
                            else
                            {
                                // The new row uses the same four keys as the query, so the next
                                // save finds it and updates it.
                                var newEventBehavior = new EventBehavior
                                {
                                    LrsId = LRS.LrsId,
                                    NetworkId = tEventSetupController.ParentNetwork.NetworkId,
                                    EventTableId = eventId,
                                    ActivityType = activityType,
                                    BehaviorType = eventBehaviorType
                                };
                                eventBehaviorRepository.Add(newEventBehavior);
                            }
                        }
                    }

                    try
                    {
                        // Table creation and shape regeneration report to the same progress
                        // dialog.
                        tEventSetupController.CreateOrUpdateEventTable(cd);

                        if (tEventSetupController.RegenerateEventShapes)
                        {
                            tEventSetupController.RegenerateFeatureClassShapes(cd);
                        }
                    }
                    finally
                    {
                        // Handle the cleanup of created tables
                        if (tEventSetupController.IsNewEvent)
                        {
                            // Because finally runs before an exception reaches the outer catch, a
                            // table is recorded for deletion even when its creation threw. Only
                            // tables that are local or featurized, and that did not come from an
                            // existing feature class chosen as input, are recorded.
                            if (tEventSetupController.EventTable.IsLocal || tEventSetupController.FeaturizeExternalEvent)
                            {
                                if (!tEventSetupController.IsNewEventInputAFeatureClass)
                                {
                                    createdFeatureClasses.Add(tEventSetupController.EventTable.FeatureClassName);
                                }
                            }
                        }
                    }
                }
                // The dictionary is cleared so a second Apply does not create the same events
                // again.
                _eventSetupControllers.Clear();

                //Update Lrs.
                LRS.Name = txtName.Text;
                // Like Name just above, these properties change only after every new event has
                // been created. An exception earlier in the save leaves them as they were.
                LRS.Description = txtDescription.Text;
                LRS.ConflictPreventionEnabled = chkEnableConflictPrevention.Checked;
                LRS.DefaultVersionName = cboMasterVersion.Text;
                LRS.AllowLockTransfer = chkAllowLockTransfer.Checked;
                LRS.NotificationSMTPServerName = txtSMTPServer.Text;
                LRS.NotificationSenderEmailId = txtEmailId.Text;
                LRS.NotificationEmailHeader = txtEmailHeader.Text;
                LRS.NotificationEmailText = txtEmailMessage.Text;
                LRS.UseElevationDataset = chkUseRaster.Checked;
                // When the raster is not used, ZFactor is stored as 0 and the raster name as null.
                LRS.ZFactor = chkUseRaster.Checked ? txtZFactor.Text.ToDouble() : 0;
                LRS.ElevationRasterName = chkUseRaster.Checked ? LRS.ElevationRasterName : null;
                // Keeps the dLRSNetworks coded value domain in step with the network list.
                var lrsDomainManager = new DomainManager(LrsWorkspace as IWorkspaceDomains);

                //update networks.
                LRS.Networks.Clear();

                // The list view, not the old LRS.Networks, decides which networks the LRS keeps. A
                // network removed from the list simply does not come back here.
                foreach (ListViewItem item in lvLrsDatasets.Items)
                {
                    var network = (Network)item.Tag;
                    LRS.Networks.Add(network);
                    // Each network id, cast to short, is written with its name to the domain, so a
                    // renamed network gets its new name there.
                    lrsDomainManager.UpdateCodedValue("dLRSNetworks", (short)network.NetworkId, network.Name);
                }

                // New networks get their feature classes only after they are part of LRS.Networks.
                // _newNetworks is cleared afterwards so Apply does not create them again.
                if (_newNetworks.Count > 0)
                {
                    // The progress dialog title changes only when a dialog object exists.
                    if (cd.ProgressDialog != null)
                    {
                        cd.ProgressDialog.Title = Resources.CreatingNetworkFeatureClass;
                    }

                    foreach (Network network in _newNetworks)
                    {
                        try
                        {
                            // Create the network
                            NetworkFeatureClassController.CreateNetworkFC(LRS, network, null, cd);
                        }
                        finally
                        {
                            // Recorded in finally, so a feature class that was only partly created
                            // is still deleted by the outer catch.
                            createdFeatureClasses.Add(network.PersistedFeatureClassName);
                        }
                    }
                    _newNetworks.Clear();
                }

                // The LRS record is written after the new networks have their feature classes.
                new LrsRepository(LrsWorkspace, LRS.UserSchemaPrefix).Update(LRS);
                // The Activities tab control saves its own changes as part of the same edit
                // session.
                eventBehaviorRulesControl1.SaveChanges();

                //now remove the existing locks on the routes if the conflict prevention is set to disable
                //for derived networks as well
                if (updateConflictPreventionForNetworks && networkIdsForConflictPrevention.Count > 0)
                {
                    cd.StepProgressor.Message = Resources.RemovingExistingLocks;
                    IQueryFilter qf = new QueryFilterClass();
                    // For example, networks 1, 2 and 5 give NetworkId IN (1,2,5). The ids are
                    // those captured before LRS.Networks was rebuilt.
                    qf.WhereClause = "NetworkId IN (" + string.Join(",", networkIdsForConflictPrevention.ToArray()) + ")";
                    // Deletes the route lock rows for those networks from the workspace.
                    new RouteLockRepository(LrsWorkspace, LRS.UserSchemaPrefix).Delete(qf);
                    cd.StepProgressor.Message = Resources.UpdatingALRSProperties;
                }

                // Stop editing so that new objects are committed
                if (_workspaceEditing != null)
                {
                    _workspaceEditing.StopEditOperation();
                    _workspaceEditing.StopEditing(true);
                    // Reopening right after the commit leaves the form with an open session for
                    // the next Apply, Cancel or close.
                    _workspaceEditing.StartEditing(true);
                    _workspaceEditing.StartEditOperation();
                }
                // The controls are reloaded from the saved LRS, which also rebuilds both list
                // views.
                SetCurrentProperties();

                // refresh properties in the catalog.
                GxHelper.UpdateConflictPreventionProperties(LRS);

                // Refresh MxDocument
                HelperMethods.RefreshLRSInMXDocument(null, LRS);
            }
            catch (Exception ex)
            {
                //if user canceled during creation, no need to show error message
                if (!(ex is OperationCanceledException))
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, Resources.SaveALRSError);
                }
                // Discard the changes on errors
                if (_workspaceEditing != null)
                {
                    // Stops the session without saving, which discards the writes made since the
                    // last commit. The feature classes recorded before the failure are then
                    // deleted by name from LrsWorkspace.
                    _workspaceEditing.StopEditing(false);
                }

                // Cleanup dirty feature classes
                LrsWorkspace.DeleteDatasets(createdFeatureClasses);
            }
            finally
            {
                // Runs after the early returns, the success path and the catch alike.
                Cursor = originalCursor;
                if ((cd != null) && (cd.ProgressDialog != null))
                {
                    // The progress dialog is hidden only if it was created, which happens after
                    // all the checks have passed.
                    cd.ProgressDialog.HideDialog();
                }
            }
        }

        /// <summary>
        /// txtName is read-only, so its text changes only through code such as
        /// SetCurrentProperties, and the title follows it.
        /// </summary>
        private void txtName_TextChanged(object sender, EventArgs e)
        {
            this.Text = string.Format(Resources.ValueALRSProperties, this.txtName.Text);
        }

        /// <summary>
        /// Hands LRS to the rules control and reloads it on every visit, so it reflects the LRS in
        /// memory.
        /// </summary>
        private void tabPageActivities_Enter(object sender, EventArgs e)
        {
            // The rules control is reloaded each time the tab is entered.
            eventBehaviorRulesControl1.LRS = LRS;
            eventBehaviorRulesControl1.LoadControl();
        }

        private void btnDefineFieldMapping_Click(object sender, EventArgs e)
        {
            // The field names are cloned and the form is read-only, so this dialog cannot change
            // the LRS field mapping.
            var fieldMappingForm = new FieldMappingForm
            {
                CalibrationPointFeatureClass = new NamedFeatureClass(this.LRS.CalibrationPointFeatureClass),
                CenterlineFeatureClass = new NamedFeatureClass(this.LRS.CenterlineFeatureClass),
                CenterlineSequenceTable = new NamedTable(this.LRS.CenterlineSequenceTable),
                RedlineFeatureClass = new NamedFeatureClass(this.LRS.RedlineFeatureClass),
                FieldNames = this.LRS.FieldNames.Clone()
            };
            fieldMappingForm.DisallowEdits();
            // Shown without an owner, and its result is ignored.
            fieldMappingForm.ShowDialog();
        }

        /// <summary>
        /// Runs on every close, including after OK. Since a successful save has already committed
        /// and reopened the session, this drops only the edits made after the last commit.
        /// </summary>
        private void LrsPropertiesForm2_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_workspaceEditing != null)
            {
                _workspaceEditing.StopEditing(false);
            }
        }

        private void tabPageEvents_Enter(object sender, EventArgs e)
        {
            // Events need at least one network in the list.
            btnAddEvent.Enabled = (lvLrsDatasets.Items != null && lvLrsDatasets.Items.Count > 0);
        }

        /// <summary>
        /// Master version, lock transfer and the version label follow the check box. The e-mail
        /// fields do not.
        /// </summary>
        private void chkEnableConflictPrevention_CheckedChanged(object sender, EventArgs e)
        {
            cboMasterVersion.Enabled = chkEnableConflictPrevention.Checked;
            chkAllowLockTransfer.Enabled = chkEnableConflictPrevention.Checked;
            lblMasterVersion.Enabled = chkEnableConflictPrevention.Checked;
        }

        /// <summary>
        /// When GetRasterProperties returns false, the current raster and its text are left as they
        /// were.
        /// </summary>
        private void btnRasterDataset_Click(object sender, EventArgs e)
        {
            IName rasterDatasetName;
            string rasterDatasetNameReadable;
            if (_alrsSetupController.GetRasterProperties(this.Handle, out rasterDatasetName, out rasterDatasetNameReadable))
            {
                // The chosen raster is kept on LRS in memory. SaveLrs stores it, or clears it if
                // the raster box is unchecked.
                LRS.ElevationRasterName = rasterDatasetName;
                txtRasterDataset.Text = rasterDatasetNameReadable;
            }
        }

        /// <summary>
        /// The raster picker and the Z factor box can be used only while elevation is turned on.
        /// </summary>
        private void chkUseRaster_CheckedChanged(object sender, EventArgs e)
        {
            btnRasterDataset.Enabled = chkUseRaster.Checked;
            txtZFactor.Enabled = chkUseRaster.Checked;
        }

        /// <summary>
        /// Disposes the designer component container, then lets the base class dispose the form and
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout that creates every control, places it in table and flow layouts, applies
        /// localized resources and wires the event handlers. The tab pages are added in
        /// LrsPropertiesTab order, with the elevation raster page last, which the constructor
        /// removes on desktop.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LrsPropertiesForm2));
            this.tabsLrsProperties = new TabControl();
            this.tabPageGeneral = new TabPage();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lblName = new Label();
            this.txtDescription = new TextBox();
            this.txtName = new TextBox();
            this.lblType = new Label();
            this.lblDescription = new Label();
            this.tabPageSchema = new TabPage();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.gbxGeodatabaseGeometry = new GroupBox();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.lblCenterlineFeatureclass = new Label();
            this.txtRedlineFeatureClass = new TextBox();
            this.txtCenterlineFeatureClass = new TextBox();
            this.lblRedlineFeatureClass = new Label();
            this.txtCalibrationPointFeatureClass = new TextBox();
            this.lblCalibrationPointFC = new Label();
            this.gbxRelationshipDefinition = new GroupBox();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.lblRelationshipTable = new Label();
            this.txtCenterlineSequenceTable = new TextBox();
            this.btnDefineFieldMapping = new Button();
            this.tabPageNetworks = new TabPage();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.lblDatasetsTitle = new Label();
            this.lvLrsDatasets = new ListView();
            this.chNetwork = new ColumnHeader();
            this.chEvent = new ColumnHeader();
            this.btnEditNetwork = new Button();
            this.btnAddNetwork = new Button();
            this.btnRemoveNetwork = new Button();
            this.tabPageEvents = new TabPage();
            this.tableLayoutPanel10 = new TableLayoutPanel();
            this.lblEventsTitle = new Label();
            this.btnEditEvent = new Button();
            this.btnRemoveEvent = new Button();
            this.btnAddEvent = new Button();
            this.lvLrsEvents = new ListView();
            this.chEventHeader = new ColumnHeader();
            this.chParentNetwork = new ColumnHeader();
            this.tabPageActivities = new TabPage();
            this.tabNotifications = new TabPage();
            this.tableLayoutPanel7 = new TableLayoutPanel();
            this.tableLayoutPanel8 = new TableLayoutPanel();
            this.chkEnableConflictPrevention = new CheckBox();
            this.chkAllowLockTransfer = new CheckBox();
            this.lblMasterVersion = new Label();
            this.cboMasterVersion = new ComboBox();
            this.gbEmailNotifications = new GroupBox();
            this.tableLayoutPanel9 = new TableLayoutPanel();
            this.lblSMTPServer = new Label();
            this.txtEmailMessage = new TextBox();
            this.txtSMTPServer = new TextBox();
            this.lblEmailText = new Label();
            this.lblEmailAddress = new Label();
            this.txtEmailHeader = new TextBox();
            this.txtEmailId = new TextBox();
            this.lblEmailHeader = new Label();
            this.tabElevationRaster = new TabPage();
            this.tableLayoutPanel6 = new TableLayoutPanel();
            this.txtCenterlineZUnits = new TextBox();
            this.chkUseRaster = new CheckBox();
            this.lblRasterDataset = new Label();
            this.lblCenterlineZUnits = new Label();
            this.txtRasterDataset = new TextBox();
            this.txtZFactor = new TextBox();
            this.btnRasterDataset = new Button();
            this.lblZFactor = new Label();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.btnApply = new Button();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.eventBehaviorRulesControl1 = new EventBehaviorRulesControl();
            this.tabsLrsProperties.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tabPageSchema.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.gbxGeodatabaseGeometry.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.gbxRelationshipDefinition.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tabPageNetworks.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.tabPageEvents.SuspendLayout();
            this.tableLayoutPanel10.SuspendLayout();
            this.tabPageActivities.SuspendLayout();
            this.tabNotifications.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.gbEmailNotifications.SuspendLayout();
            this.tableLayoutPanel9.SuspendLayout();
            this.tabElevationRaster.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabsLrsProperties
            // 
            resources.ApplyResources(this.tabsLrsProperties, "tabsLrsProperties");
            this.tabsLrsProperties.Controls.Add(this.tabPageGeneral);
            this.tabsLrsProperties.Controls.Add(this.tabPageSchema);
            this.tabsLrsProperties.Controls.Add(this.tabPageNetworks);
            this.tabsLrsProperties.Controls.Add(this.tabPageEvents);
            this.tabsLrsProperties.Controls.Add(this.tabPageActivities);
            this.tabsLrsProperties.Controls.Add(this.tabNotifications);
            this.tabsLrsProperties.Controls.Add(this.tabElevationRaster);
            this.tabsLrsProperties.Name = "tabsLrsProperties";
            this.tabsLrsProperties.SelectedIndex = 0;
            this.tabsLrsProperties.TabStop = false;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.tabPageGeneral, "tabPageGeneral");
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblName, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtDescription, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.txtName, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblType, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblDescription, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // lblName
            // 
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.Name = "lblName";
            // 
            // txtDescription
            // 
            resources.ApplyResources(this.txtDescription, "txtDescription");
            this.txtDescription.Name = "txtDescription";
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.Name = "txtName";
            this.txtName.ReadOnly = true;
            this.txtName.TextChanged += new EventHandler(this.txtName_TextChanged);
            // 
            // lblType
            // 
            resources.ApplyResources(this.lblType, "lblType");
            this.lblType.Name = "lblType";
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // tabPageSchema
            // 
            this.tabPageSchema.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.tabPageSchema, "tabPageSchema");
            this.tabPageSchema.Name = "tabPageSchema";
            this.tabPageSchema.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.gbxGeodatabaseGeometry, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.gbxRelationshipDefinition, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.btnDefineFieldMapping, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // gbxGeodatabaseGeometry
            // 
            resources.ApplyResources(this.gbxGeodatabaseGeometry, "gbxGeodatabaseGeometry");
            this.gbxGeodatabaseGeometry.Controls.Add(this.tableLayoutPanel3);
            this.gbxGeodatabaseGeometry.Name = "gbxGeodatabaseGeometry";
            this.gbxGeodatabaseGeometry.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.lblCenterlineFeatureclass, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.txtRedlineFeatureClass, 0, 5);
            this.tableLayoutPanel3.Controls.Add(this.txtCenterlineFeatureClass, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.lblRedlineFeatureClass, 0, 4);
            this.tableLayoutPanel3.Controls.Add(this.txtCalibrationPointFeatureClass, 0, 3);
            this.tableLayoutPanel3.Controls.Add(this.lblCalibrationPointFC, 0, 2);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // lblCenterlineFeatureclass
            // 
            resources.ApplyResources(this.lblCenterlineFeatureclass, "lblCenterlineFeatureclass");
            this.lblCenterlineFeatureclass.Name = "lblCenterlineFeatureclass";
            // 
            // txtRedlineFeatureClass
            // 
            resources.ApplyResources(this.txtRedlineFeatureClass, "txtRedlineFeatureClass");
            this.txtRedlineFeatureClass.Name = "txtRedlineFeatureClass";
            this.txtRedlineFeatureClass.ReadOnly = true;
            // 
            // txtCenterlineFeatureClass
            // 
            resources.ApplyResources(this.txtCenterlineFeatureClass, "txtCenterlineFeatureClass");
            this.txtCenterlineFeatureClass.Name = "txtCenterlineFeatureClass";
            this.txtCenterlineFeatureClass.ReadOnly = true;
            // 
            // lblRedlineFeatureClass
            // 
            resources.ApplyResources(this.lblRedlineFeatureClass, "lblRedlineFeatureClass");
            this.lblRedlineFeatureClass.Name = "lblRedlineFeatureClass";
            // 
            // txtCalibrationPointFeatureClass
            // 
            resources.ApplyResources(this.txtCalibrationPointFeatureClass, "txtCalibrationPointFeatureClass");
            this.txtCalibrationPointFeatureClass.Name = "txtCalibrationPointFeatureClass";
            this.txtCalibrationPointFeatureClass.ReadOnly = true;
            // 
            // lblCalibrationPointFC
            // 
            resources.ApplyResources(this.lblCalibrationPointFC, "lblCalibrationPointFC");
            this.lblCalibrationPointFC.Name = "lblCalibrationPointFC";
            // 
            // gbxRelationshipDefinition
            // 
            resources.ApplyResources(this.gbxRelationshipDefinition, "gbxRelationshipDefinition");
            this.gbxRelationshipDefinition.Controls.Add(this.tableLayoutPanel4);
            this.gbxRelationshipDefinition.Name = "gbxRelationshipDefinition";
            this.gbxRelationshipDefinition.TabStop = false;
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.lblRelationshipTable, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.txtCenterlineSequenceTable, 0, 1);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // lblRelationshipTable
            // 
            resources.ApplyResources(this.lblRelationshipTable, "lblRelationshipTable");
            this.lblRelationshipTable.Name = "lblRelationshipTable";
            // 
            // txtCenterlineSequenceTable
            // 
            resources.ApplyResources(this.txtCenterlineSequenceTable, "txtCenterlineSequenceTable");
            this.txtCenterlineSequenceTable.Name = "txtCenterlineSequenceTable";
            this.txtCenterlineSequenceTable.ReadOnly = true;
            // 
            // btnDefineFieldMapping
            // 
            resources.ApplyResources(this.btnDefineFieldMapping, "btnDefineFieldMapping");
            this.btnDefineFieldMapping.Name = "btnDefineFieldMapping";
            this.btnDefineFieldMapping.UseVisualStyleBackColor = true;
            this.btnDefineFieldMapping.Click += new EventHandler(this.btnDefineFieldMapping_Click);
            // 
            // tabPageNetworks
            // 
            this.tabPageNetworks.Controls.Add(this.tableLayoutPanel5);
            resources.ApplyResources(this.tabPageNetworks, "tabPageNetworks");
            this.tabPageNetworks.Name = "tabPageNetworks";
            this.tabPageNetworks.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel5
            // 
            resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
            this.tableLayoutPanel5.Controls.Add(this.lblDatasetsTitle, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.lvLrsDatasets, 0, 1);
            this.tableLayoutPanel5.Controls.Add(this.btnEditNetwork, 1, 3);
            this.tableLayoutPanel5.Controls.Add(this.btnAddNetwork, 1, 1);
            this.tableLayoutPanel5.Controls.Add(this.btnRemoveNetwork, 1, 2);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            // 
            // lblDatasetsTitle
            // 
            resources.ApplyResources(this.lblDatasetsTitle, "lblDatasetsTitle");
            this.tableLayoutPanel5.SetColumnSpan(this.lblDatasetsTitle, 2);
            this.lblDatasetsTitle.Name = "lblDatasetsTitle";
            // 
            // lvLrsDatasets
            // 
            this.lvLrsDatasets.Columns.AddRange(new ColumnHeader[] {
            this.chNetwork,
            this.chEvent});
            resources.ApplyResources(this.lvLrsDatasets, "lvLrsDatasets");
            this.lvLrsDatasets.Name = "lvLrsDatasets";
            this.tableLayoutPanel5.SetRowSpan(this.lvLrsDatasets, 3);
            this.lvLrsDatasets.Sorting = SortOrder.Ascending;
            this.lvLrsDatasets.UseCompatibleStateImageBehavior = false;
            this.lvLrsDatasets.View = View.Details;
            // 
            // chNetwork
            // 
            resources.ApplyResources(this.chNetwork, "chNetwork");
            // 
            // chEvent
            // 
            resources.ApplyResources(this.chEvent, "chEvent");
            // 
            // btnEditNetwork
            // 
            resources.ApplyResources(this.btnEditNetwork, "btnEditNetwork");
            this.btnEditNetwork.Name = "btnEditNetwork";
            this.btnEditNetwork.UseVisualStyleBackColor = true;
            this.btnEditNetwork.Click += new EventHandler(this.btnEditNetwork_Click);
            // 
            // btnAddNetwork
            // 
            resources.ApplyResources(this.btnAddNetwork, "btnAddNetwork");
            this.btnAddNetwork.Name = "btnAddNetwork";
            this.btnAddNetwork.UseVisualStyleBackColor = true;
            this.btnAddNetwork.Click += new EventHandler(this.btnAddNetwork_Click);
            // 
            // btnRemoveNetwork
            // 
            resources.ApplyResources(this.btnRemoveNetwork, "btnRemoveNetwork");
            this.btnRemoveNetwork.Name = "btnRemoveNetwork";
            this.btnRemoveNetwork.UseVisualStyleBackColor = true;
            this.btnRemoveNetwork.Click += new EventHandler(this.btnRemoveNetwork_Click);
            // 
            // tabPageEvents
            // 
            this.tabPageEvents.Controls.Add(this.tableLayoutPanel10);
            resources.ApplyResources(this.tabPageEvents, "tabPageEvents");
            this.tabPageEvents.Name = "tabPageEvents";
            this.tabPageEvents.UseVisualStyleBackColor = true;
            this.tabPageEvents.Enter += new EventHandler(this.tabPageEvents_Enter);
            // 
            // tableLayoutPanel10
            // 
            resources.ApplyResources(this.tableLayoutPanel10, "tableLayoutPanel10");
            this.tableLayoutPanel10.Controls.Add(this.lblEventsTitle, 0, 0);
            this.tableLayoutPanel10.Controls.Add(this.btnEditEvent, 1, 3);
            this.tableLayoutPanel10.Controls.Add(this.btnRemoveEvent, 1, 2);
            this.tableLayoutPanel10.Controls.Add(this.btnAddEvent, 1, 1);
            this.tableLayoutPanel10.Controls.Add(this.lvLrsEvents, 0, 1);
            this.tableLayoutPanel10.Name = "tableLayoutPanel10";
            // 
            // lblEventsTitle
            // 
            resources.ApplyResources(this.lblEventsTitle, "lblEventsTitle");
            this.tableLayoutPanel10.SetColumnSpan(this.lblEventsTitle, 2);
            this.lblEventsTitle.Name = "lblEventsTitle";
            // 
            // btnEditEvent
            // 
            resources.ApplyResources(this.btnEditEvent, "btnEditEvent");
            this.btnEditEvent.Name = "btnEditEvent";
            this.btnEditEvent.UseVisualStyleBackColor = true;
            this.btnEditEvent.Click += new EventHandler(this.btnEditEvent_Click);
            // 
            // btnRemoveEvent
            // 
            resources.ApplyResources(this.btnRemoveEvent, "btnRemoveEvent");
            this.btnRemoveEvent.Name = "btnRemoveEvent";
            this.btnRemoveEvent.UseVisualStyleBackColor = true;
            this.btnRemoveEvent.Click += new EventHandler(this.btnRemoveEvent_Click);
            // 
            // btnAddEvent
            // 
            resources.ApplyResources(this.btnAddEvent, "btnAddEvent");
            this.btnAddEvent.Name = "btnAddEvent";
            this.btnAddEvent.UseVisualStyleBackColor = true;
            this.btnAddEvent.Click += new EventHandler(this.btnAddEvent_Click);
            // 
            // lvLrsEvents
            // 
            this.lvLrsEvents.Columns.AddRange(new ColumnHeader[] {
            this.chEventHeader,
            this.chParentNetwork});
            resources.ApplyResources(this.lvLrsEvents, "lvLrsEvents");
            this.lvLrsEvents.Name = "lvLrsEvents";
            this.tableLayoutPanel10.SetRowSpan(this.lvLrsEvents, 3);
            this.lvLrsEvents.Sorting = SortOrder.Ascending;
            this.lvLrsEvents.UseCompatibleStateImageBehavior = false;
            this.lvLrsEvents.View = View.Details;
            this.lvLrsEvents.SelectedIndexChanged += new EventHandler(this.lvLrsEvents_SelectedIndexChanged);
            // 
            // chEventHeader
            // 
            resources.ApplyResources(this.chEventHeader, "chEventHeader");
            // 
            // chParentNetwork
            // 
            resources.ApplyResources(this.chParentNetwork, "chParentNetwork");
            // 
            // tabPageActivities
            // 
            this.tabPageActivities.Controls.Add(this.eventBehaviorRulesControl1);
            resources.ApplyResources(this.tabPageActivities, "tabPageActivities");
            this.tabPageActivities.Name = "tabPageActivities";
            this.tabPageActivities.UseVisualStyleBackColor = true;
            this.tabPageActivities.Enter += new EventHandler(this.tabPageActivities_Enter);
            // 
            // tabNotifications
            // 
            this.tabNotifications.Controls.Add(this.tableLayoutPanel7);
            resources.ApplyResources(this.tabNotifications, "tabNotifications");
            this.tabNotifications.Name = "tabNotifications";
            this.tabNotifications.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel7
            // 
            resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
            this.tableLayoutPanel7.Controls.Add(this.tableLayoutPanel8, 0, 0);
            this.tableLayoutPanel7.Controls.Add(this.gbEmailNotifications, 0, 1);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            // 
            // tableLayoutPanel8
            // 
            resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
            this.tableLayoutPanel8.Controls.Add(this.chkEnableConflictPrevention, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.chkAllowLockTransfer, 0, 3);
            this.tableLayoutPanel8.Controls.Add(this.lblMasterVersion, 0, 1);
            this.tableLayoutPanel8.Controls.Add(this.cboMasterVersion, 0, 2);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            // 
            // chkEnableConflictPrevention
            // 
            resources.ApplyResources(this.chkEnableConflictPrevention, "chkEnableConflictPrevention");
            this.chkEnableConflictPrevention.Name = "chkEnableConflictPrevention";
            this.chkEnableConflictPrevention.UseVisualStyleBackColor = true;
            this.chkEnableConflictPrevention.CheckedChanged += new EventHandler(this.chkEnableConflictPrevention_CheckedChanged);
            // 
            // chkAllowLockTransfer
            // 
            resources.ApplyResources(this.chkAllowLockTransfer, "chkAllowLockTransfer");
            this.chkAllowLockTransfer.Name = "chkAllowLockTransfer";
            this.chkAllowLockTransfer.UseVisualStyleBackColor = true;
            // 
            // lblMasterVersion
            // 
            resources.ApplyResources(this.lblMasterVersion, "lblMasterVersion");
            this.lblMasterVersion.Name = "lblMasterVersion";
            // 
            // cboMasterVersion
            // 
            resources.ApplyResources(this.cboMasterVersion, "cboMasterVersion");
            this.cboMasterVersion.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboMasterVersion.FormattingEnabled = true;
            this.cboMasterVersion.Name = "cboMasterVersion";
            // 
            // gbEmailNotifications
            // 
            this.gbEmailNotifications.Controls.Add(this.tableLayoutPanel9);
            resources.ApplyResources(this.gbEmailNotifications, "gbEmailNotifications");
            this.gbEmailNotifications.Name = "gbEmailNotifications";
            this.gbEmailNotifications.TabStop = false;
            // 
            // tableLayoutPanel9
            // 
            resources.ApplyResources(this.tableLayoutPanel9, "tableLayoutPanel9");
            this.tableLayoutPanel9.Controls.Add(this.lblSMTPServer, 0, 0);
            this.tableLayoutPanel9.Controls.Add(this.txtEmailMessage, 0, 7);
            this.tableLayoutPanel9.Controls.Add(this.txtSMTPServer, 0, 1);
            this.tableLayoutPanel9.Controls.Add(this.lblEmailText, 0, 6);
            this.tableLayoutPanel9.Controls.Add(this.lblEmailAddress, 0, 2);
            this.tableLayoutPanel9.Controls.Add(this.txtEmailHeader, 0, 5);
            this.tableLayoutPanel9.Controls.Add(this.txtEmailId, 0, 3);
            this.tableLayoutPanel9.Controls.Add(this.lblEmailHeader, 0, 4);
            this.tableLayoutPanel9.Name = "tableLayoutPanel9";
            // 
            // lblSMTPServer
            // 
            resources.ApplyResources(this.lblSMTPServer, "lblSMTPServer");
            this.lblSMTPServer.Name = "lblSMTPServer";
            // 
            // txtEmailMessage
            // 
            resources.ApplyResources(this.txtEmailMessage, "txtEmailMessage");
            this.txtEmailMessage.Name = "txtEmailMessage";
            this.txtEmailMessage.TextChanged += new EventHandler(this.txtEmailMessage_TextChanged);
            // 
            // txtSMTPServer
            // 
            resources.ApplyResources(this.txtSMTPServer, "txtSMTPServer");
            this.txtSMTPServer.Name = "txtSMTPServer";
            // 
            // lblEmailText
            // 
            resources.ApplyResources(this.lblEmailText, "lblEmailText");
            this.lblEmailText.Name = "lblEmailText";
            // 
            // lblEmailAddress
            // 
            resources.ApplyResources(this.lblEmailAddress, "lblEmailAddress");
            this.lblEmailAddress.Name = "lblEmailAddress";
            // 
            // txtEmailHeader
            // 
            resources.ApplyResources(this.txtEmailHeader, "txtEmailHeader");
            this.txtEmailHeader.Name = "txtEmailHeader";
            // 
            // txtEmailId
            // 
            resources.ApplyResources(this.txtEmailId, "txtEmailId");
            this.txtEmailId.Name = "txtEmailId";
            // 
            // lblEmailHeader
            // 
            resources.ApplyResources(this.lblEmailHeader, "lblEmailHeader");
            this.lblEmailHeader.Name = "lblEmailHeader";
            // 
            // tabElevationRaster
            // 
            this.tabElevationRaster.Controls.Add(this.tableLayoutPanel6);
            resources.ApplyResources(this.tabElevationRaster, "tabElevationRaster");
            this.tabElevationRaster.Name = "tabElevationRaster";
            this.tabElevationRaster.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel6
            // 
            resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
            this.tableLayoutPanel6.Controls.Add(this.txtCenterlineZUnits, 0, 6);
            this.tableLayoutPanel6.Controls.Add(this.chkUseRaster, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.lblRasterDataset, 0, 1);
            this.tableLayoutPanel6.Controls.Add(this.lblCenterlineZUnits, 0, 5);
            this.tableLayoutPanel6.Controls.Add(this.txtRasterDataset, 0, 2);
            this.tableLayoutPanel6.Controls.Add(this.txtZFactor, 0, 4);
            this.tableLayoutPanel6.Controls.Add(this.btnRasterDataset, 1, 2);
            this.tableLayoutPanel6.Controls.Add(this.lblZFactor, 0, 3);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            // 
            // txtCenterlineZUnits
            // 
            resources.ApplyResources(this.txtCenterlineZUnits, "txtCenterlineZUnits");
            this.txtCenterlineZUnits.Name = "txtCenterlineZUnits";
            // 
            // chkUseRaster
            // 
            resources.ApplyResources(this.chkUseRaster, "chkUseRaster");
            this.tableLayoutPanel6.SetColumnSpan(this.chkUseRaster, 2);
            this.chkUseRaster.Name = "chkUseRaster";
            this.chkUseRaster.UseVisualStyleBackColor = true;
            this.chkUseRaster.CheckedChanged += new EventHandler(this.chkUseRaster_CheckedChanged);
            // 
            // lblRasterDataset
            // 
            resources.ApplyResources(this.lblRasterDataset, "lblRasterDataset");
            this.lblRasterDataset.Name = "lblRasterDataset";
            // 
            // lblCenterlineZUnits
            // 
            resources.ApplyResources(this.lblCenterlineZUnits, "lblCenterlineZUnits");
            this.lblCenterlineZUnits.Name = "lblCenterlineZUnits";
            // 
            // txtRasterDataset
            // 
            resources.ApplyResources(this.txtRasterDataset, "txtRasterDataset");
            this.txtRasterDataset.Name = "txtRasterDataset";
            // 
            // txtZFactor
            // 
            resources.ApplyResources(this.txtZFactor, "txtZFactor");
            this.txtZFactor.Name = "txtZFactor";
            // 
            // btnRasterDataset
            // 
            resources.ApplyResources(this.btnRasterDataset, "btnRasterDataset");
            this.btnRasterDataset.Name = "btnRasterDataset";
            this.btnRasterDataset.UseVisualStyleBackColor = true;
            this.btnRasterDataset.Click += new EventHandler(this.btnRasterDataset_Click);
            // 
            // lblZFactor
            // 
            resources.ApplyResources(this.lblZFactor, "lblZFactor");
            this.lblZFactor.Name = "lblZFactor";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new EventHandler(this.btnApply_Click);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.btnApply);
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOk);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // eventBehaviorRulesControl1
            // 
            resources.ApplyResources(this.eventBehaviorRulesControl1, "eventBehaviorRulesControl1");
            this.eventBehaviorRulesControl1.EventName = null;
            this.eventBehaviorRulesControl1.EventTableId = new Guid("00000000-0000-0000-0000-000000000000");
            this.eventBehaviorRulesControl1.IsEventLayerVisible = true;
            this.eventBehaviorRulesControl1.LRS = null;
            this.eventBehaviorRulesControl1.Name = "eventBehaviorRulesControl1";
            this.eventBehaviorRulesControl1.NetworkId = -1;
            this.eventBehaviorRulesControl1.StoreReferentEvents = false;
            this.eventBehaviorRulesControl1.TabStop = false;
            // 
            // LrsPropertiesForm2
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.tabsLrsProperties);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LrsPropertiesForm2";
            this.ShowInTaskbar = false;
            this.FormClosed += new FormClosedEventHandler(this.LrsPropertiesForm2_FormClosed);
            this.Load += new EventHandler(this.BuildLrsForm_Load);
            this.tabsLrsProperties.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tabPageSchema.ResumeLayout(false);
            this.tabPageSchema.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.gbxGeodatabaseGeometry.ResumeLayout(false);
            this.gbxGeodatabaseGeometry.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.gbxRelationshipDefinition.ResumeLayout(false);
            this.gbxRelationshipDefinition.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.tabPageNetworks.ResumeLayout(false);
            this.tabPageNetworks.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.tabPageEvents.ResumeLayout(false);
            this.tabPageEvents.PerformLayout();
            this.tableLayoutPanel10.ResumeLayout(false);
            this.tableLayoutPanel10.PerformLayout();
            this.tabPageActivities.ResumeLayout(false);
            this.tabNotifications.ResumeLayout(false);
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            this.gbEmailNotifications.ResumeLayout(false);
            this.gbEmailNotifications.PerformLayout();
            this.tableLayoutPanel9.ResumeLayout(false);
            this.tableLayoutPanel9.PerformLayout();
            this.tabElevationRaster.ResumeLayout(false);
            this.tabElevationRaster.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components;
        /// <summary>
        /// The order in which pages are added to this control fixes the values of LrsPropertiesTab.
        /// </summary>
        private TabControl tabsLrsProperties;
        private TabPage tabPageGeneral;
        private TabPage tabPageNetworks;
        private TabPage tabPageEvents;
        private TabPage tabPageActivities;
        private Label lblType;
        private Label lblName;
        private Button btnRemoveNetwork;
        private Button btnAddNetwork;
        /// <summary>
        /// Items hold Network objects in Tag. SaveLrs saves this list, not the earlier
        /// LRS.Networks.
        /// </summary>
        private ListView lvLrsDatasets;
        private ColumnHeader chNetwork;
        private Label lblDatasetsTitle;
        private Button btnOk;
        private Button btnCancel;
        private Button btnApply;
        private ColumnHeader chEvent;
        private TabPage tabPageSchema;
        private TextBox txtDescription;
        private Label lblDescription;
        private TextBox txtName;
        private GroupBox gbxRelationshipDefinition;
        private Label lblRelationshipTable;
        private GroupBox gbxGeodatabaseGeometry;
        private Label lblCenterlineFeatureclass;
        private Button btnRemoveEvent;
        private Button btnAddEvent;
        /// <summary>
        /// Items hold EventId Guids in Tag, with the parent network name in the second column.
        /// </summary>
        private ListView lvLrsEvents;
        private ColumnHeader chEventHeader;
        private Label lblEventsTitle;
        private Label lblCalibrationPointFC;
        private ColumnHeader chParentNetwork;
        private Button btnEditEvent;
        private Button btnEditNetwork;
        private Label lblRedlineFeatureClass;
        /// <summary>
        /// Reloaded with LRS each time the Activities tab is entered, and saved by SaveLrs.
        /// </summary>
        private EventBehaviorRulesControl eventBehaviorRulesControl1;
        private Button btnDefineFieldMapping;
        private TextBox txtCenterlineSequenceTable;
        private TextBox txtRedlineFeatureClass;
        private TextBox txtCalibrationPointFeatureClass;
        private TextBox txtCenterlineFeatureClass;
        private TabPage tabNotifications;
        private GroupBox gbEmailNotifications;
        /// <summary>
        /// Its length sets the remaining character count shown in lblEmailText.
        /// </summary>
        private TextBox txtEmailMessage;
        private TextBox txtEmailHeader;
        private TextBox txtEmailId;
        private TextBox txtSMTPServer;
        private Label lblEmailAddress;
        private Label lblEmailText;
        private Label lblEmailHeader;
        private Label lblSMTPServer;
        /// <summary>
        /// Uses the DropDownList style, so Text stays empty unless a listed version is selected.
        /// </summary>
        private ComboBox cboMasterVersion;
        private Label lblMasterVersion;
        private CheckBox chkEnableConflictPrevention;
        private CheckBox chkAllowLockTransfer;
        /// <summary>
        /// The constructor removes this page from the tab control on desktop.
        /// </summary>
        private TabPage tabElevationRaster;
        private TextBox txtCenterlineZUnits;
        private Label lblCenterlineZUnits;
        private TextBox txtZFactor;
        private Label lblZFactor;
        private Button btnRasterDataset;
        private TextBox txtRasterDataset;
        private Label lblRasterDataset;
        private CheckBox chkUseRaster;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private TableLayoutPanel tableLayoutPanel4;
        private TableLayoutPanel tableLayoutPanel5;
        private TableLayoutPanel tableLayoutPanel6;
        private TableLayoutPanel tableLayoutPanel7;
        private TableLayoutPanel tableLayoutPanel8;
        private TableLayoutPanel tableLayoutPanel9;
        private TableLayoutPanel tableLayoutPanel10;
        private FlowLayoutPanel flowLayoutPanel1;
    }
}
