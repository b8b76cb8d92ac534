/*
 * A wizard form that builds or edits one event table definition of an LRS network and then saves
 * it through the EventSetupController passed to its constructor. The constructor hands the
 * controller's LRS, parent network and EventTable to every property page, so all pages edit the
 * one ResultedEvent object. Each page's CloseFromNext or CloseFromBack handler validates its page
 * and sets e.Page to steer the route, which depends on internal or external events, on whether a
 * derived network exists and on the offset type. The last page reached calls
 * SaveEventAndCloseWizard, which clears unused fields, takes route locks for new internal events
 * and runs SaveLRS. The shared _isValidated flag then lets wizard1_CloseFromFinish cancel Finish
 * or offer the Append Events tool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.GeoprocessingUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Controls;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    public partial class EventSetupForm : Form
    {

        #region Members

        /// <summary>
        /// Class-wide NLog logger, passed to the error message box helper and used when launching
        /// the Append Events tool fails.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the LRS, parent network, event table and save operations; assigned once in the
        /// constructor and may be null only if the caller passes null.
        /// </summary>
        private readonly EventSetupController _eventSetupController;
        /// <summary>
        /// Cache behind DerivedNetwork; stays null until a lookup finds a derived network for the
        /// parent network.
        /// </summary>
        private Network _derivedNetwork;

        #endregion

        #region Life Cycle

        /// <summary>
        /// Configures the pages from the controller in a fixed order: labels, product-dependent
        /// visibility, creation properties, page inputs, then behavior rules, which need a non-null
        /// parent network.
        /// </summary>
        public EventSetupForm(EventSetupController eventSetupController)
        {
            // Must run first, because every following line sets properties on controls that
            // InitializeComponent creates.
            InitializeComponent();

            GlobalizationHelper.SetRightToLeft(this);

            rbInternalEvent.SetSize();
            rbExternalEvent.SetSize();

            headerEventType.Title = Properties.Resources.GeneralEventProperties;
            headerEventType.Description = Properties.Resources.GeneralEventProperties;
            headerGeneralProperties.Title = Properties.Resources.GeneralEventProperties;
            headerGeneralProperties.Description = Properties.Resources.EventPropertiesFeatureClassNameAlias;
            infoPage1.PageTitle = Properties.Resources.WelcomeToALRSEventSetup;
            headerUnderConstruction.Title = Properties.Resources.UnderConstruction;
            infoPage1.PageText = Properties.Resources.WizardCreateALRSEvent;
            headerLateralOffset.Title = Properties.Resources.PerpendicularOffsetOptional;
            headerLateralOffset.Description = Properties.Resources.SelectPerpendicularOffsetProperties;
            headerEventBehaviorRules.Title = Properties.Resources.EventBehaviorRules;
            headerEventBehaviorRules.Description = Properties.Resources.BehaviorRulesSpecify;
            headerNormalEvent2.Title = Properties.Resources.EventReferentOffsetFieldSettings;
            headerNormalEvent2.ResizeTitle();
            headerNormalEvent2.Description = Properties.Resources.MapFieldsStoreReferenceOffset;
            header1.Title = Properties.Resources.EventStationingFieldSettings;
            header1.Description = Properties.Resources.MapFieldsStoreStationing;
            header3.Title = Properties.Resources.DerivedNetworkFieldSettings;
            header3.Description = Properties.Resources.DerivedNetworkFieldSettingsDescription;
            header2.Title = Properties.Resources.GeneralEventProperties;
            header2.Description = Properties.Resources.EventPropertiesGeometryTypeKeyFields;

            // The external event radio button and its explanation panel are shown for every
            // product type except Core.
            var showExtEventOpts = ProductEnvironment.GetProductType() != ProductType.Core;
            rbExternalEvent.Visible = showExtEventOpts;
            pnlExternalEvent.Visible = showExtEventOpts;

            _eventSetupController = eventSetupController;

            // With no controller, the form keeps only the designer defaults and the localized
            // labels set above.
            if (_eventSetupController == null) return;

            if (!String.IsNullOrEmpty(eventSetupController.EventSetupDialogTitle))
                Text = eventSetupController.EventSetupDialogTitle;

            if (_eventSetupController.IsNewEvent)
            {
                // A new event gets a fresh EventCreationProperties, and the same instance is
                // handed to the name page and the field page so both read and write one set of
                // creation settings.
                _eventSetupController.EventCreationProperties = new EventCreationProperties();

                eventDefinitionNamePropertyPage1.EventCreationProperties = _eventSetupController.EventCreationProperties;
                eventFeatureClassFieldsPropertyPage1.EventCreationProperties = _eventSetupController.EventCreationProperties;
            }

            // test if all the Networks support lines
            if (_eventSetupController.ParentLrs.Networks.All(network => network.SupportsLines))
            {
                // All() returns true when every network supports lines, and also when the LRS has
                // no networks; the event is then forced to internal.
                rbInternalEvent.Enabled = true;
                rbExternalEvent.Enabled = false; // linear features are no longer considered an external event type.
                rbInternalEvent.Checked = true;
                rbExternalEvent.Checked = false;
            }

            // The controller's EventTable becomes ResultedEvent, and this same reference is handed
            // to each page below.
            ResultedEvent = _eventSetupController.EventTable;
            eventDefinitionNamePropertyPage1.LRS = _eventSetupController.ParentLrs;
            eventDefinitionNamePropertyPage1.Networks = _eventSetupController.ParentLrs.Networks;
            eventDefinitionNamePropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
            eventDefinitionNamePropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;
            eventDefinitionNamePropertyPage1.ResultedEvent = ResultedEvent;

            eventLateralOffsetPropertyPage1.LRS = _eventSetupController.ParentLrs;
            eventLateralOffsetPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
            eventLateralOffsetPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;
            eventLateralOffsetPropertyPage1.ResultedEvent = ResultedEvent;

            eventFeatureClassFieldsPropertyPage1.LRS = _eventSetupController.ParentLrs;
            eventFeatureClassFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
            eventFeatureClassFieldsPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;
            eventFeatureClassFieldsPropertyPage1.ResultedEvent = ResultedEvent;

            eventDerivedNetworkFieldsPropertyPage1.LRS = _eventSetupController.ParentLrs;
            eventDerivedNetworkFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
            eventDerivedNetworkFieldsPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;
            eventDerivedNetworkFieldsPropertyPage1.ResultedEvent = ResultedEvent;

            eventStationingFieldsPropertyPage1.LRS = _eventSetupController.ParentLrs;
            eventStationingFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
            eventStationingFieldsPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;
            eventStationingFieldsPropertyPage1.ResultedEvent = ResultedEvent;

            eventReferentLocationFieldsPropertyPage1.LRS = _eventSetupController.ParentLrs;
            eventReferentLocationFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
            eventReferentLocationFieldsPropertyPage1.IsNewEvent = _eventSetupController.IsNewEvent;
            eventReferentLocationFieldsPropertyPage1.ResultedEvent = ResultedEvent;

            eventBehaviorRulesPropertyPage1.LRS = _eventSetupController.ParentLrs;

            // This check comes after the other pages are set up but before the behavior rules page
            // reads ParentNetwork.NetworkId; throwing here means the constructor does not return a
            // form.
            if (_eventSetupController.ParentNetwork == null)
                throw new LrsException(Properties.Resources.ParentALRSNetworkNotSpecified);

            eventBehaviorRulesPropertyPage1.NetworkId = _eventSetupController.ParentNetwork.NetworkId;
            eventBehaviorRulesPropertyPage1.EventTableId = ResultedEvent.EventId;
            eventBehaviorRulesPropertyPage1.EventName = ResultedEvent.Name;
            eventBehaviorRulesPropertyPage1.IsPointEvent = ResultedEvent.IsPointEvent;
            // New events start with referent storage on; existing events keep their saved
            // StoreReferentLocationWithEventRecords value.
            eventBehaviorRulesPropertyPage1.StoreReferentEvents = _eventSetupController.IsNewEvent || ResultedEvent.StoreReferentLocationWithEventRecords;
            eventBehaviorRulesPropertyPage1.RefreshControl();

            // if we're editing an existing event skip to the event type page
            if (!_eventSetupController.IsNewEvent)
            {
                // Editing an existing event starts on the event type page with both radio buttons
                // locked to the event's saved IsLocal value, so internal or external cannot
                // change.
                wizard1.ActivatePage(wizardPageEventType);
                rbInternalEvent.Enabled = false;
                rbExternalEvent.Enabled = false;
                rbInternalEvent.Checked = ResultedEvent.IsLocal;
                rbExternalEvent.Checked = !ResultedEvent.IsLocal;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Set once in the constructor from the controller; the pages and the save path change the
        /// object's fields, not this reference.
        /// </summary>
        public EventTable ResultedEvent { get; private set; }

        /// <summary>
        /// True for internal events and also for external events that the controller is told to
        /// featurize; decides whether the behavior rules page saves and can finish.
        /// </summary>
        private bool IsLocal
        {
            get { return ResultedEvent.IsLocal || _eventSetupController.FeaturizeExternalEvent; }
        }

        /// <summary>
        /// Looks up the derived network for the parent network's id on first use and caches it; a
        /// null result is not cached, so the lookup repeats on the next access.
        /// </summary>
        private Network DerivedNetwork
        {
            get
            {
                if (null == _derivedNetwork)
                {
                    _derivedNetwork = _eventSetupController.ParentLrs.FindDerivedNetwork(_eventSetupController.ParentNetwork.NetworkId);
                }

                return _derivedNetwork;
            }
        }

        /// <summary>
        /// Reads the rules from the behavior rules page by passing 0 to GetEventBehaviorRules, and
        /// returns null only when that page field is null.
        /// </summary>
        public Hashtable EventBehaviorRules
        {
            get
            {
                if (eventBehaviorRulesPropertyPage1 != null)
                {
                    return eventBehaviorRulesPropertyPage1.GetEventBehaviorRules(0);
                }

                return null;
            }
        }

        #endregion

        #region Wizard Control Events
        /// <summary>
        /// Writes the chosen radio button into ResultedEvent.IsLocal; if neither is checked IsLocal
        /// keeps its value. The name page is then initialized, so it sees the updated type.
        /// </summary>
        private void wizardPageEventType_CloseFromNext(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            if (rbInternalEvent.Checked)
            {
                ResultedEvent.IsLocal = true;
            }
            else if (rbExternalEvent.Checked)
            {
                ResultedEvent.IsLocal = false;
            }
            eventDefinitionNamePropertyPage1.InitializeControls();
        }

        /// <summary>
        /// Result of the most recent page check, shared by every Next handler;
        /// wizard1_CloseFromFinish reads it to cancel Finish. Starts true.
        /// </summary>
        private bool _isValidated = true;

        /// <summary>
        /// The copy is taken before ValidateControl runs, and that copy then becomes the one
        /// instance shared by the name page, the field page and the controller.
        /// </summary>
        private void wizardPageNormalEvent_CloseFromNext(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            EventCreationProperties tempProperties = new EventCreationProperties(eventDefinitionNamePropertyPage1.EventCreationProperties);

            _isValidated = eventDefinitionNamePropertyPage1.ValidateControl();
            eventDefinitionNamePropertyPage1.EventCreationProperties = tempProperties;
            eventFeatureClassFieldsPropertyPage1.EventCreationProperties = tempProperties;
            _eventSetupController.EventCreationProperties = tempProperties;

            string errorMessage;
            // Domain checks run only after the page passes; the user can go on past a domain
            // warning with Yes, while No keeps them on this page.
            if (_isValidated && !_eventSetupController.ValidateDomains(out errorMessage))
            {
                if (MessageBox.Show(this, errorMessage, Properties.Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    _isValidated = false;
            }
            //ensure the parent network can be found before advancing
            if (_isValidated && null == eventDefinitionNamePropertyPage1.eventGeneralPropertiesControl1.cbNetwork.SelectedItem)
            {
                MessageBox.Show(this, Properties.Resources.SelectParentNetwork, Properties.Resources.ParentNetworkIsNotSet, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _isValidated = false;
            }

            // Success moves to the event fields page; failure sets e.Page to this page, which
            // keeps the user here.
            if (_isValidated)
            {
                eventFeatureClassFieldsPropertyPage1.ResultedEvent = ResultedEvent;
                e.Page = wizardPageEventFields;
            }
            else
            {
                e.Page = wizardPageNormalEvent;
            }
        }

        /// <summary>
        /// Routes on from the event fields page. Internal events go to derived network fields when
        /// the parent network supports lines and a derived network exists, otherwise to stationing
        /// fields. External events turn referent storage off and jump straight to behavior rules.
        /// </summary>
        private void wizardPageEventFields_CloseFromNext(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            _isValidated = eventFeatureClassFieldsPropertyPage1.ValidateControl();

            if (_isValidated)
            {
                eventBehaviorRulesPropertyPage1.IsPointEvent = ResultedEvent.IsPointEvent;

                if (ResultedEvent.IsLocal)
                {
                    // The line flag is the inverse of IsPointEvent: a point event gives false, any
                    // other geometry gives true.
                    eventStationingFieldsPropertyPage1.IsLineEvent = !ResultedEvent.IsPointEvent;
                    eventDerivedNetworkFieldsPropertyPage1.IsLineEvent = !ResultedEvent.IsPointEvent;
                    if (_eventSetupController.ParentNetwork.SupportsLines && (DerivedNetwork != null))
                    {
                        e.Page = wizardPageDerivedNetworkFields;
                        return;
                    }

                    e.Page = wizardPageStationingFields;

                }
                else
                {
                    eventBehaviorRulesPropertyPage1.StoreReferentEvents = false;
                    e.Page = wizardPageEventBehaviorRules;
                }
            }
            else
            {
                e.Page = wizardPageEventFields;
            }
        }

        private void wizardPageEventFields_CloseFromBack(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
        }

        /// <summary>
        /// Only a failed check changes e.Page, keeping the user here; on success e.Page is left as
        /// given.
        /// </summary>
        private void wizardPageDerivedNetworkFields_CloseFromNext(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            _isValidated = eventDerivedNetworkFieldsPropertyPage1.ValidateControl();

            if (!_isValidated)
            {
                e.Page = wizardPageDerivedNetworkFields;
            }
        }

        /// <summary>
        /// On success the referent page learns whether the event is a line event before it is
        /// shown; on failure the user stays on stationing fields.
        /// </summary>
        private void wizardPageStationingFields_CloseFromNext(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            _isValidated = eventStationingFieldsPropertyPage1.ValidateControl();
            if (_isValidated)
            {
                eventReferentLocationFieldsPropertyPage1.IsLineEvent = !ResultedEvent.IsPointEvent;
                e.Page = wizardPageReferentFields;
            }
            else
            {
                e.Page = wizardPageStationingFields;
            }
        }

        /// <summary>
        /// Back from stationing fields mirrors the forward route from the event fields page,
        /// returning to derived network fields only when that page was part of the path.
        /// </summary>
        private void wizardPageStationingFields_CloseFromBack(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            if (_eventSetupController.ParentNetwork.SupportsLines && (DerivedNetwork != null))
            {
                e.Page = wizardPageDerivedNetworkFields;
            }
            else
            {
                e.Page = wizardPageEventFields;
            }
        }

        /// <summary>
        /// Marks the behavior rules page as the finish page only for Route or Station offset types
        /// on internal or featurized events. For example, Station with IsLocal true gives a finish
        /// page, and Route with IsLocal false does not. This flag is set even when the page check
        /// fails.
        /// </summary>
        private void wizardPageReferentFields_CloseFromNext(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            _isValidated = eventReferentLocationFieldsPropertyPage1.ValidateControl();
            bool finishPage = false;
            if (ResultedEvent.ReferenceOffsetType == EventReferenceOffsetType.Route ||
                ResultedEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
            {
                finishPage = IsLocal;
            }

            wizardPageEventBehaviorRules.IsFinishPage = finishPage;

            if (_isValidated)
            {
                // On success the event's referent storage choice is copied to the behavior rules
                // page; e.Page is left as given.
                eventBehaviorRulesPropertyPage1.StoreReferentEvents = ResultedEvent.StoreReferentLocationWithEventRecords;
            }
            else
            {
                e.Page = wizardPageReferentFields;
            }

        }

        /// <summary>
        /// The lateral offset page saves the event. The user stays here if the page check fails or
        /// SaveEventAndCloseWizard returns false, which happens only when route locks cannot be
        /// checked or taken.
        /// </summary>
        private void wizardPageLateralOffset_CloseFromNext(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            _isValidated = eventLateralOffsetPropertyPage1.ValidateControl();
            if (!_isValidated || !SaveEventAndCloseWizard())
            {
                e.Page = wizardPageLateralOffset;
            }
        }

        /// <summary>
        /// Back always goes to the event fields page.
        /// </summary>
        private void wizardPageLateralOffset_CloseFromBack(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            e.Page = wizardPageEventFields;
        }

        /// <summary>
        /// Next is turned off on the under construction page so the user can only go back or
        /// finish.
        /// </summary>
        private void wizardPageUnderConstruction_ShowFromNext(object sender, System.EventArgs e)
        {
            wizard1.NextEnabled = false;
        }

        /// <summary>
        /// Back from the under construction page returns to the event type page.
        /// </summary>
        private void wizardPageUnderConstruction_CloseFromBack(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            e.Page = wizardPageEventType;
        }
        #endregion

        #region Other Control Events
        /// <summary>
        /// Finish is cancelled when _isValidated is false or when a failed save has set
        /// DialogResult to Cancel. Otherwise DialogResult becomes OK, and for a new internal event
        /// the user may first load records through the Append Events tool.
        /// </summary>
        private void wizard1_CloseFromFinish(object sender, CancelEventArgs e)
        {
            // Finish is cancelled when the last page check failed or the save failed.
            e.Cancel = !_isValidated || DialogResult == DialogResult.Cancel;
            if (!e.Cancel && _eventSetupController.IsNewEvent && ResultedEvent.IsLocal)        // internal events only; for now at least need load canceled for external events
            {
                DialogResult dr = MessageBox.Show(this, Properties.Resources.LoadEventRecordsYesNo,
                                                  Properties.Resources.ALRS, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    // Hide the wizard and launch the AppendEvents Tool
                    Hide();
                    LaunchAppendEventsGP();
                }
            }
            if (!e.Cancel)
                DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// SaveEventAndCloseWizard cleans up the event fields that do not apply, acquires route locks for
        /// new internal events, saves the event and closes the wizard.
        /// </summary>
        private bool SaveEventAndCloseWizard()
        {
            // The current cursor is kept so the finally block can restore it after the wait
            // cursor, whatever path leaves the method.
            Cursor cursor = Cursor;
            Cursor = Cursors.WaitCursor;
            IList<RouteLock> routeLocks = null;

            try
            {
                // Records whether a new event was defined with a feature class name, counting a
                // blank or whitespace-only name as none.
                if (_eventSetupController != null && _eventSetupController.IsNewEvent)
                {
                    // update the result on FeatureClassEnabled
                    _eventSetupController.IsNewEventInputAFeatureClass = !_eventSetupController.EventTable.FeatureClassName.IsNullOrWhiteSpace();
                }
                //clear referent source field names if unchecked on event setup
                if (!ResultedEvent.StoreReferentLocationWithEventRecords)
                {
                    // With referent storage off, all six from and to referent field mappings are
                    // blanked so none are saved.
                    ResultedEvent.FromReferentMethodFieldName = string.Empty;
                    ResultedEvent.FromReferentLocationFieldName = string.Empty;
                    ResultedEvent.FromReferentOffsetFieldName = string.Empty;
                    ResultedEvent.ToReferentMethodFieldName = string.Empty;
                    ResultedEvent.ToReferentLocationFieldName = string.Empty;
                    ResultedEvent.ToReferentOffsetFieldName = string.Empty;
                }

                //clear station fields if not station offset method
                if (ResultedEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
                {
                    // Station field mappings apply only to the Station offset type and are blanked
                    // for any other type.
                    ResultedEvent.AheadStationField = string.Empty;
                    ResultedEvent.BackStationField = string.Empty;
                    ResultedEvent.StationMeasureDecreaseValues = "";
                    ResultedEvent.StationMeasureIncreaseField = "";
                }

                // clear the to route id field if the network is nonlinear, even if the field was mapped to something
                if (ResultedEvent.CanSpanRoutes && _eventSetupController != null && !_eventSetupController.ParentNetwork.SupportsLines)
                {
                    // An event that can span routes keeps a to route id field only when the parent
                    // network supports lines.
                    ResultedEvent.ToRouteIdFieldName = "";
                }

                if (null != _eventSetupController &&
                    _eventSetupController.IsNewEvent &&
                    _eventSetupController.EventTable.IsLocal &&
                    null != _eventSetupController.EventTable.InternalTableName)
                {
                    // Locking is two steps: CanAcquireEventLocks collects the route identities and
                    // lock states, and TryAcquireEventLocks uses them to take the locks. Either
                    // step returning false makes the method return false before Hide and Close, so
                    // the form stays open; the finally block still restores the cursor.
                    HashSet<RouteIdentity> identities;
                    IEnumerable<RouteLockState> lockStates;
                    if (!this._eventSetupController.CanAcquireEventLocks(this, out identities, out lockStates))
                        return false;

                    if (!this._eventSetupController.TryAcquireEventLocks(this, identities, lockStates, out routeLocks))
                        return false;
                }

                // The form is hidden before saving, so the progress dialog that SaveLRS opens with
                // this form's handle appears without the wizard.
                Hide();

                SaveLRS();

                // Reached only when SaveLRS did not throw.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // A failed save sets DialogResult to Cancel, which wizard1_CloseFromFinish reads
                // to cancel Finish. An OperationCanceledException gets no second error box because
                // SaveLRS has already shown one.
                DialogResult = DialogResult.Cancel;
                if (!(ex is OperationCanceledException))
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
                if (_eventSetupController != null)
                {
                    // The parent LRS is refreshed after any failed save.
                    _eventSetupController.ParentLrs.RefreshLrs();
                }
            }
            finally
            {
                Cursor = cursor;
                // Locks taken above are deleted only when routeLocks holds entries and the
                // workspace's version name equals the LRS default version name; in any other case
                // they are left in place.
                if (!routeLocks.IsEmpty() && this._eventSetupController != null)
                {
                    Lrs lrs = this._eventSetupController.ParentLrs;
                    if (lrs != null)
                    {
                        string lrsSchemaName = lrs.DefaultVersionName;
                        string currentFeatureWorkspaceName = (lrs.FeatureWorkspace as IVersion).IfNotNull(version => version.VersionName);
                        if (!String.IsNullOrEmpty(lrsSchemaName) && !String.IsNullOrEmpty(currentFeatureWorkspaceName) && currentFeatureWorkspaceName == lrsSchemaName)
                        {
                            RouteLockRepository repository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
                            repository.Delete(routeLocks);
                        }
                    }
                }
            }
            // Reached after a successful save and also after a caught exception, so both close the
            // form and return true.
            Close();
            return true;
        }

        /// <summary>
        /// Runs only when the controller's SaveEvent is set. It first puts ResultedEvent into the
        /// right network's EventTables list, then creates or updates the event table, registers a
        /// new event's feature class name in the dReferentMethod domain, and writes the behavior
        /// rules and LRS record in one edit session.
        /// </summary>
        private void SaveLRS()
        {
            ProgressDialogObjects progDialog;

            if (null != _eventSetupController && _eventSetupController.SaveEvent)
            {
                WorkspaceEditing workspaceEditing = null;
                foreach (Network network in _eventSetupController.ParentLrs.Networks)
                {
                    // Only the network whose id matches the parent network is changed; the break
                    // after it stops the scan.
                    if (network.NetworkId == _eventSetupController.ParentNetwork.NetworkId)
                    {
                        if (_eventSetupController.IsNewEvent)
                        {
                            // A new event is appended to the parent network's event table list.
                            network.EventTables.Add(ResultedEvent);
                        }
                        else
                        {
                            // An existing event replaces the entry with the same EventId in the
                            // parent network, leaving the list order unchanged.
                            var found = false;
                            for (int i = 0; i < network.EventTables.Count; i++)
                            {
                                if (network.EventTables[i].EventId == ResultedEvent.EventId)
                                {
                                    network.EventTables[i] = ResultedEvent;
                                    found = true;
                                    break;
                                }
                            }

                            // Leaves the network loop once the entry was replaced in place.
                            if (found) break;

                            //The selected network didn't contain the table, search other networks
                            var originalNetwork = _eventSetupController.ParentLrs.Networks.Find(net =>
                            {
                                foreach (var evtTable in net.EventTables)
                                {
                                    if (evtTable.EventId.Equals(ResultedEvent.EventId))
                                        return true;
                                }
                                return false;
                            });
                            var idx = originalNetwork.EventTables.FindIndex(evt => evt.EventId.Equals(ResultedEvent.EventId));
                            originalNetwork.EventTables.RemoveAt(idx);
                            _eventSetupController.ParentNetwork.EventTables.Add(ResultedEvent);
                        }
                        break;
                    }
                }

                Win32WindowWrapper win = new Win32WindowWrapper(Handle);
                int hWnd = (int)win.Handle;
                // Progress dialog with empty texts and a globe animation, owned by this form's
                // window handle.
                progDialog = new ProgressDialogObjects("", "", 1, true, hWnd, esriProgressAnimationTypes.esriProgressGlobe);

                try
                {
                    // The event table is created or updated before the domain step and outside the
                    // edit session opened below.
                    _eventSetupController.CreateOrUpdateEventTable(progDialog);
                    // add the event feature class name to the referent method domain
                    if (_eventSetupController.IsNewEvent)
                    {
                        try
                        {
                            var domainManager = new DomainManager(_eventSetupController.ParentLrs.FeatureWorkspace);
                            short referentMethodValue;
                            // A code is added only when the event has a feature class name that is
                            // not yet in the domain.
                            if (ResultedEvent.FeatureClassName != null && !domainManager.IsNameExists("dReferentMethod", ResultedEvent.FeatureClassName, out referentMethodValue))
                            {
                                // The new code is one above the larger of 10 and the domain's
                                // highest code. With a highest code of 7, Max gives 10 and the new
                                // code is 11; with 15 it is 16.
                                referentMethodValue = Math.Max((short)10, domainManager.GetMaxCodedValue("dReferentMethod"));
                                referentMethodValue++;
                                domainManager.AddCodedValue("dReferentMethod", referentMethodValue, ResultedEvent.FeatureClassName);
                            }
                        }
                        catch (COMException cex)
                        {
                            MessageBoxHelper.ShowErrorMesssageBox(Logger, cex, String.Format(Properties.Resources.CannotAddEventFeatureClassNameToDomainName, "dReferentMethod"));
                            // Throwing here ends the save after the event table step above has
                            // run. The behavior rules and the LRS record below are not written,
                            // the caller refreshes the LRS without a second error box, and the
                            // finally block still hides the progress dialog.
                            throw new OperationCanceledException(cex.Message, cex);
                        }
                    }

                    // Behavior rules and the LRS record are written inside one edit operation, so
                    // stopping without saving undoes both together.
                    workspaceEditing = new WorkspaceEditing(_eventSetupController.ParentLrs.FeatureWorkspace as IWorkspaceEdit2);
                    workspaceEditing.StartEditing(true);
                    workspaceEditing.StartEditOperation();

                    eventBehaviorRulesPropertyPage1.SaveChanges();
                    _eventSetupController.ParentLrsRepository.Update(_eventSetupController.ParentLrs);

                    if (null != progDialog.StepProgressor)
                    {
                        // Cancel is turned off and the message updated before the commit, and
                        // DoEvents lets the dialog repaint while the edits are stopped.
                        progDialog.ProgressDialog.CancelEnabled = false;
                        progDialog.StepProgressor.Message = Properties.Resources.CommittingEdits;
                        System.Windows.Forms.Application.DoEvents();
                    }

                    workspaceEditing.StopEditOperation();
                    workspaceEditing.StopEditing(true);
                }
                catch (Exception)
                {
                    // Any failure shows a rollback message, discards the edit session if one was
                    // started, and rethrows so SaveEventAndCloseWizard's catch handles it.
                    if (null != progDialog.StepProgressor && null != progDialog.ProgressDialog)
                    {
                        progDialog.ProgressDialog.CancelEnabled = false;
                        progDialog.StepProgressor.Message = Properties.Resources.RollingBackEdits;
                    }

                    if (null != workspaceEditing)
                    {
                        workspaceEditing.StopEditing(false);
                    }
                    throw;
                }
                finally
                {
                    // The dialog is hidden on every exit, including the domain failure.
                    if (null != progDialog.ProgressDialog)
                        progDialog.ProgressDialog.HideDialog();
                }
            }
        }


        /// <summary>
        /// When the name page picks an event table, its fields are pushed to every field-mapping
        /// page and to the lateral offset page, and the rules page gets ResultedEvent's current
        /// EventId.
        /// </summary>
        private void eventDefinitionNamePropertyPage1_EventTableChanged(object sender, EventTableChangedArgs e)
        {
            eventFeatureClassFieldsPropertyPage1.PopulateFields(e.Fields);
            eventDerivedNetworkFieldsPropertyPage1.PopulateFields(e.Fields);
            eventStationingFieldsPropertyPage1.PopulateFields(e.Fields);
            eventReferentLocationFieldsPropertyPage1.PopulateFields(e.Fields);
            eventLateralOffsetPropertyPage1.PopulateOffsetFields(e.Fields);
            eventBehaviorRulesPropertyPage1.EventTableId = ResultedEvent.EventId;
        }

        /// <summary>
        /// The controller switches the parent network first, so the pages read the new
        /// ParentNetwork; only the feature class fields page, the derived network fields page and
        /// the rules page are updated here.
        /// </summary>
        private void eventDefinitionNamePropertyPage1_NetworkChanged(object sender, NetworkChangedArgs e)
        {
            _eventSetupController.ChangeParentNetwork(e.Network);
            eventFeatureClassFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
            eventDerivedNetworkFieldsPropertyPage1.ParentNetwork = _eventSetupController.ParentNetwork;
            eventBehaviorRulesPropertyPage1.NetworkId = _eventSetupController.ParentNetwork.NetworkId;
        }

        /// <summary>
        /// For an existing event the wizard opens on the event type page with Back turned off, so
        /// the welcome page cannot be reached.
        /// </summary>
        private void EventSetupForm_Load(object sender, System.EventArgs e)
        {
            if (!_eventSetupController.IsNewEvent)
            {
                wizard1.ActivatePage(wizardPageEventType);
                wizard1.BackEnabled = false;
            }
        }
        /// <summary>
        /// Keeps Back turned off for an existing event when the user comes back to the event type
        /// page.
        /// </summary>
        private void wizardPageEventType_ShowFromBack(object sender, System.EventArgs e)
        {
            if (!_eventSetupController.IsNewEvent)
            {
                wizard1.BackEnabled = false;
            }
        }
        /// <summary>
        /// External events that are not featurized skipped the field pages on the way forward, so
        /// Back returns straight to event fields; other events keep the default Back.
        /// </summary>
        private void wizardPageEventBehaviorRules_CloseFromBack(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            if (!IsLocal)
            {
                e.Page = wizardPageEventFields;
            }
        }
        /// <summary>
        /// For internal or featurized events this page saves and closes, and a false save result
        /// keeps the user here. Other events only get the finish flag, and e.Page is left as given.
        /// </summary>
        private void wizardPageEventBehaviorRules_CloseFromNext(object sender, ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventArgs e)
        {
            bool finishPage = false;
            if (ResultedEvent.ReferenceOffsetType == EventReferenceOffsetType.Route ||
                ResultedEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
            {
                finishPage = IsLocal;
            }

            if (IsLocal && !SaveEventAndCloseWizard())
            {
                e.Page = wizardPageEventBehaviorRules;
            }
            else
            {
                wizardPageEventBehaviorRules.IsFinishPage = finishPage;
            }
        }
        /// <summary>
        /// Cancel recomputes the controller's feature class flag from the current feature class
        /// name, as the save path does.
        /// </summary>
        private void wizard1_CloseFromCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_eventSetupController != null && _eventSetupController.IsNewEvent)
            {
                // reset the result on FeatureClassEnabled
                _eventSetupController.IsNewEventInputAFeatureClass = !_eventSetupController.EventTable.FeatureClassName.IsNullOrWhiteSpace();
            }
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// LaunchAppendEventsGP() - launch the Append Events tool with the event feature class as its target.
        /// </summary>
        private void LaunchAppendEventsGP()
        {
            // Any failure in building or running the tool is logged at info level and reported in
            // a message box; the wizard's result is not changed.
            try
            {
                // 1. Get the full name of the Event Feature Class
                var pathGdb = (_eventSetupController.ParentLrs.FeatureWorkspace as IWorkspace).PathName;
                // A separator is added only when the path lacks one. For example, C:\data\lrs.gdb
                // with prefix dbo. and feature class Events gives C:\data\lrs.gdb\dbo.Events.
                if (!pathGdb.EndsWith("\\") && !pathGdb.EndsWith("/"))
                    pathGdb = pathGdb + "\\";

                // Build parameters
                IArray parameters = new ESRI.ArcGIS.esriSystem.Array();        // Create the parameter Array.

                // The source input parameter is created with empty text, and the event feature
                // class becomes the target input.
                IGPParameterEdit paramFrom = CreateFcGpParameter("");
                parameters.Add(paramFrom);                                      // param 0

                var eventFc = pathGdb + _eventSetupController.ParentLrs.UserSchemaPrefix + ResultedEvent.FeatureClassName;
                IGPParameterEdit paramTo = CreateFcGpParameter(eventFc);
                parameters.Add(paramTo);                                        // param 1

                IGeoProcessorSettings settings = new ESRI.ArcGIS.Geoprocessing.GpDispatchClass().EnvironmentManager as IGeoProcessorSettings;    // type of GP object doesn't matter; used for Add outputs setting
                // The add outputs setting is turned off while the tool runs and restored after the
                // modal call returns.
                Boolean oldAddOutputsSetting = settings.AddOutputsToMap;
                settings.AddOutputsToMap = false;  // don't add events feature class output to the map doc

                IGPToolCommandHelper2 helper = new ESRI.ArcGIS.GeoprocessingUI.GPToolCommandHelperClass() as IGPToolCommandHelper2;
                string fullToolboxPath = ProductEnvironment.GetFullToolboxPath();
                helper.SetToolByName(fullToolboxPath, "AppendEvents");
                IGPMessages oMessages;
                bool res;
                helper.InvokeModal(0, parameters, out res, out oMessages);

                // reset settings
                settings.AddOutputsToMap = oldAddOutputsSetting;
            }
            catch (Exception ex)
            {
                Logger.InfoException("LaunchAppendEvents() failed: " + ex.Message, ex); // not Error() because log does not need to go to debugger
                MessageBox.Show(string.Format(Properties.Resources.LaunchAppendEventsToolError, ex.Message), Properties.Resources.ALRS);
            }
        }

        /// <summary>
        /// Builds a geoprocessing parameter typed as a feature class and fills its value from
        /// paramValue as text.
        /// </summary>
        private IGPParameterEdit CreateFcGpParameter(string paramValue)
        {
            IGPParameterEdit param;
            param = new GPParameterClass();

            param.DataType = new DEFeatureClassTypeClass();
            param.Value = new DEFeatureClassClass();

            // Set the parameter value.
            (param as IGPParameter).Value.SetAsText(paramValue);
            return param;
        }
        #endregion
    }
}
