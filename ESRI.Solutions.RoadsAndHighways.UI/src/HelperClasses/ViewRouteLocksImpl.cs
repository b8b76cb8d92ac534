/*
 * Backs a form for managing route locks. It loads the lock rows of each qualifying LRS into a
 * cache of grid rows, and the form filters, sorts and autocompletes from that cache. It can also
 * highlight the locked routes on the map, and it acquires, releases and transfers locks in the
 * lock tables. The lock and unlock commands share one path: gather candidate routes, look up their
 * existing locks and versions, write or delete lock rows in chunks, then update _routeLockCache
 * and the bound _routeLocksDisplayed list to match. PopulateDataGridView must run before the other
 * grid methods, because it creates both lists. Long loops call Application.DoEvents at intervals
 * so the form keeps painting on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    /// <summary>
    /// This class contains the business logic for the ViewRouteLocks form.
    /// </summary>
    public class ViewRouteLocksImpl
    {
        #region Private Members

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Autocomplete suggestions are built only once the route text reaches this many
        /// characters. Shorter text clears the suggestion source instead.
        /// </summary>
        private const int MinAutoCompleteLength = 3;
        /// <summary>
        /// Caps two lists: the number of route ids offered by autocomplete and the number of
        /// editing-version names shown when a lock transfer is refused.
        /// </summary>
        private const int MaxListedItems = 20;
        /// <summary>
        /// Has several uses despite its name. It is the chunk size for IN-clause queries and lock
        /// deletes (1000 values per statement), and the lock count above which the progress bar is
        /// shown. It is also the cap on matched and locked routes below which highlights are
        /// filtered by lock date, and the spacing of DoEvents calls in the dedupe loops.
        /// </summary>
        private const int MAP_DISPLAY_LIMIT = 1000;
        /// <summary>
        /// The same tag is given when highlight graphics are added and when they are removed. This
        /// pairs ToggleRouteLockGraphic(false) with the graphics that ToggleRouteLockGraphic(true)
        /// drew.
        /// </summary>
        private const string ROUTE_LOCK_GRAPHIC_TAG = "950C499D-C79C-414B-A685-4E4C21CFAB3B";
        private readonly IApplication _application;
        private readonly Lrs _gxAppLrs;
        /// <summary>
        /// Every lock loaded by PopulateDataGridView or added by a lock command. Filtering always
        /// restarts from this list. It stays null until PopulateDataGridView runs, which LockCount
        /// allows for.
        /// </summary>
        private List<RouteLockVM> _routeLockCache;
        /// <summary>
        /// The filtered and sorted subset bound to the grid. It is a separate list from
        /// _routeLockCache but holds the same RouteLockVM instances. Adding or removing locks
        /// therefore has to touch both lists.
        /// </summary>
        private BindingList<RouteLockVM> _routeLocksDisplayed;
        /// <summary>
        /// Non-null only while LockCenterlinesSelectedByEnvelope runs. During that time
        /// IdentifyLockedRoutes adds one display row for each lock held by another user or stamped
        /// with another version.
        /// </summary>
        private List<object> _centerlineConflictingLocks;
        private readonly string _currentUser = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
        /// <summary>
        /// Envelope of the last drawn highlight. ToggleRouteLockGraphic resets it on every call and
        /// sets it only when it draws a non-empty highlight; ZoomToHighlightedRoutes and
        /// CenterOnHighlightedRoutes do nothing while it is null.
        /// </summary>
        private IEnvelope _highlightedExtent;
        /// <summary>
        /// Progress bar handed in by a lock command for the length of that command. AcquireLocks
        /// and the RefreshUI callback reach it through this field instead of through parameters.
        /// </summary>
        private ToolStripProgressBar _tsProgressBar;

        #endregion

        #region Nested Class Definitions

        /// <summary>
        /// One grid row, with the RouteLock flattened to strings. The network id is replaced by its
        /// name when a coded value of the network domain has the same text; otherwise the id text
        /// stays. The highlight and release code finds networks by this display name, so a row that
        /// shows a bare id matches a network only if that network's name equals the id. The
        /// properties raise no change notifications.
        /// </summary>
        private class RouteLockVM
        {
            public int ObjectId { get; set; }
            public string Network { get; set; }
            public string RouteId { get; set; }
            public string Event { get; set; }
            public string User { get; set; }
            public string Date { get; set; }
            public string Version { get; set; }
            public Lrs Lrs { get; set; }
            public RouteLockVM(RouteLock routeLock, List<CodedValue> networkNames, Lrs lrs)
            {
                ObjectId = routeLock.ObjectId;
                Network = routeLock.NetworkId.ToString();
                RouteId = routeLock.RouteId;
                Event = routeLock.EventFeatureClass;
                User = routeLock.LockUser;
                // The lock time is held as text. HighlightLockedRoutes parses it back into a date
                // for its time-span check.
                Date = routeLock.LockDateTime.ToString();
                Version = routeLock.LockVersion;
                Lrs = lrs;
                // Coded values are compared as text against the network id string, so a numeric
                // domain value matches its id written in the same digits.
                CodedValue codedValue = networkNames.Find(cv => cv.Value.ToNullableString() == Network);
                if (codedValue != null)
                    Network = codedValue.Name;
            }
        }

        /// <summary>
        /// Identifies one route by Lrs, network and route id. Version and LockObjectId are filled
        /// only when the helper describes an existing lock that may be released. LockedDate is
        /// filled only while highlighting.
        /// </summary>
        private class RouteHelper
        {
            public Lrs Lrs { get; set; }
            public Network Network { get; set; }
            public string RouteId { get; set; }
            public string Version { get; set; }
            public DateTime? LockedDate { get; set; }
            public int LockObjectId { get; set; }
            public static RouteHelper Clone(RouteHelper original)
            {
                return new RouteHelper
                           {
                               Lrs = original.Lrs,
                               Network = original.Network,
                               RouteId = original.RouteId,
                               Version = original.Version,
                               LockedDate = original.LockedDate,
                               LockObjectId = original.LockObjectId
                           };
            }
        }

        /// <summary>
        /// Data gathered once per distinct (Lrs, network) pair in HighlightLockedRoutes. It holds
        /// the network feature class to query and whether its route id field is text, which decides
        /// how ids are quoted in the IN clause.
        /// </summary>
        private class NetworkHelper
        {
            public Lrs Lrs { get; set; }
            public Network Network { get; set; }
            public IFeatureClass NetworkFC { get; set; }
            public bool IsRouteIdString { get; set; }
        }

        /// <summary>
        /// Lock-table object ids to delete from one LRS. Built per group by GetLockOidsToRelease
        /// and merged per LRS by GroupLockOidsByLrs.
        /// </summary>
        private class LockOidsHelper
        {
            public Lrs Lrs { get; set; }
            public List<int> Oids { get; set; }
        }

        #endregion

        #region Property Definitions

        public int LockCount
        {
            // Zero before PopulateDataGridView has created the cache, so callers can read it at
            // any time.
            get { return _routeLockCache != null ? _routeLockCache.Count : 0; }
        }

        #endregion

        #region "Constructors"

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gxAppLrs">If not null, Lrs associated with currently active Geoprocessing toolbox.</param>
        public ViewRouteLocksImpl(IApplication application, Lrs gxAppLrs)
        {
            // When gxAppLrs is null, PopulateDataGridView gathers LRSs from the qualifying map
            // layers instead of using this one.
            _application = application;
            _gxAppLrs = gxAppLrs;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reloads every lock from the database and binds the grid. When no LRS was passed in, the
        /// LRSs come from qualifying network and centerline layers. Each LRS's whole lock table is
        /// read and wrapped in RouteLockVM rows. Failures are logged, not thrown. The finally block
        /// still sets which LRS and transfer controls are visible, using however many LRSs were
        /// found before the failure.
        /// </summary>
        public void PopulateDataGridView(DataGridView dgvRouteLocks, Label lblLrs,
                                         ComboBox cboLrs, Button btnTransferHighlightedLocks,
                                         Button btnTransferAllLocks)
        {
            // Created before the try so that the finally block can size the controls even when
            // loading fails early.
            List<Lrs> gxAppLrsList = new List<Lrs>();
            // A fresh cache on every call drops locks loaded earlier, so repeated calls never
            // duplicate rows.
            _routeLockCache = new List<RouteLockVM>();

            try
            {
                if (_gxAppLrs == null)
                {
                    var lrsFeatureLayers = GetLrsFeatureLayers(LrsEntityType.Network);
                    lrsFeatureLayers.AddRange(GetLrsFeatureLayers(LrsEntityType.Centerline));
                    // A network layer and a centerline layer may share one Lrs; Distinct removes
                    // the repeated entries so that each lock table is read once.
                    gxAppLrsList = lrsFeatureLayers.Select(lfl => lfl.Lrs).Distinct().ToList();
                }
                else
                {
                    gxAppLrsList.Add(_gxAppLrs);
                }

                foreach (Lrs lrs in gxAppLrsList)
                {
                    RouteLockRepository rlRepository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
                    // A null filter reads every lock row of this LRS's lock table.
                    List<RouteLock> routeLocks = rlRepository.GetMultipleAsList(null, false, null);
                    // The network domain is read once per LRS and handed to every row, so network
                    // ids can show as names.
                    List<CodedValue> networkNames = new DomainManager(lrs.FeatureWorkspace).GetCodedValueDomain("dLRSNetworks");

                    foreach (RouteLock routeLock in routeLocks)
                    {
                        // Locks without a route id, or whose network id is not one of this LRS's
                        // networks, are left out of the cache and the grid.
                        if (!String.IsNullOrEmpty(routeLock.RouteId) && lrs.Networks.Exists(n => n.NetworkId == routeLock.NetworkId))
                            _routeLockCache.Add(new RouteLockVM(routeLock, networkNames, lrs));
                    }
                }

                // ToList copies the cache. Later filtering and sorting then replace
                // _routeLocksDisplayed without reordering or shrinking the cache.
                _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLockCache.ToList());
                // The grid must already have columns with these names. The other methods read
                // cells by the same names, notably Lrs, ObjectId, User, Version and Network.
                dgvRouteLocks.Columns["Network"].DataPropertyName = "Network";
                dgvRouteLocks.Columns["RouteId"].DataPropertyName = "RouteId";
                dgvRouteLocks.Columns["Event"].DataPropertyName = "Event";
                dgvRouteLocks.Columns["User"].DataPropertyName = "User";
                dgvRouteLocks.Columns["Date"].DataPropertyName = "Date";
                dgvRouteLocks.Columns["Version"].DataPropertyName = "Version";
                dgvRouteLocks.Columns["ObjectId"].DataPropertyName = "ObjectId";
                dgvRouteLocks.Columns["Lrs"].DataPropertyName = "Lrs";
                dgvRouteLocks.DataSource = _routeLocksDisplayed;
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
            finally
            {
                // The LRS picker appears only when more than one LRS is loaded. The transfer
                // buttons appear only when exactly one is loaded and it allows lock transfer. With
                // several LRSs, ShowTransferLockButtons decides once a specific LRS is picked.
                lblLrs.Visible = gxAppLrsList != null && gxAppLrsList.Count > 1;
                cboLrs.Visible = gxAppLrsList != null && gxAppLrsList.Count > 1;
                btnTransferHighlightedLocks.Visible = gxAppLrsList != null && gxAppLrsList.Count == 1 && gxAppLrsList[0].AllowLockTransfer;
                btnTransferAllLocks.Visible = gxAppLrsList != null && gxAppLrsList.Count == 1 && gxAppLrsList[0].AllowLockTransfer;
            }
        }

        /// <summary>
        /// Refills the four filter combos with the distinct, sorted values found in the cache. Each
        /// combo gets an all entry at index 0, and its previous choice is kept when that value
        /// still exists. Both index 0 and no selection (-1) read as no filter, so the choice is
        /// captured only when the index is above 0.
        /// </summary>
        public void PopulateComboboxes(ComboBox cboUser, ComboBox cboVersion, ComboBox cboEvent, ComboBox cboLrs)
        {
            try
            {
                string selectedUser = cboUser.SelectedIndex > 0 ? cboUser.Items[cboUser.SelectedIndex].ToString() : null;
                List<string> allUsers = _routeLockCache.Select(rl => rl.User).Distinct().ToList();
                allUsers.Sort();
                PopulateCombobox(cboUser, allUsers, Resources.AllUsers, selectedUser);

                string selectedVersion = cboVersion.SelectedIndex > 0 ? cboVersion.Items[cboVersion.SelectedIndex].ToString() : null;
                List<string> allVersions = _routeLockCache.Select(rl => rl.Version).Distinct().ToList();
                allVersions.Sort();
                PopulateCombobox(cboVersion, allVersions, Resources.AllVersions, selectedVersion);

                string selectedEvent = cboEvent.SelectedIndex > 0 ? cboEvent.Items[cboEvent.SelectedIndex].ToString() : null;
                List<string> allEvents = _routeLockCache.Select(rl => rl.Event).Distinct().ToList();
                allEvents.Sort();
                PopulateCombobox(cboEvent, allEvents, Resources.AllEvents, selectedEvent);

                string selectedLrs = cboLrs.SelectedIndex > 0 ? cboLrs.Items[cboLrs.SelectedIndex].ToString() : null;
                // LRSs are listed by name, matching FilterDataGridView, which compares names.
                List<string> allGxLrs = _routeLockCache.Select(rl => rl.Lrs.Name).Distinct().ToList();
                allGxLrs.Sort();
                PopulateCombobox(cboLrs, allGxLrs, Resources.AllLRS, selectedLrs);
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Reorders only the rows on display, so any active filter is kept. Every order other than
        /// Ascending, including SortOrder.None, sorts descending. A column name not listed here,
        /// such as ObjectId or Lrs, sorts by Version.
        /// </summary>
        public void SortDataGridView(DataGridView dgvRouteLocks, string columnName, SortOrder sortOrder)
        {
            try
            {
                if (sortOrder == SortOrder.Ascending)
                {
                    if (columnName == "Network")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderBy(rl => rl.Network).ToList());
                    else if (columnName == "RouteId")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderBy(rl => rl.RouteId).ToList());
                    else if (columnName == "Event")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderBy(rl => rl.Event).ToList());
                    else if (columnName == "User")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderBy(rl => rl.User).ToList());
                    else if (columnName == "Date")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderBy(rl => rl.Date).ToList());
                    else
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderBy(rl => rl.Version).ToList());
                }
                else
                {
                    if (columnName == "Network")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderByDescending(rl => rl.Network).ToList());
                    else if (columnName == "RouteId")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderByDescending(rl => rl.RouteId).ToList());
                    else if (columnName == "Event")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderByDescending(rl => rl.Event).ToList());
                    else if (columnName == "User")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderByDescending(rl => rl.User).ToList());
                    else if (columnName == "Date")
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderByDescending(rl => rl.Date).ToList());
                    else
                        _routeLocksDisplayed = new BindingList<RouteLockVM>(_routeLocksDisplayed.OrderByDescending(rl => rl.Version).ToList());
                }

                // Binding the new list is what makes the grid show the new order; the old list is
                // left as it was.
                dgvRouteLocks.DataSource = _routeLocksDisplayed;
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Rebuilds the display from the full cache on each call, so filters never add up across
        /// calls, and applies all active filters together. The route filter is a case-insensitive
        /// prefix test, so "us1" keeps "US101" and drops "SR1". Any earlier sort order is lost
        /// because the cache order is used.
        /// </summary>
        public void FilterDataGridView(DataGridView dgvRouteLocks, ComboBox cboUser, ComboBox cboVersion, ComboBox cboEvent, TextBox txtRoute, ComboBox cboLrs)
        {
            try
            {
                // The identity Select plus ToList makes a new list. The filters below then never
                // change the cache.
                List<RouteLockVM> routeLocksDisplayed = _routeLockCache.Select(rl => rl).ToList();

                if (cboLrs.SelectedIndex > 0)
                {
                    string lrsName = cboLrs.Items[cboLrs.SelectedIndex].ToString();
                    routeLocksDisplayed = routeLocksDisplayed.Where(rl => rl.Lrs.Name == lrsName).ToList();
                }

                if (cboUser.SelectedIndex > 0)
                {
                    string user = cboUser.Items[cboUser.SelectedIndex].ToString();
                    routeLocksDisplayed = routeLocksDisplayed.Where(rl => rl.User == user).ToList();
                }

                if (cboVersion.SelectedIndex > 0)
                {
                    string version = cboVersion.Items[cboVersion.SelectedIndex].ToString();
                    routeLocksDisplayed = routeLocksDisplayed.Where(rl => rl.Version == version).ToList();
                }

                if (cboEvent.SelectedIndex > 0)
                {
                    string ev = cboEvent.Items[cboEvent.SelectedIndex].ToString();
                    routeLocksDisplayed = routeLocksDisplayed.Where(rl => rl.Event == ev).ToList();
                }

                // An empty box means no route filter.
                if (txtRoute.Text.Length > 0)
                    routeLocksDisplayed = routeLocksDisplayed.Where(rl => rl.RouteId.StartsWith(txtRoute.Text, StringComparison.OrdinalIgnoreCase)).ToList();

                _routeLocksDisplayed = new BindingList<RouteLockVM>(routeLocksDisplayed);
                dgvRouteLocks.DataSource = _routeLocksDisplayed;
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Suggestions come from the displayed rows, so they respect the current filters. At most
        /// the first 20 matching route ids are offered, found with the same case-insensitive prefix
        /// test as the route filter.
        /// </summary>
        public void RefreshAutoCompleteList(TextBox txtRoute)
        {
            try
            {
                if (txtRoute.Text.Length >= MinAutoCompleteLength)
                {
                    List<RouteLockVM> routeLocksForAutoComplete = _routeLocksDisplayed.Where(rl => rl.RouteId.StartsWith(txtRoute.Text, StringComparison.OrdinalIgnoreCase)).Take(MaxListedItems).ToList();
                
                    // When nothing matches, the earlier suggestion source is left in place rather
                    // than cleared.
                    if (routeLocksForAutoComplete != null && routeLocksForAutoComplete.Count > 0)
                    {
                        var autoCompleteStringCollection = new AutoCompleteStringCollection();
                        foreach (RouteLockVM routeLock in routeLocksForAutoComplete)
                        {
                            autoCompleteStringCollection.Add(routeLock.RouteId);
                        }
                        txtRoute.AutoCompleteCustomSource = autoCompleteStringCollection;
                    }
                }
                else
                    txtRoute.AutoCompleteCustomSource = null;
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// These four checks look only at layers from GetLrsFeatureLayers, which must be visible,
        /// belong to an LRS with conflict prevention on and sit in a remote database workspace.
        /// With no such layer, both selection checks report empty.
        /// </summary>
        public bool NoRouteSelected()
        {
            return IsSelectionSetEmpty(LrsEntityType.Network);
        }

        public bool NoCenterlineSelected()
        {
            return IsSelectionSetEmpty(LrsEntityType.Centerline);
        }

        public bool NoNetworkLayer()
        {
            return GetLrsFeatureLayers(LrsEntityType.Network).Count == 0;
        }

        public bool NoCenterlineLayer()
        {
            return GetLrsFeatureLayers(LrsEntityType.Centerline).Count == 0;
        }

        /// <summary>
        /// Draws yellow graphics for the routes behind the highlighted grid rows. Rows are resolved
        /// to (Lrs, network, route id), and the ids are grouped per distinct network. Network route
        /// features are then fetched in chunks of 1000 ids. Where the numbers are small, only route
        /// rows whose dates cover the lock date are kept. The shapes are drawn and their combined
        /// envelope is stored for zoom and center.
        /// </summary>
        public void HighlightLockedRoutes(DataGridView dgvRouteLocks)
        {
            DateTime start = DateTime.Now;

            try
            {
                // The old highlight is always removed first. With no highlighted rows, the map is
                // left with no lock graphics.
                ToggleRouteLockGraphic(false);

                if (dgvRouteLocks.SelectedRows.Count == 0)
                    return;

                #region Populate List of Locked Routes

                List<RouteHelper> lockedRoutes = new List<RouteHelper>();
                int loopCounter = 0;

                foreach (DataGridViewRow dgvr in dgvRouteLocks.SelectedRows)
                {
                    // The network is matched by its display name within the row's Lrs. Rows whose
                    // name matches none of that LRS's networks are skipped.
                    Lrs lrs = dgvr.Cells["Lrs"].Value as Lrs;
                    string networkName = dgvr.Cells["Network"].Value.ToString();
                    Network network = lrs.Networks.Find(n => n.Name == networkName);

                    if (network != null)
                    {
                        lockedRoutes.Add(new RouteHelper
                        {
                            Lrs = lrs,
                            Network = network,
                            RouteId = dgvr.Cells["RouteId"].Value.ToString(),
                            LockedDate = dgvr.Cells["Date"].Value.ToNullableDateTime()
                        });
                    }

                    // DoEvents every 100 rows keeps the form painting while large selections are
                    // read.
                    loopCounter++;
                    if (loopCounter%100 == 0)
                        Application.DoEvents();
                }

                #endregion

                #region Populate List of Graphic List (NetworkRoutes)

                // Get list of unique networks
                List<NetworkHelper> uniqueNetworks = new List<NetworkHelper>();
                // The anonymous type compares Lrs and Network with their own Equals, so each pair
                // yields one NetworkHelper and one feature-class lookup.
                var uniqueNetworkPairs = lockedRoutes.Select(r => new {r.Lrs, r.Network}).Distinct().ToList();
                foreach (var networkPair in uniqueNetworkPairs)
                {
                    NetworkHelper net = new NetworkHelper();
                    net.Lrs = networkPair.Lrs;
                    net.Network = networkPair.Network;
                    net.NetworkFC = DynamicFeatureClass.GetNetworkFeatureClass(net.Lrs, net.Network);
                    // Text route ids must be quoted in the IN clause and numeric ones must not, so
                    // the field type is checked once per network.
                    net.IsRouteIdString = net.NetworkFC.Fields.IsStringFieldType(net.Network.PersistedFeatureClassRouteIdFieldName);
                    uniqueNetworks.Add(net);
                }

                // Populate selected route ids by unique network
                List<List<string>> chosenRouteIds = new List<List<string>>(uniqueNetworks.Count);
                for (int i = 0; i < uniqueNetworks.Count; i++)
                {
                    chosenRouteIds.Add(new List<string>());
                }
                for (int i = 0; i < lockedRoutes.Count; i++)
                {
                    for (int j = 0; j < uniqueNetworks.Count; j++)
                    {
                        // Pairs are matched by LrsId and NetworkId. Each pair occurs once in
                        // uniqueNetworks, so the search stops at the first hit.
                        if (lockedRoutes[i].Lrs.LrsId == uniqueNetworks[j].Lrs.LrsId &&
                            lockedRoutes[i].Network.NetworkId == uniqueNetworks[j].Network.NetworkId)
                        {
                            chosenRouteIds[j].Add(lockedRoutes[i].RouteId);
                            break;
                        }
                    }

                }

                // List of graphics
                List<NetworkRoute> graphicRoutes = new List<NetworkRoute>();

                // Break list into chunks based on unique network
                for (int i = 0; i < uniqueNetworks.Count; i++)
                {
                    List<string> routeIds = chosenRouteIds[i];
                    NetworkRouteRepository nrRepository = new NetworkRouteRepository(uniqueNetworks[i].Lrs, uniqueNetworks[i].Network.NetworkId);

                    // Get all network routes associated with the chosen routes
                    List<NetworkRoute> matchedRoutes = new List<NetworkRoute>();
                    // Break list up based on Oracle 1000 item limit
                    int szLimit = MAP_DISPLAY_LIMIT;
                    // The chunk count rounds up. 2,345 ids give 2 full chunks plus a remainder, so
                    // 3 queries of 1000, 1000 and 345 ids.
                    int chunks = routeIds.Count / szLimit;
                    if ((routeIds.Count % szLimit) != 0)
                        chunks++;

                    for (int c = 0; c < chunks; c++)
                    {
                        // Build where clause
                        List<string> routeIdChunk = new List<string>();
                        // Chunk c covers indexes c*1000 up to the smaller of (c+1)*1000-1 and the
                        // last index.
                        for (int i1 = (c*szLimit); i1 < routeIds.Count && i1 < ((c + 1)*szLimit); i1++)
                        {
                            routeIdChunk.Add(routeIds[i1]);
                        }
                        IQueryFilter queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = routeIdChunk.BuildSqlInClause(uniqueNetworks[i].Network.PersistedFeatureClassRouteIdFieldName,
                                                                                        uniqueNetworks[i].IsRouteIdString);

                        // Get route ids
                        matchedRoutes.AddRange(nrRepository.GetMultipleAsList(queryFilter, false, null));
                        Application.DoEvents();
                    }

                    // Filter network routes to matching routes
                    if (matchedRoutes.Count <= MAP_DISPLAY_LIMIT && lockedRoutes.Count <= MAP_DISPLAY_LIMIT)
                    {
                        loopCounter = 0;
                        foreach (NetworkRoute networkRoute in matchedRoutes)
                        {
                            // FindIndex returns the first locked route with the same Lrs, network
                            // and id, so the date test uses that route's lock date.
                            int foundIndex = lockedRoutes.FindIndex(r => r.Lrs.LrsId == uniqueNetworks[i].Lrs.LrsId &&
                                                                         r.Network.NetworkId == uniqueNetworks[i].Network.NetworkId &&
                                                                         r.RouteId == networkRoute.RouteId);
                            if (foundIndex >= 0 && GenericUtils.TimeSpansOverlap(networkRoute.FromDate, networkRoute.ToDate,
                                                                                    lockedRoutes[foundIndex].LockedDate, lockedRoutes[foundIndex].LockedDate))
                                graphicRoutes.Add(networkRoute);

                            loopCounter++;
                            if (loopCounter % 100 == 0)
                                Application.DoEvents();
                        }
                    }
                    else
                        graphicRoutes.AddRange(matchedRoutes);
                }

                #endregion

                #region Create Graphics

                List<IGeometry> allGraphicGeometries = new List<IGeometry>();
                IEnvelope unionEnvelope = null;

                // UnionGeometries skips null or empty shapes, so they add neither a graphic nor
                // extent.
                foreach (NetworkRoute graphicRoute in graphicRoutes)
                    UnionGeometries(ref allGraphicGeometries, ref unionEnvelope, graphicRoute.Shape);

                // Passing a null envelope leaves _highlightedExtent null, which turns zoom and
                // center into no-ops.
                ToggleRouteLockGraphic(true, allGraphicGeometries, unionEnvelope);

                #endregion
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
            finally
            {
                TimeSpan span = (DateTime.Now - start);
                // Each part is padded to two digits. A span of 0:01:07.005 logs as 00:01:07.05,
                // and 345 milliseconds shows all three digits.
                Logger.Debug("HighlightLockedRoutes(): Time Elapsed: " + span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00") + "." + span.Milliseconds.ToString("00"));
            }
        }

        /// <summary>
        /// Clears the stored extent on every call, so zoom and center do nothing after the
        /// highlight is switched off, or when no map is available. The method returns early when
        /// there is no map document, focus map or active view, or when the full extent is empty.
        /// When on is true, allGeometries must not be null. This call does not remove earlier
        /// graphics.
        /// </summary>
        public void ToggleRouteLockGraphic(bool on, List<IGeometry> allGeometries = null, IEnvelope unionEnvelope = null)
        {
            _highlightedExtent = null;

            IMxDocument pMxDoc = _application.Document as IMxDocument;
            if (pMxDoc == null) return;
            IMap pMap = pMxDoc.FocusMap;
            IActiveView activeView = pMxDoc.ActiveView;
            if (pMap == null || activeView == null || activeView.FullExtent.IsEmpty) return;

            if (on)
            {
                int loopCounter = 0;
                foreach (var geometry in allGeometries)
                {
                    // Each shape is added separately in yellow under the shared tag, which is what
                    // lets the off branch find it later.
                    pMap.AddGraphic(geometry, ArcObjectsColor.RgbColorYellow, ArcObjectsColor.RgbColorYellow, ROUTE_LOCK_GRAPHIC_TAG, false);
                    loopCounter++;
                    if (loopCounter % 100 == 0)
                        Application.DoEvents();
                }

                // Only the graphics phase is redrawn, once after all shapes are added, which
                // avoids a full map refresh.
                activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
                // The extent is kept only when it is non-empty, so a highlight with no shapes
                // leaves zoom and center disabled.
                if (unionEnvelope != null && !unionEnvelope.IsEmpty)
                    _highlightedExtent = unionEnvelope;
            }
            else
                pMap.RemoveGraphics(ROUTE_LOCK_GRAPHIC_TAG, true);
        }

        /// <summary>
        /// Sets the view's extent to the stored envelope unchanged, then redraws. The same early
        /// exits as ToggleRouteLockGraphic apply.
        /// </summary>
        public void ZoomToHighlightedRoutes()
        {
            try
            {
                if (_highlightedExtent == null)
                    return;

                IMxDocument pMxDoc = _application.Document as IMxDocument;
                if (pMxDoc == null) return;
                IMap pMap = pMxDoc.FocusMap;
                IActiveView activeView = pMxDoc.ActiveView;
                if (pMap == null || activeView == null || activeView.FullExtent.IsEmpty) return;

                activeView.Extent = _highlightedExtent;
                activeView.Refresh();
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Keeps the view's current width and height and moves its center to the middle of the
        /// highlighted envelope. For example, XMin 100 and XMax 300 give a center X of 200.
        /// </summary>
        public void CenterOnHighlightedRoutes()
        {
            try
            {
                if (_highlightedExtent == null)
                    return;

                IMxDocument pMxDoc = _application.Document as IMxDocument;
                if (pMxDoc == null) return;
                IMap pMap = pMxDoc.FocusMap;
                IActiveView activeView = pMxDoc.ActiveView;
                if (pMap == null || activeView == null || activeView.FullExtent.IsEmpty) return;

                IEnvelope centeredViewExtent = activeView.Extent;
                IPoint centeredViewPoint = new PointClass();
                centeredViewPoint.X = 0.5*(_highlightedExtent.XMin + _highlightedExtent.XMax);
                centeredViewPoint.Y = 0.5*(_highlightedExtent.YMin + _highlightedExtent.YMax);
                // The point takes the envelope's spatial reference and is then projected into the
                // view's, because the envelope comes from route shapes whose reference may differ
                // from the map's.
                centeredViewPoint.SpatialReference = _highlightedExtent.SpatialReference;
                centeredViewPoint.Project(activeView.Extent.SpatialReference);
                centeredViewExtent.CenterAt(centeredViewPoint);
                activeView.Extent = centeredViewExtent;
                activeView.Refresh();
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Releases the locks behind the highlighted grid rows. A row is a candidate when its lock
        /// is the user's own or its version no longer exists. Candidates are grouped by LRS,
        /// network and version, and only routes unchanged in their lock version have their lock
        /// rows deleted. The cache and the grid then lose the deleted rows. One message reports
        /// that some locks were kept, whether held by another user or on a changed route.
        /// </summary>
        public void UnlockHighlightedRoutes(IWin32Window ownerWindow, DataGridView dgvRouteLocks)
        {
            DateTime start = DateTime.Now;

            try
            {
                #region Identify Locks To Be Released

                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetHighlightedRouteLocks(dgvRouteLocks, out lockedRoutes, out lockNotMine);

                List<LockOidsHelper> locksToRelease;
                bool routesChanged;
                // For each (LRS, network, version) group, GetLockOidsToRelease collects the lock
                // ids of unchanged routes and sets routesChanged when a group reports changed
                // routes.
                GetRouteLocksToRelease(lockedRoutes, out locksToRelease, out routesChanged);

                // Groups of the same LRS are merged so each lock table gets one run of chunked
                // deletes.
                locksToRelease = GroupLockOidsByLrs(locksToRelease);

                #endregion

                for (int i = 0; i < locksToRelease.Count; i++)
                {
                    // A group whose routes all changed has no ids and is skipped, so ReleaseLocks
                    // never receives an empty list from here.
                    if (locksToRelease[i].Oids.Count > 0)
                        ReleaseLocks(locksToRelease[i].Lrs, locksToRelease[i].Oids);
                }

                // The cache and the grid are updated from the same id lists that were deleted, so
                // they match the lock table.
                RemoveRouteLocksFromCache(locksToRelease, dgvRouteLocks);

                if (routesChanged || lockNotMine)
                {
                    string message = Resources.CannotReleaseLocksOnHighlightedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
            finally
            {
                TimeSpan span = (DateTime.Now - start);
                Logger.Debug("UnlockHighlightedRoutes(): Time Elapsed: " + span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00") + "." + span.Milliseconds.ToString("00"));
            }
        }

        /// <summary>
        /// Uses the same release path as UnlockHighlightedRoutes, but the candidates are the locks
        /// found for routes selected in the qualifying network layers. The grid rows matter here
        /// only when the grid is rebuilt afterwards.
        /// </summary>
        public void UnlockSelectedRoutes(IWin32Window ownerWindow, DataGridView dgvRouteLocks)
        {
            try
            {
                #region Identify Locks To Be Released

                List<RouteHelper> allSelectedRoutes;
                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetSelectedRouteLocks(out allSelectedRoutes, out lockedRoutes, out lockNotMine);

                List<LockOidsHelper> locksToRelease;
                bool routesChanged;
                GetRouteLocksToRelease(lockedRoutes, out locksToRelease, out routesChanged);

                locksToRelease = GroupLockOidsByLrs(locksToRelease);

                #endregion

                for (int i = 0; i < locksToRelease.Count; i++)
                {
                    if (locksToRelease[i].Oids.Count > 0)
                        ReleaseLocks(locksToRelease[i].Lrs, locksToRelease[i].Oids);
                }

                RemoveRouteLocksFromCache(locksToRelease, dgvRouteLocks);

                if (routesChanged || lockNotMine)
                {
                    string message = Resources.CannotReleaseLocksOnSelectedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Uses the same release path, with candidates found from selected centerlines. Each
        /// centerline's roadway id leads through the centerline sequence table to its routes, and
        /// their locks are looked up per LRS.
        /// </summary>
        public void UnlockSelectedCenterlines(IWin32Window ownerWindow, DataGridView dgvRouteLocks)
        {
            try
            {
                #region Identify Locks to be Unlocked

                List<RouteHelper> allSelectedRoutes;
                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetSelectedCenterlineLocks(out allSelectedRoutes, out lockedRoutes, out lockNotMine);

                List<LockOidsHelper> locksToRelease;
                bool routesChanged;
                GetRouteLocksToRelease(lockedRoutes, out locksToRelease, out routesChanged);

                locksToRelease = GroupLockOidsByLrs(locksToRelease);

                #endregion

                for (int i = 0; i < locksToRelease.Count; i++)
                {
                    if (locksToRelease[i].Oids.Count > 0)
                        ReleaseLocks(locksToRelease[i].Lrs, locksToRelease[i].Oids);
                }

                RemoveRouteLocksFromCache(locksToRelease, dgvRouteLocks);

                if (routesChanged || lockNotMine)
                {
                    string message = Resources.CannotReleaseLocksOnSelectedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Uses the same release path, with candidates from network features that intersect the
        /// envelope in each qualifying network layer. Features hidden by the layer's definition
        /// query are not chosen.
        /// </summary>
        public void UnlockRoutesSelectedByEnvelope(IWin32Window ownerWindow, DataGridView dgvRouteLocks, IEnvelope envelope)
        {
            try
            {
                #region Identify Locks to be Unlocked

                List<RouteHelper> allChosenRoutes;
                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetRouteLocksSelectedByEnvelope(envelope, out allChosenRoutes, out lockedRoutes, out lockNotMine);

                List<LockOidsHelper> locksToRelease;
                bool routesChanged;
                GetRouteLocksToRelease(lockedRoutes, out locksToRelease, out routesChanged);

                locksToRelease = GroupLockOidsByLrs(locksToRelease);

                #endregion

                for (int i = 0; i < locksToRelease.Count; i++)
                {
                    if (locksToRelease[i].Oids.Count > 0)
                        ReleaseLocks(locksToRelease[i].Lrs, locksToRelease[i].Oids);
                }

                RemoveRouteLocksFromCache(locksToRelease, dgvRouteLocks);

                if (routesChanged || lockNotMine)
                {
                    string message = Resources.CannotReleaseLocksOnSelectedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Uses the same release path, with candidates from centerline features inside the
        /// envelope, traced to their routes through the roadway id and the centerline sequence
        /// table.
        /// </summary>
        public void UnlockCenterlinesSelectedByEnvelope(IWin32Window ownerWindow, DataGridView dgvRouteLocks, IEnvelope envelope)
        {
            try
            {
                #region Identify Locks to be Unlocked

                List<RouteHelper> allChosenRoutes;
                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetCenterlineLocksSelectedByEnvelope(envelope, out allChosenRoutes, out lockedRoutes, out lockNotMine);

                List<LockOidsHelper> locksToRelease;
                bool routesChanged;
                GetRouteLocksToRelease(lockedRoutes, out locksToRelease, out routesChanged);

                locksToRelease = GroupLockOidsByLrs(locksToRelease);

                #endregion

                for (int i = 0; i < locksToRelease.Count; i++)
                {
                    if (locksToRelease[i].Oids.Count > 0)
                        ReleaseLocks(locksToRelease[i].Lrs, locksToRelease[i].Oids);
                }

                RemoveRouteLocksFromCache(locksToRelease, dgvRouteLocks);

                if (routesChanged || lockNotMine)
                {
                    string message = Resources.CannotReleaseLocksOnSelectedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Locks every route whose network feature intersects the envelope. Before any lock is
        /// written, each LRS involved is checked for a required reconcile. If any LRS needs one, a
        /// message names the version and the whole command stops with nothing locked. Any routes
        /// that could not be locked are reported in one message at the end.
        /// </summary>
        public void LockRoutesSelectedByEnvelope(IWin32Window ownerWindow, DataGridView dgvRouteLocks, ToolStripProgressBar tsProgressBar, IEnvelope envelope)
        {
            _tsProgressBar = tsProgressBar;

            try
            {
                #region Identify Routes To Be Locked and If LOCKED

                List<RouteHelper> allChosenRoutes;
                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetRouteLocksSelectedByEnvelope(envelope, out allChosenRoutes, out lockedRoutes, out lockNotMine);
                
                #endregion

                #region Check in error condition that reconcile/post is required

                // Each LRS is checked once, however many of its routes were chosen.
                var lrsList = allChosenRoutes.Select(rh => rh.Lrs).Distinct().ToList();
                foreach (Lrs lrs in lrsList)
                {
                    string reconcileVersion;
                    if (LrsRouteUtils.ReconcileRequired(lrs, out reconcileVersion))
                    {
                        string message = string.Format(Resources.VersionValueReconcileRequired, reconcileVersion);
                        MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                }

                #endregion

                #region Attempt Lock

                List<RouteLock> routeLocks;
                bool unableToLock;
                // AcquireLocks replaces lockedRoutes with the routes it actually locked. They come
                // in the same order as routeLocks, which AddRouteLocksToCache relies on to pair
                // them.
                AcquireLocks(lrsList, allChosenRoutes, out routeLocks, out lockedRoutes, out unableToLock);

                #endregion

                #region Add To Cache

                // Layout is suspended while rows are added to the bound list and resumed
                // afterwards, so the grid lays out once.
                dgvRouteLocks.SuspendLayout();

                AddRouteLocksToCache(routeLocks, lockedRoutes);

                dgvRouteLocks.ResumeLayout(true);

                #endregion

                #region Error Check / User Feedback

                if (unableToLock)
                {
                    string message = Resources.CannotLockSomeOfSelectedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                #endregion
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }

            // The field is cleared so RefreshUI stops touching this control once the command is
            // over.
            _tsProgressBar = null;
        }

        /// <summary>
        /// Locks the routes tied to centerlines inside the envelope. Unlike the other lock
        /// commands, it first lists every existing lock on those routes that is held by another
        /// user or stamped with another version. If there are any, it shows them in a dialog and
        /// locks nothing.
        /// </summary>
        public void LockCenterlinesSelectedByEnvelope(IWin32Window ownerWindow, DataGridView dgvRouteLocks,
                                          ToolStripProgressBar tsProgressBar, IEnvelope envelope)
        {
            // A non-null list makes IdentifyLockedRoutes record conflicting locks during the
            // selection step that follows.
            _centerlineConflictingLocks = new List<object>();
            _tsProgressBar = tsProgressBar;

            try
            {
                #region Identify Routes To Be Locked and If LOCKED

                List<RouteHelper> allChosenRoutes;
                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetCenterlineLocksSelectedByEnvelope(envelope, out allChosenRoutes, out lockedRoutes, out lockNotMine);

                #endregion

                #region Present Conflicting Locks from Other Users or From Same User but Different Version

                if (!_centerlineConflictingLocks.IsEmpty())
                {
                    // Distinct on anonymous rows compares every property value, so a lock reached
                    // through several centerlines is listed once.
                    var locksForm = new LockListForm(Resources.RoutesAssociatedToCenterlineLockedByOtherOrDifferentVersion, _centerlineConflictingLocks.Distinct().ToList(), false);
                    locksForm.ShowDialog();
                    return;
                }

                #endregion

                #region Check in error condition that reconcile/post is required

                var lrsList = allChosenRoutes.Select(rh => rh.Lrs).Distinct().ToList();
                foreach (Lrs lrs in lrsList)
                {
                    string reconcileVersion;
                    if (LrsRouteUtils.ReconcileRequired(lrs, out reconcileVersion))
                    {
                        string message = string.Format(Resources.VersionValueReconcileRequired, reconcileVersion);
                        MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                }

                #endregion

                #region Attempt Lock

                List<RouteLock> routeLocks;
                bool unableToLock;
                AcquireLocks(lrsList, allChosenRoutes, out routeLocks, out lockedRoutes, out unableToLock);

                #endregion

                #region Add To Cache

                dgvRouteLocks.SuspendLayout();

                AddRouteLocksToCache(routeLocks, lockedRoutes);

                dgvRouteLocks.ResumeLayout(true);

                #endregion

                #region Error Check / User Feedback

                if (unableToLock)
                {
                    string message = Resources.CannotLockSomeOfSelectedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                #endregion
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
            finally
            {
                // Resetting to null stops other commands that pass through IdentifyLockedRoutes
                // from recording conflicts.
                _centerlineConflictingLocks = null;
                _tsProgressBar = null;
            }
        }

        /// <summary>
        /// Locks every route selected in the qualifying network layers. It first checks each LRS
        /// involved for a required reconcile, then acquires the locks and adds them to the cache
        /// and grid. Any routes that could not be locked are reported in a message, and the elapsed
        /// time is logged at the end.
        /// </summary>
        public void LockSelectedRoutes(IWin32Window ownerWindow, DataGridView dgvRouteLocks, ToolStripProgressBar tsProgressBar)
        {
            DateTime start = DateTime.Now;
            _tsProgressBar = tsProgressBar;

            try
            {
                #region Identify Routes To Be Locked and If LOCKED

                List<RouteHelper> allSelectedRoutes;
                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetSelectedRouteLocks(out allSelectedRoutes, out lockedRoutes, out lockNotMine);

                #endregion

                #region Check in error condition that reconcile/post is required

                // The LRS list comes from the deduplicated selection, so each LRS is checked and
                // locked once.
                var lrsList = allSelectedRoutes.Select(rh => rh.Lrs).Distinct().ToList();
                foreach (Lrs lrs in lrsList)
                {
                    string reconcileVersion;
                    if (LrsRouteUtils.ReconcileRequired(lrs, out reconcileVersion))
                    {
                        string message = string.Format(Resources.VersionValueReconcileRequired, reconcileVersion);
                        MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                }

                #endregion

                #region Attempt Lock

                List<RouteLock> routeLocks;
                bool unableToLock;
                AcquireLocks(lrsList, allSelectedRoutes, out routeLocks, out lockedRoutes, out unableToLock);

                #endregion

                #region Add To Cache

                dgvRouteLocks.SuspendLayout();

                AddRouteLocksToCache(routeLocks, lockedRoutes);

                dgvRouteLocks.ResumeLayout(true);

                #endregion

                #region Error Check / User Feedback

                if (unableToLock)
                {
                    string message = Resources.CannotLockSomeOfSelectedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                #endregion
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
            finally
            {
                _tsProgressBar = null;

                TimeSpan span = (DateTime.Now - start);
                Logger.Debug("LockSelectedRoutes(): Time Elapsed: " + span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00") + "." + span.Milliseconds.ToString("00"));
            }
        }

        /// <summary>
        /// Locks the routes tied to the centerlines selected in qualifying centerline layers. No
        /// conflict list is shown first; routes locked by others are skipped inside AcquireLocks
        /// and reported through the unable-to-lock message.
        /// </summary>
        public void LockSelectedCenterlines(IWin32Window ownerWindow, DataGridView dgvRouteLocks,
                                            ToolStripProgressBar tsProgressBar)
        {
            _tsProgressBar = tsProgressBar;

            try
            {
                #region Identify Routes To Be Locked and If LOCKED

                List<RouteHelper> allSelectedRoutes;
                List<RouteHelper> lockedRoutes;
                bool lockNotMine;
                GetSelectedCenterlineLocks(out allSelectedRoutes, out lockedRoutes, out lockNotMine);

                #endregion

                #region Check in error condition that reconcile/post is required

                var lrsList = allSelectedRoutes.Select(rh => rh.Lrs).Distinct().ToList();
                foreach (Lrs lrs in lrsList)
                {
                    string reconcileVersion;
                    if (LrsRouteUtils.ReconcileRequired(lrs, out reconcileVersion))
                    {
                        string message = string.Format(Resources.VersionValueReconcileRequired, reconcileVersion);
                        MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                }

                #endregion

                #region Attempt Lock

                List<RouteLock> routeLocks;
                bool unableToLock;
                AcquireLocks(lrsList, allSelectedRoutes, out routeLocks, out lockedRoutes, out unableToLock);

                #endregion

                #region Add To Cache

                dgvRouteLocks.SuspendLayout();

                AddRouteLocksToCache(routeLocks, lockedRoutes);

                dgvRouteLocks.ResumeLayout(true);

                #endregion

                #region Error Check / User Feedback

                if (unableToLock)
                {
                    string message = Resources.CannotLockSomeOfSelectedRoutes;
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                #endregion
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }

            _tsProgressBar = null;
        }

        /// <summary>
        /// The transfer buttons show only when a specific LRS is picked in the filter combo and
        /// that LRS allows transfer. The Lrs object is taken from any cached lock with that name.
        /// The all entry at index 0 hides the buttons.
        /// </summary>
        public void ShowTransferLockButtons(ComboBox cboLrs, Button btnTransferHighlightedLocks, Button btnTransferAllLocks)
        {
            bool show = false;
            if (cboLrs.SelectedIndex > 0)
            {
                string selectedLrs = cboLrs.Items[cboLrs.SelectedIndex].ToString();
                RouteLockVM routeLock = _routeLockCache.Find(rl => rl.Lrs.Name == selectedLrs);
                show = (routeLock != null && routeLock.Lrs.AllowLockTransfer);
            }
            btnTransferHighlightedLocks.Visible = show;
            btnTransferAllLocks.Visible = show;
        }

        /// <summary>
        /// Moves locks held by other users to the current user, either for the highlighted rows or
        /// for every row on display. The transfer is refused while another user is editing a
        /// version in the workspace. One database timestamp is written to every moved lock and
        /// copied into the grid rows.
        /// </summary>
        public void TransferLocks(IWin32Window ownerWindow, DataGridView dgvRouteLocks, bool onlyHighlighted)
        {
            DateTime start = DateTime.Now;

            try
            {
                // An empty grid gives no row to take the LRS from, so nothing is done.
                if (dgvRouteLocks.Rows.Count == 0)
                    return;

                #region Confirm Can Transfer

                // The first row's Lrs supplies the workspace for the version check and the
                // transfer, and is used for every chosen lock.
                Lrs lrs = dgvRouteLocks.Rows[0].Cells["Lrs"].Value as Lrs;
                IWorkspace workspace = lrs.FeatureWorkspace as IWorkspace;
                List<string> editingVersions;
                // When another user is editing a version, the distinct version names are listed,
                // one per line after a leading blank line, capped at MaxListedItems. With 25
                // names, 20 are shown.
                if (workspace.IsVersionBeingEditedByAnotherUser(out editingVersions))
                {
                    editingVersions = editingVersions.Distinct().ToList();
                    string editingUsers = Environment.NewLine;
                    for (int i = 0; i < editingVersions.Count; i++)
                    {
                        if (i >= MaxListedItems)
                            break;
                        editingUsers += editingVersions[i] + Environment.NewLine;
                    }
                    string message = string.Format(Resources.CannotTransferLocksVersionValue, editingUsers);
                    MessageBox.Show(ownerWindow, message, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                #endregion

                #region Get List of ObjectIds for Transfer

                // Rows already held by the current user are left out. The comparison uses
                // RouteLockState.GetWindowsUser(), not the _currentUser field.
                string currentUser = RouteLockState.GetWindowsUser();
                List<int> objectIds = new List<int>();
                if (onlyHighlighted)
                {
                    foreach (DataGridViewRow dataGridViewRow in dgvRouteLocks.SelectedRows)
                    {
                        if (currentUser != dataGridViewRow.Cells["User"].Value.ToString())
                            objectIds.Add(dataGridViewRow.Cells["ObjectId"].Value.ToInt());
                    }
                }
                else
                {
                    foreach (DataGridViewRow dataGridViewRow in dgvRouteLocks.Rows)
                    {
                        if (currentUser != dataGridViewRow.Cells["User"].Value.ToString())
                            objectIds.Add(dataGridViewRow.Cells["ObjectId"].Value.ToInt());
                    }
                }
                // With nothing to move, no database call or grid update happens.
                if (objectIds.Count == 0)
                    return;

                #endregion

                #region Execute Lock Transfer

                // A set makes the membership tests in the cache and grid updates constant-time.
                HashSet<int> hsOids = new HashSet<int>(objectIds);
                // The rounded database time is taken once and used for both the table and the
                // grid, so the rows show the same time that was stored.
                DateTime now = GdbUtil.GetDatabaseCurrentTime(workspace).Round();

                RouteLockRepository rlRepository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix, currentUser);
                rlRepository.TransferLocksToCurrentUser(objectIds, now);
                Application.DoEvents();

                #endregion

                #region Update UI

                dgvRouteLocks.SuspendLayout();

                // Update the cache
                _routeLockCache.Where(rl => hsOids.Contains(rl.ObjectId)).ToList().ForEach(rl =>
                {
                    // The cache is updated so later filtering shows the new owner. The displayed
                    // list is updated below, and where both hold the same instance, the second
                    // update writes the same values again.
                    rl.User = currentUser;
                    rl.Date = now.ToString();
                });
                Application.DoEvents();

                // Update the datagridview
                _routeLocksDisplayed.Where(rl => hsOids.Contains(rl.ObjectId)).ToList().ForEach(rl =>
                {
                    rl.User = currentUser;
                    rl.Date = now.ToString();
                });
                Application.DoEvents();

                dgvRouteLocks.ResumeLayout(true);
                // RouteLockVM raises no property-change notifications, so the grid is refreshed by
                // hand to show the new user and date.
                dgvRouteLocks.Refresh();

                #endregion
            }
            catch (Exception e)
            {
                Logger.ErrorException(e.Message, e);
            }
            finally
            {
                TimeSpan span = (DateTime.Now - start);
                Logger.Debug("TransferLocks(): Time Elapsed: " + span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00") + "." + span.Milliseconds.ToString("00"));
            }
        }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// For each LRS, collects the distinct (network, route id) pairs chosen in it and reads
        /// their current lock states. Conflicts set unableToLock and give the locks held by others.
        /// New locks are built for routes the current user has not yet locked in this version,
        /// leaving out routes locked by others. The whole batch for an LRS goes to
        /// TryAcquireRouteLocks; only when it succeeds is the batch copied to the outputs.
        /// routeLocks and lockedRoutes are always appended in the same order.
        /// </summary>
        private void AcquireLocks(List<Lrs> lrsList, List<RouteHelper> allSelectedRoutes, out List<RouteLock> routeLocks,
                                  out List<RouteHelper> lockedRoutes, out bool unableToLock)
        {
            #region Set Up

            routeLocks = new List<RouteLock>();
            lockedRoutes = new List<RouteHelper>();
            unableToLock = false;

            string currentUser = Environment.UserDomainName + @"\" + Environment.UserName; // CurrentUser

            #endregion

            foreach (Lrs lrs in lrsList)
            {
                #region Prepare to Lock

                // The set holds only this LRS's routes, so each lock table is asked about its own
                // routes.
                HashSet<RouteIdentity> attemptedToLock = new HashSet<RouteIdentity>(allSelectedRoutes.Where(rh => rh.Lrs.LrsId == lrs.LrsId).Select(rh => new RouteIdentity(rh.Network.NetworkId, rh.RouteId)).Distinct().ToList());

                RouteLockRepository rlRepository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
                IEnumerable<RouteLockState> rlStates = rlRepository.GetMultipleRouteLockStates(attemptedToLock);

                // The workspace's version name is used in the conflict check, to find routes
                // already locked in this version, and as the version stamped on new locks.
                var versionName = ((IVersion2)lrs.FeatureWorkspace).VersionName;
                List<RouteLock> existingLocksNotMine;
                if (rlStates.ConflictLockExists(lrs, versionName, out existingLocksNotMine))
                    unableToLock = true;

                IList<RouteIdentity> routesToBeLocked = rlStates.GetRoutesWithoutExistingRouteLockForCurrentUser(attemptedToLock, versionName);

                // One rounded database time stamps every new lock of this LRS.
                DateTime currentDateTime = GdbUtil.GetDatabaseCurrentTime(lrs.FeatureWorkspace as IWorkspace).Round();
                List<RouteLock> routeLocksToBeLocked = new List<RouteLock>();
                List<RouteHelper> lockedRoutesForLrs = new List<RouteHelper>();
                foreach (RouteIdentity routeIdentity in routesToBeLocked)
                {
                    // Routes with a lock held by someone else are not attempted; the conflict
                    // check above has already set unableToLock.
                    if (existingLocksNotMine.Exists(rl => rl.NetworkId == routeIdentity.NetworkId && rl.RouteId == routeIdentity.RouteId))
                        continue;

                    routeLocksToBeLocked.Add(new RouteLock
                    {
                        NetworkId = routeIdentity.NetworkId,
                        RouteId = routeIdentity.RouteId,
                        EventFeatureClass = null,
                        LockUser = currentUser,
                        LockVersion = versionName,
                        LockDateTime = currentDateTime
                    });

                    // Only Lrs and RouteId are filled. AddRouteLocksToCache reads only the Lrs of
                    // these helpers, pairing them with routeLocksToBeLocked by index.
                    lockedRoutesForLrs.Add(new RouteHelper
                    {
                        Lrs = lrs,
                        RouteId = routeIdentity.RouteId,
                    });
                }

                #endregion

                // The progress bar appears only for batches larger than 1000 locks. RefreshUI
                // fills it through the callback passed below.
                if (_tsProgressBar != null && routeLocksToBeLocked.Count > MAP_DISPLAY_LIMIT)
                    _tsProgressBar.Visible = true;

                // A false result leaves the outputs without this LRS's batch and marks the command
                // as partly failed; the following LRSs are still tried.
                if (rlRepository.TryAcquireRouteLocks(routeLocksToBeLocked, RefreshUI, 100))
                {
                    #region Cache for UI

                    lockedRoutes.AddRange(lockedRoutesForLrs);
                    routeLocks.AddRange(routeLocksToBeLocked);

                    #endregion

                    #region Housekeeping - if an event lock is getting replaced by another lock then remove the event lock

                    rlRepository.DeleteExtraEventLocks(rlStates, routeLocksToBeLocked);

                    #endregion
                }
                else
                    unableToLock = true;
            }

            // Hidden after all LRSs are done, whether or not it was shown.
            if (_tsProgressBar != null)
            {
                _tsProgressBar.Visible = false;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Updates the status bar and progress bar controls. Will end up being a callback delegate
        /// as this method is passed as a parameter to TryAcquireRouteLocks.
        /// </summary>
        private void RefreshUI(string progress)
        {
            try
            {
                if (_tsProgressBar != null)
                {
                    // The progress text is read as "current,total". For example, "250,1200" sets
                    // Maximum 1200 and then Value 250. Maximum is set first so a new value above
                    // the old maximum stays in range. Text that cannot be read is dropped by the
                    // empty catch, and DoEvents runs either way.
                    string[] retrieved = progress.Split(',');
                    _tsProgressBar.Maximum = retrieved[1].ToInt();
                    _tsProgressBar.Value = retrieved[0].ToInt();
                }
            }
            catch (Exception)
            {
            }
            Application.DoEvents();
        }


        /// <summary>
        /// Turns highlighted grid rows into release candidates. A lock held by another user whose
        /// version still exists sets lockNotMine and is skipped. The user's own locks, and any lock
        /// whose version no longer exists, become candidates carrying their version and lock object
        /// id. Rows whose network name matches no network of their Lrs are dropped without a flag.
        /// </summary>
        private void GetHighlightedRouteLocks(DataGridView dgvRouteLocks, out List<RouteHelper> lockedRoutes, out bool lockNotMine)
        {
            // Version sets are kept per LrsId, so each LRS's versions are fetched once per call,
            // however many rows it has.
            Dictionary<Guid, HashSet<string>> existingVersions = new Dictionary<Guid, HashSet<string>>();
            lockedRoutes = new List<RouteHelper>();
            lockNotMine = false;

            foreach (DataGridViewRow dgvr in dgvRouteLocks.SelectedRows)
            {
                Lrs lrs = dgvr.Cells["Lrs"].Value as Lrs;
                string lockVersion = dgvr.Cells["Version"].Value.ToString();

                HashSet<string> versions;
                if (existingVersions.ContainsKey(lrs.LrsId))
                    versions = existingVersions[lrs.LrsId];
                else
                {
                    versions = LrsRouteUtils.GetExistingVersions(lrs);
                    existingVersions.Add(lrs.LrsId, versions);
                }
                // A lock whose version no longer exists counts as changed, which lets it be
                // released even when another user holds it.
                bool routeChanged = !versions.Contains(lockVersion);

                if (dgvr.Cells["User"].Value.ToString() != _currentUser && !routeChanged)
                    lockNotMine = true;
                else
                {
                    string networkName = dgvr.Cells["Network"].Value.ToString();
                    Network network = lrs.Networks.Find(n => n.Name == networkName);

                    if (network != null)
                    {
                        lockedRoutes.Add(new RouteHelper
                        {
                            Lrs = lrs,
                            Network = network,
                            RouteId = dgvr.Cells["RouteId"].Value.ToString(),
                            Version = lockVersion,
                            LockObjectId = dgvr.Cells["ObjectId"].Value.ToInt()
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reads route ids from every qualifying network layer that has a selection and checks
        /// their existing locks per layer. It then removes repeated routes from allSelectedRoutes.
        /// Layers without a selection are skipped without a query.
        /// </summary>
        private void GetSelectedRouteLocks(out List<RouteHelper> allSelectedRoutes, out List<RouteHelper> lockedRoutes, out bool lockNotMine)
        {
            allSelectedRoutes = new List<RouteHelper>();
            lockedRoutes = new List<RouteHelper>();
            lockNotMine = false;
            var lrsFeatureLayers = GetLrsFeatureLayers(LrsEntityType.Network);

            foreach (var lrsFeatureLayer in lrsFeatureLayers)
            {
                ISelectionSet selectionSet = (lrsFeatureLayer.FeatureLayer as IFeatureSelection).SelectionSet;
                if (selectionSet.Count == 0)
                    continue;

                #region Get all the routes that are selected for the given dataset (possibly over network, network partition, town reassembly etc)

                var selectedRoutes = new List<RouteHelper>();
                // ComReleaser releases the cursor when the using block ends, even if reading a row
                // throws.
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    int routeIdIndex = lrsFeatureLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(lrsFeatureLayer.Network.PersistedFeatureClassRouteIdFieldName);
                    ICursor cursor;

                    // A recycling cursor reuses one row object; this works here because each route
                    // id is copied out as text before the next row is fetched.
                    selectionSet.Search(null, true, out cursor);
                    comReleaser.ManageLifetime(cursor);

                    IRow row;

                    while ((row = cursor.NextRow()) != null)
                    {
                        selectedRoutes.Add(new RouteHelper
                        {
                            Lrs = lrsFeatureLayer.Lrs,
                            Network = lrsFeatureLayer.Network,
                            RouteId = row.Value[routeIdIndex].ToString()
                        });

                        if (selectedRoutes.Count % 100 == 0)
                            Application.DoEvents();
                    }
                }

                allSelectedRoutes.AddRange(selectedRoutes);

                #endregion

                // Locks are looked up per layer against that layer's Lrs, so each LRS's lock table
                // is queried only for its own routes.
                IdentifyLockedRoutes(lrsFeatureLayer.Lrs, selectedRoutes, ref lockedRoutes, ref lockNotMine);
            }

            #region Remove Duplicated selected routes - Can occur when both dataset and also network is selected

            // The anonymous type compares Lrs, Network and RouteId by value, so a route selected
            // in several layers is kept once. The helpers are rebuilt without version or lock id.
            var routeGroups = allSelectedRoutes.Select(r => new { r.Lrs, r.Network, r.RouteId}).Distinct().ToList();
            allSelectedRoutes.Clear();
            Application.DoEvents();
            foreach (var routeGroup in routeGroups)
            {
                allSelectedRoutes.Add(new RouteHelper
                {
                    Lrs = routeGroup.Lrs,
                    Network = routeGroup.Network,
                    RouteId = routeGroup.RouteId
                });
                // DoEvents runs every 1000 rebuilt routes.
                if (allSelectedRoutes.Count % MAP_DISPLAY_LIMIT == 0)
                    Application.DoEvents();
            }

            #endregion
        }

        /// <summary>
        /// Works like GetSelectedRouteLocks, but starts from selected centerlines. Centerlines
        /// without a roadway id are dropped, and the rest are traced to their routes through the
        /// centerline sequence table.
        /// </summary>
        private void GetSelectedCenterlineLocks(out List<RouteHelper> allSelectedRoutes, out List<RouteHelper> lockedRoutes, out bool lockNotMine)
        {
            allSelectedRoutes = new List<RouteHelper>();
            lockedRoutes = new List<RouteHelper>();
            lockNotMine = false;
            var lrsFeatureLayers = GetLrsFeatureLayers(LrsEntityType.Centerline);

            foreach (var lrsFeatureLayer in lrsFeatureLayers)
            {
                ISelectionSet selectionSet = (lrsFeatureLayer.FeatureLayer as IFeatureSelection).SelectionSet;
                if (selectionSet.Count == 0)
                    continue;

                #region Get all the routes associated with the selected centerlines for the given dataset - selection may come from either the centerline or roadway layer

                // Retrieve all the selected centerline features - selection may be blank!
                var centerlineFeateures = new List<IFeature>();
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    ICursor cursor;
                    // A non-recycling cursor is used because the features are kept in a list and
                    // read after the cursor moves on. A recycling cursor would hand back one
                    // reused row object.
                    selectionSet.Search(null, false, out cursor);
                    comReleaser.ManageLifetime(cursor);

                    IRow row;
                    while ((row = cursor.NextRow()) != null)
                    {
                        centerlineFeateures.Add(row as IFeature);
                        if (centerlineFeateures.Count % 100 == 0)
                            Application.DoEvents();
                    }
                }

                #region Filter out centerlines that do not have roadway ids

                var roadwayIdIndex = lrsFeatureLayer.FeatureLayer.FeatureClass.Fields.FindField(lrsFeatureLayer.Lrs.FieldNames.Centerline.RoadwayId);
                // Centerlines with a null roadway id are dropped here, so
                // GetAssociatedRouteFeatures can assume every feature has one.
                centerlineFeateures = centerlineFeateures.Where(cl => cl.Value[roadwayIdIndex].ToNullableGuid() != null).ToList();

                #endregion

                // Get the routes and networks for the selected centerline features
                List<RouteHelper> selectedRoutes = GetAssociatedRouteFeatures(lrsFeatureLayer.Lrs, centerlineFeateures, roadwayIdIndex);
                allSelectedRoutes.AddRange(selectedRoutes);

                #endregion

                IdentifyLockedRoutes(lrsFeatureLayer.Lrs, selectedRoutes, ref lockedRoutes, ref lockNotMine);
            }

            #region Remove Duplicated selected routes - Can occur when both dataset and also network is selected

            // Several centerlines often lead to the same route, so repeated routes are merged here
            // by value.
            var routeGroups = allSelectedRoutes.Select(r => new { r.Lrs, r.Network, r.RouteId }).Distinct().ToList();
            allSelectedRoutes.Clear();
            Application.DoEvents();
            foreach (var routeGroup in routeGroups)
            {
                allSelectedRoutes.Add(new RouteHelper
                {
                    Lrs = routeGroup.Lrs,
                    Network = routeGroup.Network,
                    RouteId = routeGroup.RouteId
                });
                if (allSelectedRoutes.Count % MAP_DISPLAY_LIMIT == 0)
                    Application.DoEvents();
            }

            #endregion
        }

        /// <summary>
        /// Picks network features that intersect the envelope in each qualifying network layer,
        /// honouring the layer's definition expression, and checks their locks per layer. No
        /// existing map selection is needed. Repeated routes are then merged.
        /// </summary>
        private void GetRouteLocksSelectedByEnvelope(IEnvelope envelope, out List<RouteHelper> allChosenRoutes, out List<RouteHelper> lockedRoutes, out bool lockNotMine)
        {
            allChosenRoutes = new List<RouteHelper>();
            lockedRoutes = new List<RouteHelper>();
            lockNotMine = false;
            var lrsFeatureLayers = GetLrsFeatureLayers(LrsEntityType.Network);

            foreach (var lrsFeatureLayer in lrsFeatureLayers)
            {
                IFeatureLayerDefinition2 fld = lrsFeatureLayer.FeatureLayer as IFeatureLayerDefinition2;
                List<IFeature> selectedFeatures =
                    UtilsSelection.SelectMutipleFromFeatClasses(
                        new List<IFeatureClass> { lrsFeatureLayer.FeatureLayer.FeatureClass }, envelope, fld.DefinitionExpression);

                #region Get all the routes that are selected for the given dataset (possibly over network, network partition, town reassembly etc)

                List<RouteHelper> selectedRoutes = new List<RouteHelper>();
                // The route id is read from the persisted route id field of the layer's network.
                int routeIdFieldIndex = lrsFeatureLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(lrsFeatureLayer.Network.PersistedFeatureClassRouteIdFieldName);
                foreach (IFeature selectedFeature in selectedFeatures)
                {
                    selectedRoutes.Add(new RouteHelper
                    {
                        Lrs = lrsFeatureLayer.Lrs,
                        Network = lrsFeatureLayer.Network,
                        RouteId = selectedFeature.Value[routeIdFieldIndex].ToString()
                    });
                }
                allChosenRoutes.AddRange(selectedRoutes);

                #endregion

                IdentifyLockedRoutes(lrsFeatureLayer.Lrs, selectedRoutes, ref lockedRoutes, ref lockNotMine);
            }

            #region Remove Duplicated chosen routes - Can occur when both point/line/poly layers are showing network or centerline features

            var routeGroups = allChosenRoutes.Select(r => new { r.Lrs, r.Network, r.RouteId }).Distinct().ToList();
            allChosenRoutes.Clear();
            Application.DoEvents();
            foreach (var routeGroup in routeGroups)
            {
                allChosenRoutes.Add(new RouteHelper
                {
                    Lrs = routeGroup.Lrs,
                    Network = routeGroup.Network,
                    RouteId = routeGroup.RouteId
                });
                if (allChosenRoutes.Count % MAP_DISPLAY_LIMIT == 0)
                    Application.DoEvents();
            }

            #endregion
        }

        /// <summary>
        /// Picks centerline features inside the envelope in each qualifying centerline layer,
        /// honouring the layer's definition expression. Centerlines without a roadway id are
        /// dropped, the rest are traced to routes, and their locks are checked per layer before
        /// duplicates are merged.
        /// </summary>
        private void GetCenterlineLocksSelectedByEnvelope(IEnvelope envelope, out List<RouteHelper> allChosenRoutes, out List<RouteHelper> lockedRoutes, out bool lockNotMine)
        {
            allChosenRoutes = new List<RouteHelper>();
            lockedRoutes = new List<RouteHelper>();
            lockNotMine = false;
            var lrsFeatureLayers = GetLrsFeatureLayers(LrsEntityType.Centerline);

            foreach (var lrsFeatureLayer in lrsFeatureLayers)
            {
                #region Get all the routes associated with the selected centerlines for the given dataset

                // Retrieve all the selected centerline features - selection may be blank!
                IFeatureLayerDefinition2 fld = lrsFeatureLayer.FeatureLayer as IFeatureLayerDefinition2;
                List<IFeature> selectedFeatures =
                    UtilsSelection.SelectMutipleFromFeatClasses(
                        new List<IFeatureClass> { lrsFeatureLayer.FeatureLayer.FeatureClass }, envelope,
                        fld.DefinitionExpression);
                var roadwayIdIndex = lrsFeatureLayer.FeatureLayer.FeatureClass.Fields.FindField(lrsFeatureLayer.Lrs.FieldNames.Centerline.RoadwayId);
                // Null roadway ids are filtered out before tracing, as in the selection-based
                // path.
                selectedFeatures = selectedFeatures.Where(cl => cl.Value[roadwayIdIndex].ToNullableGuid() != null).ToList();

                // Get the routes and networks for the selected centerline features
                List<RouteHelper> selectedRoutes = GetAssociatedRouteFeatures(lrsFeatureLayer.Lrs, selectedFeatures, roadwayIdIndex);
                allChosenRoutes.AddRange(selectedRoutes);

                #endregion

                IdentifyLockedRoutes(lrsFeatureLayer.Lrs, selectedRoutes, ref lockedRoutes, ref lockNotMine);
            }

            #region Remove Duplicated chosen routes - Can occur when both point/line/poly layers are showing network or centerline features

            var routeGroups = allChosenRoutes.Select(r => new { r.Lrs, r.Network, r.RouteId }).Distinct().ToList();
            allChosenRoutes.Clear();
            Application.DoEvents();
            foreach (var routeGroup in routeGroups)
            {
                allChosenRoutes.Add(new RouteHelper
                {
                    Lrs = routeGroup.Lrs,
                    Network = routeGroup.Network,
                    RouteId = routeGroup.RouteId
                });

                if (allChosenRoutes.Count % MAP_DISPLAY_LIMIT == 0)
                    Application.DoEvents();
            }

            #endregion
        }

        /// <summary>
        /// Traces centerline features to routes through the centerline sequence table, querying
        /// 1000 roadway ids at a time. Each sequence row whose network belongs to this LRS and
        /// whose route id is not empty yields one helper. A route reached by several centerlines
        /// appears several times; callers merge the repeats.
        /// </summary>
        private List<RouteHelper> GetAssociatedRouteFeatures(Lrs lrs, List<IFeature> centerlineFeatures, int roadwayIdIndex)
        {
            List<RouteHelper> selectedRoutes = new List<RouteHelper>();
            CenterlineSequenceRepository clsRepository = new CenterlineSequenceRepository(lrs);

            #region For large numbers of centerlines we need to break our selection into smaller pieces that Oracle can handle

            int szLimit = MAP_DISPLAY_LIMIT;

            // Calculate the number of chunks we need to break our list into.
            int chunks = centerlineFeatures.Count / szLimit;
            if ((centerlineFeatures.Count % szLimit) != 0)
                chunks++;

            // Loop through the chunks
            for (int c = 0; c < chunks; c++)
            {
                List<string> roadwayIdChunk = new List<string>();

                // Assemble the next grouping of roadwayIds
                for (int i = (c * szLimit); i < centerlineFeatures.Count && i <  ((c + 1) * szLimit); i++)
                {
                    // .Value requires a non-null roadway id, which both callers ensure. Ids are
                    // written as upper-case GUID text in braces and quoted in the IN clause.
                    roadwayIdChunk.Add(centerlineFeatures[i].get_Value(roadwayIdIndex).ToNullableGuid().Value.ToBracketedUpperCaseString());
                }
                IQueryFilter queryFilter = new QueryFilterClass();
                queryFilter.WhereClause = roadwayIdChunk.BuildSqlInClause(lrs.FieldNames.Centerline.RoadwayId, true);

                // Retrieve the CenterlineSequences for the given grouping of roadwayIds
                foreach (CenterlineSequence cls in clsRepository.GetMultipleAsList(queryFilter, false, null))
                {
                    Network network = lrs.Networks.Find(n => n.NetworkId == cls.NetworkId);

                    if (network != null && !String.IsNullOrEmpty(cls.RouteId))
                    {
                        selectedRoutes.Add(new RouteHelper
                        {
                            Lrs = lrs,
                            Network = network,
                            RouteId = cls.RouteId
                        });
                    }
                }
                Application.DoEvents();
            }

            #endregion

            return selectedRoutes;
        }

        /// <summary>
        /// Looks up the existing locks on the given routes, 500 routes per query. Each lock found
        /// is sorted like a highlighted row. A lock held by another user in a version that still
        /// exists sets lockNotMine. The user's own locks and locks in versions that no longer exist
        /// become release candidates. When _centerlineConflictingLocks is active, locks held by
        /// others or in another version are also recorded for display.
        /// </summary>
        private void IdentifyLockedRoutes(Lrs lrs, List<RouteHelper> selectedRoutes, ref List<RouteHelper> lockedRoutes, ref bool lockNotMine)
        {
            // An empty list returns before any version or lock query. It also means the where
            // clauses below are never empty, so trimming the trailing OR is always valid.
            if (selectedRoutes.Count == 0)
                return;

            #region Retrieve Versions

            HashSet<string> existingVersions = LrsRouteUtils.GetExistingVersions(lrs);
            // The current version name is used only to spot conflicts for the centerline lock
            // command.
            var versionName = ((IVersion2)lrs.FeatureWorkspace).VersionName;

            #endregion

            #region Retrieve Locks

            List<RouteLock> routeLocks = new List<RouteLock>();
            RouteLockRepository rlRepository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);

            int szLimit = 500;

            // Calculate the number of chunks we need to break our list into.
            int chunks = selectedRoutes.Count / szLimit;
            if ((selectedRoutes.Count % szLimit) != 0)
                chunks++;

            for (int c = 0; c < chunks; c++)
            {
                StringBuilder whereClause = new StringBuilder();
                for (int i = (c * szLimit); i < selectedRoutes.Count && i < ((c + 1) * szLimit); i++)
                {
                    // Each route adds "NetworkId=n AND RouteId=quoted id OR ". SQL binds AND
                    // tighter than OR, so every pair forms its own term. Two routes in networks 1
                    // and 2 give two ANDed pairs joined by one OR once the last four characters
                    // are cut.
                    whereClause.Append("NetworkId=" + selectedRoutes[i].Network.NetworkId + " AND RouteId=" + selectedRoutes[i].RouteId.EscapeSingleQuotes().Enquote(true) + " OR ");
                }
                IQueryFilter queryFilter = new QueryFilterClass();
                queryFilter.WhereClause = whereClause.ToString(0, whereClause.Length - 4); // remove the trailing OR
                routeLocks.AddRange(rlRepository.GetMultipleAsList(queryFilter, false, null));
                Application.DoEvents();
            }
            int loopCounter = 0;
            foreach (var routeLock in routeLocks)
            {
                // The network may not be found when a lock names a network outside this LRS. A
                // conflict row then shows an empty network name.
                Network network = lrs.Networks.Find(n => n.NetworkId == routeLock.NetworkId);
                bool routeChanged = !existingVersions.Contains(routeLock.LockVersion);

                if (routeLock.LockUser != _currentUser && !routeChanged)
                    lockNotMine = true;
                else
                {
                    lockedRoutes.Add(new RouteHelper
                    {
                        Lrs = lrs,
                        Network = network,
                        RouteId = routeLock.RouteId,
                        Version = routeLock.LockVersion,
                        LockObjectId = routeLock.ObjectId
                    });
                }
                if (_centerlineConflictingLocks != null)
                {
                    // A lock conflicts when another user holds it, or when the current user holds
                    // it under a different version name.
                    if (routeLock.LockUser != _currentUser || routeLock.LockVersion != versionName)
                        _centerlineConflictingLocks.Add(new
                        {
                            Network = network == null ? string.Empty : network.Name,
                            RouteId = routeLock.RouteId,
                            EventFeatureClass = routeLock.EventFeatureClass,
                            LockUser = routeLock.LockUser,
                            LockVersion = routeLock.LockVersion,
                            LockDateTime = routeLock.LockDateTime
                        });
                }

                loopCounter++;
                if (loopCounter % 100 == 0)
                    Application.DoEvents();
            }

            #endregion
        }

        /// <summary>
        /// Splits candidate locks into groups that share LRS, network and version, and hands each
        /// group to GetLockOidsToRelease. Sorting makes each group contiguous. A group closes when
        /// the LRS, network or version changes from the previous item. For example, A and B in (L1,
        /// N1, v1) and then C in (L1, N2, v1) give a group [A, B] ending at index 1 and a group [C]
        /// ending at index 2.
        /// </summary>
        private void GetRouteLocksToRelease(List<RouteHelper> lockedRoutes, out List<LockOidsHelper> locksToRelease, out bool routesChanged)
        {
            locksToRelease = new List<LockOidsHelper>();
            List<string> routeIds = new List<string>();
            routesChanged = false;
            // Reassigning the parameter sorts a new list; the caller's list keeps its order.
            lockedRoutes = lockedRoutes.OrderBy(r => r.Lrs.LrsId).ThenBy(r => r.Network.NetworkId).ThenBy(r => r.Version).ToList();

            for (int i = 0; i < lockedRoutes.Count; i++)
            {
                if (i > 0)
                {
                    if (!lockedRoutes[i - 1].Lrs.LrsId.Equals(lockedRoutes[i].Lrs.LrsId) ||
                        lockedRoutes[i - 1].Network.NetworkId != lockedRoutes[i].Network.NetworkId ||
                        lockedRoutes[i - 1].Version != lockedRoutes[i].Version)
                    {
                        GetLockOidsToRelease(lockedRoutes, routeIds, i - 1, ref locksToRelease, ref routesChanged);
                        routeIds = new List<string>();
                    }
                }

                routeIds.Add(lockedRoutes[i].RouteId);
            }

            // The last open group is flushed here. An empty input produces no groups.
            if (routeIds.Count > 0)
                GetLockOidsToRelease(lockedRoutes, routeIds, lockedRoutes.Count - 1, ref locksToRelease, ref routesChanged);
        }

        /// <summary>
        /// Removes released locks from the cache and from the displayed list, matched by LRS and
        /// lock object id, then rebinds the grid. Rows that were selected before and still exist
        /// are selected again. An empty release list leaves the grid untouched.
        /// </summary>
        private void RemoveRouteLocksFromCache(List<LockOidsHelper> locksToRelease, DataGridView dgvRouteLocks)
        {
            if (locksToRelease.IsEmpty())
                return;

            dgvRouteLocks.SuspendLayout();

            // Keys are the LrsId text followed by the object id. They are taken before rebinding,
            // because setting DataSource replaces every grid row.
            HashSet<string> selectedRouteLockIds = new HashSet<string>();
            foreach (DataGridViewRow dgvr in dgvRouteLocks.SelectedRows)
            {
                Lrs lrs = dgvr.Cells["Lrs"].Value as Lrs;
                int oid = dgvr.Cells["ObjectId"].Value.ToInt();
                selectedRouteLockIds.Add(lrs.LrsId + oid.ToString());
            }
            Application.DoEvents();

            // A copy of the displayed list is trimmed, so the current filter and sort order
            // survive minus the released locks.
            var allRoutes = _routeLocksDisplayed.ToList();
            foreach (LockOidsHelper lockToRelease in locksToRelease)
            {
                HashSet<int> lockOids = new HashSet<int>();
                foreach (int lockOid in lockToRelease.Oids)
                {
                    lockOids.Add(lockOid);
                }
                // Removal is keyed by LRS as well as object id, because object ids repeat across
                // the lock tables of different LRSs.
                _routeLockCache.RemoveAll(rl => rl.Lrs.LrsId == lockToRelease.Lrs.LrsId && lockOids.Contains(rl.ObjectId));
                Application.DoEvents();
                allRoutes.RemoveAll(rl => rl.Lrs.LrsId == lockToRelease.Lrs.LrsId && lockOids.Contains(rl.ObjectId));
                Application.DoEvents();
            }
            _routeLocksDisplayed = new BindingList<RouteLockVM>(allRoutes);

            dgvRouteLocks.DataSource = _routeLocksDisplayed;
            // ClearSelection drops the selection the rebound grid may start with, so only the
            // remembered rows come back selected.
            dgvRouteLocks.ClearSelection();
            foreach (DataGridViewRow dgvr in dgvRouteLocks.Rows)
            {
                Lrs lrs = dgvr.Cells["Lrs"].Value as Lrs;
                int oid = dgvr.Cells["ObjectId"].Value.ToInt();
                if (selectedRouteLockIds.Contains(lrs.LrsId + oid.ToString()))
                {
                    dgvr.Selected = true;
                }
            }
            Application.DoEvents();

            dgvRouteLocks.ResumeLayout(true);
        }

        /// <summary>
        /// routeLocks and lockedRoutes are parallel lists: the i-th lock belongs to the Lrs of the
        /// i-th route, as AcquireLocks builds them. Each new row is added to both the displayed
        /// list and the cache, whatever filters are active.
        /// </summary>
        private void AddRouteLocksToCache(List<RouteLock> routeLocks, List<RouteHelper> lockedRoutes)
        {
            // List-changed events are suppressed during the bulk add and turned back on
            // afterwards. A reset notification then tells the grid to show the new rows.
            _routeLocksDisplayed.RaiseListChangedEvents = false; // speeds up add in progress
            for (int i = 0; i < routeLocks.Count; i++)
            {
                // The network domain is read again for every lock so each row gets the names of
                // its own LRS.
                List<CodedValue> networkNames = new DomainManager(lockedRoutes[i].Lrs.FeatureWorkspace).GetCodedValueDomain("dLRSNetworks");

                RouteLockVM rrl = new RouteLockVM(routeLocks[i], networkNames, lockedRoutes[i].Lrs);

                _routeLocksDisplayed.Add(rrl);
                // The same RouteLockVM instance goes into both lists, so later edits to one show
                // in the other.
                _routeLockCache.Add(rrl);
                // i % 100 is 0 on the first row too, so DoEvents also runs at the start.
                if (i % 100 == 0)
                    Application.DoEvents();
            }

            _routeLocksDisplayed.RaiseListChangedEvents = true;
            _routeLocksDisplayed.ResetBindings();
        }

        /// <summary>
        /// Handles one group that ends at index and holds routeIds.Count items. With index 4 and
        /// three ids, it covers positions 2 to 4. The routes are checked for changes in the group's
        /// version. Any id reported in existingRouteIds sets routesChanged, which triggers the
        /// message about kept locks. Only routes listed in unchangedRouteIds give up their lock
        /// object ids.
        /// </summary>
        private void GetLockOidsToRelease(List<RouteHelper> lockedRoutes, List<string> routeIds, int index, ref List<LockOidsHelper> locksToRelease, ref bool routesChanged)
        {
            HashSet<string> existingRouteIds;
            HashSet<string> unchangedRouteIds;
            LrsRouteUtils.GetRoutesChangedInVersion(
                lockedRoutes[index].Lrs,
                lockedRoutes[index].Network,
                routeIds,
                lockedRoutes[index].Version,
                out existingRouteIds,
                out unchangedRouteIds);

            if (existingRouteIds.Count > 0)
                routesChanged = true;

            List<int> lockOids = new List<int>();
            for (int i = index - routeIds.Count + 1; i <= index; i++)
            {
                if (unchangedRouteIds.Contains(lockedRoutes[i].RouteId))
                    lockOids.Add(lockedRoutes[i].LockObjectId);
            }

            // A helper is added even when no ids qualify; callers skip empty lists.
            locksToRelease.Add(new LockOidsHelper
            {
                Lrs = lockedRoutes[index].Lrs,
                Oids = lockOids
            });
        }

        /// <summary>
        /// Merges consecutive entries that share an LrsId into one entry. For example, [L1:{1,2},
        /// L1:{3}, L2:{4}] becomes [L1:{1,2,3}, L2:{4}]. Merging is complete only when the input is
        /// already ordered by LRS, which GetRouteLocksToRelease's sort provides. The final group is
        /// added only when it has ids, while a group closed at an LRS change is added even when
        /// empty.
        /// </summary>
        private List<LockOidsHelper> GroupLockOidsByLrs(List<LockOidsHelper> lockOids)
        {
            List<LockOidsHelper> groupedLockOids = new List<LockOidsHelper>();
            var oids = new List<int>();
            for (int i = 0; i < lockOids.Count; i++)
            {
                if (i > 0)
                {
                    if (!lockOids[i - 1].Lrs.LrsId.Equals(lockOids[i].Lrs.LrsId))
                    {
                        groupedLockOids.Add(new LockOidsHelper
                        {
                            Lrs = lockOids[i - 1].Lrs,
                            Oids = oids
                        });
                        oids = new List<int>();
                    }
                }

                oids.AddRange(lockOids[i].Oids);
            }

            if (oids.Count > 0)
            {
                groupedLockOids.Add(new LockOidsHelper
                {
                    Lrs = lockOids[lockOids.Count - 1].Lrs,
                    Oids = oids
                });
            }

            return groupedLockOids;
        }

        /// <summary>
        /// Deletes lock rows by object id in chunks of 1000, with the ids unquoted in the IN
        /// clause. For example, 2,500 ids give three deletes of 1000, 1000 and 500. A null Lrs or
        /// an empty list does nothing.
        /// </summary>
        private void ReleaseLocks(Lrs lrs, List<int> oids)
        {
            if (lrs == null || oids.IsEmpty())
                return;

            RouteLockRepository rlRepository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);

            #region Release Unchanged Route Locks - Oracle bound by 1000 items at a time

            int szLimit = MAP_DISPLAY_LIMIT;

            // Calculate the number of chunks we need to break our list into.
            int chunks = oids.Count / szLimit;
            if ((oids.Count % szLimit) != 0)
                chunks++;

            for (int c = 0; c < chunks; c++)
            {
                List<string> chunk = new List<string>();
                for (int i = (c * szLimit); i < oids.Count && i < ((c + 1) * szLimit); i++)
                {
                    chunk.Add(oids[i].ToString());
                }
                IQueryFilter queryFilter = new QueryFilterClass();
                queryFilter.WhereClause = chunk.BuildSqlInClause("ObjectId", false);

                rlRepository.Delete(queryFilter);
                Application.DoEvents();
            }

            #endregion
        }

        /// <summary>
        /// Simplifies the added shape, then either starts the running union with a clone of it, or
        /// unions it in and releases the previous union object, since Union returns a new geometry.
        /// </summary>
        private void UnionGeometries(ref IGeometry unionGeometry, IGeometry addGeometry)
        {

            if (addGeometry != null)
                addGeometry.Simplify(true, true);

            if (unionGeometry == null)
                unionGeometry = addGeometry.Clone();
            else if (addGeometry != null)
            {
                // Perform union and then release the unmanaged object
                IGeometry oldUnionGeometry = unionGeometry;
                unionGeometry = (unionGeometry as ITopologicalOperator).Union(addGeometry);
                oldUnionGeometry.FinalReleaseComObject();
            }
        }

        /// <summary>
        /// Collects each non-empty shape and grows one envelope around all of them. The first
        /// envelope is cloned, so the later Union calls enlarge the clone and not the envelope
        /// owned by the first shape.
        /// </summary>
        private void UnionGeometries(ref List<IGeometry> allGeometries, ref IEnvelope unionEnvelope, IGeometry addGeometry)
        {
            if (addGeometry == null || addGeometry.IsEmpty)
                return;

            allGeometries.Add(addGeometry);

            if (unionEnvelope == null)
                unionEnvelope = addGeometry.Envelope.Clone();
            else
                unionEnvelope.Union(addGeometry.Envelope);
        }

        /// <summary>
        /// Fills the combo with the non-empty values and then inserts the all entry at index 0. The
        /// found index is taken as Items.Count right after the match is added, which is its
        /// position once the all entry is inserted. For values [a, b, c] with b to select, b is the
        /// 2nd item and ends at index 2. If the value is missing, index 0 is selected, which
        /// callers read as no filter.
        /// </summary>
        private void PopulateCombobox(ComboBox comboBox, List<string> values, string firstValue, string valueToSelect)
        {
            int? foundIndex = null;
            comboBox.Items.Clear();
            foreach (var value in values)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    comboBox.Items.Add(value);

                    if (!foundIndex.HasValue)
                    {
                        if (!String.IsNullOrEmpty(valueToSelect))
                        {
                            if (value.Equals(valueToSelect, StringComparison.Ordinal))
                                foundIndex = comboBox.Items.Count;
                        }
                    }
                }
            }

            comboBox.Items.Insert(0, firstValue);
            comboBox.SelectedIndex = foundIndex.GetValueOrDefault();
        }

        /// <summary>
        /// True when none of the qualifying layers of the given type has selected features,
        /// including when there is no such layer at all.
        /// </summary>
        private bool IsSelectionSetEmpty(LrsEntityType lrsEntityType)
        {
            var lrsFeatureLayers = GetLrsFeatureLayers(lrsEntityType);
            foreach (var lrsFeatureLayer in lrsFeatureLayers)
            {
                ISelectionSet ssFeatures = (lrsFeatureLayer.FeatureLayer as IFeatureSelection).SelectionSet;
                if (ssFeatures.Count > 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the LRS layers of the given type that have conflict prevention on and are
        /// visible. Each must also have a feature class stored in a remote database workspace.
        /// Every selection, envelope and loading method works only on these layers, so a hidden
        /// layer or one in a local geodatabase is ignored.
        /// </summary>
        private List<LrsFeatureLayer> GetLrsFeatureLayers(LrsEntityType lrsEntityType)
        {
            var roadsAndHighways = _application.GetRoadsAndHighwaysExtension();
            return roadsAndHighways.MxDocumentEventsHandler.LrsLayers.Where(
                obj => 
                         obj.Lrs.ConflictPreventionEnabled &&
                         obj.FeatureLayer.Visible &&
                         obj.FeatureLayer.FeatureClass != null &&
                         (obj.FeatureLayer.FeatureClass as IDataset).Workspace.Type == esriWorkspaceType.esriRemoteDatabaseWorkspace &&
                         obj.EntityType == lrsEntityType).ToList();
        }

        #endregion
    }
}
