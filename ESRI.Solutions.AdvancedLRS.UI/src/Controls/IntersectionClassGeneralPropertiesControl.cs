/*
 * Edits the general properties of an intersection class: its name, parent network, time zone and,
 * when an existing point feature class is used, which of that class's fields hold each
 * intersection attribute. Callers assign LRS, Networks or ParentNetwork, and
 * ResultedIntersectionClass. The setters fill the combo boxes, and each combo box handler writes
 * its selection straight back into the shared IntersectionClass instance. Browsing for a feature
 * class reloads the field lists, picks defaults by field name and raises
 * IntersectionFeatureClassChanged with a cloned field set. Choosing a network raises
 * NetworkChanged and refreshes the route id length limit. ValidateControl runs last; it commits
 * the name and checks the field mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    public partial class IntersectionClassGeneralPropertiesControl : UserControl
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The object being edited. Combo box and check box handlers change it in place, so whoever
        /// assigned it sees every selection at once, before any validation.
        /// </summary>
        private IntersectionClass _resultedIntersectionClass;
        /// <summary>
        /// Candidate networks for cbNetwork. Null leaves the combo box contents untouched when
        /// PopulateNetworksComboBox runs.
        /// </summary>
        private List<Network> _networks;
        /// <summary>
        /// The network the intersection class belongs to. The cbNetwork handler overwrites it with
        /// the selected item, so after a selection it may be the list's instance rather than the
        /// one assigned.
        /// </summary>
        private Network _parentNetwork;
        private bool _isNewIntersectionClass;
        private Lrs _lrs;
        /// <summary>
        /// Upper limit passed when listing route id candidate fields, and the length shown in the
        /// missing route id message. It stays 255 until a network's route id field length is read
        /// in OnNetworkChanged or PopulateTableFields.
        /// </summary>
        private int _routeIdFieldLength = 255;

        /// <summary>
        /// Raised with the fields of the chosen or reopened intersection feature class, so other
        /// pages can follow the field set.
        /// </summary>
        public event EventTableChangeEventHandler IntersectionFeatureClassChanged;
        
        public event NetworkChangeEventHandler NetworkChanged;

        /// <summary>
        /// Copies nothing and only forwards the arguments; a class with no subscribers raises
        /// nothing.
        /// </summary>
        protected virtual void OnIntersectionFeatureClassChanged(EventTableChangedArgs e)
        {
            if (IntersectionFeatureClassChanged != null)
                IntersectionFeatureClassChanged(this, e);
        }

        /// <summary>
        /// Subscribers are notified before the route id length is refreshed. Handlers that read
        /// validation limits during the event therefore still see the old length.
        /// </summary>
        protected virtual void OnNetworkChanged(NetworkChangedArgs e)
        {
            if (NetworkChanged != null)
                NetworkChanged(this, e);

            try
            {
                // Needs both the LRS and a network. Without them the previous length, 255 at
                // first, is kept.
                if (LRS != null && e != null && e.Network != null)
                {
                    IFeatureClass networkFC = ESRI.Solutions.AdvancedLRS.Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(LRS, e.Network);
                    if (networkFC != null)
                    {
                        // Looks up the network feature class's persisted route id field by name.
                        // Its Length becomes the cap for intersection route id candidates, so only
                        // fields within that length are offered.
                        IField routeIdField = networkFC.Fields.Field[networkFC.Fields.FindField(e.Network.PersistedFeatureClassRouteIdFieldName)];
                        _routeIdFieldLength = routeIdField.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as a missing field, is only logged. The cap then keeps
                // its previous value and the caller goes on.
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Assigning a class rebuilds the time zone list before loading the stored field names into
        /// the combo boxes. SetCurrentProperties returns early while LRS is null, so assign LRS
        /// first.
        /// </summary>
        public IntersectionClass ResultedIntersectionClass
        {
            get
            {
                return _resultedIntersectionClass;
            }

            set
            {
                // Stored before the two refreshes because both of them, and the selection handlers
                // they trigger, read and write this field.
                _resultedIntersectionClass = value;
                // Update the time zone combobox
                PopulateTimeZoneComboBox();
                // Set current properties
                SetCurrentProperties();
            }
        }

        /// <summary>
        /// Assigning rebuilds cbNetwork and reselects ParentNetwork if it is already set.
        /// </summary>
        public List<Network> Networks
        {
            get
            {
                return _networks;
            }

            set
            {
                _networks = value;
                PopulateNetworksComboBox();
            }
        }

        /// <summary>
        /// Assigning selects the matching entry in cbNetwork, or adds it as the only entry when the
        /// list is empty. Either way cbNetwork_SelectedIndexChanged runs and raises NetworkChanged.
        /// </summary>
        public Network ParentNetwork
        {
            get
            {
                return _parentNetwork;
            }

            set
            {
                _parentNetwork = value;
                PopulateNetworksComboBox();
            }
        }

        public bool IsNewIntersectionClass
        {
            get
            {
                return _isNewIntersectionClass;
            }

            // For an existing class the network choice is locked, the feature class text box
            // becomes read-only and the use-existing option is hidden. ValidateControl also stops
            // checking after the name.
            set
            {
                _isNewIntersectionClass = value;

                chkUseExistingFeatureClass.Visible = _isNewIntersectionClass;
                txtIntersectionFeatureClass.ReadOnly = !_isNewIntersectionClass;
                cbNetwork.Enabled = _isNewIntersectionClass;
            }
        }

        public Lrs LRS
        {
            get
            {
                return _lrs;
            }

            set
            {
                _lrs = value;
            }
        }

        public bool RegenerateFeatureShapes
        {
            get
            {
                // WinForms reports Enabled as false when a parent is disabled. Unchecking the
                // use-existing option disables gbIntersectionFields, and then this returns false
                // even if the box is ticked.
                return chkRegenerateShapes.Checked && chkRegenerateShapes.Enabled;
            }
        }

        public bool UseExistingFeatureClass
        {
            get
            {
                return chkUseExistingFeatureClass.Checked;
            }
        }

        /// <summary>
        /// A new control starts in new-class mode. The network fill does nothing until Networks or
        /// ParentNetwork is set, and the time zone list preselects the local zone because no class
        /// is assigned yet.
        /// </summary>
        public IntersectionClassGeneralPropertiesControl()
        {
            InitializeComponent();

            chkUseExistingFeatureClass.SetSize();
            chkRegenerateShapes.SetSize();

            IsNewIntersectionClass = true;
            PopulateNetworksComboBox();
            PopulateTimeZoneComboBox();
        }

        /// <summary>
        /// Rebuilds and reselects the network combo box from _networks and _parentNetwork. Both
        /// property setters call it, and so does the constructor.
        /// </summary>
        private void PopulateNetworksComboBox()
        {
            // Update the combobox list in the control with the available networks
            if (_networks != null)
            {
                // Items are cleared and inserted in list order, so index i in the combo box is
                // _networks[i]. DisplayMember "Name" makes the drop-down show each network's Name
                // property.
                cbNetwork.Items.Clear();
                for (int i = 0; i < _networks.Count; ++i)
                    cbNetwork.Items.Insert(i, _networks[i]);

                cbNetwork.DisplayMember = "Name";
            }

            if (_parentNetwork != null)
            {
                // This happens when no network list was supplied. The parent is then the single,
                // preselected choice, which still raises NetworkChanged through the selection
                // handler.
                if (cbNetwork.Items.Count == 0)
                {
                    cbNetwork.Items.Clear();
                    cbNetwork.Items.Add(_parentNetwork);
                    cbNetwork.DisplayMember = "Name";
                    cbNetwork.SelectedIndex = 0;
                    return;
                }

                for (int i = 0; i < cbNetwork.Items.Count; ++i)
                {
                    // Matches by NetworkId, not by reference. For example, a parent with id 3 that
                    // sits at index 2 of the list selects index 2. If nothing matches, the current
                    // selection stays.
                    if ((cbNetwork.Items[i] as Network).NetworkId == _parentNetwork.NetworkId)
                    {
                        cbNetwork.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills cbTimeZone and selects the zone stored on the class, or the local zone when the
        /// class has no TimeZoneId.
        /// </summary>
        private void PopulateTimeZoneComboBox()
        {
            // Get the offset and id from result class.
            string id;
            float offset;
            // Id and offset are read before the list is bound, because each selection change runs
            // cboTimeZone_SelectedIndexChanged. That handler overwrites TimeZoneId and
            // TimeZoneOffset on the class.
            if (_resultedIntersectionClass != null && !string.IsNullOrEmpty(_resultedIntersectionClass.TimeZoneId))
            {
                id = ResultedIntersectionClass.TimeZoneId;
                offset = ResultedIntersectionClass.TimeZoneOffset;
            }
            else
            {
                var timeZone = TimeZoneInfo.Local;
                id = timeZone.Id;
                offset = TimeZoneHelper.GetTimeZoneOffset(timeZone);
            }
            // Binding a new list replaces any earlier items, so repeated calls do not add
            // duplicates.
            cbTimeZone.DataSource = TimeZoneHelper.GetSelectedTimeZones();
            cbTimeZone.DisplayMember = "DisplayName";
            // set the index on the combo box
            for (int i = 0; i < cbTimeZone.Items.Count; ++i)
            {
                // An id match wins and stops the search. An offset match does not stop it, so a
                // later id match can still replace it. With entries A and B sharing offset -5 and
                // only B matching the id, A is selected first and then B.
                TimeZoneInfo info = cbTimeZone.Items[i] as TimeZoneInfo;
                if (info != null)
                {
                    // match id first, match offset second
                    if (info.Id.Equals(id))
                    {
                        cbTimeZone.SelectedIndex = i;
                        break;
                    }
                    else
                    {
                        // When no id matches, the last entry with an equal offset stays selected.
                        // If none match at all, the selection made by binding is left as it is.
                        if (TimeZoneHelper.GetTimeZoneOffset(info) == offset)
                        {
                            cbTimeZone.SelectedIndex = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the class's name, feature class and stored field names into the controls. It only
        /// acts when both the class and LRS are set.
        /// </summary>
        private void SetCurrentProperties()
        {
            if (_resultedIntersectionClass == null | LRS == null)
                return;

            // Intersection Class Name
            txtIntersectionClassName.Text = _resultedIntersectionClass.Name;

            // Intersection Feature Class
            txtIntersectionFeatureClass.Text = _resultedIntersectionClass.FeatureClassName;

            // The releaser frees the opened feature class when the block ends.
            using (ComReleaser comReleaser = new ComReleaser())
            {
                IFeatureClass onEventFeatureClass = null;
                try
                {
                    // The stored name is unqualified, so the LRS user schema prefix is added. A
                    // failed open is ignored, and the field lists then keep their previous
                    // contents.
                    onEventFeatureClass = LRS.FeatureWorkspace.OpenFeatureClass(LRS.UserSchemaPrefix + _resultedIntersectionClass.FeatureClassName);
                }
                catch
                {
                }

                // On event feature class
                if (onEventFeatureClass != null)
                {
                    // The feature class is registered for release only after the open has
                    // succeeded.
                    comReleaser.ManageLifetime(onEventFeatureClass);

					// Need to clear event class in result, so PopulateTableFields won't update UI after we've done
					IntersectionClass lrsClassTemp = _resultedIntersectionClass;

					// Setting the field to null turns the combo box handlers and the workspace
					// check in PopulateTableFields into no-ops. Without this, the name-based
					// defaults would overwrite the stored field names and FeatureClassName before
					// they are reapplied below.
					_resultedIntersectionClass = null;
					
                    PopulateTableFields(onEventFeatureClass);

                    // The class is restored before the event is raised, so listeners can read it
                    // again.
                    _resultedIntersectionClass = lrsClassTemp;

                    // Listeners get the live Fields of the opened class here, not a clone as in
                    // the browse path.
                    OnIntersectionFeatureClassChanged(new EventTableChangedArgs(onEventFeatureClass.Fields));
                }
            }

            // From here on the class is attached again. Each successful SelectItem raises a
            // handler that writes the same name back into the class.
            ComboBoxHelper.SelectItem(cbIntersectionIdField, new string[] { _resultedIntersectionClass.IntersectionIdFieldName });
            ComboBoxHelper.SelectItem(cbIntersectionNameField, new string[] { _resultedIntersectionClass.IntersectionNameFieldName });
            ComboBoxHelper.SelectItem(cbFeatureIdField, new string[] { _resultedIntersectionClass.FeatureIdFieldName });
            ComboBoxHelper.SelectItem(cbRouteIdField, new string[] { _resultedIntersectionClass.RouteIdFieldName });
            ComboBoxHelper.SelectItem(cbFeatureClassNameField, new string[] { _resultedIntersectionClass.IntersectingFeatureClassNameFieldName });
            ComboBoxHelper.SelectItem(cbFromDateField, new[] { _resultedIntersectionClass.FromDateFieldName });
            ComboBoxHelper.SelectItem(cbToDateField, new[] { _resultedIntersectionClass.ToDateFieldName });

            // An empty stored measure name falls back to the first double field. Through the
            // handler, that field's name becomes the class's MeasureFieldName.
            if (!string.IsNullOrEmpty(_resultedIntersectionClass.MeasureFieldName))
            {
                ComboBoxHelper.SelectItem(cbMeasureField, new[] { _resultedIntersectionClass.MeasureFieldName });
            }
            else if (cbMeasureField.Items.Count > 0)
            {
                cbMeasureField.SelectedIndex = 0;
            }
        }

        private ITable OpenTable(string tableName)
        {
            ITable table = null;

            bool isOpened = false;
            if (LRS != null && LRS.FeatureWorkspace != null)
            {
                var localTableName = tableName.GetLocalTableName(true);
                if (!string.IsNullOrEmpty(localTableName))
                {
                    try
                    {
                        table = LRS.FeatureWorkspace.OpenTable(LRS.UserSchemaPrefix + localTableName);
                        isOpened = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException(ex.Message, ex);                        
                    }
                }
            }

            if (!isOpened && !string.IsNullOrEmpty(tableName))
            {
                string errorMessage = string.Format(Resources.CannotOpenIntersectionFeatureClassValue, _resultedIntersectionClass.FeatureClassName, Environment.NewLine);
                Logger.Error(errorMessage);
                MessageBox.Show(errorMessage, Resources.IntersectionClassConfigurationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return table;
        }

        #region Populate Controls

        /// <summary>
        /// Lists the candidate fields of the chosen feature class in every mapping combo box, then
        /// preselects conventional names. It can also record the feature class name when the class
        /// lives in the LRS workspace.
        /// </summary>
        private void PopulateTableFields(IFeatureClass featureClass)
        {
            if (featureClass == null)
                return;

            try
            {
                // Let's first figure out where we should be targeting.
                if (LRS != null && ParentNetwork != null)
                {
                    // Refreshes the route id length from ParentNetwork, in the same way as
                    // OnNetworkChanged, before that length limits the route id candidates below.
                    IFeatureClass networkFC = ESRI.Solutions.AdvancedLRS.Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(LRS, ParentNetwork);
                    if (networkFC != null)
                    {
                        IField routeIdField = networkFC.Fields.Field[networkFC.Fields.FindField(ParentNetwork.PersistedFeatureClassRouteIdFieldName)];
                        _routeIdFieldLength = routeIdField.Length;
                    }
                }

                // In the interest of better performance, we could avoid the use of PopulateStringFieldList
                // and use custom code because this does way more work than is necessary.

                ComboBoxHelper.PopulateStringFieldsList(cbIntersectionIdField, featureClass.Fields, true, 38);
                // The numeric limits 38, 255, 100, 150 and the route id length match the minimum
                // lengths quoted in ValidateControl's missing-field messages.
                ComboBoxHelper.PopulateStringFieldsList(cbRouteIdField, featureClass.Fields, true, _routeIdFieldLength);
                ComboBoxHelper.PopulateStringFieldsList(cbIntersectionNameField, featureClass.Fields, true, 255);
                ComboBoxHelper.PopulateStringFieldsList(cbFeatureIdField, featureClass.Fields, true, 100);
                ComboBoxHelper.PopulateDateFieldsList(cbFromDateField, featureClass.Fields);
                ComboBoxHelper.PopulateDateFieldsList(cbToDateField, featureClass.Fields);
                ComboBoxHelper.PopulateStringFieldsList(cbFeatureClassNameField, featureClass.Fields, true, 150);
                // Only fields of type Double are offered as measure fields.
                ComboBoxHelper.PopulateSpecificFieldsList(cbMeasureField, featureClass.Fields, esriFieldType.esriFieldTypeDouble);

                // An empty first entry lets "no date field" be chosen and is selected at first.
                // Its handler stores an empty name, which ValidateControl reports as missing when
                // an existing class is used.
                cbFromDateField.Items.Insert(0, "");
                if (cbFromDateField.Items.Count > 0)
                    cbFromDateField.SelectedIndex = 0;
                cbToDateField.Items.Insert(0, "");
                if (cbToDateField.Items.Count > 0)
                    cbToDateField.SelectedIndex = 0;

                // If we find reasonable defaults, assign them.

                ComboBoxHelper.SelectItem(cbIntersectionIdField, new[] { "IntersectionId", "Id" });
                // Each candidate list is handed to ComboBoxHelper.SelectItem. If it selects
                // nothing, the earlier selection stays, for example the empty date entry.
                ComboBoxHelper.SelectItem(cbRouteIdField, new[] { "Route", "Id" });
                ComboBoxHelper.SelectItem(cbFromDateField, new[] { "FromDate", "From_Date" });
                ComboBoxHelper.SelectItem(cbToDateField, new[] { "ToDate", "To_Date", "RetiredDate", "Retired" });
                ComboBoxHelper.SelectItem(cbIntersectionNameField, new[] { "IntersectionName", "Name" });
                ComboBoxHelper.SelectItem(cbFeatureIdField, new[] { "FeatureId", "FId" });
                ComboBoxHelper.SelectItem(cbFeatureClassNameField, new[] { "FeatureClassName", "FCName" });
                ComboBoxHelper.SelectItem(cbMeasureField, new[] { "Measure", "Meas" });

                // Update event feature class property.
                if (LRS != null)
                {
                    // A class opened outside the LRS workspace, or with a blank path on either
                    // side, leaves FeatureClassName unchanged here.
                    var dataset = featureClass as IDataset;
                    var workspace = LRS.FeatureWorkspace as IWorkspace;

                    if (workspace != null && dataset != null && dataset.Workspace != null)
                    {
                        string workspacePath = workspace.PathName;
                        string featureClassPath = dataset.Workspace.PathName;

                        // Paths are compared case-insensitively, so "C:\Data\lrs.gdb" and
                        // "c:\data\LRS.GDB" count as the same workspace. The update is also
                        // skipped while SetCurrentProperties has detached the class.
                        if (!string.IsNullOrEmpty(workspacePath) && !string.IsNullOrEmpty(featureClassPath) && workspace.PathName.ToLower() == dataset.Workspace.PathName.ToLower() && _resultedIntersectionClass != null)
                        {
                            _resultedIntersectionClass.FeatureClassName = dataset.Name;
                            txtIntersectionFeatureClass.Text = _resultedIntersectionClass.FeatureClassName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while filling the lists is logged and shown. The combo boxes may
                // then be only partly filled.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        #endregion

        #region Validate

        /// <summary>
        /// Returns false at the first failed check after showing a warning. Checks run in order:
        /// name, then, for a new class that uses an existing feature class, the feature class,
        /// versioning, each field and its distinctness, dates, and spatial reference.
        /// </summary>
        public bool ValidateControl()
        {
            // Validate the General Properties information
            // Intersection Class Name
            if (String.IsNullOrEmpty(txtIntersectionClassName.Text))
            {
                MessageBox.Show(Resources.NameIntersectionClass, Resources.MissingIntersectionClassName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Test for special characters in name
            var rgx = new Regex("[^\\w\\-_ ]");
            // The pattern rejects any character other than word characters, hyphen, underscore and
            // space. "Main-St 1" passes, while "Main St." fails on the period.
            if (rgx.IsMatch(txtIntersectionClassName.Text))
            {
                MessageBox.Show(Resources.IntersectionClassNameSpecialCharactersNotAllowed, Resources.IntersectionClassNameHasSpecialCharacters, 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Is lrs name unique?
            if (!LRS.IsLrsEntityNameUnique(_resultedIntersectionClass.IntersectionClassId, txtIntersectionClassName.Text))
            {
                // Uniqueness is judged by the LRS against the class's own id, so an existing class
                // can keep its current name.
                MessageBox.Show(Resources.SameIntersectionClassNameExists, Resources.IntersectionClassNameNotUnique,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Save name property in event destination model
            _resultedIntersectionClass.Name = txtIntersectionClassName.Text;

            // Continue only if we are creating a new intersection class
            if (!this.IsNewIntersectionClass)
                return true;

            // The rest only matters if we are creating a new intersection
            if (UseExistingFeatureClass)
            {
                // Intersection Feature Class
                if (string.IsNullOrEmpty(_resultedIntersectionClass.FeatureClassName))
                {
                    MessageBox.Show(Resources.SelectIntersectionPointFeatureClass, Resources.MissingIntersectionFeatureClass, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // If event feature class is versioned, make sure it's registered as versioned.
                if ((LRS.FeatureWorkspace as IWorkspace).Type == esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    // Only remote database workspaces are checked. The prefix is added because
                    // FeatureClassName is stored unqualified.
                    var intersectionFC = LRS.FeatureWorkspace.OpenFeatureClass(LRS.UserSchemaPrefix + ResultedIntersectionClass.FeatureClassName);
                    var intersectionClassVersioned = intersectionFC as IVersionedObject3;
                    // Objects that do not expose IVersionedObject3 pass this check.
                    if (intersectionClassVersioned != null && !intersectionClassVersioned.IsRegisteredAsVersioned)
                    {
                        MessageBox.Show(Resources.IntersectionNotRegisteredAsVersioned, Resources.CannotAddALRSIntersectionClass, 
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }

                // Intersection ID Field
                if (String.IsNullOrEmpty(_resultedIntersectionClass.IntersectionIdFieldName))
                {
                    // The required field is reported together with the minimum length used when
                    // the candidates were listed, 38 in this case.
                    MessageBox.Show(string.Format(Resources.SelectFieldName, Resources.IntersectionID) + Environment.NewLine + string.Format(Resources.MinFieldLengthValue, Resources.GuidOrStringField, (Int16)38), 
                        Resources.MissingIntersectionIDField, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // Intersection Name Field
                if (String.IsNullOrEmpty(_resultedIntersectionClass.IntersectionNameFieldName))
                {
                    MessageBox.Show(string.Format(Resources.SelectFieldName, Resources.IntersectionName) + Environment.NewLine + string.Format(Resources.MinFieldLengthValue, Resources.StringField, (Int16)255),
                        Resources.MissingIntersectionName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // Each later field is compared with every field checked before it. Together the
                // checks make the five mapped names pairwise different.
                if (_resultedIntersectionClass.IntersectionNameFieldName == _resultedIntersectionClass.IntersectionIdFieldName)
                {
                    MessageBox.Show(Resources.SelectDifferentIntersectionNameFields, Resources.FieldSelectionNotUnique,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // Route Field
                if (String.IsNullOrEmpty(_resultedIntersectionClass.RouteIdFieldName))
                {
                    MessageBox.Show(string.Format(Resources.SelectFieldName, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.RouteID) + Environment.NewLine + string.Format(Resources.MinFieldLengthValue, Resources.StringField, _routeIdFieldLength), 
                        Resources.MissingRouteIDField, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (_resultedIntersectionClass.RouteIdFieldName == _resultedIntersectionClass.IntersectionIdFieldName
                    || _resultedIntersectionClass.RouteIdFieldName == _resultedIntersectionClass.IntersectionNameFieldName)
                {
                    MessageBox.Show(string.Format(Resources.FieldNameSelectDifferentFields, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.RouteID),
                        Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // Feature Id Field
                if (String.IsNullOrEmpty(_resultedIntersectionClass.FeatureIdFieldName))
                {
                    MessageBox.Show(string.Format(Resources.SelectFieldName, Resources.FeatureID) + Environment.NewLine + string.Format(Resources.MinFieldLengthValue, Resources.StringField, (Int16)100), 
                        Resources.MissingFeatureIDField, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (_resultedIntersectionClass.FeatureIdFieldName == _resultedIntersectionClass.IntersectionIdFieldName
                    || _resultedIntersectionClass.FeatureIdFieldName == _resultedIntersectionClass.IntersectionNameFieldName
                    || _resultedIntersectionClass.FeatureIdFieldName == _resultedIntersectionClass.RouteIdFieldName)
                {
                    MessageBox.Show(string.Format(Resources.FieldNameSelectDifferentFields, Resources.FeatureID),
                        Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // Feature Class Name Field
                if (String.IsNullOrEmpty(_resultedIntersectionClass.IntersectingFeatureClassNameFieldName))
                {
                    MessageBox.Show(string.Format(Resources.SelectFieldName, Resources.FeatureClassName) + Environment.NewLine + string.Format(Resources.MinFieldLengthValue, Resources.StringField, (Int16)150), 
                        Resources.MissingFeatureClassNameField, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (_resultedIntersectionClass.IntersectingFeatureClassNameFieldName == _resultedIntersectionClass.IntersectionIdFieldName
                    || _resultedIntersectionClass.IntersectingFeatureClassNameFieldName == _resultedIntersectionClass.IntersectionNameFieldName
                    || _resultedIntersectionClass.IntersectingFeatureClassNameFieldName == _resultedIntersectionClass.RouteIdFieldName
                    || _resultedIntersectionClass.IntersectingFeatureClassNameFieldName == _resultedIntersectionClass.FeatureIdFieldName)
                {
                    MessageBox.Show(string.Format(Resources.FieldNameSelectDifferentFields, Resources.FeatureClassName),
                        Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // From Date Field
                if (String.IsNullOrEmpty(_resultedIntersectionClass.FromDateFieldName))
                {
                    // Because of the empty entry added in PopulateTableFields, a date field left
                    // at its first item is rejected here.
                    MessageBox.Show(string.Format(Resources.SelectFieldNameDateFieldType, Resources.FromDate), 
                        string.Format(Resources.MissingFieldName, Resources.FromDate), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // To Date Field
                if (String.IsNullOrEmpty(_resultedIntersectionClass.ToDateFieldName))
                {
                    MessageBox.Show(string.Format(Resources.SelectFieldNameDateFieldType, Resources.ToDate), 
                        string.Format(Resources.MissingFieldName, Resources.ToDate), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // From / To Date Fields must be different
                if (_resultedIntersectionClass.FromDateFieldName == _resultedIntersectionClass.ToDateFieldName)
                {
                    MessageBox.Show(Resources.SelectDifferentFromToDateFields, Resources.SameFromToDateFields, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // Validate Spatial References
                ISpatialReference intersectionFCSpatialReference = _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + _resultedIntersectionClass.FeatureClassName).GetSpatialReference();
                // Reopens the chosen feature class and the parent network's feature class and
                // compares their spatial references. A null reference on either side counts as a
                // mismatch.
                IFeatureClass networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _parentNetwork);
                ISpatialReference networkFeatureClassSpatialReference = networkFeatureClass.GetSpatialReference();

                bool isSpatialReferenceFactoryCodeSame = false;
                bool isSpatialReferenceResolutionSame = false;

                // Make sure the spatial references match.
                if (intersectionFCSpatialReference != null && networkFeatureClassSpatialReference != null)
                {
                    isSpatialReferenceFactoryCodeSame = (intersectionFCSpatialReference.FactoryCode == networkFeatureClassSpatialReference.FactoryCode);
                    // Tolerances are compared after each is rounded with the network's measure
                    // display precision, so small differences beyond that precision do not count.
                    int displayPrecision = networkFeatureClass.GetMeasuresDisplayPrecision();
                    var srToleranceIntersectionFC = intersectionFCSpatialReference as ISpatialReferenceTolerance;
                    var srToleranceNetwork = networkFeatureClassSpatialReference as ISpatialReferenceTolerance;

                    isSpatialReferenceResolutionSame = (srToleranceIntersectionFC.XYTolerance.Round(displayPrecision) == srToleranceNetwork.XYTolerance.Round(displayPrecision)
                        && srToleranceIntersectionFC.ZTolerance.Round(displayPrecision) == srToleranceNetwork.ZTolerance.Round(displayPrecision)
                        && srToleranceIntersectionFC.MTolerance.Round(displayPrecision) == srToleranceNetwork.MTolerance.Round(displayPrecision));
                }
            
                // A different factory code blocks the save. A tolerance difference only asks the
                // user, and answering Yes returns true at once.
                if (!isSpatialReferenceFactoryCodeSame)
                {
                    MessageBox.Show(this, string.Format(Resources.SpatialReferenceMismatchProductName, "Roads and Highways"),
                        Resources.SpatialReferenceMismatch, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                if (!isSpatialReferenceResolutionSame)
                {
                    var message = Resources.ResolutionToleranceMismatch + Environment.NewLine + Resources.ProceedYesNo;
                    if (MessageBox.Show(this, message, Resources.Question, 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        return true;

                    return false;
                }
            }
            else
            {
                // Without an existing feature class the mapping is cleared, so a mapping chosen
                // before the box was unchecked is not carried forward. The measure field and time
                // zone keep their values.
                _resultedIntersectionClass.FeatureClassName = "";
                _resultedIntersectionClass.IntersectingFeatureClassNameFieldName = "";
                _resultedIntersectionClass.IntersectionIdFieldName = "";
                _resultedIntersectionClass.IntersectionNameFieldName = "";
                _resultedIntersectionClass.RouteIdFieldName = "";
                _resultedIntersectionClass.FeatureIdFieldName = "";
                _resultedIntersectionClass.FromDateFieldName = "";
                _resultedIntersectionClass.ToDateFieldName = "";
            }
            return true;
        }

        #endregion

        #region Controls Event Methods

        /// <summary>
        /// Opens a point feature class browser starting in the LRS workspace. A valid pick resets
        /// and refills the field mapping, records the class name and notifies listeners with a copy
        /// of its fields. It does nothing until ResultedIntersectionClass is set.
        /// </summary>
        private void btnSelectIntersectionFC_Click(object sender, EventArgs e)
        {
            // Specify what data should be viewed initially in the gxdialog.
            // For example, if an active workspace is set, start in that workspace.
            if (_resultedIntersectionClass == null)
                return;

            using (ComReleaser comReleaser = new ComReleaser())
            {
                IGxDialog gxDialog = new GxDialogClass();
                comReleaser.ManageLifetime(gxDialog);

                IGxObjectFilterCollection gxObjectFilterCollection = (IGxObjectFilterCollection)gxDialog;
                comReleaser.ManageLifetime(gxObjectFilterCollection);

                // Only point feature classes are shown, and the filter is made the default.
                IGxObjectFilter gxObjectFilter = new GxFilterPointFeatureClasses() as IGxObjectFilter; ;
                comReleaser.ManageLifetime(gxObjectFilter);
                gxObjectFilterCollection.AddFilter(gxObjectFilter, true);

                try
                {
                    // Set the properties of the point feature class browse dialog that will be displayed.
                    gxDialog.Title = Resources.BrowseData;
                    gxDialog.ButtonCaption = Resources.Select;
                    gxDialog.AllowMultiSelect = false;

                    // The dialog starts at the LRS workspace, which the check below also requires
                    // the pick to belong to.
                    GxHelper.SetGxDialogStartingLocation(gxDialog, ((LRS.FeatureWorkspace as IDataset).FullName as IWorkspaceName));

                    Win32WindowWrapper windowHandle = new Win32WindowWrapper(Handle);

                    // Open the browse dialog in order to get the point feature class to use.
                    IEnumGxObject enumGxObject;
                    // Cancelling returns before any reset, so the current mapping survives.
                    if (!gxDialog.DoModalOpen((int)windowHandle.Handle, out enumGxObject))
                        return;

                    if (enumGxObject != null)
                        comReleaser.ManageLifetime(enumGxObject);

                    IGxObject gxObj = enumGxObject.Next();
                    if (gxObj != null)
                        comReleaser.ManageLifetime(gxObj);

                    // Reset values
                    _resultedIntersectionClass.FeatureClassName = "";
                    // The mapping is cleared before the pick is checked. A pick rejected below
                    // therefore leaves these names empty, with shape regeneration ticked.
                    _resultedIntersectionClass.IntersectingFeatureClassNameFieldName = "";
                    _resultedIntersectionClass.IntersectionIdFieldName = "";
                    _resultedIntersectionClass.IntersectionNameFieldName = "";
                    _resultedIntersectionClass.RouteIdFieldName = "";
                    _resultedIntersectionClass.FeatureIdFieldName = "";
                    _resultedIntersectionClass.FromDateFieldName = "";
                    _resultedIntersectionClass.ToDateFieldName = "";
                    chkRegenerateShapes.Checked = true;

                    // Clone the class' fields, so we can set the shape field to null and transmit a 
                    //  copy of the class to the listeners without making changes to the result class.
                    IFields newFields = null;

                    // The chosen item's name object is opened and cast to a feature class.
                    ESRI.ArcGIS.Geodatabase.IFeatureClass fc = gxObj.InternalObjectName.Open() as ESRI.ArcGIS.Geodatabase.IFeatureClass;
                    if (fc != null)
                        comReleaser.ManageLifetime(fc);

                    // check the workspace
                    if ((LRS.FeatureWorkspace as IWorkspace) != (fc as IDataset).Workspace)
                    {
                        MessageBox.Show(Resources.SelectFeatureClassPresentInSameGDBAsALRS,
                            Resources.FCNotValid, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Feature classes with M or Z values are rejected before any field is listed.
                    if (fc.HasMs() || fc.HasZs())
                    {
                        MessageBox.Show(
                            Resources.NoMZs,
                            "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Runs with the class attached, so the name-based defaults are written into
                    // the class through the combo box handlers.
                    PopulateTableFields(fc);
                    // Overrides any name set inside PopulateTableFields with the local table name,
                    // dropping any qualification.
                    _resultedIntersectionClass.FeatureClassName = ((IDataset)fc).Name.GetLocalTableName(true);

                    // It appears it's safe to clone the interface rather than the entire event table
                    IClone fieldCloner = fc.Fields as IClone;
                    if (fieldCloner != null)
                    {
                        comReleaser.ManageLifetime(fieldCloner);
                        // Listeners get a cloned field collection, so changes they make do not
                        // reach the feature class. If the fields cannot be cloned, null is sent.
                        newFields = fieldCloner.Clone() as IFields;
                        if (newFields != null)
                            comReleaser.ManageLifetime(newFields);
                    }

                    // Text box
                    txtIntersectionFeatureClass.Text = _resultedIntersectionClass.FeatureClassName.GetLocalTableName(true);
                    
                    // Notify observers
                    OnIntersectionFeatureClassChanged(new EventTableChangedArgs(newFields));
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
                }
                finally
                {
                    // The dialog is released explicitly once the browse is done, whether it
                    // succeeded or failed.
                    gxDialog.ReleaseComObject();
                }
            }

        }

        private void cbNetwork_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection becomes a null parent. OnNetworkChanged then notifies listeners but
            // skips the length refresh.
            _parentNetwork = (Network)cbNetwork.SelectedItem;
            OnNetworkChanged(new NetworkChangedArgs(_parentNetwork));
        }

        private void cboTimeZone_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // With no selection, the local zone's id and offset are stored.
                TimeZoneInfo item = (cbTimeZone.SelectedItem as TimeZoneInfo) ?? TimeZoneInfo.Local;
                if (_resultedIntersectionClass != null)
                {
                    _resultedIntersectionClass.TimeZoneOffset = TimeZoneHelper.GetTimeZoneOffset(item);
                    _resultedIntersectionClass.TimeZoneId = item.Id;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void cbToDateField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A selection of -1, or an empty list, leaves the stored name unchanged. Choosing
                // the empty entry stores an empty string.
                if (cbToDateField.Items.Count > 0 && cbToDateField.SelectedIndex > -1 && _resultedIntersectionClass != null)
                    _resultedIntersectionClass.ToDateFieldName = cbToDateField.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void cbFromDateField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbFromDateField.Items.Count > 0 && cbFromDateField.SelectedIndex > -1 && _resultedIntersectionClass != null)
                    _resultedIntersectionClass.FromDateFieldName = cbFromDateField.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void cbRouteIdField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The stored name is whatever ToString returns for the item ComboBoxHelper placed
                // in the list.
                if (cbRouteIdField.Items.Count > 0 && cbRouteIdField.SelectedIndex > -1 && _resultedIntersectionClass != null)
                    _resultedIntersectionClass.RouteIdFieldName = cbRouteIdField.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void cbEventIdField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // This handler is wired to cbIntersectionIdField and stores the intersection id
                // field name.
                if (cbIntersectionIdField.Items.Count > 0 && cbIntersectionIdField.SelectedIndex > -1 && _resultedIntersectionClass != null)
                    _resultedIntersectionClass.IntersectionIdFieldName = cbIntersectionIdField.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void txtEventName_TextChanged(object sender, EventArgs e)
        {
            if (_resultedIntersectionClass != null)
                _resultedIntersectionClass.Name = txtIntersectionClassName.Text;
        }

        private void cbIntersectionNameField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbIntersectionNameField.Items.Count > 0 && cbIntersectionNameField.SelectedIndex > -1 && _resultedIntersectionClass != null)
                    _resultedIntersectionClass.IntersectionNameFieldName = cbIntersectionNameField.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void cbFeatureIdField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbFeatureIdField.Items.Count > 0 && cbFeatureIdField.SelectedIndex > -1 && _resultedIntersectionClass != null)
                    _resultedIntersectionClass.FeatureIdFieldName = cbFeatureIdField.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void chkUseExistingFeatureClass_CheckedChanged(object sender, EventArgs e)
        {
            // Turns the whole field mapping group, including shape regeneration, on or off.
            // Turning it off makes RegenerateFeatureShapes return false.
            gbIntersectionFields.Enabled = chkUseExistingFeatureClass.Checked;
        }

        private void cbFeatureClassNameField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbFeatureClassNameField.Items.Count > 0 && cbFeatureClassNameField.SelectedIndex > -1 && _resultedIntersectionClass != null)
                    _resultedIntersectionClass.IntersectingFeatureClassNameFieldName = cbFeatureClassNameField.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void cbMeasureField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The measure field is the only mapping that ValidateControl does not check or
                // clear.
                if (cbMeasureField.Items.Count > 0 && cbMeasureField.SelectedIndex > -1 && _resultedIntersectionClass != null)
                    _resultedIntersectionClass.MeasureFieldName = cbMeasureField.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        #endregion
    }
}
