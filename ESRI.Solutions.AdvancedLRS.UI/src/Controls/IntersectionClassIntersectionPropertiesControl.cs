/*
 * Edits one IntersectionClass: the parent network's description field, the cluster tolerance and
 * its units, the measure-field and deferred-point options, and a grid of intersecting feature
 * classes with their ID, description and separator fields. Assigning ResultedIntersectionClass
 * fills the controls through SetCurrentProperties, so IsNewIntersectionClass, ParentNetwork and
 * LRS should be set before it. After that, event handlers write each edit straight back into that
 * same IntersectionClass object. Rows added with the Add button go through _fieldNames and
 * AddFieldsToMapDataGridView. Rows loaded from the saved class are locked through
 * _existingIntersectingFeatureClasses. ValidateControl is the final check before the caller reads
 * ResultedIntersectionClass and the option properties.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geodatabase;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    public partial class IntersectionClassIntersectionPropertiesControl : UserControl
    {
        #region class members

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // columns in fields-to-map-grid
        private const int ColumnIndexFeatureClassName = 0;
        /// <summary>
        /// Grid column indexes in the order the designer adds the columns: name, ID field,
        /// description field, separator, editor tracking.
        /// </summary>
        private const int ColumnIndexIdField = 1;
        private const int ColumnIndexDescriptionField = 2;
        private const int ColumnIndexSeparator = 3;
        private const int ColumnIndexEditorTracking = 4;

        /// <summary>
        /// The only unit names the tolerance combo offers. cbToleranceUnits_SelectedIndexChanged
        /// turns the chosen name into a unit value with LrsUnits.GetUnitValue.
        /// </summary>
        private static readonly List<string> ClusterToleranceUnits = new List<string>
                                                                     {
                                                                       Core.Properties.Resources.Feet,
                                                                       Core.Properties.Resources.Meters,
                                                                       Core.Properties.Resources.Yards
                                                                     };
        /// <summary>
        /// Candidate field names for each feature class added with the Add button, keyed by dataset
        /// name. AddFieldsToMapDataGridView only builds a row for a name that has an entry here.
        /// </summary>
        private Dictionary<string, List<string>> _fieldNames;

        /// <summary>
        /// Names of intersecting feature classes loaded from the saved class.
        /// dgvFieldsToMap_CellBeginEdit cancels edits on their rows.
        /// </summary>
        private readonly List<string> _existingIntersectingFeatureClasses;

        private IntersectionClass _resultedIntersectionClass;

        private bool _isNewIntersectionClass;

        private Lrs _lrs;

        #endregion

        /// <summary>
        /// The object every handler edits in place. Setting it rebuilds the controls from its
        /// values, so LRS, ParentNetwork and IsNewIntersectionClass must already hold their final
        /// values.
        /// </summary>
        public IntersectionClass ResultedIntersectionClass
        {
            get
            {
                return _resultedIntersectionClass;
            }
            set
            {
                _resultedIntersectionClass = value;
                SetCurrentProperties();
            }
        }

        public bool IsNewIntersectionClass
        {
            get
            {
                return _isNewIntersectionClass;
            }
            set
            {
                // Settings that fix the structure of an existing class (network description field,
                // tolerance, units, measure field) can be edited only while the class is new.
                _isNewIntersectionClass = value;
                cbNetworkDescriptionField.Enabled = _isNewIntersectionClass;
                txtClusterTolerance.Enabled = _isNewIntersectionClass;
                cbToleranceUnits.Enabled = _isNewIntersectionClass;
                chkAddMeasurefield.Enabled = _isNewIntersectionClass;
            }
        }

        /// <summary>
        /// Setting this after IsNewIntersectionClass matters. Setting IsNewIntersectionClass again
        /// re-enables the measure checkbox whatever this value was.
        /// </summary>
        public bool IsIntersectionClassFeaturized
        {
            set { chkAddMeasurefield.Enabled = (_isNewIntersectionClass && !value); }
        }

        /// <summary>
        /// Mirrors the measure checkbox. ValidateControl forces it to false when the class is not
        /// new or the checkbox is disabled.
        /// </summary>
        public bool AddMeasureField { get; private set; }

        /// <summary>
        /// Supplies the workspace for the browse dialog and for opening the saved intersecting
        /// feature classes.
        /// </summary>
        public Lrs LRS
        {
            get { return _lrs; }

            set { _lrs = value; }
        }

        /// <summary>
        /// The network whose feature class supplies the description-field choices and the route ID
        /// field that AddFieldsToMapDataGridView preselects.
        /// </summary>
        public Network ParentNetwork { get; set; }

        /// <summary>
        /// Mirrors the defer checkbox; nothing else in this control sets it.
        /// </summary>
        public bool DeferIntersectionPointGeneration { get; private set; }

        /// <summary>
        /// Read only by ValidateControl, where true makes an empty list of intersecting feature
        /// classes an error.
        /// </summary>
        public bool RegenerateIntersections { get; set; }

        /// <summary>
        /// Starts true. SetCurrentProperties sets it to false for an existing class that has no
        /// intersecting feature classes, so ValidateControl then accepts the empty grid.
        /// </summary>
        private bool IsManaged { get; set; }

        /// <summary>
        /// Builds the designer controls first, because the IsNewIntersectionClass setter and the
        /// DataSource assignment touch them.
        /// </summary>
        public IntersectionClassIntersectionPropertiesControl()
        {
            InitializeComponent();
            chkAddMeasurefield.SetSize();
            chkDeferIntersectionPointCreation.SetSize();

            // Runs the setter so the editable controls start enabled, as they should for a new
            // class.
            IsNewIntersectionClass = true;

            cbToleranceUnits.DataSource = ClusterToleranceUnits;

            _existingIntersectingFeatureClasses = new List<string>();

            IsManaged = true;
        }

        /// <summary>
        /// Lets the user pick one polyline or polygon feature class from the LRS workspace. The
        /// class is accepted only if it is not yet listed; its usable fields are then recorded and
        /// a grid row plus a properties entry are added.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Nowhere to record the pick until a class has been assigned.
            if (_resultedIntersectionClass == null)
            {
                return;
            }
            // Every COM object registered here is released when the using block ends.
            using (var comReleaser = new ComReleaser())
            {
                IGxDialog gxDialog = new GxDialogClass();
                comReleaser.ManageLifetime(gxDialog);

                var gxDialogFilterCollection = (IGxObjectFilterCollection)gxDialog;
                comReleaser.ManageLifetime(gxDialogFilterCollection);

                IGxObjectFilter polylineFilter = new GxFilterPolylineFeatureClassesClass();
                comReleaser.ManageLifetime(polylineFilter);

                IGxObjectFilter polygonFilter = new GxFilterPolygonFeatureClassesClass();
                comReleaser.ManageLifetime(polygonFilter);

                // Both filters are registered, so the dialog lists polyline and polygon feature
                // classes.
                gxDialogFilterCollection.AddFilter(polylineFilter, false);
                gxDialogFilterCollection.AddFilter(polygonFilter, false);

                try
                {
                    gxDialog.Title = Properties.Resources.BrowseData;
                    gxDialog.ButtonCaption = Properties.Resources.Select;
                    gxDialog.AllowMultiSelect = false;
                    // Opens the browser at the LRS geodatabase, where any class picked must live
                    // anyway.
                    GxHelper.SetGxDialogStartingLocation(gxDialog, ((IDataset)LRS.FeatureWorkspace).FullName as IWorkspaceName);

                    IEnumGxObject eNumGXobject;
                    // DoModalOpen returns false when the user cancels; nothing is changed then.
                    if (!gxDialog.DoModalOpen((int)new Win32WindowWrapper(Handle).Handle, out eNumGXobject))
                        return;

                    if (eNumGXobject != null)
                    {
                        comReleaser.ManageLifetime(eNumGXobject);
                    }

                    var otherGxObject = eNumGXobject.Next();
                    if (otherGxObject != null)
                    {
                        comReleaser.ManageLifetime(otherGxObject);
                    }

                    var featureClass = OpenFeatureClass(otherGxObject.InternalObjectName);
                    if (featureClass != null)
                    {
                        comReleaser.ManageLifetime(featureClass);
                    }

                    // Rejects classes from another geodatabase. The workspace references are
                    // compared by identity, not by path.
                    if ((LRS.FeatureWorkspace as IWorkspace) != ((IDataset)featureClass).Workspace)
                    {
                        MessageBox.Show(Properties.Resources.SelectFeatureClassPresentInSameGDBAsALRS, Properties.Resources.FCNotValid, MessageBoxButtons.OK,
                                        MessageBoxIcon.Exclamation);
                        return;
                    }

                    // Makes sure there is a list to search and append to before the duplicate
                    // check below.
                    if (ResultedIntersectionClass.IntersectingFeatureClassNames.IsEmpty())
                    {
                        ResultedIntersectionClass.IntersectingFeatureClassNames = new List<IntersectingFeatureClassProperties>();
                    }

                    var featureClassName = ((IDataset)featureClass).Name;

                    // The duplicate test ignores case, so "Roads" and "ROADS" count as the same
                    // class.
                    var indexOfOtherNetwork = ResultedIntersectionClass.IntersectingFeatureClassNames.FindIndex(
                        obj => obj.FeatureClassName.IsEqual(featureClassName, StringComparison.OrdinalIgnoreCase));

                    if (indexOfOtherNetwork >= 0)
                    {
                        MessageBox.Show(Properties.Resources.FeatureClassAlreadyAddedToList, Properties.Resources.FCNotValid, MessageBoxButtons.OK,
                                        MessageBoxIcon.Exclamation);
                        return;
                    }

                    if (_fieldNames == null)
                    {
                        _fieldNames = new Dictionary<string, List<string>>();
                    }

                    var fields = new List<string>();

                    // Only string, GUID, short and long integer, and GlobalID fields are offered
                    // as ID or description fields. Double, date, OID and geometry fields are left
                    // out.
                    for (var j = 0; j < featureClass.Fields.FieldCount; j++)
                    {
                        var field = featureClass.Fields.Field[j];
                        if ((field.Type == esriFieldType.esriFieldTypeString) ||
                            (field.Type == esriFieldType.esriFieldTypeGUID) ||
                            (field.Type == esriFieldType.esriFieldTypeSmallInteger) ||
                            (field.Type == esriFieldType.esriFieldTypeInteger) ||
                            (field.Type == esriFieldType.esriFieldTypeGlobalID))
                        {
                            fields.Add(field.Name);
                        }
                    }

                    // The entry must exist before AddFieldsToMapDataGridView runs, because that
                    // method reads it and returns without adding a row if it is absent.
                    _fieldNames.Add(featureClassName, fields);
                    var isEditorTrackingEnabled = ((IDataset)featureClass).IsEditorTrackingEnabled();
                    AddFieldsToMapDataGridView(featureClassName, isEditorTrackingEnabled);

                    var cloneFields = featureClass.Fields as IClone;
                    if (cloneFields != null)
                    {
                        comReleaser.ManageLifetime(cloneFields);

                        var clonedFields = cloneFields.Clone() as IFields;
                        if (clonedFields != null)
                        {
                            comReleaser.ManageLifetime(clonedFields);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure above, including a null pick or a class that could not be
                    // opened, is logged and shown. Nothing is added in that case.
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
                }
                finally
                {
                    // The dialog is released explicitly here as well as by the releaser.
                    gxDialog.ReleaseComObject();
                }
            }
        }

        /// <summary>
        /// Removes the selected row along with its cached field list, its properties entry and its
        /// lock entry, so all four collections stay in step.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            var gridView = dgvFieldsToMap.CurrentRow;
            if (gridView == null)
            {
                return;
            }

            // The name is read before the row is removed, because it is the key into every other
            // collection.
            var featureClassName = gridView.Cells[ColumnIndexFeatureClassName].EditedFormattedValue.ToString();
            dgvFieldsToMap.Rows.Remove(gridView);

            _fieldNames.Remove(featureClassName);

            var indexOfOtherNetwork = ResultedIntersectionClass.IntersectingFeatureClassNames.FindIndex(
                obj => obj.FeatureClassName.IsEqual(featureClassName, StringComparison.OrdinalIgnoreCase));

            // The matching entry is found by the same case-insensitive name comparison used when
            // it was added.
            ResultedIntersectionClass.IntersectingFeatureClassNames.RemoveAt(indexOfOtherNetwork);

            if (_existingIntersectingFeatureClasses.Contains(featureClassName))
            {
                _existingIntersectingFeatureClasses.Remove(featureClassName);
            }
        }

        /// <summary>
        /// Opens the named dataset. Returns null when the name is null or the open throws; only the
        /// throw case is logged and shown to the user.
        /// </summary>
        private IFeatureClass OpenFeatureClass(IName tableName)
        {
            IFeatureClass featureClass = null;

            var featureClassOpened = false;

            if (tableName != null)
            {
               
                    try
                    {
                        // If the dataset opens but is not a feature class, the cast yields null
                        // with no message.
                        featureClass = tableName.Open() as IFeatureClass;
                        featureClassOpened = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException(ex.Message, ex);
                    }
                

                if (!featureClassOpened)
                {
                    // The message names the intersection class being configured, not the dataset
                    // that failed.
                    var errorInConfiguration = string.Format(Properties.Resources.CannotOpenIntersectionFeatureClassValue,
                                                             _resultedIntersectionClass.FeatureClassName, Environment.NewLine);

                    Logger.Error(errorInConfiguration);
                    MessageBox.Show(errorInConfiguration, Properties.Resources.IntersectionClassConfigurationError, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }

            }
            return featureClass;
        }

        /// <summary>
        /// Checks the edited settings and shows a message for the first problem found; returns
        /// false on that problem, otherwise true.
        /// </summary>
        public bool ValidateControl()
        {
            if ((dgvFieldsToMap.Rows.Count == 0) || (ResultedIntersectionClass.IntersectingFeatureClassNames.IsEmpty()))
            {
                if (IsManaged)
                {
                    // An empty list fails when the class already exists, has no feature class name
                    // yet, or intersections are to be regenerated. A new, named class with no
                    // regeneration passes empty.
                    if (!IsNewIntersectionClass || string.IsNullOrEmpty(ResultedIntersectionClass.FeatureClassName) || RegenerateIntersections)
                    {
                        MessageBox.Show(Properties.Resources.AddAtLeastOneFeatureClassToIntersectWith,
                                        string.Format(Properties.Resources.MissingValue,
                                                      Properties.Resources.FeatureClass),
                                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                        return false;
                    }
                }
            }

            // The network description field is written by
            // cbNetworkDescriptionField_SelectedIndexChanged and cleared by ChangeNetwork.
            if (string.IsNullOrWhiteSpace(ResultedIntersectionClass.ParentNetworkDescriptionFieldName))
            {
                MessageBox.Show(string.Format(Properties.Resources.SelectDescriptionFieldForValue, ParentNetwork.Name),
                                string.Format(Properties.Resources.MissingFieldName, Properties.Resources.Description),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                return false;
            }

            // Every listed class needs both an ID field and a description field. The separator may
            // be empty.
            foreach (var intersectingFeatureClass in ResultedIntersectionClass.IntersectingFeatureClassNames)
            {
                if (string.IsNullOrEmpty(intersectingFeatureClass.IdFieldName))
                {
                    MessageBox.Show(string.Format(Properties.Resources.SelectAnFieldNameForValue, Properties.Resources.ID,
                                                  intersectingFeatureClass.FeatureClassName), string.Format(Properties.Resources.MissingFieldName, Properties.Resources.ID), MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                    return false;
                }

                if (string.IsNullOrEmpty(intersectingFeatureClass.DescriptionFieldName))
                {
                    MessageBox.Show(string.Format(Properties.Resources.SelectAFieldNameForValue, Properties.Resources.Description,
                                                  intersectingFeatureClass.FeatureClassName), string.Format(Properties.Resources.MissingFieldName, Properties.Resources.Description), MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                    return false;
                }
            }

            int tolerance;
            // Same rule as txtClusterTolerance_TextChanged, a whole number of at least zero.
            // "2.5", "-1" and blank all fail here, although blank was stored as 0.
            if ((string.IsNullOrWhiteSpace(txtClusterTolerance.Text)) ||
                (!int.TryParse(txtClusterTolerance.Text, out tolerance)) || tolerance < 0)
            {
                MessageBox.Show(Properties.Resources.EnterValidClusterTolerance, Properties.Resources.InvalidClusterTolerance, MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                return false;
            }

            // A measure field can only be added to a new class whose checkbox is still enabled.
            if (!IsNewIntersectionClass || !chkAddMeasurefield.Enabled)
            {
                AddMeasureField = false;
            }

            return true;
        }

        /// <summary>
        /// Copies the row's ID field, description field and separator into the matching properties
        /// entry when a cell loses focus.
        /// </summary>
        private void dgvFieldsToMap_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            // Column 0 is read-only and negative rows are headers, so neither carries an edit to
            // copy.
            if ((e.ColumnIndex < ColumnIndexIdField) || (e.RowIndex < 0))
            {
                return;
            }

            if (ResultedIntersectionClass == null)
            {
                return;
            }

            // EditedFormattedValue includes a value still being edited, which Value would not yet
            // hold while the cell is being left.
            var featureClassName = dgvFieldsToMap[ColumnIndexFeatureClassName, e.RowIndex].EditedFormattedValue.ToString();
            var index = ResultedIntersectionClass.IntersectingFeatureClassNames.FindIndex(
                obj => obj.FeatureClassName.IsEqual(featureClassName, StringComparison.OrdinalIgnoreCase));

            var idFieldCell = dgvFieldsToMap[ColumnIndexIdField, e.RowIndex] as DataGridViewComboBoxCell;
            if (idFieldCell != null)
            {
                var idField = idFieldCell.EditedFormattedValue as string;
                ResultedIntersectionClass.IntersectingFeatureClassNames[index].IdFieldName = idField;
            }

            var descriptionFieldCell = dgvFieldsToMap[ColumnIndexDescriptionField, e.RowIndex] as DataGridViewComboBoxCell;
            if (descriptionFieldCell != null)
            {
                var descField = descriptionFieldCell.EditedFormattedValue as string;
                ResultedIntersectionClass.IntersectingFeatureClassNames[index].DescriptionFieldName = descField;
            }

            // Any change to the separator column reaches the model only through this copy.
            ResultedIntersectionClass.IntersectingFeatureClassNames[index].NameSeparator = dgvFieldsToMap[ColumnIndexSeparator, e.RowIndex].EditedFormattedValue.ToString();
        }

        /// <summary>
        /// Adds a grid row for a class whose field list is already in _fieldNames, with defaults
        /// chosen, and appends a matching IntersectingFeatureClassProperties entry.
        /// </summary>
        public void AddFieldsToMapDataGridView(string intersectingFeatureClassName, bool editorTracking)
        {
            if (!_fieldNames.ContainsKey(intersectingFeatureClassName))
            {
                return;
            }

            var fieldNames = _fieldNames[intersectingFeatureClassName];

            var newRowIndex = dgvFieldsToMap.Rows.Add();
            dgvFieldsToMap[ColumnIndexFeatureClassName, newRowIndex].Value = intersectingFeatureClassName;

            var routeIdCell = dgvFieldsToMap[ColumnIndexIdField, newRowIndex] as DataGridViewComboBoxCell;
            if (routeIdCell != null)
            {
                routeIdCell.DataSource = fieldNames;
                if (routeIdCell.Items.Count > 0)
                {
                    // When the class is the parent network's own feature class (local table names
                    // compared without case), the network's route ID field is preselected if it is
                    // in the list. Otherwise the first field is used.
                    var localTableName = ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods.GetLocalTableName(ParentNetwork.PersistedFeatureClassName, true);

                    if (localTableName.IsEqual(ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods.GetLocalTableName(intersectingFeatureClassName, true),
                                               StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, with fields ["GID", "ROUTE_ID", "NAME"] and route ID field
                        // "route_id", the index is 1 and the cell shows "ROUTE_ID".
                        var indexOfRouteIt = fieldNames.FindIndex(fld => fld.IsEqual(ParentNetwork.PersistedFeatureClassRouteIdFieldName,
                                                                                   StringComparison.OrdinalIgnoreCase));
                        routeIdCell.Value = indexOfRouteIt >= 0 ? fieldNames[indexOfRouteIt] : routeIdCell.Items[0];
                    }
                    else
                    {
                        routeIdCell.Value = routeIdCell.Items[0];
                    }
                }
            }

            // With no usable fields the combo keeps no value, so an empty name is stored and
            // ValidateControl later rejects the row.
            string idField = fieldNames.Count > 0 ? routeIdCell.Value.ToString() : string.Empty;

            var descriptionCell = dgvFieldsToMap[ColumnIndexDescriptionField, newRowIndex] as DataGridViewComboBoxCell;
            if (descriptionCell != null)
            {
                descriptionCell.DataSource = fieldNames;
                if (descriptionCell.Items.Count > 0)
                {
                    descriptionCell.Value = descriptionCell.Items[0];
                }
            }

            // The description field defaults to the first usable field, which may be the same
            // field as the ID.
            string descriptionField = fieldNames.Count > 0 ? descriptionCell.Value.ToString() : string.Empty;
            // A new row's separator cell is still blank, so the stored separator starts as
            // whatever that blank cell formats to.
            var separator = dgvFieldsToMap[ColumnIndexSeparator, newRowIndex].EditedFormattedValue.ToString();
            dgvFieldsToMap[ColumnIndexEditorTracking, newRowIndex].Value = editorTracking
                                                                                    ? Properties.Resources.Yes
                                                                                    : Properties.Resources.No;

            // The properties entry is added last, so its values match what the row shows.
            ResultedIntersectionClass.IntersectingFeatureClassNames.Add(new IntersectingFeatureClassProperties
            {
                FeatureClassName = intersectingFeatureClassName,
                IdFieldName = idField,
                DescriptionFieldName = descriptionField,
                NameSeparator = separator
            });
        }

        /// <summary>
        /// Loads the assigned class into the controls. Only _fieldNames is reset; grid rows and
        /// _existingIntersectingFeatureClasses keep anything added before.
        /// </summary>
        private void SetCurrentProperties()
        {
            _fieldNames = new Dictionary<string, List<string>>();

            if (_resultedIntersectionClass == null)
            {
                return;
            }

            if (ParentNetwork != null)
            {
                // A new class can pick from all the network's fields. An existing class only shows
                // its saved field, and that combo is disabled anyway.
                if (IsNewIntersectionClass)
                {
                    populateNetworkFields();
                }
                else if (!string.IsNullOrEmpty(_resultedIntersectionClass.ParentNetworkDescriptionFieldName))
                {
                    cbNetworkDescriptionField.DataSource = new List<string> { _resultedIntersectionClass.ParentNetworkDescriptionFieldName };
                }
            }

            // These assignments raise the text and selection handlers, which write the same values
            // back into the class.
            txtClusterTolerance.Text = _resultedIntersectionClass.ClusterTolerance.ToString();
            cbToleranceUnits.Text = LrsUnits.GetUnitName(_resultedIntersectionClass.ClusterToleranceUnitsOfMeasure);

            // An existing class saved without intersecting feature classes is allowed to stay that
            // way at validation.
            if (!IsNewIntersectionClass && ResultedIntersectionClass.IntersectingFeatureClassNames.IsEmpty())
            {
                IsManaged = false;
            }

            if (_resultedIntersectionClass.IntersectingFeatureClassNames.IsEmpty())
            {
                return;
            }

            // Saved rows get one-item combo lists holding only the stored field names. Their names
            // are added to the lock list, so their cells cannot be edited.
            foreach (var intersectingFeatureClass in _resultedIntersectionClass.IntersectingFeatureClassNames)
            {
                _existingIntersectingFeatureClasses.Add(intersectingFeatureClass.FeatureClassName);
                IFeatureClass dynamicFeatureClass = null;
                try
                {
                    // Opened by the prefixed local table name only to read editor tracking. On
                    // failure the error is logged and the tracking cell stays empty.
                    dynamicFeatureClass = LRS.FeatureWorkspace.OpenFeatureClass(LRS.UserSchemaPrefix +
                                                                                ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods.GetLocalTableName(intersectingFeatureClass.FeatureClassName, true));
                }
                catch (Exception ex)
                {
                    Logger.ErrorException(ex.Message, ex);
                }

                var newRowIndex = dgvFieldsToMap.Rows.Add();
                dgvFieldsToMap[ColumnIndexFeatureClassName, newRowIndex].Value = intersectingFeatureClass.FeatureClassName;

                var routeIdCell = dgvFieldsToMap[ColumnIndexIdField, newRowIndex] as DataGridViewComboBoxCell;
                if (routeIdCell != null)
                {
                    routeIdCell.DataSource = new List<string> { intersectingFeatureClass.IdFieldName };
                    if (routeIdCell.Items.Count > 0)
                    {
                        routeIdCell.Value = routeIdCell.Items[0];
                    }

                    // Hides the drop-down button, so these locked cells look like plain text
                    // unless the cell is current.
                    routeIdCell.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    routeIdCell.DisplayStyleForCurrentCellOnly = true;
                }

                var descriptionCell = dgvFieldsToMap[ColumnIndexDescriptionField, newRowIndex] as DataGridViewComboBoxCell;
                if (descriptionCell != null)
                {
                    descriptionCell.DataSource = new List<string> { intersectingFeatureClass.DescriptionFieldName };
                    if (descriptionCell.Items.Count > 0)
                    {
                        descriptionCell.Value = descriptionCell.Items[0];
                    }

                    descriptionCell.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    descriptionCell.DisplayStyleForCurrentCellOnly = true;
                }

                dgvFieldsToMap[ColumnIndexSeparator, newRowIndex].Value = intersectingFeatureClass.NameSeparator;

                if (dynamicFeatureClass != null)
                {
                    var isEditorTrackingEnabled = ((IDataset)dynamicFeatureClass).IsEditorTrackingEnabled();
                    dgvFieldsToMap[ColumnIndexEditorTracking, newRowIndex].Value = isEditorTrackingEnabled
                                                                                    ? Properties.Resources.Yes
                                                                                    : Properties.Resources.No;
                }
            }

            // Runs only when saved intersecting classes exist, because the early return above
            // skips it. Setting Checked also fires the checkbox handler.
            AddMeasureField = !string.IsNullOrEmpty(_resultedIntersectionClass.MeasureFieldName);
            chkAddMeasurefield.Checked = AddMeasureField;
        }

        /// <summary>
        /// Stores the chosen network field name in the class. Empty lists, no selection and no
        /// assigned class are ignored.
        /// </summary>
        private void cbNetworkDescriptionField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if ((cbNetworkDescriptionField.Items.Count > 0) && (cbNetworkDescriptionField.SelectedIndex > -1) &&
                    (_resultedIntersectionClass != null))
                {
                    _resultedIntersectionClass.ParentNetworkDescriptionFieldName = cbNetworkDescriptionField.SelectedItem.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        /// <summary>
        /// Converts the chosen unit name into the class's integer unit code.
        /// </summary>
        private void cbToleranceUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if ((cbToleranceUnits.Items.Count > 0) && (cbToleranceUnits.SelectedIndex > -1) && (_resultedIntersectionClass != null))
                {
                    _resultedIntersectionClass.ClusterToleranceUnitsOfMeasure = (int)LrsUnits.GetUnitValue(cbToleranceUnits.SelectedItem.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        /// <summary>
        /// Switches to another network only when both networks exist and their IDs differ. The old
        /// description field is cleared, because it belonged to the previous network's fields.
        /// </summary>
        internal void ChangeNetwork(Network network)
        {
            if ((ParentNetwork == null) || (network == null) || (network.NetworkId == ParentNetwork.NetworkId))
            {
                return;
            }

            ParentNetwork = network;
            _resultedIntersectionClass.ParentNetworkDescriptionFieldName = string.Empty;

            populateNetworkFields();
        }

        /// <summary>
        /// Fills the combo from the network's feature class and asks ComboBoxHelper.SelectItem to
        /// pick one of the names "Description", "Name" or "Route".
        /// </summary>
        private void populateNetworkFields()
        {
            var networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(LRS, ParentNetwork, null);
            ComboBoxHelper.PopulateStringFieldsList(cbNetworkDescriptionField, networkFeatureClass.Fields, false, 0, false);
            ComboBoxHelper.SelectItem(cbNetworkDescriptionField, new[] { "Description", "Name", "Route" }, false);
        }

        /// <summary>
        /// Text that parses as a whole number of at least zero is stored. Blank text stores 0, and
        /// anything else leaves the previous value; for example "12" stores 12 and "x" keeps it.
        /// </summary>
        private void txtClusterTolerance_TextChanged(object sender, EventArgs e)
        {
            if (_resultedIntersectionClass == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(txtClusterTolerance.Text))
            {
                int tolerance;
                if (int.TryParse(txtClusterTolerance.Text, out tolerance) && (tolerance >= 0))
                {
                    _resultedIntersectionClass.ClusterTolerance = tolerance;
                }
            }
            else
            {
                _resultedIntersectionClass.ClusterTolerance = 0;
            }
        }

        /// <summary>
        /// Blocks editing on rows loaded from the saved class. Only rows added in this session can
        /// change their fields.
        /// </summary>
        private void dgvFieldsToMap_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }

            var featureClassName = dgvFieldsToMap[ColumnIndexFeatureClassName, e.RowIndex].EditedFormattedValue.ToString();
            if (_existingIntersectingFeatureClasses.Contains(featureClassName))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Keeps the public property in step with the checkbox.
        /// </summary>
        private void chkDeferIntersectionPointCreation_CheckedChanged(object sender, EventArgs e)
        {
            DeferIntersectionPointGeneration = chkDeferIntersectionPointCreation.Checked;
        }

        /// <summary>
        /// ValidateControl may still override this value.
        /// </summary>
        private void chkAddMeasurefield_CheckedChanged(object sender, EventArgs e)
        {
            AddMeasureField = chkAddMeasurefield.Checked;
        }
    }
}
