/*
 * Supplies the general tab of a network properties editor as a WinForms user control. It edits the
 * name, persisted feature class, units of measure and derived-from source of the network held in a
 * NetworkPropertiesModel. Assigning Model drives the setup: it records whether the network was
 * already derived, builds tolerance settings from the network or centerline feature class, and
 * fills the controls while an initializing flag keeps change handlers from writing back. After
 * that, each control's handler writes user edits straight into Model.ResultedNetwork and raises
 * NetworkFCChanged when the feature class choice changes. ValidateControl runs before saving; it
 * checks names, workspace rules, duplicates and tolerances, and may rewrite the feature class
 * name, network id and derived source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ArcMap = ESRI.ArcGIS.ArcMapUI;
using Carto = ESRI.ArcGIS.Carto;
using CatalogIControl = ESRI.ArcGIS.CatalogUI.IControl;
using DataSourcesRaster = ESRI.ArcGIS.DataSourcesRaster;
using esriSystem = ESRI.ArcGIS.esriSystem;
using Geometry = ESRI.ArcGIS.Geometry;
using NLog;
namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Keeps no network data of its own beyond the model reference and two guard flags; every edit
    /// lands on Model.ResultedNetwork, so the model instance is shared with whatever hosts this
    /// control.
    /// </summary>
    public class NetworkGeneralPropertiesControl : UserControl
    {
        /// <summary>
        /// One logger for all instances; it is handed to MessageBoxHelper and used for debug and
        /// error entries.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #region Variables
        /// <summary>
        /// _isInitializing is true while InitializeControls fills the controls, so the selection
        /// and check handlers skip model writes for values that come from the model itself.
        /// _isChangingCheckboxState is true only inside SetDerivedCheckboxState, so a programmatic
        /// uncheck does not rerun the derive checks.
        /// </summary>
        private bool _isInitializing, _isChangingCheckboxState;
        /// <summary>
        /// Set in the Model setter and read only by cboDeriveFromNetwork_SelectedIndexChanged,
        /// which uses it to decide whether to show the source-change notice.
        /// </summary>
        bool _isOriginallyDerived;
        // Did this network start out as a derived network when the form first loaded
        private NetworkPropertiesModel _model;
        #endregion
        #region Member Variables
        /// <summary>
        /// Setting this property is the only entry point that loads data into the controls; the
        /// constructor leaves them empty.
        /// </summary>
        internal NetworkPropertiesModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                // Reference comparison: assigning the same instance again does nothing, so the
                // controls are not reloaded.
                if (_model != value)
                {
                    _model = value;
                    // Evaluates to false for a null model, a new network, or a model without a
                    // resulting network, so only existing derived networks count.
                    _isOriginallyDerived = _model != null && !_model.IsNewNetwork && _model.ResultedNetwork != null && _model.ResultedNetwork.IsDerived;

                    // Tolerance comes first because it sets
                    // ResultedNetwork.MeasuresDisplayPrecision before the controls are filled.
                    // InitializeNetworkTolerance quietly returns for a null model or LRS, but
                    // InitializeControls then throws LrsException, so assigning null after a real
                    // model throws.
                    InitializeNetworkTolerance();
                    InitializeControls();
                }
            }
        }
        /// <summary>
        /// Reset to false by InitializeControls and by choosing the create option, and set to true
        /// only after the browse dialog accepts a feature class; the control itself never reads it.
        /// </summary>
        internal bool UseExistingFeatureClass { get; set; }
        #endregion
        #region Events Handling
        /// <summary>
        /// Raised after a browsed feature class is accepted and whenever the create/use-existing
        /// choice flips on a new network; the argument carries Model.ResultedNetwork.
        /// </summary>
        public event NetworkFeatureClassChangedHandler NetworkFCChanged;
        /// <summary>
        /// The null check skips the call when no handler is attached.
        /// </summary>
        protected virtual void OnNetworkFeatureClassChanged(NetworkFCChangedArgs e)
        {
            if (NetworkFCChanged != null)
                NetworkFCChanged(this, e);
        }
        #endregion
        /// <summary>
        /// Builds the controls only; they hold no data until Model is assigned.
        /// </summary>
        public NetworkGeneralPropertiesControl()
        {
            InitializeComponent();
            rbCreateFC.SetSize();
            rbUseExisting.SetSize();
            chkDeriveFromNetwork.SetSize();
        }
        #region Initialize on Load

        /// <summary>
        /// Requires Model and Model.LRS; without them it throws before touching any control.
        /// </summary>
        private void InitializeControls()
        {
            if ((Model == null) || (Model.LRS == null))
            {
                throw new LrsException(Properties.Resources.LRSNotSet);
            }
            // The flag must stay set across both population steps, because setting SelectedItem
            // and Checked there raises the change handlers.
            _isInitializing = true;
            try
            {
                PopulateComboBoxes();
                SetCurrentProperties();
            }
            catch (Exception ex)
            {
                // Errors while filling are shown and swallowed, so the enable and visibility
                // settings below still run.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
            finally
            {
                _isInitializing = false;
            }
            // Let user edit/create Feature class name and Unit of measure if the network is new
            txtFCName.Enabled = Model.IsNewNetwork;
            // Units are fixed once a network exists, because the handler for this combo rebuilds
            // tolerances and display precision.
            cboUnitsOfMeasure.Enabled = Model.IsNewNetwork;

            // rbCreateFC starts checked, so on a new network the browse button stays hidden until
            // the user picks the use-existing option.
            btnBrowse.Visible = Model.IsNewNetwork && rbUseExisting.Checked;

            UseExistingFeatureClass = false;

            // Outside the Server product type all derivation controls are hidden, including the
            // label SetCurrentProperties may have just shown.
            if (ProductEnvironment.GetProductType() != ProductType.Server)
            {
                lblNetworkDerivedFromThis.Visible = false;
                chkDeriveFromNetwork.Visible = false;
                lblNetworkWithLines.Visible = false;
                cboDeriveFromNetwork.Visible = false;
            }
        }
        /// <summary>
        /// Fills the units list and the list of networks a derived network may take its source
        /// from.
        /// </summary>
        private void PopulateComboBoxes()
        {
            // Populate Units Of Measure items
            foreach (esriUnits enumValue in Enum.GetValues(typeof(esriUnits)))
            {
                // Ignore Unknown, Decimal Degrees, Points and the last-units marker
                if ((enumValue != esriUnits.esriDecimalDegrees) && (enumValue != esriUnits.esriPoints) && (enumValue != esriUnits.esriUnknownUnits) && (enumValue != esriUnits.esriUnitsLast))
                {
                    // Stores display names; cboUnitsOfMeasure_SelectedValueChanged turns them back
                    // into enum values with LrsUnits.GetUnitValue, and SetCurrentProperties
                    // selects by the same name, so the name has to map back to one value.
                    cboUnitsOfMeasure.Items.Add(LrsUnits.GetUnitName(enumValue));
                }
            }
            // Candidate sources for a derived network, taken from the sibling networks.
            List<Network> networksToDisplay = new List<Network>();
            foreach (var net in Model.SiblingNetworks.Safe())
            {
                // When editing an existing network, that network is never offered as its own
                // source.
                if (Model.IsNewNetwork || Model.ResultedNetwork.NetworkId != net.NetworkId)
                {
                    // A sibling qualifies only if it is not derived, supports lines, and either no
                    // sibling derives from it yet or the edited existing network is itself derived
                    // from it. So each source carries at most one derived network, but the current
                    // source still shows up. Example: siblings A (lines) and B (derived from A). A
                    // new network gets no A; editing B lists A.
                    if (!net.IsDerived && net.SupportsLines && (!(Model.SiblingNetworks.Safe().Any(net2 => net2.IsDerived && net2.DerivedFromNetwork == net.NetworkId)) || (!Model.IsNewNetwork && (Model.IsNewNetwork || (Model.ResultedNetwork.IsDerived && Model.ResultedNetwork.DerivedFromNetwork == net.NetworkId)))))
                        networksToDisplay.Add(net);
                }
            }

            // Sort the generated list by Network name
            StringComparer comparer = StringComparer.CurrentCultureIgnoreCase;
            // Sorts by name using current culture and ignoring case, so "alpha" and "Beta" sort as
            // a, B.
            networksToDisplay.Sort((net1, net2) => comparer.Compare(net1.Name, net2.Name));

            // The combo shows Network.Name but keeps the Network objects, which the handlers and
            // ValidateControl cast back to Network.
            cboDeriveFromNetwork.DisplayMember = "Name";
            // Clearing first keeps repeated population from duplicating the source list.
            cboDeriveFromNetwork.Items.Clear();
            cboDeriveFromNetwork.Items.AddRange(networksToDisplay.ToArray());
        }
        /// <summary>
        /// Copies the resulting network's values into the controls and decides which derivation
        /// controls apply.
        /// </summary>
        private void SetCurrentProperties()
        {
            // Only existing networks push their names into the text boxes; for a new network the
            // boxes keep what the user types.
            if (!Model.IsNewNetwork)
            {
                txtFCName.Text = Model.ResultedNetwork.PersistedFeatureClassName;
                txtNetworkName.Text = Model.ResultedNetwork.Name;
                // The feature class of an existing network is fixed, so the create/use-existing
                // choice is hidden.
                rbCreateFC.Visible = false;
                rbUseExisting.Visible = false;
            }
            // This raises SelectedValueChanged, which does nothing while _isInitializing is set.
            cboUnitsOfMeasure.SelectedItem = LrsUnits.GetUnitName(Model.ResultedNetwork.UnitsOfMeasure);
            chkDeriveFromNetwork.Checked = Model.ResultedNetwork.IsDerived;
            if (!Model.IsNewNetwork && Model.ResultedNetwork.IsDerived)
                chkDeriveFromNetwork.Enabled = false;   //Derived class cannot be changed in existing network
            // The source list is usable only while the derive box is checked.
            cboDeriveFromNetwork.Enabled = chkDeriveFromNetwork.Checked;
            if (Model.ResultedNetwork.IsDerived)
            {
                // The source is selected only if it is found among the siblings; otherwise the
                // combo stays unselected (SelectedIndex -1).
                var net = Model.SiblingNetworks.Safe().FirstOrDefault(net1 => net1.NetworkId == Model.ResultedNetwork.DerivedFromNetwork);
                if (net != null)
                    cboDeriveFromNetwork.SelectedItem = net;
            }
            // With no candidate sources, derivation can't be switched on or changed, even when the
            // network is already marked derived.
            if (cboDeriveFromNetwork.Items.Count == 0)
            {
                chkDeriveFromNetwork.Enabled = false;
                cboDeriveFromNetwork.Enabled = false;
            }

            // Hidden by default and shown below only when another network derives from this one.
            lblNetworkDerivedFromThis.Visible = false;
            if (!Model.IsNewNetwork)
            {
                // A network that is itself a source can't become derived, so the derive controls
                // are hidden and the label names the network derived from it.
                var netDerivedFromThis = Model.SiblingNetworks.Safe().FirstOrDefault(net1 => net1.IsDerived && net1.DerivedFromNetwork == Model.ResultedNetwork.NetworkId);
                if (netDerivedFromThis != null)
                {
                    lblNetworkDerivedFromThis.Text = string.Format(Resources.NetworkDerivedFromThisNetwork, netDerivedFromThis.Name);
                    lblNetworkDerivedFromThis.Visible = true;
                    chkDeriveFromNetwork.Visible = false;
                    lblNetworkWithLines.Visible = false;
                    cboDeriveFromNetwork.Visible = false;
                }
            }
        }     
        #endregion
        #region Validation
        /// <summary>
        /// Runs the checks in order and stops at the first failure, after showing a message and
        /// returning false. Along the way it may change the model: it replaces the feature class
        /// name with the workspace-valid one, assigns NetworkId and Name, and sets
        /// DerivedFromNetwork. Any exception thrown is shown as a validation error and also returns
        /// false.
        /// </summary>
        internal bool ValidateControl()
        {
            try
            {
                // Trimmed text, so a name of only spaces counts as missing.
                string newNetworkName = txtNetworkName.Text.Trim();
                if (string.IsNullOrEmpty(newNetworkName))
                {
                    MessageBox.Show(Resources.NetworkNameMissing, Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // In .NET, \w also matches Unicode letters and digits, so accented letters pass; a
                // space fails, so "Route 1" is rejected as a feature class name.
                Regex reSpecialChars = new Regex(@"[^\w\-_]"); // Allow lowercase and uppercase letters, digits, dash and underscore.
                if (Model.IsNewNetwork)
                {
                    // The raw text is tested untrimmed here, while txtFCName_TextChanged stores
                    // the trimmed value in the model.
                    if (string.IsNullOrEmpty(txtFCName.Text))
                    {
                        MessageBox.Show(Resources.NetworkNameMissing, Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    if (reSpecialChars.IsMatch(txtFCName.Text))
                    {
                        MessageBox.Show(Resources.NetworkFeatureClassNameSpecialCharactersNotAllowed, Resources.NetworkFeatureClassNameHasSpecialCharacters, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                // This pattern also allows spaces, so "Route 1" is a valid network name even
                // though it fails as a feature class name.
                reSpecialChars = new Regex(@"[^\w\-_ ]"); // Allow lowercase and uppercase letters, digits, dash, underscore and space.
                if (reSpecialChars.IsMatch(newNetworkName))
                {
                    MessageBox.Show(Resources.NetworkAliasNameSpecialCharactersNotAllowed, Resources.NetworkAliasNameHasSpecialCharacters, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (Model.IsNewNetwork)
                {
                    // Validate featureclass name
                    IFieldChecker fieldChecker = new FieldCheckerClass();
                    // The field checker applies the LRS workspace's naming rules and returns a
                    // corrected name; the case-insensitive comparison lets names that differ only
                    // in case through. If the user accepts the correction, both the text box and
                    // the model take it, and the text box change also runs txtFCName_TextChanged.
                    fieldChecker.ValidateWorkspace = Model.LRS.FeatureWorkspace as IWorkspace;
                    string validFCName;
                    fieldChecker.ValidateTableName(Model.ResultedNetwork.PersistedFeatureClassName, out validFCName);
                    if (!validFCName.IsEqual(Model.ResultedNetwork.PersistedFeatureClassName, StringComparison.OrdinalIgnoreCase))
                    {
                        DialogResult dr = MessageBox.Show(string.Format(Resources.FeatureClassNameNotValidForWorkspace, Model.ResultedNetwork.PersistedFeatureClassName, validFCName), Resources.ALRS, MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                        {
                            txtFCName.Text = validFCName;
                            Model.ResultedNetwork.PersistedFeatureClassName = validFCName;
                        }
                        else
                        {
                            return false;
                        }
                    } 
                }
                // Checked only after any feature class name correction, using the trimmed network
                // name.
                if (IsDuplicateNetworkName(newNetworkName))
                {
                    Logger.Debug("The newly entered network name is a duplicate and already exists in the geodatabase.");
                    MessageBox.Show(Resources.NetworkDuplicateName, Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (Model.IsNewNetwork)
                {
                    if (rbUseExisting.Checked)
                    {
                        try
                        {
                            IFeatureClass fClass;
                            // Opens the chosen existing feature class by its persisted name; any
                            // failure in this block, including a missing spatial reference, ends
                            // in the invalid feature class message.
                            fClass = DynamicFeatureClass.GetNetworkFeatureClass(Model.LRS, Model.ResultedNetwork);
                            ISpatialReference sRef = fClass.GetSpatialReference();
                            // The network's chosen units of measure are the target units for the
                            // tolerance comparison.
                            esriUnits fClassUnits = (esriUnits)Model.ResultedNetwork.UnitsOfMeasure;
                            // Starts as decimal degrees and changes to meters only for projected
                            // references.
                            esriUnits curUnits = esriUnits.esriDecimalDegrees;
                            // Stays 0 when the spatial reference offers no tolerance interface.
                            double resolution = 0;
                            ISpatialReferenceTolerance spRefTol = sRef as ISpatialReferenceTolerance;
                            if (spRefTol != null)
                            {
                                resolution = spRefTol.XYTolerance;
                            }
                            // The unconverted tolerance is kept as text for the warning message.
                            string resolutionString = resolution.ToString();
                            string fClassUnitsName = LrsUnits.GetUnitName(curUnits);
                            // A projected tolerance is turned into meters first. Example: a
                            // foot-based reference with XY tolerance 0.0032808 and MetersPerUnit
                            // 0.3048 gives about 0.001 m, which becomes 0.001 when the network
                            // measures in meters.
                            if (sRef is Geometry.IProjectedCoordinateSystem)
                            {
                                var metersPerUnit = (sRef as Geometry.IProjectedCoordinateSystem).CoordinateUnit.MetersPerUnit;
                                curUnits = esriUnits.esriMeters;
                                resolution = resolution * metersPerUnit;
                                fClassUnitsName = (sRef as Geometry.IProjectedCoordinateSystem).CoordinateUnit.Name;
                            }
                            else if (sRef is IGeographicCoordinateSystem)
                            {
                                fClassUnitsName = (sRef as IGeographicCoordinateSystem).CoordinateUnit.Name;
                            }
                            // Converts the XY tolerance from curUnits into the network's measure
                            // units.
                            double convertedResolution = resolution.ConvertUnits(curUnits, fClassUnits);

                            ISpatialReferenceTolerance spRefTol1 = sRef as ISpatialReferenceTolerance;
                            // Both sides are rounded to the feature class's measure display
                            // precision before they are compared.
                            var precision = fClass.GetMeasuresDisplayPrecision();

                            // Compares the feature class's M tolerance with its XY tolerance
                            // expressed in network units. Example: with precision 3, an M
                            // tolerance of 0.001 and a converted value of 0.0010004 both round to
                            // 0.001 and pass, while 0.002 would fail.
                            if (spRefTol1.MTolerance.Round(precision) != convertedResolution.Round(precision))
                            {
                                MessageBox.Show(string.Format(Resources.SelectedNetworkUnitsNotMatch, resolutionString,
                                    fClassUnitsName, convertedResolution.ToString(), LrsUnits.GetUnitName(fClassUnits)), Resources.ALRS,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(Resources.NetworkInvalidFeatureClass, Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                    else
                    {
                        // When creating, the name must not already exist as a table, feature class
                        // or feature dataset; a workspace without IWorkspace2 skips this check.
                        IWorkspace2 ws2 = Model.LRS.FeatureWorkspace as IWorkspace2;
                        if (ws2 != null)
                        {
                            if (ws2.NameExists[esriDatasetType.esriDTTable, Model.ResultedNetwork.PersistedFeatureClassName] ||
                                ws2.NameExists[esriDatasetType.esriDTFeatureClass, Model.ResultedNetwork.PersistedFeatureClassName] ||
                                ws2.NameExists[esriDatasetType.esriDTFeatureDataset, Model.ResultedNetwork.PersistedFeatureClassName])
                            {
                                MessageBoxHelper.ShowErrorMesssageBox(Logger, Properties.Resources.NetworkFCAlreadyExists, null, Resources.ValidationError);
                                return false;
                            }
                        }
                    }
                    // An id and name are assigned only if the network still lacks a name or has a
                    // negative id.
                    if (string.IsNullOrEmpty(Model.ResultedNetwork.Name) || Model.ResultedNetwork.NetworkId < 0)
                    {
                        DomainManager domainManager = new DomainManager(Model.LRS.FeatureWorkspace as IWorkspaceDomains);
                        short maxDomainNetworkId;
                        // If the name is already a value in the dLRSNetworks domain, that entry's
                        // code is reused as the id; otherwise populateNetworkId picks the next
                        // free id.
                        if (domainManager.IsNameExists("dLRSNetworks", newNetworkName, out maxDomainNetworkId))
                        {
                            Model.ResultedNetwork.NetworkId = maxDomainNetworkId;
                        }
                        else
                        {
                            populateNetworkId();
                        }
                        // Written after the id so the name always matches the trimmed text that
                        // was validated.
                        Model.ResultedNetwork.Name = newNetworkName;
                    }
                }
                // A network that is not derived always ends with -1, matching the default in
                // IsDuplicateNetworkName's id check.
                if (!Model.ResultedNetwork.IsDerived)
                    Model.ResultedNetwork.DerivedFromNetwork = -1;  // -1 is default value for not derived networks
                else if (Model.ResultedNetwork.IsDerived && Model.ResultedNetwork.DerivedFromNetwork == -1 && cboDeriveFromNetwork.SelectedIndex >= 0)
                {
                    // Reached only when the network is derived, has no source yet, and a source is
                    // selected; any source already set is left as it is.
                    var network = (Network)cboDeriveFromNetwork.SelectedItem;
                    Model.ResultedNetwork.DerivedFromNetwork = network.NetworkId;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks above, including workspace calls, is shown and
                // reported as a failed validation.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, Resources.ValidationError);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether the passed in network name already exists in the LRS or SiblingNetworks
        /// </summary>
        /// <param name="networkName"></param>
        /// <returns></returns>
        private bool IsDuplicateNetworkName(string networkName)
        {
            // Without a model or sibling list there is nothing to compare, so nothing counts as a
            // duplicate.
            if (Model == null || Model.SiblingNetworks == null)
            {
                return false;
            }
            //First get the network which is beign modified and assign the existing networkId to this
            //to ensure that it is not considered a duplicate
            int networkId = -1;
            // The network's own id is excluded from the search so that it is not reported as its
            // own duplicate.
            if (Model.ResultedNetwork != null)
            {
                networkId = Model.ResultedNetwork.NetworkId;
            }

            //Now check if the network name already exists in the current network or LRS
            //and get the network Id corresponding to that network 
            Network tempNetwork = null;
            // With id -1, every network of every sibling LRS is checked ignoring case when that
            // list exists; otherwise only sibling networks are checked, and with exact case. So
            // "route" matches an existing "Route" in the first case but not in the second.
            if (networkId == -1)
            {
                if (Model.SiblingLrss != null)
                {
                    foreach (Lrs lrs in Model.SiblingLrss)
                    {
                        foreach (Network network in lrs.Networks)
                        {
                            if (network.Name.Equals(networkName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                        }

                    }
                }
                else
                {
                    tempNetwork = Model.SiblingNetworks.FirstOrDefault(n => n.Name == networkName);
                }
            }
            else
            {
                // With a known id, a case-sensitive match among siblings other than this network
                // counts first; failing that, the networks of sibling LRSs whose name differs from
                // the current LRS are checked ignoring case.
                tempNetwork = Model.SiblingNetworks.FirstOrDefault(n => n.Name == networkName && n.NetworkId != networkId);
                if (tempNetwork == null && Model.SiblingLrss != null && Model.LRS != null)
                {
                    foreach (Lrs lrs in Model.SiblingLrss)
                    {
                        if (lrs != null && lrs.Name != Model.LRS.Name)
                        {
                            foreach (Network network in lrs.Networks)
                            {
                                if (network.Name.Equals(networkName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    return true;
                                }
                            }

                        }
                    }
                }
            }

            // tempNetwork is set only by the sibling searches; matches in sibling LRSs return true
            // directly.
            return tempNetwork != null;
        }
        /// <summary>
        /// Check whether the passed in featureclass name is already in use by other networks
        /// </summary>
        /// <param name="featureClassName"></param>
        /// <returns></returns>
        private bool IsFeatureClassAlreadyInUse(string featureClassName)
        {
            // Same search as IsDuplicateNetworkName, but comparing PersistedFeatureClassName
            // instead of Name.
            if (Model == null || Model.SiblingNetworks == null)
            {
                return false;
            }
            //First get the network which is being modified and assign the existing networkId to this
            //to ensure that it is not considered a duplicate
            int networkId = -1;
            if (Model.ResultedNetwork != null)
            {
                networkId = Model.ResultedNetwork.NetworkId;
            }

            //Now check if the feature class name already exists in another network
            //and get the network Id corresponding to that network 
            Network tempNetwork = null;
            // With id -1, sibling LRS networks are matched ignoring case; without that list,
            // siblings are matched with exact case.
            if (networkId == -1)
            {
                if (Model.SiblingLrss != null)
                {
                    foreach (Lrs lrs in Model.SiblingLrss)
                    {
                        foreach (Network network in lrs.Networks)
                        {
                            if (network.PersistedFeatureClassName.Equals(featureClassName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                        }

                    }
                }
                else
                {
                    tempNetwork = Model.SiblingNetworks.FirstOrDefault(n => n.PersistedFeatureClassName == featureClassName);
                }
            }
            else
            {
                // With a known id, this network's own feature class is excluded, so reselecting
                // the class it already uses is not reported as in use.
                tempNetwork = Model.SiblingNetworks.FirstOrDefault(n => n.PersistedFeatureClassName == featureClassName && n.NetworkId != networkId);
                if (tempNetwork == null && Model.SiblingLrss != null && Model.LRS != null)
                {
                    foreach (Lrs lrs in Model.SiblingLrss)
                    {
                        if (lrs != null && lrs.Name != Model.LRS.Name)
                        {
                            foreach (Network network in lrs.Networks)
                            {
                                if (network.PersistedFeatureClassName.Equals(featureClassName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    return true;
                                }
                            }

                        }
                    }
                }
            }

            return tempNetwork != null;
        }
        /// <summary>
        /// Does nothing while controls are being filled. A duplicate name leaves the model
        /// untouched. For new networks the id becomes one more than the highest id found among
        /// sibling networks and the domain, so a maximum of 3 gives 4, stored as a short. Errors
        /// are shown rather than thrown.
        /// </summary>
        private void populateNetworkId()
        {
            try
            {
                if (!_isInitializing)
                {
                    // Network name validation
                    string newNetworkName = txtNetworkName.Text.Trim();
                    if (IsDuplicateNetworkName(newNetworkName))
                    {
                        return;
                    }
                    if (Model.IsNewNetwork)
                    {
                        var siblingNetworks = new List<Network>();
                        // Sibling networks take priority; the LRS's own network list is used only
                        // when the model has no siblings.
                        if (Model.SiblingNetworks != null)
                        {
                            siblingNetworks.AddRange(Model.SiblingNetworks);
                        }
                        else if (Model.LRS.Networks != null)
                        {
                            siblingNetworks.AddRange(Model.LRS.Networks);
                        }
                        DomainManager domainManager = new DomainManager(Model.LRS.FeatureWorkspace as IWorkspaceDomains);
                        short networkIdValue = (short)(1 + HelperMethods.GetMaxNetworkId(siblingNetworks, domainManager));
                        Model.ResultedNetwork.NetworkId = networkIdValue;
                    }
                    // The name is stored for existing networks too; only the id is limited to new
                    // ones.
                    Model.ResultedNetwork.Name = newNetworkName;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, Resources.NetworkNameError);
            }
        }

        /// <summary>
        /// Maps the chosen name back to a unit value, falling back to miles when nothing is
        /// selected. It then replaces ToleranceProperties with a fresh model built for the new
        /// units and copies its measure display precision into the network.
        /// </summary>
        private void cboUnitsOfMeasure_SelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isInitializing)
                {
                    if (cboUnitsOfMeasure.SelectedIndex >= 0)
                    {
                        Model.ResultedNetwork.UnitsOfMeasure = (int)LrsUnits.GetUnitValue(cboUnitsOfMeasure.SelectedItem.ToString());
                    }
                    else
                    {
                        Model.ResultedNetwork.UnitsOfMeasure = (int)(esriUnits.esriMiles);
                    }
                    InitializeNetworkTolerance();
                    int measuresDisplayPrecision = _model.ToleranceProperties.GetMeasuresDisplayPrecision();
                    _model.ResultedNetwork.MeasuresDisplayPrecision = measuresDisplayPrecision;
                }

            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, Resources.UnitsOfMeasureError);
            }

        }

        /// <summary>
        /// Opens the tolerance dialog owned by the parent form; the dialog works on the model's
        /// shared ToleranceProperties object, and its dialog result is not checked here.
        /// </summary>
        private void btnToleranceProperties_Click(object sender, EventArgs e)
        {
            Win32WindowWrapper windowWrapper = new Win32WindowWrapper(ParentForm.Handle);
            var toleranceForm = new ToleranceResolutionForm(_model.ToleranceProperties, _model.ToleranceProperties.GetMeasuresDisplayPrecision(), true);
            toleranceForm.ShowDialog(windowWrapper);
        }

        /// <summary>
        /// Rebuilds ToleranceProperties from a feature class's spatial reference: the centerline
        /// class for a new network, otherwise the network's own class. Default tolerances are used
        /// when neither can be opened.
        /// </summary>
        private void InitializeNetworkTolerance()
        {
            if (_model == null || _model.LRS == null)
                return;
            // get the network FC from the workspace if it is an existing network, else get the centerline FC from LRS
            IFeatureClass networkFc = null;
            // A new network has no feature class yet, so it borrows the LRS centerline's spatial
            // reference.
            if (_model.IsNewNetwork)
            {
                try
                {
                    networkFc = _model.LRS.CenterlineFeatureClass;
                }
                catch (Exception ex)
                {
                    Logger.Error("Cannot obtain Centerline FC from LRS", ex);
                }
            }
            else
            {
                try
                {
                    if (_model.ResultedNetwork != null)
                    {
                        networkFc =
                            DynamicFeatureClass.GetNetworkFeatureClass(_model.LRS,
                                _model.ResultedNetwork);
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Error opening network featureclass", ex);
                    // The second attempt opens the class directly from the workspace, using the
                    // schema prefix plus the persisted name.
                    try
                    {
                        // backup in case the LRS featureclass object is closed.
                        networkFc =
                            _model.LRS.FeatureWorkspace.OpenFeatureClass(_model.LRS.UserSchemaPrefix +
                                                                         _model.ResultedNetwork.PersistedFeatureClassName);
                    }
                    catch (Exception ex1)
                    {
                        Logger.ErrorException("Error opening network featureclass second time", ex1);
                    }
                }
            }
            // These defaults apply only when no feature class could be obtained.
            bool hasZs = false;
            // Default fGDB-based resolution/tolerances
            double xyTolerance = 0.001, xYResolution = 0.0001, zTolerance = 0.001, zResolution = 0.0001, mTolerance = 0.001, mResolution = 0.0001;
            esriUnits spatialReferenceUnits = esriUnits.esriDecimalDegrees;
            // The default pairs with decimal degrees, giving about 111 km per unit.
            double metersPerUnit = 111319.9; // meters per degree
            if (networkFc != null)
            {
                // Tolerances and Z awareness come from the shape field's geometry definition
                // rather than from the class itself.
                IGeometryDef networkGeomDef = networkFc.Fields.Field[networkFc.FindField(networkFc.ShapeFieldName)].GeometryDef;
                hasZs = networkGeomDef.HasZ;
                ISpatialReference networkSR = networkGeomDef.SpatialReference;
                ISpatialReferenceTolerance sRefTol = networkSR as ISpatialReferenceTolerance;
                xyTolerance = sRefTol.XYTolerance;
                mTolerance = sRefTol.MTolerance;
                zTolerance = sRefTol.ZTolerance;
                ISpatialReferenceResolution sRefRes = networkSR as ISpatialReferenceResolution;
                xYResolution = sRefRes.get_XYResolution(false);
                zResolution = sRefRes.get_ZResolution(false);
                mResolution = sRefRes.MResolution;
                var pcs = networkSR as Geometry.IProjectedCoordinateSystem;
                // Only projected references change the units, deriving them from meters per unit
                // (0.3048 maps to feet, for example); geographic references keep decimal degrees
                // and the default factor.
                if (pcs != null)
                {
                    metersPerUnit = pcs.CoordinateUnit.MetersPerUnit;
                    spatialReferenceUnits = GenericUtils.GetEsriUnitsFromMetersPerUnit(metersPerUnit);
                }
            }
            // The network's measure units are passed with the spatial reference units so the
            // tolerance model can relate them; the M tolerance is then recalculated before the
            // display precision is read.
            _model.ToleranceProperties = new TolerancePropertiesModel(spatialReferenceUnits, metersPerUnit, (esriUnits)_model.ResultedNetwork.UnitsOfMeasure, xyTolerance, xYResolution, mTolerance, mResolution, zTolerance, zResolution, hasZs);
            _model.ToleranceProperties.CalculateMTolerance();
            if (_model.ResultedNetwork != null)
                _model.ResultedNetwork.MeasuresDisplayPrecision = _model.ToleranceProperties.GetMeasuresDisplayPrecision();
        }

        /// <summary>
        /// Wired only to rbUseExisting, but it fires on both check and uncheck, so it handles
        /// switching in either direction. Clearing the text also runs txtFCName_TextChanged, which
        /// on a new network stores an empty persisted name.
        /// </summary>
        private void rbUseExistingFC_CheckedChanged(object sender, EventArgs e)
        {
            btnBrowse.Visible = Model.IsNewNetwork && rbUseExisting.Checked;
            // While the browse button shows, the name can only come from the browse dialog.
            txtFCName.ReadOnly = btnBrowse.Visible;
            txtFCName.Text = "";
            // Switching back to create resets the persisted name and the existing-class flag.
            if (rbCreateFC.Checked && Model.IsNewNetwork)
            {
                Model.ResultedNetwork.PersistedFeatureClassName = txtFCName.Text;
                UseExistingFeatureClass = false;
            }
            if (Model.IsNewNetwork)
            {
                OnNetworkFeatureClassChanged(new NetworkFCChangedArgs(Model.ResultedNetwork));
            }
        }

        /// <summary>
        /// Lets the user pick a route feature class from the LRS workspace and accepts it only if
        /// it passes these checks: same workspace, same Z awareness, matching spatial reference and
        /// tolerances, and not used by another network. ComReleaser frees the managed COM objects
        /// when the using block ends.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (Model.ResultedNetwork == null)
                return;
            using (ComReleaser comReleaser = new ComReleaser())
            {
                IGxDialog pGXDialog = new GxDialogClass();
                comReleaser.ManageLifetime(pGXDialog);
                IGxObjectFilterCollection gxObjFilterColl = (IGxObjectFilterCollection)pGXDialog;
                comReleaser.ManageLifetime(gxObjFilterColl);
                IGxObjectFilter gxObjFilter = new GxFilterRouteClass();
                comReleaser.ManageLifetime(gxObjFilter);
                gxObjFilterColl.AddFilter(gxObjFilter, true);
                try
                {
                    pGXDialog.Title = Properties.Resources.BrowseData;
                    pGXDialog.ButtonCaption = Properties.Resources.Select;
                    pGXDialog.AllowMultiSelect = false;
                    // The dialog opens at the LRS workspace.
                    GxHelper.SetGxDialogStartingLocation(pGXDialog, (Model.LRS.FeatureWorkspace as IDataset).FullName as IWorkspaceName);

                    Win32WindowWrapper win32Window = new Win32WindowWrapper(this.Handle);
                    IEnumGxObject enumGxObject;
                    // Cancelling returns without changing anything.
                    if (!pGXDialog.DoModalOpen((int)win32Window.Handle, out enumGxObject))
                        return;
                    if (enumGxObject != null)
                        comReleaser.ManageLifetime(enumGxObject);
                    IGxObject gxObject = enumGxObject.Next();
                    if (gxObject != null)
                        comReleaser.ManageLifetime(gxObject);
                    IFeatureClass fClass = gxObject.InternalObjectName.Open() as IFeatureClass;
                    if (fClass != null)
                        comReleaser.ManageLifetime(fClass);
                    // Compares COM references, so the chosen class must come from the same
                    // workspace object as the LRS.
                    if ((Model.LRS.FeatureWorkspace as IWorkspace) != (fClass as IDataset).Workspace)
                    {
                        MessageBox.Show(Properties.Resources.SelectFeatureClassPresentInSameGDBAsALRS, Properties.Resources.FCNotValid, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Z awareness has to match the centerline in both directions, each with its
                    // own message.
                    bool hasZs = fClass.HasZs();
                    bool lrshasZs = Model.LRS.CenterlineFeatureClass.HasZs();
                    if (lrshasZs && !hasZs)
                    {
                        MessageBox.Show(Properties.Resources.NetworkNoZs, Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (!lrshasZs && hasZs)
                    {
                        MessageBox.Show(Properties.Resources.NetworkHasZs, Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Check Networks's Tolerance value with existing Network's Tolerance
                    if(!doSpatialReferenceAndTolerancesMatch(fClass,Model.LRS.CenterlineFeatureClass))
                    {
                        MessageBox.Show(Resources.ResolutionsDontMatchError,Resources.ALRS,MessageBoxButtons.OK,MessageBoxIcon.Warning);
                        return;
                    }
                    // Checks the local name with any schema removed, the same form that gets
                    // stored below.
                    if(IsFeatureClassAlreadyInUse((fClass as IDataset).Name.GetLocalTableName(true)))
                    {
                        MessageBox.Show(Resources.DuplicateFeatureClass,Resources.ALRS,MessageBoxButtons.OK,MessageBoxIcon.Warning);
                        return;
                    }

                    // The local name becomes both the feature class name and the network name;
                    // setting txtFCName also runs its change handler.
                    var localFCName = (fClass as IDataset).Name.GetLocalTableName(true); //remove schema if exist (sde database)
                    txtFCName.Text = localFCName;
                    txtNetworkName.Text = localFCName;
                    Model.ResultedNetwork.PersistedFeatureClassName = localFCName;
                    UseExistingFeatureClass = true;
                    // Listeners are told only after the model holds the accepted name.
                    OnNetworkFeatureClassChanged(new NetworkFCChangedArgs(Model.ResultedNetwork));
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
                }
                finally
                {
                    // Released explicitly as well as through the ComReleaser.
                    pGXDialog.ReleaseComObject();
                }
            }
        }

        /// <summary>
        /// Returns true only when both spatial references exist, their factory codes are equal, and
        /// their XY and Z tolerances are equal after rounding to 9 decimals. Example:
        /// 0.0010000000001 and 0.001 match, while 0.001 and 0.0011 do not. M tolerance is not
        /// compared here.
        /// </summary>
        private bool doSpatialReferenceAndTolerancesMatch(IFeatureClass networkFC, IFeatureClass centerlineFC)
        {
            ISpatialReference networkFCSpRef = networkFC.GetSpatialReference();
            ISpatialReference centerlineFCSpRef = centerlineFC.GetSpatialReference();
            bool doSpMatch = false;
            bool doTolMatch = false;
            if (networkFCSpRef != null && centerlineFCSpRef != null)
            {
                doSpMatch = (networkFCSpRef.FactoryCode == centerlineFCSpRef.FactoryCode);
                int roundOffVal = 9;// Precision value for XY Tolerances but it seems to apply for Z-values as well
                ISpatialReferenceTolerance networkFCSpTol = networkFCSpRef as ISpatialReferenceTolerance;
                ISpatialReferenceTolerance centerlinFCSpTol = centerlineFCSpRef as ISpatialReferenceTolerance;
                doTolMatch = ((networkFCSpTol.XYTolerance.Round(roundOffVal) == centerlinFCSpTol.XYTolerance.Round(roundOffVal))
                                && (networkFCSpTol.ZTolerance.Round(roundOffVal) == centerlinFCSpTol.ZTolerance.Round(roundOffVal)));
            }

            return (doSpMatch && doTolMatch);
        }

        #endregion

        /// <summary>
        /// For new networks only, the network name follows the feature class name while it is empty
        /// or still equal to the previous feature class name. The persisted name is updated after
        /// that comparison, so the comparison sees the old value. Example: both "Roads", typing
        /// "Roads2" makes the network "Roads2"; after the user renames the network to "Main", it
        /// stops following.
        /// </summary>
        private void txtFCName_TextChanged(object sender, EventArgs e)
        {
            if (Model.IsNewNetwork) // For existing networks featureclass name is disabled for editing
            {
                if (!string.IsNullOrEmpty(txtFCName.Text))
                {
                    if (string.IsNullOrEmpty(Model.ResultedNetwork.Name) ||
                        Model.ResultedNetwork.Name == Model.ResultedNetwork.PersistedFeatureClassName)
                    {
                        // User will not be able to get featureclass name from this point forward.(Otherwise it may cause lot of confusion for user)
                        //if user selectes existing FC and changes the networkname, featureclass name will be wrong.)
                        txtNetworkName.Text = txtFCName.Text.GetLocalTableName(true); // Remove schema prefix
                    }
                }
                // Stored trimmed, even though the box keeps the untrimmed text.
                Model.ResultedNetwork.PersistedFeatureClassName = txtFCName.Text.Trim();
            }
        }

        /// <summary>
        /// Also fires when code sets the text, for example from the feature class handler or the
        /// browse dialog, so the model always holds the trimmed box text.
        /// </summary>
        private void txtNetworkName_TextChanged(object sender, EventArgs e)
        {
            if (Model.ResultedNetwork != null)
            {
                Model.ResultedNetwork.Name = txtNetworkName.Text.Trim();
            }
        }

        /// <summary>
        /// Ignored during initialization and during its own programmatic revert. Checking is
        /// refused when line support is requested or the network has event tables, and the box is
        /// unchecked again; unchecking is always accepted.
        /// </summary>
        private void chkDeriveFromNetwork_CheckedChanged(object sender, EventArgs e)
        {
            if (_isInitializing || _isChangingCheckboxState)
            {
            	return;
            }

            bool isChecked = chkDeriveFromNetwork.Checked;
            // Cannot derive from network if network supports lines or has events
            if (isChecked)
            {
                // Check if the network has lines
                if (Model.IsLineSupportRequested)
                {
                    // Reverting through SetDerivedCheckboxState keeps this handler from running
                    // again for the uncheck.
                    SetDerivedCheckboxState(false);
                    MessageBox.Show(Resources.DerivedNetworkCannotSupportLines, Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Check if the network has events
                if (!Model.ResultedNetwork.EventTables.IsEmpty())
                {
                    SetDerivedCheckboxState(false);
                    MessageBox.Show(Resources.DerivedNetworkCannotHaveEvents, Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Only reached when the change is accepted, so IsDerived never becomes true for a
            // network that was refused above.
            Model.ResultedNetwork.IsDerived = isChecked;
            cboDeriveFromNetwork.Enabled = isChecked;
            // Picking the first source raises SelectedIndexChanged, which stores that source's id
            // in the model.
            if (isChecked && cboDeriveFromNetwork.SelectedIndex == -1 && cboDeriveFromNetwork.Items.Count > 0)
                cboDeriveFromNetwork.SelectedIndex = 0;
        }

        /// <summary>
        /// The finally block clears the guard even if the CheckedChanged handler throws.
        /// </summary>
        private void SetDerivedCheckboxState(bool isChecked)
        {
            try
            {
                _isChangingCheckboxState = true;
                chkDeriveFromNetwork.Checked = isChecked;
            }
            finally
            {
                _isChangingCheckboxState = false;
            }
        }

        /// <summary>
        /// Stores the selected source's id, and tells the user when an existing network that
        /// started out derived has its source changed.
        /// </summary>
        private void cboDeriveFromNetwork_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isInitializing)
                return;

	        // Index -1 means nothing is selected, so the model is left as it is.
	        if (cboDeriveFromNetwork.SelectedIndex >= 0)
            {
                var network = (Network)cboDeriveFromNetwork.SelectedItem;
                Model.ResultedNetwork.DerivedFromNetwork = network.NetworkId;
                if (!Model.IsNewNetwork && _isOriginallyDerived)
                    MessageBox.Show(Resources.UpdateSourceNetworkWarning, Resources.ALRS,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
            }            
        }

        #region Component Designer generated code

        /// <summary>
        /// Owns errorProvider1 and is disposed together with the control.
        /// </summary>
        private IContainer components = null;
        private ComboBox cboUnitsOfMeasure;
        private Label lblUnitsOfMeasure;
        private Label lblFCName;
        private ErrorProvider errorProvider1;
        private Button btnAdvancedOptions;
        private RadioButton rbCreateFC;
        private RadioButton rbUseExisting;
        private TextBox txtFCName;
        private Label lblFCAlias;
        private TextBox txtNetworkName;
        private Button btnBrowse;
        private CheckBox chkDeriveFromNetwork;
        private Label lblNetworkWithLines;
        private ComboBox cboDeriveFromNetwork;
        private Label lblNetworkDerivedFromThis;
        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Disposes the component container before base disposal, but only on an explicit dispose.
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
        /// Creates the child controls, applies localized resources, places them in layout rows 0 to
        /// 12 and wires the handlers above. rbCreateFC starts checked and has no handler of its
        /// own, so rbUseExisting's CheckedChanged covers both transitions.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkGeneralPropertiesControl));
            this.cboUnitsOfMeasure = new System.Windows.Forms.ComboBox();
            this.lblUnitsOfMeasure = new System.Windows.Forms.Label();
            this.lblFCName = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.btnAdvancedOptions = new System.Windows.Forms.Button();
            this.rbCreateFC = new System.Windows.Forms.RadioButton();
            this.rbUseExisting = new System.Windows.Forms.RadioButton();
            this.lblFCAlias = new System.Windows.Forms.Label();
            this.txtFCName = new System.Windows.Forms.TextBox();
            this.txtNetworkName = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.chkDeriveFromNetwork = new System.Windows.Forms.CheckBox();
            this.lblNetworkWithLines = new System.Windows.Forms.Label();
            this.cboDeriveFromNetwork = new System.Windows.Forms.ComboBox();
            this.lblNetworkDerivedFromThis = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cboUnitsOfMeasure
            // 
            resources.ApplyResources(this.cboUnitsOfMeasure, "cboUnitsOfMeasure");
            this.cboUnitsOfMeasure.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUnitsOfMeasure.FormattingEnabled = true;
            this.cboUnitsOfMeasure.Name = "cboUnitsOfMeasure";
            this.cboUnitsOfMeasure.SelectedValueChanged += new System.EventHandler(this.cboUnitsOfMeasure_SelectedValueChanged);
            // 
            // lblUnitsOfMeasure
            // 
            resources.ApplyResources(this.lblUnitsOfMeasure, "lblUnitsOfMeasure");
            this.lblUnitsOfMeasure.Name = "lblUnitsOfMeasure";
            // 
            // lblFCName
            // 
            resources.ApplyResources(this.lblFCName, "lblFCName");
            this.lblFCName.Name = "lblFCName";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // btnAdvancedOptions
            // 
            resources.ApplyResources(this.btnAdvancedOptions, "btnAdvancedOptions");
            this.btnAdvancedOptions.Name = "btnAdvancedOptions";
            this.btnAdvancedOptions.UseVisualStyleBackColor = true;
            this.btnAdvancedOptions.Click += new System.EventHandler(this.btnToleranceProperties_Click);
            // 
            // rbCreateFC
            // 
            resources.ApplyResources(this.rbCreateFC, "rbCreateFC");
            this.rbCreateFC.Checked = true;
            this.tableLayoutPanel1.SetColumnSpan(this.rbCreateFC, 2);
            this.rbCreateFC.Name = "rbCreateFC";
            this.rbCreateFC.TabStop = true;
            this.rbCreateFC.UseVisualStyleBackColor = true;
            // 
            // rbUseExisting
            // 
            resources.ApplyResources(this.rbUseExisting, "rbUseExisting");
            this.tableLayoutPanel1.SetColumnSpan(this.rbUseExisting, 2);
            this.rbUseExisting.Name = "rbUseExisting";
            this.rbUseExisting.TabStop = true;
            this.rbUseExisting.UseVisualStyleBackColor = true;
            this.rbUseExisting.CheckedChanged += new System.EventHandler(this.rbUseExistingFC_CheckedChanged);
            // 
            // lblFCAlias
            // 
            resources.ApplyResources(this.lblFCAlias, "lblFCAlias");
            this.lblFCAlias.Name = "lblFCAlias";
            // 
            // txtFCName
            // 
            resources.ApplyResources(this.txtFCName, "txtFCName");
            this.txtFCName.Name = "txtFCName";
            this.txtFCName.TextChanged += new System.EventHandler(this.txtFCName_TextChanged);
            // 
            // txtNetworkName
            // 
            resources.ApplyResources(this.txtNetworkName, "txtNetworkName");
            this.txtNetworkName.Name = "txtNetworkName";
            this.txtNetworkName.TextChanged += new System.EventHandler(this.txtNetworkName_TextChanged);
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // chkDeriveFromNetwork
            // 
            resources.ApplyResources(this.chkDeriveFromNetwork, "chkDeriveFromNetwork");
            this.tableLayoutPanel1.SetColumnSpan(this.chkDeriveFromNetwork, 2);
            this.chkDeriveFromNetwork.Name = "chkDeriveFromNetwork";
            this.chkDeriveFromNetwork.UseVisualStyleBackColor = true;
            this.chkDeriveFromNetwork.CheckedChanged += new System.EventHandler(this.chkDeriveFromNetwork_CheckedChanged);
            // 
            // lblNetworkWithLines
            // 
            resources.ApplyResources(this.lblNetworkWithLines, "lblNetworkWithLines");
            this.lblNetworkWithLines.Name = "lblNetworkWithLines";
            // 
            // cboDeriveFromNetwork
            // 
            resources.ApplyResources(this.cboDeriveFromNetwork, "cboDeriveFromNetwork");
            this.cboDeriveFromNetwork.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDeriveFromNetwork.FormattingEnabled = true;
            this.cboDeriveFromNetwork.Name = "cboDeriveFromNetwork";
            this.cboDeriveFromNetwork.SelectedIndexChanged += new System.EventHandler(this.cboDeriveFromNetwork_SelectedIndexChanged);
            // 
            // lblNetworkDerivedFromThis
            // 
            resources.ApplyResources(this.lblNetworkDerivedFromThis, "lblNetworkDerivedFromThis");
            this.lblNetworkDerivedFromThis.Name = "lblNetworkDerivedFromThis";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.rbCreateFC, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.cboDeriveFromNetwork, 0, 12);
            this.tableLayoutPanel1.Controls.Add(this.lblNetworkDerivedFromThis, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.lblNetworkWithLines, 0, 11);
            this.tableLayoutPanel1.Controls.Add(this.rbUseExisting, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.chkDeriveFromNetwork, 0, 10);
            this.tableLayoutPanel1.Controls.Add(this.lblFCName, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtFCName, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.btnBrowse, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.btnAdvancedOptions, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.txtNetworkName, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.cboUnitsOfMeasure, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblFCAlias, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblUnitsOfMeasure, 0, 6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // NetworkGeneralPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "NetworkGeneralPropertiesControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
