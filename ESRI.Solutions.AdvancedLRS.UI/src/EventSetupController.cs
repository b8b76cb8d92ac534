/*
 * Holds the state of one event setup session: the parent LRS, its network and repository, the
 * event table being created or edited, and the flags that steer how that table is built. The
 * constructor decides whether the session edits an existing event or creates a new one, and the
 * other methods branch on that choice. AddDateFields, ValidateDomains, CreateOrUpdateEventTable
 * and RegenerateFeatureClassShapes prepare, check and build the event's table or feature class.
 * CanAcquireEventLocks returns, through its out parameters, a route set and lock states of the
 * same types that TryAcquireEventLocks takes as input. The first reports conflicting locks held by
 * others, and the second writes new locks for the current user. Every lock method returns true
 * without touching locks when the workspace is not an enterprise database or conflict prevention
 * is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.ArcGIS.Geodatabase;
using NLog;
using ComReleaser = ESRI.Solutions.AdvancedLRS.Core.Utils.ComReleaser;
using GenericUtils = ESRI.Solutions.AdvancedLRS.Core.GenericUtils;
using LrsRouteUtils = ESRI.Solutions.AdvancedLRS.Core.LrsRouteUtils;
using ProductEnvironment = ESRI.Solutions.AdvancedLRS.Core.Utils.ProductEnvironment;
using RegistryHelper = ESRI.Solutions.AdvancedLRS.Core.Utils.RegistryHelper;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public class EventSetupController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Class (Public) Properties

        public Lrs ParentLrs { get; private set; }

        public Network ParentNetwork { get; private set; }

        public LrsRepository ParentLrsRepository { get; private set; }

        public EventTable EventTable { get; private set; }

        /// <summary>
        /// True only when the constructor received no existing event table and created an empty
        /// one; it is never changed afterwards.
        /// </summary>
        public bool IsNewEvent { get; private set; }

        /// <summary>
        /// SaveEvent and IsNewEventInputAFeatureClass default to true, and RegenerateEventShapes
        /// and FeaturizeExternalEvent default to false, as set in the constructor.
        /// </summary>
        public bool SaveEvent { get; set; }

        public String EventSetupDialogTitle { get; set; }

        public bool IsNewEventInputAFeatureClass { get; set; }

        public bool RegenerateEventShapes { get; set; }

        /// <summary>
        /// When true, AddDateFields does nothing and returns true, while ValidateDomains runs its
        /// domain conflict check.
        /// </summary>
        public bool FeaturizeExternalEvent { get; set; }

        #endregion

        #region Class (Private) Properties

        /// <summary>
        /// Stays null until it is assigned. CreateOrUpdateEventTable reads EventSource from it
        /// without a null check whenever IsNewEvent is true, so a new event needs it set before
        /// that call.
        /// </summary>
        internal EventCreationProperties EventCreationProperties { get; set; }

        internal Hashtable EventBehaviorRules { get; set; }

        #endregion

        #region Constructor

        public EventSetupController(Lrs parentLrs, Network parentNetwork, LrsRepository lrsRepository, EventTable lrsEvent = null)
        {
            ParentLrs = parentLrs;
            ParentNetwork = parentNetwork;
            ParentLrsRepository = lrsRepository;
            EventTable = lrsEvent;
            SaveEvent = true;
            IsNewEventInputAFeatureClass = true;
            RegenerateEventShapes = false;
            FeaturizeExternalEvent = false;
            if (EventTable == null)
            {
                IsNewEvent = true;
                EventTable = new EventTable();
            }

            // Falls back to the first network of the LRS when none is given. If the LRS has no
            // networks, ParentNetwork stays null, and ParentLrs must not be null here.
            if (ParentNetwork == null && ParentLrs.Networks.Count > 0)
                ParentNetwork = ParentLrs.Networks[0];
        }

        #endregion

        /// <summary>
        /// Ignores a null network, a network with the current id, and a network whose id is not in
        /// ParentLrs.Networks.
        /// </summary>
        public void ChangeParentNetwork(Network newNetwork)
        {
            if (newNetwork == null || ParentNetwork.NetworkId == newNetwork.NetworkId)
                return;
            int index = ParentLrs.Networks.FindIndex(obj => obj.NetworkId == newNetwork.NetworkId);
            if (index < 0)
                return;
            // Stores the passed instance itself, not the list element found by id.
            ParentNetwork = newNetwork;
        }

        #region Public Methods

        /// <summary>
        /// Returns true whenever there is nothing to do: an existing event, a non-linear offset
        /// type, a featurized external event, a non-local table, or both date fields already named.
        /// Returns false only after showing and logging a failure to open the table or to add a
        /// field.
        /// </summary>
        public bool AddDateFields()
        {
            if (EventTable == null)
                return false;

            if (!IsNewEvent)
                return true;

            //don't try to add date fields if ReferenceOffsetType == 1 or 2
            if (EventTable.ReferenceOffsetType != EventReferenceOffsetType.Linear) return true;

            if (!FeaturizeExternalEvent)
            {
                if (!EventTable.IsLocal) return true;
                if (!String.IsNullOrEmpty(EventTable.FromDateFieldName) && !String.IsNullOrEmpty(EventTable.ToDateFieldName)) return true;


                ITable itab = null;
                try
                {
                    // The table is opened by the user schema prefix followed by the event's local
                    // table name.
                    itab = ParentLrs.FeatureWorkspace.OpenTable(ParentLrs.UserSchemaPrefix +
                                                              EventTable.TableName.GetLocalTableName(true));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message,
                        String.Format(Resources.CannotOpenEvent, ParentLrs.UserSchemaPrefix +
                                                                   EventTable.TableName.GetLocalTableName(true)),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    Logger.ErrorException(ex.Message, ex);
                    return false;
                }

                if (itab == null)
                    return true;

                try
                {
                    // Each field is added only if its name is still empty. The proposed name goes
                    // by ref, and whatever value the helper leaves in it becomes the stored field
                    // name.
                    if (String.IsNullOrEmpty(EventTable.FromDateFieldName))
                    {
                        var fromDateField = "FromDate";
                        GdbUtil.AddDateFieldsToTable(itab, ref fromDateField);
                        EventTable.FromDateFieldName = fromDateField;
                    }
                    if (String.IsNullOrEmpty(EventTable.ToDateFieldName))
                    {
                        var toDateField = "ToDate";
                        GdbUtil.AddDateFieldsToTable(itab, ref toDateField);
                        EventTable.ToDateFieldName = toDateField;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message,
                        String.Format(Resources.DateFieldNotAdded, ParentLrs.UserSchemaPrefix +
                                                                   EventTable.TableName.GetLocalTableName(true)),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    Logger.ErrorException(ex.Message, ex);
                    return false;
                }

                // Also records the OID field name, so a table without an OID leaves
                // ObjectIdFieldName unchanged.
                if (itab.HasOID)
                    EventTable.ObjectIdFieldName = itab.OIDFieldName;

                Marshal.ReleaseComObject(itab);
            }
            return true;
        }

        /// <summary>
        /// Does work only when featurizing an external event. It collects the domain names on the
        /// event table that also exist in the LRS workspace but are not equal there. On any
        /// conflict it returns false, and msg holds the conflict prompt, up to 20 names and the
        /// continue question. With 25 conflicts, only the first 20 names appear. Otherwise it
        /// returns true with msg empty.
        /// </summary>
        public bool ValidateDomains(out string msg)
        {
            msg = string.Empty;
            if (FeaturizeExternalEvent)
            {
                ITable eventTable = EventTable.InternalTableName.Open() as ITable;
                DomainManager   lrsDomainManager = new DomainManager(ParentLrs.FeatureWorkspace);
                List<string> events_domainNames = GdbUtil.GetDomainNamesAssociatedWithTable(eventTable);
                List<string> conflictNames = new List<string>();
                foreach (string eventDomain in events_domainNames)
                {
                    if ((lrsDomainManager.IsDomainExists(eventDomain)))
                    {
                        // Compares the same-named domain in the event table's own workspace with
                        // the one in the LRS workspace.
                        if (!GdbUtil.DomainsEqual(eventTable.GetWorkspace(), ParentLrs.FeatureWorkspace as IWorkspace, eventDomain))
                        {
                            conflictNames.Add(eventDomain);
                        }
                    }
                }
                if (!conflictNames.IsEmpty())
                {
                    for (int index = 0; index < conflictNames.Count; index++)
                    {
                        if (index >= 20)
                            break;
                        msg = msg + conflictNames[index] + System.Environment.NewLine;
                    }
                    msg = Resources.DomainsExist + System.Environment.NewLine + msg +
                               System.Environment.NewLine + Resources.ContinueYesNo;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false for non-local events without doing anything. The fourth argument is always
        /// true for existing events. For new events it is true only when the source is an existing
        /// feature class.
        /// </summary>
        internal bool CreateOrUpdateEventTable(ProgressDialogObjects progressDialogObjects)
        {
            if (EventTable.IsLocal)
            {
                if (progressDialogObjects != null && progressDialogObjects.ProgressDialog != null)
                    progressDialogObjects.ProgressDialog.Title = Resources.CreatingEvent;

                return EventTable.CreateOrUpdateEventTableFC(ParentLrs, ParentNetwork,
                    EventCreationProperties?.SchemaTableName,
                    IsNewEvent ? EventCreationProperties.EventSource == EventSource.UseExistingFeatureClass : true,
                    progressDialogObjects);
            }
            return false;
        }

        public void RegenerateFeatureClassShapes(ProgressDialogObjects progressDialogObjects)
        {
            // Runs only for local events that already have a feature class name; otherwise the
            // call does nothing.
            if (EventTable.IsLocal && !String.IsNullOrEmpty(EventTable.FeatureClassName))
            {
                if (progressDialogObjects != null && progressDialogObjects.ProgressDialog != null)
                    progressDialogObjects.ProgressDialog.Title = Resources.RegenerateEventShapes;

                var createEventPersistenceManager = new EventPersistenceManager(ParentLrs, ParentNetwork, EventTable);

                createEventPersistenceManager.RegenerateEventShapes(null, progressDialogObjects: progressDialogObjects);
            }
        }

        /// <summary>
        /// On success with locks to check, routesToLock holds one identity per distinct route id in
        /// the table, paired with the parent network id. For example, rows with route ids A, A and
        /// B give two identities. The out parameters stay null on every early true return, on the
        /// user declining, and on a reconcile stop. Any exception is logged and gives false. This
        /// includes a null workspace, whose Type access throws.
        /// </summary>
        public bool CanAcquireEventLocks(IWin32Window ownerWindow, out HashSet<RouteIdentity> routesToLock,
            out IEnumerable<RouteLockState> allRouteLockStates)
        {
            routesToLock = null;
            allRouteLockStates = null;
            try
            {
                var workspace = (IWorkspace) ParentLrs.FeatureWorkspace;

                //NOTE: workspace can be null if an LRS is opened but the map is removed
                if (workspace.Type != esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    return true;
                }

                // if Conflict Detection is disabled then quit
                if (!ParentLrs.ConflictPreventionEnabled)
                {
                    return true;
                }
                // Opens the event's internal table by name. Its row count decides whether there is
                // anything to lock.
                var itab = EventTable.InternalTableName.Open() as ITable;



                //if we have a new event, there's no need to acquire locks
                if (itab.RowCount(null) == 0)
                    return true;

                string msg;
                string prevVersion;
                string localView;
                // Reading from a surrogate ancestor version only warns. Answering No stops with
                // false, and answering Yes goes on.
                if (LrsRouteUtils.ConnectedToSurrogateAncestor(ParentLrs, out prevVersion, out localView))
                {
                    msg = string.Format(Resources.LoadEventsSurrogateVersion, prevVersion,
                                ProductEnvironment.GetProductName(), localView) +
                        Environment.NewLine + Environment.NewLine + Resources.ProceedAnywayYesNo;
                    if (MessageBox.Show(ownerWindow, msg, Resources.Info, MessageBoxButtons.YesNo,
                            MessageBoxIcon.Asterisk) == DialogResult.No)
                    {
                        return false;
                    }
                }

                string networkName;
                // A network that needs reconciling always stops the check, with only an OK
                // message.
                if (LrsRouteUtils.ReconcileRequired(ParentLrs, out networkName))
                {
                    msg = string.Format(Resources.ReconcileRequiredBeforeRegisterEvents, networkName);
                    MessageBox.Show(ownerWindow, msg, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                int fldIndex = itab.Fields.FieldIndex(EventTable.RouteIdFieldName);
                routesToLock = new HashSet<RouteIdentity>();
                using (var comReleaser = new ComReleaser())
                {
                    // The cursor is opened as recycling, so the row object is reused. Each route
                    // id is converted to a string before the next row is fetched.
                    var cursor = itab.Search(null, true);
                    comReleaser.ManageLifetime(cursor);
                    IRow row;
                    while ((row = cursor.NextRow()) != null)
                    {
                        var routeId = row.get_Value(fldIndex).ToNullableString();
                        routesToLock.Add(new RouteIdentity(ParentNetwork.NetworkId, routeId));
                    }
                }

                var lockRepository = new RouteLockRepository(ParentLrs.FeatureWorkspace, ParentLrs.UserSchemaPrefix, null);
                allRouteLockStates = lockRepository.GetMultipleRouteLockStates(routesToLock);

                // The current version name lets the conflict check tell the user's own version
                // from locks held in other versions.
                var versionName = ((IVersion2) ParentLrs.FeatureWorkspace).VersionName;
                string lockDetailFilePath;
                // A conflicting lock always ends in false. Answering Yes only opens the lock
                // detail file before returning.
                if (allRouteLockStates.ConflictLockExists(ParentLrs, versionName, out lockDetailFilePath))
                {
                    msg = string.Format(Resources.AcquireEventLocksRequiredNotepad, Environment.NewLine);
                    if (MessageBox.Show(ownerWindow, msg, Resources.Info, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Asterisk) == DialogResult.Yes)
                    {
                        GenericUtils.ShowInNotepad(lockDetailFilePath);
                    }
                    return false;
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
        /// The caller passes in the route set and lock states from CanAcquireEventLocks. Locks are
        /// keyed by the event feature class name, and routes already locked by this user for the
        /// same version and class are skipped. If none remain, the result is true with
        /// acquiredLocks null. If the repository refuses the locks, acquiredLocks still holds the
        /// attempted list while the result is false.
        /// </summary>
        public bool TryAcquireEventLocks(IWin32Window ownerWindow, HashSet<RouteIdentity> routesToLock,
            IEnumerable<RouteLockState> allRouteLockStates, out IList<RouteLock> acquiredLocks)
        {
            acquiredLocks = null;
            try
            {
                var workspace = (IWorkspace)ParentLrs.FeatureWorkspace;

                //NOTE: workspace can be null if an LRS is opened but the map is removed
                if (workspace.Type != esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    return true;
                }

                // if Conflict Detection is disabled then quit
                if (!ParentLrs.ConflictPreventionEnabled)
                {
                    return true;
                }
                var windowsUser = RouteLockState.GetWindowsUser();

                var eventFeatureClass = EventTable.FeatureClassName;
                string mappedWord;
                // With no feature class name yet, the name comes from the validation helper, given
                // the event name and the "LRSE_" prefix. If validation fails, the plain event name
                // is used.
                if (string.IsNullOrEmpty(eventFeatureClass))
                {
                    if (!GdbUtil.ValidateTableOrFeatureClassName(
                                    ParentLrs.FeatureWorkspace, EventTable.Name, "LRSE_",
                                    out eventFeatureClass, out mappedWord))
                    {
                        eventFeatureClass = EventTable.Name;
                    }
                }

                var versionName = ((IVersion2)ParentLrs.FeatureWorkspace).VersionName;
                var locksToAcquire = allRouteLockStates.GetRoutesWithoutExistingEventLockForCurrentUser(
                                                                                                    routesToLock,
                    versionName, eventFeatureClass);

                if (locksToAcquire.IsEmpty())
                {
                    return true;
                }

                //prompt if we should lock these routes
                var doNotPrompt = RegistryHelper.GetRegistryKey("SOFTWARE\\EsriLocationReferencing",
                        "DoNotPromptToAcquireLocks", 0);
                // The prompt is shown when the registry value is missing or 0; any other value
                // skips it. Declining the prompt returns false before any lock is written.
                if (doNotPrompt == null || doNotPrompt.Value == 0)
                {
                    var msg = Resources.AcquireEventLocksRequired;
                    var promptForm = new AcquireLockPromptForm(msg);
                    if (promptForm.ShowDialog(ownerWindow) != DialogResult.Yes)
                    {
                        return false;
                    }
                }

                // The reconcile check is repeated here, so a reconcile need arising after
                // CanAcquireEventLocks still blocks lock creation.
                string networkName;
                if (LrsRouteUtils.ReconcileRequired(ParentLrs, out networkName))
                {
                    string msg = string.Format(Resources.ReconcileRequiredBeforeRegisterEvents, networkName);
                    MessageBox.Show(ownerWindow, msg, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                acquiredLocks = new List<RouteLock>();
                foreach (var routeIdentity in locksToAcquire)
                {
                    // Every new lock carries the current Windows user, the current version and the
                    // same local timestamp source, DateTime.Now.
                    acquiredLocks.Add(new RouteLock
                    {
                        NetworkId = routeIdentity.NetworkId,
                        RouteId = routeIdentity.RouteId,
                        EventFeatureClass = eventFeatureClass,
                        LockUser = windowsUser,
                        LockVersion = versionName,
                        LockDateTime = DateTime.Now
                    });
                }

                var lockRepository = new RouteLockRepository(ParentLrs.FeatureWorkspace, ParentLrs.UserSchemaPrefix, null);
                if (!lockRepository.TryAcquireRouteLocks(acquiredLocks))
                {
                    var msg = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.OneOrMoreRoutesLocked;
                    MessageBox.Show(ownerWindow, msg, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }
        #endregion
    }

    #region EventCreationProperties
    /// <summary>
    /// Describes where a new event's schema and rows come from. CreateOrUpdateEventTable reads
    /// EventSource and SchemaTableName from it.
    /// </summary>
    class EventCreationProperties
    {
        public EventSource EventSource;
        public IName SchemaTableName;
        public IName ExistingTableName;

        public EventCreationProperties() { }

        /// <summary>
        /// Copies field by field, so both instances refer to the same IName objects.
        /// </summary>
        public EventCreationProperties(EventCreationProperties other)
        {
            this.EventSource = other.EventSource;
            SchemaTableName = other.SchemaTableName;
            ExistingTableName = other.ExistingTableName;
        }
    }
    #endregion
}
