/*
 * Edits an event table definition in a tabbed dialog whose property pages all work on the same
 * ResultedEvent taken from the shared EventSetupController. The constructor hands the controller's
 * LRS, parent network, event and new-event flag to each page, then removes tabs that do not apply
 * to an existing event. Any PropertyChanged on the event, or a network change on the General page,
 * sets IsDirty, which enables Apply. Apply and OK validate the pages in a fixed order, clear field
 * names for options that are off, then SaveLRS puts the event into its parent network's list,
 * creates or updates the table, saves behavior rules and the LRS inside an edit session, and
 * commits or rolls back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Controls;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventPropertiesForm : Form
    {
        #region Class level members
        /// <summary>
        /// Passed to MessageBoxHelper so save errors are logged as well as shown.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the LRS, parent network, event table, new-event flag and repository; when the
        /// constructor receives null it leaves every page unwired.
        /// </summary>
        private readonly EventSetupController _eventSetupController;
        /// <summary>
        /// One instance shared by reference with every page that is handed ResultedEvent, so page
        /// edits land directly on it.
        /// </summary>
        private EventTable _resultedEvent;
        private bool _isDirty;
        #endregion

        public EventTable ResultedEvent
        {
            get { return _resultedEvent; }
            // Subscribing here means any property change made through any page marks the form
            // dirty; a null value leaves nothing subscribed.
            private set
            {
                _resultedEvent = value;
                if (null != _resultedEvent)
                {
                    _resultedEvent.PropertyChanged += resultedEvent_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any change, whatever the property, sets IsDirty to true and so enables Apply.
        /// </summary>
        void resultedEvent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Setting the flag keeps btnApply.Enabled in step: a successful save sets it false, a
        /// property or network change sets it true.
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;
                btnApply.Enabled = _isDirty;
            }
        }

        public EventPropertiesForm(EventSetupController eventSetupController)
        {
            // Must run first, because the page fields configured below are created inside
            // InitializeComponent.
            InitializeComponent();

            GlobalizationHelper.SetRightToLeft(this);


            _eventSetupController = eventSetupController;
            if (null != _eventSetupController)
            {
                // If setupController.EventSetupDialogTitle has a non-empty string value, use it
                if (!String.IsNullOrEmpty(eventSetupController.EventSetupDialogTitle))
                {
                    Text = eventSetupController.EventSetupDialogTitle;
                }


                if (_eventSetupController.IsNewEvent)
                {
                    // A new event gets a fresh EventCreationProperties object, and the pages here
                    // receive that same object the controller holds.
                    _eventSetupController.EventCreationProperties = new EventCreationProperties();
                    eventDefinitionNamePropertyPage1.EventCreationProperties = _eventSetupController.EventCreationProperties;
                    eventFeatureClassFieldsPropertyPage1.EventCreationProperties = _eventSetupController.EventCreationProperties;
                    eventFeatureClassFieldsPropertyPage1.EventCreationProperties = _eventSetupController.EventCreationProperties;
                }

                // Set before wiring the pages so each receives the same instance, and so the
                // dirty-tracking subscription is in place.
                ResultedEvent = _eventSetupController.EventTable;

                eventDefinitionNamePropertyPage1.LRS = _eventSetupController.ParentLrs;
                eventDefinitionNamePropertyPage1.Networks = _eventSetupController.ParentLrs.Networks;
                eventDefinitionNamePropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;

                eventDefinitionNamePropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;
                eventDefinitionNamePropertyPage1.ResultedEvent = ResultedEvent;

                eventLateralOffsetPropertyPage1.ResultedEvent = ResultedEvent;

                eventFeatureClassFieldsPropertyPage1.LRS = _eventSetupController.ParentLrs;
                eventFeatureClassFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
                eventFeatureClassFieldsPropertyPage1.ResultedEvent = ResultedEvent;
                eventFeatureClassFieldsPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;

                eventDerivedNetworkFieldsPropertyPage1.LRS = _eventSetupController.ParentLrs;
                eventDerivedNetworkFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
                eventDerivedNetworkFieldsPropertyPage1.ResultedEvent = ResultedEvent;
                eventDerivedNetworkFieldsPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;

                eventStationingFieldsPropertyPage1.LRS = _eventSetupController.ParentLrs;
                eventStationingFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
                eventStationingFieldsPropertyPage1.ResultedEvent = ResultedEvent;
                eventStationingFieldsPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;

                eventReferentLocationFieldsPropertyPage1.LRS = _eventSetupController.ParentLrs;
                eventReferentLocationFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
                eventReferentLocationFieldsPropertyPage1.ResultedEvent = ResultedEvent;
                eventReferentLocationFieldsPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;

                eventBehaviorRulesPropertyPage1.LRS = _eventSetupController.ParentLrs;
                // This check comes before the first read of ParentNetwork.NetworkId; throwing here
                // fails construction, so no form is returned.
                if (null == _eventSetupController.ParentNetwork)
                {
                    throw new LrsException(Resources.ParentALRSNetworkNotSpecified);
                }
                eventBehaviorRulesPropertyPage1.NetworkId = _eventSetupController.ParentNetwork.NetworkId;
                eventBehaviorRulesPropertyPage1.EventTableId = ResultedEvent.EventId;
                eventBehaviorRulesPropertyPage1.EventName = ResultedEvent.Name;
                eventBehaviorRulesPropertyPage1.IsPointEvent = ResultedEvent.IsPointEvent;
                // Referent behavior is shown for every new event, and for an existing one only
                // when it stores referent locations with its records.
                eventBehaviorRulesPropertyPage1.StoreReferentEvents = (_eventSetupController.IsNewEvent || ResultedEvent.StoreReferentLocationWithEventRecords);
                eventBehaviorRulesPropertyPage1.IsEventLayerVisible = false;
                // Called after all the properties above are set so the page refreshes with their
                // final values.
                eventBehaviorRulesPropertyPage1.RefreshControl();

                // Tabs are removed only for existing events; a new event keeps all seven designer
                // tabs.
                if (!_eventSetupController.IsNewEvent)
                {
                    Network derivedNetwork = _eventSetupController.ParentLrs.FindDerivedNetwork(_eventSetupController.ParentNetwork.NetworkId);
                    if (!_eventSetupController.ParentNetwork.SupportsLines || (null == derivedNetwork))
                    {
                        // Looked up by Name, which the designer sets to "DerivedMeasures";
                        // IndexOfKey returns -1 when absent, hence the guard.
                        int index = tabControl1.TabPages.IndexOfKey("DerivedMeasures");
                        if (index != -1)
                        {
                            tabControl1.TabPages.RemoveAt(index);
                        }
                    }

                    // Tabs start as General, Properties, DerivedMeasures, Stationing, Referents,
                    // Behaviors, PerpendicularOffset. A local event loses the last one,
                    // PerpendicularOffset. Otherwise Count-3 is removed twice: with 7 tabs that is
                    // index 4 (Referents), then index 3 of 6 (Stationing); with DerivedMeasures
                    // already gone, index 3 of 6 (Referents), then index 2 of 5 (Stationing), so
                    // both cases drop the same two tabs.
                    if (ResultedEvent.IsLocal)
                    {
                        tabControl1.TabPages.RemoveAt(tabControl1.TabPages.Count - 1);
                    }
                    else
                    {
                        tabControl1.TabPages.RemoveAt(tabControl1.TabPages.Count - 3);
                        tabControl1.TabPages.RemoveAt(tabControl1.TabPages.Count - 3);
                    }
                }

                // Runs last, once the name page has its LRS, networks, parent network, event and
                // new-event flag.
                eventDefinitionNamePropertyPage1.InitializeControls();
            }
        }

        /// <summary>
        /// Builds no controls, since InitializeComponent is not called, and cannot be used outside
        /// the class.
        /// </summary>
        private EventPropertiesForm()
        {
        }

        /// <summary>
        /// Releases the designer's component container before the base form disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Event Handlers

        private void EventPropertiesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// The controller is updated first so the feature class fields page and behavior rules page
        /// read its new parent network; the other pages are not reassigned here.
        /// </summary>
        private void eventDefinitionNamePropertyPage1_NetworkChanged(object sender, NetworkChangedArgs e)
        {
            _eventSetupController.ChangeParentNetwork(e.Network);

            eventFeatureClassFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;

            eventBehaviorRulesPropertyPage1.NetworkId = _eventSetupController.ParentNetwork.NetworkId;

            IsDirty = true;
        }

        #endregion

        #region Events - Buttons
        /// <summary>
        /// The dialog closes with OK only after a successful save; a failed validation leaves it
        /// open for correction.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (!SaveEventProperties()) return;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The result is ignored because SaveEventProperties reports its own errors; the dialog
        /// stays open either way.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            SaveEventProperties();
        }

        /// <summary>
        /// The designer also sets this button's DialogResult to Cancel; nothing is saved here.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion

        /// <summary>
        /// Get the property values from the UI and validate everything lines up before saving the user's edits to the Event definition.
        /// </summary>
        /// <returns>true if no problems</returns>
        private bool SaveEventProperties()
        {
            // The previous cursor is restored in finally, so early returns from failed validation
            // also restore it.
            var existingCursor = Cursor;
            Cursor = Cursors.WaitCursor;

            try
            {
                // The first page that fails validation stops the save; nothing is written and
                // IsDirty keeps its value.
                if (!eventDefinitionNamePropertyPage1.ValidateControl()) return false;
                if (!eventFeatureClassFieldsPropertyPage1.ValidateControl()) return false;
                if (!eventDerivedNetworkFieldsPropertyPage1.ValidateControl()) return false;
                if (!eventStationingFieldsPropertyPage1.ValidateControl()) return false;
                if (!eventReferentLocationFieldsPropertyPage1.ValidateControl()) return false;
                if (!eventLateralOffsetPropertyPage1.ValidateControl()) return false;

                // Field names for options that are switched off are cleared so stale values from
                // the pages are not saved with the event.
                if (!ResultedEvent.StoreReferentLocationWithEventRecords)
                {
                    ResultedEvent.FromReferentMethodFieldName = string.Empty;
                    ResultedEvent.FromReferentLocationFieldName = string.Empty;
                    ResultedEvent.FromReferentOffsetFieldName = string.Empty;
                    ResultedEvent.ToReferentMethodFieldName = string.Empty;
                    ResultedEvent.ToReferentLocationFieldName = string.Empty;
                    ResultedEvent.ToReferentOffsetFieldName = string.Empty;
                }

                // Station fields are kept only for the StationingReferentialOffsets type; any
                // other type clears all four.
                if (ResultedEvent.ReferenceOffsetType != EventReferenceOffsetType.StationingReferentialOffsets)
                {
                    ResultedEvent.AheadStationField = string.Empty;
                    ResultedEvent.BackStationField = string.Empty;
                    ResultedEvent.StationMeasureDecreaseValues = "";
                    ResultedEvent.StationMeasureIncreaseField = "";
                }

                // A route-spanning event on a network without line support keeps no to-route
                // field.
                if (ResultedEvent.CanSpanRoutes && !_eventSetupController.ParentNetwork.SupportsLines)
                {
                    ResultedEvent.ToRouteIdFieldName = "";
                }



                SaveLRS();

                IsDirty = false;
                return true;
            }
            catch (Exception ex)
            {
                // Setting DialogResult on a form shown with ShowDialog closes it, so a failed save
                // ends the dialog as Cancel; OperationCanceledException closes it without an error
                // message.
                DialogResult = DialogResult.Cancel;
                if (!(ex is OperationCanceledException))
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
                }

                _eventSetupController.ParentLrs.RefreshLrs();
                return false;
            }
            finally
            {
                Cursor = existingCursor;
            }
        }

        /// <summary>
        /// Save the user's work to gdb and to the UI LRS object
        /// </summary>
        private void SaveLRS()
        {
            // Nothing is written unless there is a controller and its SaveEvent flag is set.
            if (null != _eventSetupController)
            {
                if (_eventSetupController.SaveEvent)
                {
                    // Finds the LRS network whose id matches the parent network and replaces the
                    // event entry with the same EventId by ResultedEvent.
                    foreach (Network network in _eventSetupController.ParentLrs.Networks)
                    {
                        if (network.NetworkId == _eventSetupController.ParentNetwork.NetworkId)
                        {
                            bool foundInParentNetwork = false;
                            for (int i = 0; i < network.EventTables.Count; i++)
                            {
                                if (network.EventTables[i].EventId == ResultedEvent.EventId)
                                {
                                    network.EventTables[i] = ResultedEvent;
                                    foundInParentNetwork = true;
                                    break;
                                }
                            }

                            // If not found in new parent network, find it and update networkId property.
                            if (!foundInParentNetwork)
                            {
                                Network currentParentNetwork = _eventSetupController.ParentLrs.Networks.Find(
                                    delegate(Network net)
                                    {
                                        foreach (EventTable evtTbl in net.EventTables)
                                        {
                                            if (evtTbl.EventId.Equals(ResultedEvent.EventId))
                                            {
                                                return true;
                                            }
                                        }
                                        return false;
                                    });

                                int newIndex = currentParentNetwork.EventTables.FindIndex(
                                    delegate(EventTable evt)
                                    {
                                        return evt.EventId.Equals(ResultedEvent.EventId);
                                    });
                                currentParentNetwork.EventTables.RemoveAt(newIndex);
                                _eventSetupController.ParentNetwork.EventTables.Add(ResultedEvent);
                            }
                            // Only the first network with a matching id is handled.
                            break;
                        }
                    }

                    WorkspaceEditing workspaceEditing = null;
                    Win32WindowWrapper win32WindowWrapper = new Win32WindowWrapper(Handle);
                    IntPtr windowHandle = win32WindowWrapper.Handle;
                    // The progress dialog is owned by this form's window handle and is hidden
                    // again in finally.
                    ProgressDialogObjects progDlg = new ProgressDialogObjects("", "", 1, true, (int) windowHandle, esriProgressAnimationTypes.esriProgressGlobe);

                    try
                    {
                        // create event tables
                        _eventSetupController.CreateOrUpdateEventTable(progDlg);

                        // start edit session
                        workspaceEditing = new WorkspaceEditing(_eventSetupController.ParentLrs.FeatureWorkspace as IWorkspaceEdit2);
                        workspaceEditing.StartEditing(true);
                        workspaceEditing.StartEditOperation();

                        // associate behavior rules
                        eventBehaviorRulesPropertyPage1.SaveChanges();

                        // always do this after assigning behavior rules
                        var targetEventIndex = _eventSetupController.ParentNetwork.EventTables.FindIndex(
                            delegate(EventTable evt)
                            {
                                return evt.EventId == ResultedEvent.EventId;
                            });

                        _eventSetupController.ParentNetwork.EventTables[targetEventIndex] = ResultedEvent.Clone();

                        // save
                        _eventSetupController.ParentLrsRepository.Update(_eventSetupController.ParentLrs);

                        // save edits
                        if (progDlg.StepProgressor != null)
                        {
                            // Cancel is disabled before commit, and DoEvents lets the new message
                            // paint while edits are saved.
                            progDlg.ProgressDialog.CancelEnabled = false;
                            progDlg.StepProgressor.Message = Resources.CommittingEdits;
                            System.Windows.Forms.Application.DoEvents();     //keeps user interface responding
                        }

                        // The edit operation is stopped before the session, which is stopped with
                        // save set to true.
                        workspaceEditing.StopEditOperation();
                        workspaceEditing.StopEditing(true);
                    }
                    catch (Exception)
                    {
                        // Stopping with false discards the session's edits; when the failure came
                        // before the session started there is none to stop. The exception is
                        // rethrown for SaveEventProperties to report.
                        if (progDlg.StepProgressor != null && progDlg.ProgressDialog != null)
                        {
                            progDlg.ProgressDialog.CancelEnabled = false;
                            progDlg.StepProgressor.Message = Resources.RollingBackEdits;
                        }

                        if (workspaceEditing != null)
                        {
                            workspaceEditing.StopEditing(false);
                        }

                        throw;
                    }
                    finally
                    {
                        if (progDlg.ProgressDialog != null)
                        {
                            progDlg.ProgressDialog.HideDialog();
                        }
                    }
                }
            }
        }

    }
}
