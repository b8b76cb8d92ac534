/*
 * Lets the user choose which fields of an LRS event receive the derived network's route ID, route
 * name and measure values, either by picking existing event fields in combo boxes or by typing
 * names of fields to be created. Assigning ResultedEvent or calling PopulateFields records the
 * event's field list and rebuilds the grid through PopulateDataGrid, which adds one row per
 * FieldDefinition returned by GetFieldsForEvent. The derived network, its feature class and
 * whether a schema lock can be had are each looked up lazily and cached in fields. The check box
 * handlers switch the grid between enabled and disabled and between text and combo cells, and
 * ValidateControl copies the chosen names onto ResultedEvent and checks them. IsNewEvent,
 * ParentLrs and ParentNetwork are read during these steps, so they need to be set before
 * ResultedEvent or PopulateFields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventDerivedNetworkFieldsControl : System.Windows.Forms.UserControl
    {
        #region Constructor
        public EventDerivedNetworkFieldsControl()
        {
            InitializeComponent();
            // Sizing runs after InitializeComponent, because the check boxes only exist once that
            // method has created them.
            chkStoreFieldsFromDerivedNetwork.SetSize();
            chkCreateDerivedFields.SetSize();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Read by nearly every method here: true switches on default names for new fields, the
        /// create-fields option and the special-character check in ValidateControl.
        /// </summary>
        public bool IsNewEvent { get; set; }
        public Network ParentNetwork { get; set; }
        public Lrs ParentLrs { get; set; }
        private Network DerivedNetwork
        {
            get
            {
                // Looked up only once both parents are set; after that the cached network is
                // returned without a new lookup.
                if (ParentLrs != null && ParentNetwork != null && _derivedNetwork == null)
                {
                    _derivedNetwork = ParentLrs.FindDerivedNetwork(ParentNetwork.NetworkId);
                }
                return _derivedNetwork;
            }
        }
        /// <summary>
        /// Opens the derived network's feature class and caches it. A failed open is logged and
        /// tried once more; if the retry also throws, the error is wrapped in an exception with the
        /// missing-network message.
        /// </summary>
        private IFeatureClass DerivedNetworkFeatureClass
        {
            get
            {
                try
                {
                    if (ParentLrs != null && DerivedNetwork != null && _derivedNetworkFeatureClass == null)
                    {
                        _derivedNetworkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(ParentLrs, DerivedNetwork);
                    }
                }
                catch (Exception extemp)
                {
                    Logger.ErrorException("Error opening derived network featureclass", extemp);
                    // attempt to connect a second time
                    try
                    {
                        _derivedNetworkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(ParentLrs, DerivedNetwork);
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException("Error opening derived network featureclass a second time", ex);
                        throw new Exception(Core.Properties.Resources.MissingLRSNetwork, ex);
                    }
                }
                return _derivedNetworkFeatureClass;
            }
        }
        /// <summary>
        /// Assigning an event immediately runs SetCurrentProperties, which reads IsNewEvent,
        /// ParentLrs and ParentNetwork, so those must already hold their final values.
        /// </summary>
        public EventTable ResultedEvent
        {
            get { return _resultedEvent; }
            set
            {
                _resultedEvent = value;
                SetCurrentProperties();
            }
        }
        public bool IsLineEvent
        {
            get { return _isLineEvent; }
            // Setting this rebuilds the grid rows from scratch, so any unsaved cell choices are
            // replaced by the computed defaults.
            set
            {
                _isLineEvent = value;
                PopulateDataGrid();
            }
        }

        /// <summary>
        /// Answers whether the event's feature class can take an exclusive schema lock, caching the
        /// answer until PopulateFields clears it. A null feature class or an exception while
        /// opening it counts as lockable, so adding fields is not blocked when the class cannot be
        /// inspected.
        /// </summary>
        private bool CanGetSchemaLock
        {
            get
            {
                if (!_canGetSchemaLock.HasValue)
                {
                    if (!ResultedEvent.IsLocal)
                    {
                        _canGetSchemaLock = false;
                    }

                    if (IsNewEvent && _eventFields == null)
                    {
                        _canGetSchemaLock = true;
                    }
                    try
                    {
                        IFeatureClass eventFeatureClass = DynamicFeatureClass.GetEventFeatureClass(ParentLrs, ParentNetwork, ResultedEvent, ResultedEvent.Name);
                        if (eventFeatureClass == null)
                        {
                            _canGetSchemaLock = true;
                        }
                        else
                        {
                            // Asks the dataset itself for an exclusive schema lock check; a false
                            // here makes chkCreateDerivedFields_CheckedChanged refuse the create
                            // option.
                            _canGetSchemaLock = (eventFeatureClass as IDataset).CanGetExclusiveSchemaLock();
                        }
                    }
                    catch (Exception)
                    {
                        _canGetSchemaLock = true;
                    }

                }
                return _canGetSchemaLock.Value;
            }
        }


        #endregion

        #region Private variables
        /// <summary>
        /// One shared logger for every instance; it records the failures met while opening the
        /// derived feature class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private EventTable _resultedEvent;
        /// <summary>
        /// Null means the event's fields are unknown, which the grid treats as nothing to map to,
        /// so only typed names of new fields are offered.
        /// </summary>
        private IFields _eventFields;
        private Network _derivedNetwork;
        private IFeatureClass _derivedNetworkFeatureClass;
        private bool _isLineEvent;
        /// <summary>
        /// Null means not yet computed; PopulateFields resets it so that a new field list is
        /// checked again.
        /// </summary>
        private bool? _canGetSchemaLock;
        /// <summary>
        /// The definitions from the last grid build, in row order; the handlers and ValidateControl
        /// index them by row number.
        /// </summary>
        private List<FieldDefinition> _eventFieldDefinitions; 

        /// <summary>
        /// Row labels shown in the first grid column, read from the UI resources.
        /// </summary>
        readonly string DerivedRouteID = Properties.Resources.DerivedRouteID;
        readonly string DerivedRouteName = Properties.Resources.DerivedRouteName;
        readonly string DerivedMeasure = Properties.Resources.DerivedMeasure;
        readonly string DerivedFromMeasure = Properties.Resources.DerivedFromMeasure;
        readonly string DerivedToMeasure = Properties.Resources.DerivedToMeasure;
        #endregion

        #region Set Current Properties

        /// <summary>
        /// For an existing event stored locally, loads its fields once and sets the check boxes and
        /// grid from the event's stored settings. Existing events that are not local get every
        /// control disabled, and for new events nothing happens here.
        /// </summary>
        private void SetCurrentProperties()
        {
            if (ResultedEvent != null && !IsNewEvent)
            {
                if (ResultedEvent.IsLocal)
                {
                    if (_eventFields == null)
                    {
                        // The feature class is opened only when no field list is cached yet, so
                        // later assignments of ResultedEvent reuse the earlier list.
                        IFeatureClass eventFeatureClass = DynamicFeatureClass.GetEventFeatureClass(ParentLrs, ParentNetwork, ResultedEvent, ResultedEvent.Name);
                        _eventFields = eventFeatureClass.Fields;

                        bool hasEditorTracking, isUtc;
                        IField creatorField, createdField, editorField, editedField;

                        (eventFeatureClass as IDataset).GetEditorTrackingInfo(out hasEditorTracking, out creatorField, out createdField, out editorField, out editedField, out isUtc);
                        // Editor tracking fields are left out of the list so they never show up as
                        // mapping choices in the combo boxes.
                        if(hasEditorTracking)
                        {
                            // add a retained clone of eventFeatureClass.Fields
                            // without the editor tracking fields
                            var clonedFields = new FieldsClass();
                            var clonedFieldsEdit = (IFieldsEdit)clonedFields;

                            for (int i = 0; i < eventFeatureClass.Fields.FieldCount; i++)
                            {
                                var originalField = eventFeatureClass.Fields.Field[i];
                                // A field is cloned only when its name differs from each tracking
                                // field that exists; a null tracking field matches nothing. For
                                // example, with fields OBJECTID, ROUTEID, CREATOR and creatorField
                                // named CREATOR, only OBJECTID and ROUTEID are kept.
                                if( creatorField == null || creatorField.Name != originalField.Name )
                                {
                                    if( createdField == null || createdField.Name != originalField.Name )
                                    {
                                        if(editorField == null || editorField.Name != originalField.Name)
                                        {
                                            if(editedField == null || editedField.Name != originalField.Name)
                                            {
                                                clonedFieldsEdit.AddField( originalField.Clone() );
                                            }
                                        }
                                    }
                                }
                            }
                            _eventFields = clonedFields;
                        }
                    }

                    PopulateFields(_eventFields);
                    chkStoreFieldsFromDerivedNetwork.Checked = ResultedEvent.StoreFieldsFromDerivedNetworkWithEventRecords;
                    // An existing event cannot get new fields here, so the create option is turned
                    // off and locked.
                    chkCreateDerivedFields.Checked = false;
                    chkCreateDerivedFields.Enabled = false;
                    dgvFields.Enabled = ResultedEvent.StoreFieldsFromDerivedNetworkWithEventRecords;
                    // Called directly because EnabledChanged only fires when the value actually
                    // changes, and the grid's colours must match its state either way.
                    dgvFields_EnabledChanged(null, null);
                }
                else
                {
                    chkStoreFieldsFromDerivedNetwork.Enabled = false;
                    chkCreateDerivedFields.Enabled = false;
                    dgvFields.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Takes a new list of event fields, which may be null when none are known. It works out
        /// the check box states from IsNewEvent and the store option, then rebuilds the grid.
        /// </summary>
        internal void PopulateFields(IFields fields)
        {
            _eventFields = fields;
            _canGetSchemaLock = null;
            if (ResultedEvent == null) return;
            // Creating fields can only be switched on or off when fields are known, the store
            // option is on and the event is new.
            chkCreateDerivedFields.Enabled = _eventFields != null && chkStoreFieldsFromDerivedNetwork.Checked && IsNewEvent;
            // With no known fields on a new event there is nothing to map to, so creating new
            // fields is preselected.
            chkCreateDerivedFields.Checked = _eventFields == null && IsNewEvent;
            dgvFields.Enabled = chkStoreFieldsFromDerivedNetwork.Checked;
            PopulateDataGrid();
        }

        /// <summary>
        /// Clears the grid and adds one row per FieldDefinition: the label in column 0, the target
        /// field in column 1 and the type description in column 2.
        /// </summary>
        private void PopulateDataGrid()
        {
            if (ResultedEvent == null) return;

            dgvFields.Rows.Clear();
            _eventFieldDefinitions = GetFieldsForEvent();

            foreach (var eventFieldDefinition in _eventFieldDefinitions)
            {
                int index = dgvFields.Rows.Add();

                dgvFields[0, index].Value = eventFieldDefinition.FieldLabel;

                // A new event with no known fields and creation on gets a free-text cell prefilled
                // with the default name, such as DerivedRouteId, in place of the designer's combo
                // cell.
                if (IsNewEvent && chkCreateDerivedFields.Checked && _eventFields == null)
                {
                    dgvFields[1, index] = new DataGridViewTextBoxCell();
                    dgvFields[1, index].Value = eventFieldDefinition.DefaultValue;
                }
                else
                {
                    var comboBoxCell = dgvFields[1, index] as DataGridViewComboBoxCell;
                    if (comboBoxCell != null)
                    {
                        // The combo offers the definition's MappingFields. When no mapped field is
                        // recorded, the first item is chosen; otherwise the case-insensitive match
                        // is chosen, and List.Find yields null when nothing matches.
                        comboBoxCell.DataSource = eventFieldDefinition.MappingFields;
                        if (comboBoxCell.Items.Count > 0)
                        {
                            if (string.IsNullOrEmpty(eventFieldDefinition.MappedField))
                            {
                                comboBoxCell.Value = comboBoxCell.Items[0];
                            }
                            else
                            {
                                try
                                {
                                    var mappedField = eventFieldDefinition.MappingFields.Find(x => x.Equals(eventFieldDefinition.MappedField, StringComparison.OrdinalIgnoreCase));
                                    comboBoxCell.Value = mappedField;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                dgvFields[2, index].Value = eventFieldDefinition.Description;

                // Label and description cells are read-only and shaded gray so that only the
                // mapping column looks editable.
                dgvFields[0, index].Style.BackColor = System.Drawing.Color.LightGray;
                dgvFields[2, index].Style.BackColor = System.Drawing.Color.LightGray;
            }
        }

        /// <summary>
        /// Builds the definitions in a fixed order that ValidateControl depends on: route ID, route
        /// name when the derived network supports it, then the measure (point) or from-measure and
        /// to-measure (line). The route rows are added only when the derived feature class could be
        /// opened. For example, a line event on a network with route names yields four rows:
        /// from-measure at index 2 and to-measure at index 3.
        /// </summary>
        private List<FieldDefinition> GetFieldsForEvent()
        {
            IFields derivedFields = _eventFields;

            var result = new List<FieldDefinition>();
            FieldDefinition fieldDefinition = new FieldDefinition();
            fieldDefinition.FieldLabel = DerivedRouteID;
            string nameOfNewField;
            List<esriFieldType> fields;
            string msgResourceName;
            string fieldToMap;
            if (DerivedNetworkFeatureClass != null)
            {
                var networkRouteIdField = DerivedNetworkFeatureClass.Fields.GetField(DerivedNetwork.PersistedFeatureClassRouteIdFieldName);
                if (networkRouteIdField != null)
                {
                    // String fields are described by formatting the TextNumber resource with the
                    // field length; other field types use their type name.
                    fieldDefinition.Description = networkRouteIdField.Type ==esriFieldType.esriFieldTypeString? string.Format(Properties.Resources.TextNumber, networkRouteIdField.Length) : networkRouteIdField.Type.FieldTypeToString();
                    // New events always propose DerivedRouteId; existing events keep their stored
                    // name unless it is empty.
                    nameOfNewField = string.IsNullOrEmpty(ResultedEvent.DerivedRouteIdFieldName) || IsNewEvent ? "DerivedRouteId" : ResultedEvent.DerivedRouteIdFieldName;
                    // Without known event fields the only choice is the name of the field to
                    // create; otherwise FieldNamesSelector lists the event's string fields, given
                    // the network field's length.
                    fieldDefinition.MappingFields = derivedFields == null ? new List<string> {nameOfNewField} : FieldNamesSelector.PopulateStringFieldsList(derivedFields, false, false, networkRouteIdField.Length);
                    // When fields are known but no name is stored, ComboBoxHelper.SelectValue
                    // picks from the candidate names; otherwise a new event takes the first choice
                    // and an existing one its stored name.
                    fieldDefinition.MappedField = derivedFields != null && string.IsNullOrEmpty(ResultedEvent.DerivedRouteIdFieldName)
                                                      ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "DerivedRouteId", "Derived_Route_Id" })
                                                      : IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : nameOfNewField;
                }
                fieldDefinition.DefaultValue = "DerivedRouteId";
                result.Add(fieldDefinition);
                if (DerivedNetwork != null && DerivedNetwork.SupportsRouteName)
                {
                    fieldDefinition = new FieldDefinition();
                    fieldDefinition.FieldLabel = DerivedRouteName;
                    var networkRouteNameField = DerivedNetworkFeatureClass.Fields.GetField(DerivedNetwork.RouteNameFieldName);
                    if (networkRouteNameField != null)
                    {
                        fieldDefinition.Description = networkRouteNameField.Type ==esriFieldType.esriFieldTypeString? string.Format(Properties.Resources.TextNumber, networkRouteNameField.Length) : networkRouteNameField.Type.FieldTypeToString();
                        // Unlike the route ID, an existing event uses its stored route name field
                        // as it stands, even when that value is empty.
                        nameOfNewField = IsNewEvent ? "DerivedRouteName" : ResultedEvent.DerivedRouteNameFieldName;
                        fieldDefinition.MappingFields = derivedFields == null ? new List<string> { nameOfNewField } : FieldNamesSelector.PopulateStringFieldsList(derivedFields, false, false, networkRouteNameField.Length);
                        fieldDefinition.MappedField = derivedFields != null && string.IsNullOrEmpty(ResultedEvent.DerivedRouteNameFieldName)
                                                          ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "DerivedRouteName", "Derived_Route_Name" })
                                                          : IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : nameOfNewField;
                    }
                    fieldDefinition.DefaultValue = "DerivedRouteName";
                    result.Add(fieldDefinition);
                }
            }
            // Measure targets must be double fields, so only event fields of that type are listed.
            fields = new List<esriFieldType>() { esriFieldType.esriFieldTypeDouble };
            fieldDefinition = new FieldDefinition();
            // Point events have a single measure and line events a from-measure; both kinds store
            // the chosen name in DerivedFromMeasureFieldName.
            fieldDefinition.FieldLabel = ResultedEvent.IsPointEvent? DerivedMeasure : DerivedFromMeasure;
            fieldDefinition.Description = Properties.Resources.Double;
            fieldDefinition.DefaultValue = ResultedEvent.IsPointEvent ? "DerivedMeasure" : "DerivedFromMeasure";
            fieldToMap = ResultedEvent.IsPointEvent ? "DerivedMeasure" : "DerivedFromMeasure";
            nameOfNewField = string.IsNullOrEmpty(ResultedEvent.DerivedFromMeasureFieldName) ? fieldToMap : ResultedEvent.DerivedFromMeasureFieldName;
            fieldDefinition.MappingFields = derivedFields == null ? new List<string> { nameOfNewField } : FieldNamesSelector.PopulateFieldsList(derivedFields, fields, false, false, 0);
            // A comma-separated list of candidate names, split below into the array passed to
            // SelectValue.
            msgResourceName = ResultedEvent.IsPointEvent ? "DerivedMeasure,Derived_Measure" : "DerivedFromMeasure,Derived_From_Measure,DerivedFrom_,DerivedFrom";
            fieldDefinition.MappedField = derivedFields != null && string.IsNullOrEmpty(ResultedEvent.DerivedFromMeasureFieldName)
                                              ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, msgResourceName.Split(new char[] { ',' }))
                                              : IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : nameOfNewField;
            result.Add(fieldDefinition);
            if (!ResultedEvent.IsPointEvent)
            {
                fieldDefinition = new FieldDefinition();
                fieldDefinition.FieldLabel = DerivedToMeasure;
                fieldDefinition.Description = Properties.Resources.Double;
                fieldDefinition.DefaultValue = "DerivedToMeasure";
                // Only line events reach this, so point events carry no to-measure row and
                // ValidateControl clears their to-measure name.
                nameOfNewField = string.IsNullOrEmpty(ResultedEvent.DerivedToMeasureFieldName) || IsNewEvent ? "DerivedToMeasure" : ResultedEvent.DerivedToMeasureFieldName;
                fieldDefinition.MappingFields = derivedFields == null ? new List<string> { nameOfNewField } : FieldNamesSelector.PopulateFieldsList(derivedFields, fields, false, false, 0);
                fieldDefinition.MappedField = derivedFields != null && string.IsNullOrEmpty(ResultedEvent.DerivedToMeasureFieldName)
                                                  ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, "DerivedToMeasure,Derived_To_Measure,DerivedTo_,DerivedTo".Split(new char[] { ',' }))
                                                  : IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : nameOfNewField;
                result.Add(fieldDefinition);
            }
            return result;
        }

        /// <summary>
        /// Restyles the grid to look active or greyed out, since colours do not follow Enabled by
        /// themselves.
        /// </summary>
        private void dgvFields_EnabledChanged(object sender, EventArgs e)
        {
            if (dgvFields.Enabled)
            {
                dgvFields.DefaultCellStyle.BackColor = SystemColors.Window;
                dgvFields.DefaultCellStyle.ForeColor = SystemColors.ControlText;
                dgvFields.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Window;
                dgvFields.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.ControlText;
                dgvFields.EnableHeadersVisualStyles = true;
            }
            else
            {
                dgvFields.DefaultCellStyle.BackColor = SystemColors.Control;
                dgvFields.DefaultCellStyle.ForeColor = SystemColors.GrayText;
                dgvFields.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Control;
                // Clearing the current cell keeps a disabled grid from showing a selected or
                // editing cell.
                dgvFields.CurrentCell = null;
                // Header colours set in ColumnHeadersDefaultCellStyle only take effect with header
                // visual styles turned off.
                dgvFields.EnableHeadersVisualStyles = false;
            }
        }

        #endregion

        #region Validators

        /// <summary>
        /// Copies the store option and the chosen field names onto ResultedEvent, then returns
        /// false at the first failed check after warning the user. The names are written before any
        /// check, so a failed validation still leaves them set on the event.
        /// </summary>
        internal bool ValidateControl()
        {
            ResultedEvent.StoreFieldsFromDerivedNetworkWithEventRecords = chkStoreFieldsFromDerivedNetwork.Checked;
            if (chkStoreFieldsFromDerivedNetwork.Checked && DerivedNetwork != null)
            {
                // Row 0 is read as the route ID and row 1 as the route name, matching the order
                // produced by GetFieldsForEvent.
                ResultedEvent.DerivedRouteIdFieldName = dgvFields[1, 0].Value != null ? dgvFields[1, 0].Value.ToString() : "";
                ResultedEvent.DerivedRouteNameFieldName = DerivedNetwork.SupportsRouteName && dgvFields[1, 1].Value != null ? dgvFields[1, 1].Value.ToString() : "";
                if (ResultedEvent.IsPointEvent)
                {
                    // The measure rows are always the last ones: for a point event with a route
                    // name there are three rows, so its measure is at index 2.
                    var index = _eventFieldDefinitions.Count - 1;
                    ResultedEvent.DerivedFromMeasureFieldName = dgvFields[1, index].Value != null ? dgvFields[1, index].Value.ToString() : "";
                    ResultedEvent.DerivedToMeasureFieldName = "";
                }
                else
                {
                    var fromMeasureIndex = _eventFieldDefinitions.Count - 2;
                    var toMeasureIndex = _eventFieldDefinitions.Count - 1;
                    ResultedEvent.DerivedFromMeasureFieldName = dgvFields[1, fromMeasureIndex].Value != null ? dgvFields[1, fromMeasureIndex].Value.ToString() : "";
                    ResultedEvent.DerivedToMeasureFieldName = dgvFields[1, toMeasureIndex].Value != null ? dgvFields[1, toMeasureIndex].Value.ToString() : "";
                }

                //Check if field is selected
                if (string.IsNullOrEmpty(ResultedEvent.DerivedRouteIdFieldName))
                {
                    MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, Properties.Resources.DerivedRouteID), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (DerivedNetwork.SupportsRouteName && string.IsNullOrEmpty(ResultedEvent.DerivedRouteNameFieldName))
                {
                    MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, Properties.Resources.DerivedRouteName), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (string.IsNullOrEmpty(ResultedEvent.DerivedFromMeasureFieldName))
                {
                    MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, ResultedEvent.IsPointEvent ? Properties.Resources.DerivedMeasure : Properties.Resources.DerivedFromMeasure), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (!ResultedEvent.IsPointEvent && string.IsNullOrEmpty(ResultedEvent.DerivedToMeasureFieldName))
                {
                    MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, Properties.Resources.DerivedToMeasure), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                //Check that the fields are unique
                if (ResultedEvent.DerivedRouteIdFieldName == ResultedEvent.DerivedRouteNameFieldName ||
                    ResultedEvent.DerivedRouteIdFieldName == ResultedEvent.DerivedFromMeasureFieldName ||
                    ResultedEvent.DerivedRouteIdFieldName == ResultedEvent.DerivedToMeasureFieldName)
                {
                    MessageBox.Show(string.Format(Properties.Resources.FieldAndMessage, Properties.Resources.DerivedRouteID, Properties.Resources.SelectUniqueField), Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (DerivedNetwork.SupportsRouteName)
                {
                    if (ResultedEvent.DerivedRouteNameFieldName == ResultedEvent.DerivedFromMeasureFieldName ||
                        ResultedEvent.DerivedRouteNameFieldName == ResultedEvent.DerivedToMeasureFieldName)
                    {
                        MessageBox.Show(string.Format(Properties.Resources.FieldAndMessage, Properties.Resources.DerivedRouteName, Properties.Resources.SelectUniqueField), Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                if (ResultedEvent.DerivedFromMeasureFieldName == ResultedEvent.DerivedToMeasureFieldName)
                {
                    MessageBox.Show(string.Format(Properties.Resources.FieldAndMessage, Properties.Resources.DerivedFromMeasure, Properties.Resources.SelectUniqueField), Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                //Check that the new field does not already exists
                if (chkCreateDerivedFields.Checked && _eventFields != null)
                {
                    for (int i = 0; i < _eventFields.FieldCount; i++)
                    {
                        string fieldToBeChecked = _eventFields.Field[i].Name;
                        if (fieldToBeChecked.Equals(ResultedEvent.DerivedRouteIdFieldName, StringComparison.CurrentCultureIgnoreCase) ||
                            fieldToBeChecked.Equals(ResultedEvent.DerivedRouteNameFieldName, StringComparison.CurrentCultureIgnoreCase) ||
                            fieldToBeChecked.Equals(ResultedEvent.DerivedFromMeasureFieldName, StringComparison.CurrentCultureIgnoreCase) ||
                            fieldToBeChecked.Equals(ResultedEvent.DerivedToMeasureFieldName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            MessageBox.Show(string.Format(Properties.Resources.FieldAndMessage, fieldToBeChecked, Properties.Resources.FieldAlreadyExists), Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                }

                //Check that the selected field is not:
                //- EventIDFieldName 
                //- RouteIdFieldName 
                //- RouteNameFieldName 
                //- ToRouteIdFieldName
                //- ToRouteNameFieldName 
                //- FromMeasureFieldName 
                //- ToMeasureFieldName 
                //- LocErrorFieldName
                //- FromDateFieldName
                //- ToDateFieldName
                if (!CompareField(ResultedEvent.DerivedRouteIdFieldName))
                {
                    return false;
                }
                if (DerivedNetwork.SupportsRouteName)
                {
                    if (!CompareField(ResultedEvent.DerivedRouteNameFieldName))
                    {
                        return false;
                    }
                }
                if(!CompareField(ResultedEvent.DerivedFromMeasureFieldName))
                {
                    return false;
                }
                if (!ResultedEvent.IsPointEvent)
                {
                    if (!CompareField(ResultedEvent.DerivedToMeasureFieldName)) 
                    {
                        return false;
                    }
                }

                if (IsNewEvent)
                {
                    // Matches any character that is not a word character, so a name such as
                    // Derived Route, which contains a space, is rejected. An empty route name or
                    // to-measure name never matches.
                    Regex rgx = new Regex("[^\\w_]");
                    if (rgx.IsMatch(ResultedEvent.DerivedRouteIdFieldName) || rgx.IsMatch(ResultedEvent.DerivedRouteNameFieldName) || rgx.IsMatch(ResultedEvent.DerivedFromMeasureFieldName) || rgx.IsMatch(ResultedEvent.DerivedToMeasureFieldName))
                    {
                        MessageBox.Show(Properties.Resources.FieldNameSpecialCharactersNotAllowed, Properties.Resources.FieldNameSpecialCharacters, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        return false;
                    }
                }

            }
            else
            {
                // With the store option off or no derived network, all derived names are cleared
                // so the event keeps no stale mapping.
                ResultedEvent.DerivedRouteIdFieldName = "";
                ResultedEvent.DerivedRouteNameFieldName = "";
                ResultedEvent.DerivedFromMeasureFieldName = "";
                ResultedEvent.DerivedToMeasureFieldName = "";
            }
            return true;
        }

        /// <summary>
        /// Returns false, after a warning naming the field, when fieldName equals any of the
        /// event's ten reserved fields; the comparison is exact and case-sensitive.
        /// </summary>
        private bool CompareField(string fieldName)
        {
            if (fieldName == ResultedEvent.EventIdFieldName ||
                fieldName == ResultedEvent.RouteIdFieldName ||
                fieldName == ResultedEvent.RouteNameFieldName ||
                fieldName == ResultedEvent.ToRouteIdFieldName ||
                fieldName == ResultedEvent.ToRouteNameFieldName ||
                fieldName == ResultedEvent.FromMeasureFieldName ||
                fieldName == ResultedEvent.ToMeasureFieldName ||
                fieldName == ResultedEvent.LocErrorFieldName ||
                fieldName == ResultedEvent.FromDateFieldName ||
                fieldName == ResultedEvent.ToDateFieldName)
            {
                MessageBox.Show(string.Format(Properties.Resources.FieldAndMessage, fieldName, Properties.Resources.SelectUniqueField), Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
        #endregion

        #region Manage dependencies between buttons

        private void chkStoreFieldsFromDerivedNetwork_CheckedChanged(object sender, EventArgs e)
        {
            var isEnabled = chkStoreFieldsFromDerivedNetwork.Checked;
            // Creating fields is only offered for a new event whose existing fields are known.
            chkCreateDerivedFields.Enabled = isEnabled && _eventFields != null && IsNewEvent;
            // Changing Enabled raises dgvFields_EnabledChanged, which restyles the grid to match.
            dgvFields.Enabled = isEnabled;
        }

        /// <summary>
        /// Switches the grid between mapping to existing fields and naming new ones, refusing
        /// creation when no exclusive schema lock is available.
        /// </summary>
        private void chkCreateDerivedFields_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking on a new event with no known fields leaves nothing to map to, so the grid
            // is disabled.
            if (!chkCreateDerivedFields.Checked && IsNewEvent && _eventFields == null)
            {
                dgvFields.Enabled = false;
            }
            else if (chkCreateDerivedFields.Checked && !CanGetSchemaLock)
            {
                MessageBox.Show(Properties.Resources.CantGetSchemaLock, Properties.Resources.ALRS);
                dgvFields.Enabled = false;
                // Unchecking here raises this handler again, which then runs with Checked false.
                chkCreateDerivedFields.Checked = false;
            }
            else
            {
                dgvFields.Enabled = true;
                // Rows and _eventFieldDefinitions line up one to one, because PopulateDataGrid
                // adds exactly one row per definition.
                for(int index = 0; index< dgvFields.Rows.Count; index++)
                {
                    var row = dgvFields.Rows[index];
                    var fieldDef = _eventFieldDefinitions[index];

                    if (chkCreateDerivedFields.Checked)
                    {
                        // Creating fields replaces the combo with a text cell holding the default
                        // name, such as DerivedToMeasure.
                        row.Cells[1] = new DataGridViewTextBoxCell();
                        row.Cells[1].Value = fieldDef.DefaultValue;
                    }
                    else
                    {
                        // Going back to mapping puts in a new combo cell and picks its value by
                        // the same rules PopulateDataGrid uses.
                        row.Cells[1] = new DataGridViewComboBoxCell();
                        var comboBoxCell = row.Cells[1] as DataGridViewComboBoxCell;
                        if (comboBoxCell != null)
                        {
                            comboBoxCell.DataSource = fieldDef.MappingFields;
                            if (comboBoxCell.Items.Count > 0)
                            {
                                if (string.IsNullOrEmpty(fieldDef.MappedField))
                                {
                                    comboBoxCell.Value = comboBoxCell.Items[0];
                                }
                                else
                                {
                                    try
                                    {
                                        var mappedField = fieldDef.MappingFields.Find(x => x.Equals(fieldDef.MappedField, StringComparison.OrdinalIgnoreCase));
                                        comboBoxCell.Value = mappedField;
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        #endregion

    }
}
