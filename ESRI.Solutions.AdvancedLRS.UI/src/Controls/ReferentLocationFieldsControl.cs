/*
 * Edits how an LRS event stores referent locations: a switch that turns the feature on, the units
 * for referent offsets, and a grid that maps each referent value to a field name. Setting
 * ResultedEvent loads an existing local event's settings and fields, while PopulateFields takes
 * the event's fields and rebuilds the grid from the definitions made by GetFieldsForEvent. Each
 * grid row pairs with the FieldDefinition at the same index in _eventFieldDefinitions. Column 1 of
 * each row holds either a combobox of existing fields or a text cell for a new column name.
 * ValidateControl copies the grid choices back into ResultedEvent, then checks them, showing a
 * message box and returning false at the first problem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    public partial class ReferentLocationFieldsControl : UserControl
    {
        #region Properties

        /// <summary>
        /// The event being edited; ValidateControl writes its referent field names, units and store
        /// flag.
        /// </summary>
        private EventTable _resultedEvent;

        /// <summary>
        /// Assigning the event loads its current settings into the controls at once.
        /// SetCurrentProperties reads IsNewEvent, ParentLrs and ParentNetwork, so those should be
        /// set first.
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
        
        /// <summary>
        /// When true, SetCurrentProperties leaves the controls untouched and the create-columns
        /// option becomes available. It also changes which name GetFieldsForEvent preselects for
        /// each row.
        /// </summary>
        public bool IsNewEvent { get; set; }

        private bool _isLineEvent;

        /// <summary>
        /// Line events need to have ToReferentLocation and ToReferentOffset keywords added accordingly.
        /// </summary>
        public bool IsLineEvent
        {
            get { return _isLineEvent; }
            // The grid is rebuilt only when the value really changes, reusing the last fields
            // given to PopulateFields. The number of rows follows ResultedEvent.IsPointEvent; this
            // flag itself only gates the To-location versus To-offset check in ValidateControl.
            set
            {
                if (_isLineEvent != value)
                {
                    _isLineEvent = value;
                    PopulateFields(_eventFields);
                }
            }
        }

        /// <summary>
        /// Localized row labels. The plain ones are used when ResultedEvent.IsPointEvent is true
        /// and the From/To ones for line events. The same strings name the offending value in
        /// validation messages.
        /// </summary>
        private readonly string ReferentMethodLabel = Properties.Resources.ReferentMethod;
        private readonly string ReferentLocationLabel = Properties.Resources.ReferentLocation;
        private readonly string ReferentOffsetLabel = Properties.Resources.ReferentOffset;

        private readonly string FromReferentMethodLabel = Properties.Resources.FromReferentMethod;
        private readonly string FromReferentLocationLabel = Properties.Resources.FromReferentLocation;
        private readonly string FromReferentOffsetLabel = Properties.Resources.FromReferentOffset;
        private readonly string ToReferentMethodLabel = Properties.Resources.ToReferentMethod;
        private readonly string ToReferentLocationLabel = Properties.Resources.ToReferentLocation;
        private readonly string ToReferentOffsetLabel = Properties.Resources.ToReferentOffset;

        /// <summary>
        /// ParentLrs and ParentNetwork are passed to DynamicFeatureClass.GetEventFeatureClass to
        /// find the event's existing feature class.
        /// </summary>
        public Network ParentNetwork { get; set; }

        public Lrs ParentLrs { get; set; }

        private IFields _eventFields = null; // Event fields (from dataset). If user creates new fields, this will return null for new event
        /// <summary>
        /// Cached answer for CanGetSchemaLock. Null means not computed yet, and PopulateFields
        /// resets it to null so the next check queries again.
        /// </summary>
        private bool? _canGetSchemaLock = null;
        /// <summary>
        /// Tells whether new referent columns may be added to the event's feature class. It is
        /// computed on first use and then served from _canGetSchemaLock. It reads ResultedEvent, so
        /// an event must be set.
        /// </summary>
        private bool CanGetSchemaLock
        {
            get
            {
                if (_canGetSchemaLock != null)
                    return _canGetSchemaLock.Value;

                if (!ResultedEvent.IsLocal)
                {
                    _canGetSchemaLock = false;
                }
                if (IsNewEvent && _eventFields == null)
                {
                    _canGetSchemaLock = true;
                }
                // The lookup decides the cached value: a missing feature class, or any exception
                // while finding it, counts as lockable. Otherwise the dataset itself is asked
                // whether an exclusive schema lock can be taken.
                try
                {
                    var existingFc = DynamicFeatureClass.GetEventFeatureClass(ParentLrs, ParentNetwork, ResultedEvent, ResultedEvent.Name);
                    if (existingFc == null)
                    {
                        _canGetSchemaLock = true;
                    }
                    else
                    {
                        _canGetSchemaLock = (existingFc as IDataset).CanGetExclusiveSchemaLock();
                    }
                }
                catch (Exception)
                {
                    _canGetSchemaLock = true;
                }

                return _canGetSchemaLock.Value;
            }
        }

        /// <summary>
        /// Built by populateDataGrid. Entry i describes grid row i, and
        /// chkCreateReferentColumns_CheckedChanged relies on that pairing when it rebuilds column
        /// 1.
        /// </summary>
        private List<FieldDefinition> _eventFieldDefinitions; // Event fields as mapped to referent keywords 
        
        #endregion

        /// <summary>
        /// Builds the designer controls, then runs the support-referents handler once so the units
        /// box, the create-columns box and the grid start enabled or disabled to match the
        /// checkbox. It then fills the units list. ResultedEvent is still null here, so the grid
        /// has no rows yet.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ReferentLocationFieldsControl()
        {
            InitializeComponent();
            chkCreateReferentColumns.SetSize();
            chkSupportReferents.SetSize();

            chkSupportReferents_CheckedChanged(null, null);
            PopulateComboBoxes();
        }

        private void SetCurrentProperties()
        {
            // Does nothing for a null or new event; only an existing event has settings to load.
            if (ResultedEvent != null && !IsNewEvent)
            {
                if (ResultedEvent.IsLocal)
                {
                    // When the value changes, setting Checked raises
                    // chkSupportReferents_CheckedChanged, which updates enablement before the grid
                    // is rebuilt.
                    chkSupportReferents.Checked = ResultedEvent.StoreReferentLocationWithEventRecords;
                    // The combobox holds unit names, so the stored esriUnits value is converted to
                    // its name before selecting it.
                    cbUnits.SelectedItem = LrsUnits.GetUnitName(ResultedEvent.ReferentOffsetUnits);

                    // Fields are read from the event's feature class only once; later calls reuse
                    // _eventFields.
                    if(_eventFields == null)
                    {
                        var fc = DynamicFeatureClass.GetEventFeatureClass(ParentLrs, ParentNetwork, ResultedEvent, ResultedEvent.Name);
                        _eventFields = fc.Fields;

                        bool hasEditorTracking;
                        bool isUtc;
                        IField creatorField;
                        IField createdField;
                        IField editorField;
                        IField editDateField;
                        (fc as IDataset).GetEditorTrackingInfo(out hasEditorTracking, out creatorField, out createdField, out editorField, out editDateField, out isUtc);

                        // Need to exclude editor-tracking fields
                        if (hasEditorTracking)
                        {
                            // Editor-tracking fields are dropped so they are never offered as
                            // referent mappings. Matching is by exact field name, and a null
                            // tracking field matches nothing.
                            IFields filteredFields = new FieldsClass();
                            IFieldsEdit fe = (IFieldsEdit)filteredFields;
                            for (int i = 0; i < fc.Fields.FieldCount; i++)
                            {
                                var field = fc.Fields.Field[i];
                                if ((creatorField == null || creatorField.Name != field.Name)
                                    && (createdField == null || createdField.Name != field.Name)
                                    && (editorField == null || editorField.Name != field.Name)
                                    && (editDateField == null || editDateField.Name != field.Name))
                                {
                                    // WARNING: Without cloning fields, we run into limitation of field being attached to one parent at a time
                                    fe.AddField(field.Clone());
                                }
                            }

                            _eventFields = filteredFields;
                        }
                    }

                    // Besides rebuilding the grid, PopulateFields also clears the cached
                    // schema-lock answer.
                    PopulateFields(_eventFields);
                    // An existing event never gets new referent columns from this control, so the
                    // option is cleared and locked.
                    chkCreateReferentColumns.Checked = false;
                    chkCreateReferentColumns.Enabled = false;
                    // The grid is editable only when the event already stores referent locations.
                    dgvFields.Enabled = ResultedEvent.StoreReferentLocationWithEventRecords;
                    // Setting Enabled to the value it already has raises no EnabledChanged. The
                    // handler is therefore called directly so the grid colours always match.
                    dgvFields_EnabledChanged(null, null);   // fire event manually
                }
                else
                {
                    // A non-local event's referent settings are shown read-only.
                    chkSupportReferents.Enabled = false;
                    cbUnits.Enabled = false;
                    chkCreateReferentColumns.Enabled = false;
                    dgvFields.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Fills the units list with every esriUnits member except the five excluded ones. The list
        /// shows names from LrsUnits.GetUnitName, and ValidateControl converts the chosen name back
        /// with GetUnitValue.
        /// </summary>
        private void PopulateComboBoxes()
        {
            // add units
            foreach (var unit in Enum.GetValues(typeof(esriUnits)))
            {
                // filter out unsupported units
                if ((esriUnits) unit != esriUnits.esriDecimalDegrees &&
                    (esriUnits) unit != esriUnits.esriPoints &&
                    (esriUnits) unit != esriUnits.esriUnknownUnits &&
                    (esriUnits) unit != esriUnits.esriUnitsLast &&
                    (esriUnits) unit != esriUnits.esriNauticalMiles)
                    cbUnits.Items.Add(LrsUnits.GetUnitName((esriUnits) unit));
                // This runs on every pass of the loop, so feet is the selection left when the loop
                // ends.
                cbUnits.SelectedItem = LrsUnits.GetUnitName(esriUnits.esriFeet); // set feet as default
            }
        }

        /// <summary>
        /// Called whenever the event's fields are known or change. Null means no fields are
        /// available, and the grid then offers default column names to create.
        /// </summary>
        internal void PopulateFields(IFields fields)
        {
            _eventFields = fields;
            // The cached lock answer depends on the fields, so it is recomputed on its next use.
            _canGetSchemaLock = null;
            

            // Without an event there is nothing to describe, so only the fields are kept for a
            // later call.
            if (ResultedEvent == null)
                return;

            // Creating columns is offered only for a new event that already has fields and has
            // referent support switched on.
            chkCreateReferentColumns.Enabled = _eventFields != null &&
                                               chkSupportReferents.Checked &&
                                               IsNewEvent; //user can map his own fields only when event fc exists
            // With no fields, a new event has nothing to map to, so creating columns is forced on.
            // If the value changes, this also raises chkCreateReferentColumns_CheckedChanged.
            chkCreateReferentColumns.Checked = _eventFields == null && IsNewEvent;

            // The grid is editable only while referent support is on.
            dgvFields.Enabled = chkSupportReferents.Checked;
            populateDataGrid();
        }

        /// <summary>
        /// Rebuilds every row from GetFieldsForEvent: three rows for a point event and six for a
        /// line event. The order is fixed because ValidateControl reads by row index: 0 method, 1
        /// location and 2 offset, then 3 to 5 for the To values.
        /// </summary>
        private void populateDataGrid()
        {
            // Old rows go first, because the new rows must line up one to one with the new
            // definition list.
            dgvFields.Rows.Clear();

            _eventFieldDefinitions = GetFieldsForEvent();

            foreach (var fieldDefinition in _eventFieldDefinitions)
            {
                // Add new row
                var index = dgvFields.Rows.Add();
                // Column 0 shows the label and column 2 the field type description; both are
                // read-only.
                dgvFields[0, index].Value = fieldDefinition.FieldLabel;

                // Need to delay updating the combobox until the datasource is set
                if (IsNewEvent && chkCreateReferentColumns.Checked && _eventFields == null)
                {
                    // A new event with no fields gets a free-text cell holding the default name,
                    // for example "FromRefLocation". It replaces the column's combobox cell so the
                    // user can type a new column name.
                    dgvFields[1, index] = new DataGridViewTextBoxCell();
                    dgvFields[1, index].Value = fieldDefinition.DefaultValue;
                }
                else
                {
                    // A freshly added row carries the column's combobox cell, which is bound here
                    // to the candidate field names.
                    var mappedField = dgvFields[1, index] as DataGridViewComboBoxCell;
                    if (mappedField != null)
                    {
                        mappedField.DataSource = fieldDefinition.MappingFields;
                        if (mappedField.Items.Count > 0)
                        {
                            // With no preferred name, the first candidate is shown.
                            if (String.IsNullOrEmpty(fieldDefinition.MappedField))
                            {
                                mappedField.Value = mappedField.Items[0];
                            }
                            else
                            {
                                // Make the combobox choose given field or first item, if it is not in the list. If there are multiple instances it chooses first one. Exceptions shouldn't happen anymore, but double checking just in case
                                try
                                {
                                    // Matching ignores case, so a preferred "refoffset" selects a
                                    // listed "RefOffset". List.Find returns null when nothing
                                    // matches, which leaves the cell empty; ValidateControl then
                                    // reports it as a missing selection.
                                    var eventFieldByNameCaseInsensitive = fieldDefinition.MappingFields.Find(obj => obj.Equals(fieldDefinition.MappedField, StringComparison.OrdinalIgnoreCase));
                                    mappedField.Value = eventFieldByNameCaseInsensitive;
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }

                // Tells the user the type the mapped field should have (short integer or text).
                dgvFields[2, index].Value = fieldDefinition.Description;
                
                // gray out label and description columns
                dgvFields[0, index].Style.BackColor = System.Drawing.Color.LightGray;
                // The grey background marks the label and description columns as not editable.
                dgvFields[2, index].Style.BackColor = System.Drawing.Color.LightGray;
            }
        }

        /// <summary>
        /// Returns the list of FieldDefinition, representing the referent fields of the event.
        /// </summary>
        private List<FieldDefinition> GetFieldsForEvent()
        {
            // Each of the three or six definitions follows one pattern: a label, a type
            // description, a default new-column name, the candidate names (MappingFields) and the
            // preselected name (MappedField).
            var eventFields = _eventFields;

            var result = new List<FieldDefinition>();

            // First row: the referent method, named "From" only for line events.
            var fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = ResultedEvent.IsPointEvent ? ReferentMethodLabel : FromReferentMethodLabel;
            fieldDef.Description = Resources.Short;
            fieldDef.DefaultValue = ResultedEvent.IsPointEvent ? "RefMethod" : "FromRefMethod";

            // The preferred name is the event's stored name, or the default when none is stored.
            // Unlike the other five rows, this one does not fall back to the default for a new
            // event.
            var mappedField = string.IsNullOrEmpty(ResultedEvent.FromReferentMethodFieldName) ? ResultedEvent.IsPointEvent ? "RefMethod" : "FromRefMethod" : ResultedEvent.FromReferentMethodFieldName;
            // Method fields must be small integers. The location and offset rows below offer
            // string fields instead.
            var allowedTypes = new List<esriFieldType> { esriFieldType.esriFieldTypeSmallInteger };
            // With no fields, the only candidate is the preferred name itself. It then serves as
            // the single option or as the text default.
            fieldDef.MappingFields = eventFields == null ? new List<string> { mappedField } : FieldNamesSelector.PopulateFieldsList(eventFields, allowedTypes, false);
            // With fields present and no stored name, ComboBoxHelper.SelectValue chooses from the
            // candidates using the listed name variants. Otherwise a new event takes the first
            // candidate and an existing one keeps the preferred name. Example: an existing line
            // event storing "FROM_METH" gets MappedField "FROM_METH".
            fieldDef.MappedField = eventFields == null || !string.IsNullOrEmpty(ResultedEvent.FromReferentMethodFieldName)
                                       ? IsNewEvent ? fieldDef.MappingFields.FirstOrDefault() : mappedField
                                       : ComboBoxHelper.SelectValue(fieldDef.MappingFields, new[] { "Ref_Method", "Referent_Method", "RefMethod", "ReferentMethod" });
            result.Add(fieldDef);

            // Create new field def for second field
            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = ResultedEvent.IsPointEvent ? ReferentLocationLabel : FromReferentLocationLabel;
            fieldDef.DefaultValue = ResultedEvent.IsPointEvent ? "RefLocation" : "FromRefLocation";
            fieldDef.Description = Resources.Text;

            // For this row a new event always uses the default. A new point event with no fields
            // therefore gets candidates ["RefLocation"] and MappedField "RefLocation".
            mappedField = ((string.IsNullOrEmpty(ResultedEvent.FromReferentLocationFieldName) || IsNewEvent)) ? (ResultedEvent.IsPointEvent ? "RefLocation" : "FromRefLocation") : ResultedEvent.FromReferentLocationFieldName;
            // Location and offset rows list string fields of the event as candidates.
            fieldDef.MappingFields = eventFields == null ? new List<string> { mappedField } : FieldNamesSelector.PopulateStringFieldsList(eventFields, false, false);
            fieldDef.MappedField = eventFields == null || !string.IsNullOrEmpty(ResultedEvent.FromReferentLocationFieldName)
                                       ? IsNewEvent ? fieldDef.MappingFields.FirstOrDefault() : mappedField
                                       : ComboBoxHelper.SelectValue(fieldDef.MappingFields, new[] { "Ref_Loc", "Referent_Loc", "RefLoc", "ReferentLoc" });
            result.Add(fieldDef);

            // Create new field def for third field
            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = ResultedEvent.IsPointEvent ? ReferentOffsetLabel : FromReferentOffsetLabel;
            fieldDef.DefaultValue = ResultedEvent.IsPointEvent ? "RefOffset" : "FromRefOffset";
            fieldDef.Description = Resources.Text;

            mappedField = ((string.IsNullOrEmpty(ResultedEvent.FromReferentOffsetFieldName) || IsNewEvent)) ? (ResultedEvent.IsPointEvent ? "RefOffset" : "FromRefOffset") : ResultedEvent.FromReferentOffsetFieldName;
            fieldDef.MappingFields = eventFields == null ? new List<string> { mappedField } : FieldNamesSelector.PopulateStringFieldsList(eventFields, false, false);
            fieldDef.MappedField = eventFields == null || !string.IsNullOrEmpty(ResultedEvent.FromReferentOffsetFieldName)
                                       ? IsNewEvent ? fieldDef.MappingFields.FirstOrDefault() : mappedField
                                       : ComboBoxHelper.SelectValue(fieldDef.MappingFields, new[] { "Ref_Offset", "Referent_Offset", "RefOffset", "ReferentOffset" });   
            result.Add(fieldDef);

            // For line events add To referent columns
            if (!ResultedEvent.IsPointEvent)
            {
                // Create new field def for fourth field
                fieldDef = new FieldDefinition();
                fieldDef.FieldLabel = ToReferentMethodLabel;
                fieldDef.Description = Resources.Short;
                fieldDef.DefaultValue = "ToRefMethod";

                // The same pattern as the From rows, with To-prefixed defaults and name variants.
                mappedField = ((string.IsNullOrEmpty(ResultedEvent.ToReferentMethodFieldName) || IsNewEvent)) ? "ToRefMethod" : ResultedEvent.ToReferentMethodFieldName;
                fieldDef.MappingFields = eventFields == null ? new List<string> { mappedField } : FieldNamesSelector.PopulateFieldsList(eventFields, allowedTypes, false);
                fieldDef.MappedField = eventFields == null || !string.IsNullOrEmpty(ResultedEvent.ToReferentMethodFieldName)
                                           ? IsNewEvent ? fieldDef.MappingFields.FirstOrDefault() : mappedField
                                           : ComboBoxHelper.SelectValue(fieldDef.MappingFields, new[] { "ToRef_Method", "ToReferent_Method", "To_Referent_Method", "To_Ref_Method", "ToRefMethod", "ToReferentMethod" });
                result.Add(fieldDef);
                
                // Create new field def for fifth field
                fieldDef = new FieldDefinition();
                fieldDef.FieldLabel = ToReferentLocationLabel;
                fieldDef.Description = Resources.Text;
                fieldDef.DefaultValue = "ToRefLocation";

                mappedField = ((string.IsNullOrEmpty(ResultedEvent.ToReferentLocationFieldName) || IsNewEvent)) ? "ToRefLocation" : ResultedEvent.ToReferentLocationFieldName;
                fieldDef.MappingFields = eventFields == null ? new List<string> { mappedField } : FieldNamesSelector.PopulateStringFieldsList(eventFields, false, false);
                fieldDef.MappedField = eventFields == null || !string.IsNullOrEmpty(ResultedEvent.ToReferentLocationFieldName)
                                           ? IsNewEvent ? fieldDef.MappingFields.FirstOrDefault() : mappedField
                                           : ComboBoxHelper.SelectValue(fieldDef.MappingFields, new[] { "ToRef_Loc", "ToReferent_Loc", "To_Ref_Loc", "To_Referent_Loc", "ToRefLoc", "ToReferentLoc" });  
                result.Add(fieldDef);

                // Create new field def for sixth field
                fieldDef = new FieldDefinition();
                fieldDef.FieldLabel = ToReferentOffsetLabel;
                fieldDef.Description = Resources.Text;
                fieldDef.DefaultValue = "ToRefOffset";

                mappedField = ((string.IsNullOrEmpty(ResultedEvent.ToReferentOffsetFieldName) || IsNewEvent)) ? "ToRefOffset" : ResultedEvent.ToReferentOffsetFieldName;
                fieldDef.MappingFields = eventFields == null ? new List<string> { mappedField } : FieldNamesSelector.PopulateStringFieldsList(eventFields, false, false);
                fieldDef.MappedField = eventFields == null || !string.IsNullOrEmpty(ResultedEvent.ToReferentOffsetFieldName)
                                           ? IsNewEvent ? fieldDef.MappingFields.FirstOrDefault() : mappedField 
                                           : ComboBoxHelper.SelectValue(fieldDef.MappingFields, new[] { "ToRef_Offset", "ToReferent_Offset", "To_Ref_Offset", "To_Referent_Offset", "ToRefOffset", "ToReferentOffset" });
                result.Add(fieldDef);
            }

            return result;
        }

        /// <summary>
        /// Validates field names if user chose Support Referents option. Returns FALSE in case of invalid input.
        /// </summary>
        internal bool ValidateControl()
        {
            // All names are copied into ResultedEvent before any check. A false return still
            // leaves the event holding the user's latest choices.
            if (chkSupportReferents.Checked)
            {
                // Update the event properties
                ResultedEvent.StoreReferentLocationWithEventRecords = true;
                // Converts the shown unit name back to its esriUnits value. The list is a
                // DropDownList with feet preselected, so an item is normally selected.
                ResultedEvent.ReferentOffsetUnits = LrsUnits.GetUnitValue(cbUnits.SelectedItem.ToString());
                // Rows 0 to 2 are read by fixed index. A null cell becomes "", which is reported
                // below as a missing selection.
                ResultedEvent.FromReferentMethodFieldName = dgvFields[1, 0].Value != null ? dgvFields[1, 0].Value.ToString() : "";
                ResultedEvent.FromReferentLocationFieldName = dgvFields[1, 1].Value != null ? dgvFields[1, 1].Value.ToString() : "";
                ResultedEvent.FromReferentOffsetFieldName = dgvFields[1, 2].Value != null ? dgvFields[1, 2].Value.ToString() : "";
                // For a point event, the && stops before reading rows 3 to 5, which do not exist,
                // and the To names become "".
                ResultedEvent.ToReferentMethodFieldName = !ResultedEvent.IsPointEvent && dgvFields[1, 3].Value != null ? dgvFields[1, 3].Value.ToString() : "";
                ResultedEvent.ToReferentLocationFieldName = !ResultedEvent.IsPointEvent && dgvFields[1, 4].Value != null ? dgvFields[1, 4].Value.ToString() : "";
                ResultedEvent.ToReferentOffsetFieldName = !ResultedEvent.IsPointEvent && dgvFields[1, 5].Value != null ? dgvFields[1, 5].Value.ToString() : "";

                // The first empty name stops validation with a message naming that value.
                if (String.IsNullOrEmpty(ResultedEvent.FromReferentMethodFieldName))
                {
                    MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, FromReferentMethodLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                if (String.IsNullOrEmpty(ResultedEvent.FromReferentLocationFieldName))
                {
                    MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, FromReferentLocationLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                if (String.IsNullOrEmpty(ResultedEvent.FromReferentOffsetFieldName))
                {
                    MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, FromReferentOffsetLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // Additional check for line event
                if (!ResultedEvent.IsPointEvent)
                {
                    if (String.IsNullOrEmpty(ResultedEvent.ToReferentMethodFieldName))
                    {
                        MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, ToReferentMethodLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }

                    if (String.IsNullOrEmpty(ResultedEvent.ToReferentLocationFieldName))
                    {
                        MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, ToReferentLocationLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }

                    if (String.IsNullOrEmpty(ResultedEvent.ToReferentOffsetFieldName))
                    {
                        MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, ToReferentOffsetLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }
                }

                // These comparisons are exact and case-sensitive. For a point event all To names
                // are "" while the From names were just checked to be non-empty, so none of these
                // can fail there.
                if (ResultedEvent.FromReferentMethodFieldName == ResultedEvent.ToReferentMethodFieldName)
                {
                    MessageBox.Show((FromReferentMethodLabel) + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // Location and offset rows share the string type, so each is compared with the
                // others. Method rows are compared only with each other.
                if (ResultedEvent.FromReferentLocationFieldName == ResultedEvent.FromReferentOffsetFieldName ||
                    ResultedEvent.FromReferentLocationFieldName == ResultedEvent.ToReferentLocationFieldName ||
                    ResultedEvent.FromReferentLocationFieldName == ResultedEvent.ToReferentOffsetFieldName)
                {
                    MessageBox.Show((FromReferentLocationLabel) + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                if (ResultedEvent.FromReferentOffsetFieldName == ResultedEvent.ToReferentLocationFieldName ||
                    ResultedEvent.FromReferentOffsetFieldName == ResultedEvent.ToReferentOffsetFieldName)
                {
                    MessageBox.Show((FromReferentOffsetLabel) + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // The last pair is compared only when IsLineEvent is set.
                if (IsLineEvent && ResultedEvent.ToReferentLocationFieldName == ResultedEvent.ToReferentOffsetFieldName)
                {
                    MessageBox.Show((ToReferentLocationLabel) + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // Overwriting new Event fields
                if (chkCreateReferentColumns.Checked && _eventFields != null)
                {
                    // When new columns will be created, no chosen name may already exist among the
                    // fields. The comparison ignores case under the current culture, so typing
                    // "refoffset" where the feature class has "RefOffset" is rejected.
                    for (int i = 0; i < _eventFields.FieldCount; i++)
                    {
                        var fieldName = _eventFields.Field[i].Name;
                        if (fieldName.Equals(ResultedEvent.FromReferentLocationFieldName, StringComparison.CurrentCultureIgnoreCase) ||
                            fieldName.Equals(ResultedEvent.FromReferentMethodFieldName, StringComparison.CurrentCultureIgnoreCase) ||
                            fieldName.Equals(ResultedEvent.FromReferentOffsetFieldName, StringComparison.CurrentCultureIgnoreCase) ||
                            fieldName.Equals(ResultedEvent.ToReferentLocationFieldName, StringComparison.CurrentCultureIgnoreCase) ||
                            fieldName.Equals(ResultedEvent.ToReferentMethodFieldName, StringComparison.CurrentCultureIgnoreCase) ||
                            fieldName.Equals(ResultedEvent.ToReferentOffsetFieldName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            MessageBox.Show((fieldName) + ": " + Properties.Resources.FieldAlreadyExists, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return false;
                        }
                    }
                }

                // Each chosen name must also differ from the event's core field names.
                // compareField does this check, the To names only for line events.
                if(!compareField(ResultedEvent.FromReferentLocationFieldName))
                        return false;
                    if(!compareField(ResultedEvent.FromReferentMethodFieldName))
                        return false;
                    if(!compareField(ResultedEvent.FromReferentOffsetFieldName))
                        return false;

                if (!ResultedEvent.IsPointEvent)
                {
                    if (!compareField(ResultedEvent.ToReferentLocationFieldName))
                        return false;
                    if (!compareField(ResultedEvent.ToReferentMethodFieldName))
                        return false;
                    if (!compareField(ResultedEvent.ToReferentOffsetFieldName))
                        return false;
                }

                // Check for special characters in new field names that the user entered.
                if (IsNewEvent)
                {
                    // Matches any character that is not a word character, and \w already includes
                    // the underscore. So "Ref Loc" or "Ref-Loc" is rejected, while the empty To
                    // names of a point event pass.
                    Regex rgx = new Regex(@"[^\w_]");
                    if (rgx.IsMatch(ResultedEvent.FromReferentLocationFieldName) ||
                        rgx.IsMatch(ResultedEvent.FromReferentMethodFieldName) ||
                        rgx.IsMatch(ResultedEvent.FromReferentOffsetFieldName) ||
                        rgx.IsMatch(ResultedEvent.ToReferentLocationFieldName) ||
                        rgx.IsMatch(ResultedEvent.ToReferentMethodFieldName) ||
                        rgx.IsMatch(ResultedEvent.ToReferentOffsetFieldName))
                    {
                        MessageBox.Show(Properties.Resources.FieldNameSpecialCharactersNotAllowed, Properties.Resources.FieldNameSpecialCharacters, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }
                }

            }
            else
            {
                // With referent support off, the store flag and all stored names are cleared,
                // while the offset units are left as they were.
                ResultedEvent.StoreReferentLocationWithEventRecords = false;
                ResultedEvent.FromReferentLocationFieldName = "";
                ResultedEvent.FromReferentMethodFieldName = "";
                ResultedEvent.FromReferentOffsetFieldName = "";
                ResultedEvent.ToReferentLocationFieldName = "";
                ResultedEvent.ToReferentMethodFieldName = "";
                ResultedEvent.ToReferentOffsetFieldName = "";
            }

            return true;
        }

        /// <summary>
        /// Shows a message and returns false when fieldName equals one of the event's route,
        /// measure, station, date or other core field names. The comparison is exact, so "routeid"
        /// does not collide with "RouteID".
        /// </summary>
        private bool compareField(string fieldName)
        {
            // Check event constants 
            if (fieldName == ResultedEvent.EventIdFieldName ||
                fieldName == ResultedEvent.RouteIdFieldName ||
                fieldName == ResultedEvent.ToRouteIdFieldName ||
                fieldName == ResultedEvent.FromMeasureFieldName ||
                fieldName == ResultedEvent.ToMeasureFieldName ||
                fieldName == ResultedEvent.LocErrorFieldName ||
                fieldName == ResultedEvent.DerivedRouteIdFieldName ||
                fieldName == ResultedEvent.DerivedRouteNameFieldName ||
                fieldName == ResultedEvent.DerivedFromMeasureFieldName ||
                fieldName == ResultedEvent.DerivedToMeasureFieldName ||
                fieldName == ResultedEvent.AheadStationField ||
                fieldName == ResultedEvent.BackStationField ||
                fieldName == ResultedEvent.StationMeasureIncreaseField ||
                fieldName == ResultedEvent.FromDateFieldName ||
                fieldName == ResultedEvent.ToDateFieldName)
            {
                MessageBox.Show(fieldName + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }

        //processing event handlers
        private void chkSupportReferents_CheckedChanged(object sender, EventArgs e)
        {
            // The handler ignores sender and e, which lets the constructor call it with nulls to
            // sync the controls.
            bool check = chkSupportReferents.Checked;
            cbUnits.Enabled = check;
            chkCreateReferentColumns.Enabled = check && _eventFields != null;   // add columns only if eventfields exist and support referents is enabled
            dgvFields.Enabled = check;
        }

        private void chkCreateReferentColumns_CheckedChanged(object sender, EventArgs e)
        {
            // For a new event without fields, unchecking leaves nothing to map. The grid is
            // disabled and its cells are left as they are.
            if (!chkCreateReferentColumns.Checked && IsNewEvent && _eventFields == null)
            {
                dgvFields.Enabled = false;
                return;            
            }

            // Checking needs a schema lock on the feature class. Without one the user is told and
            // the box is cleared.
            if (chkCreateReferentColumns.Checked && !CanGetSchemaLock)
            {
                MessageBox.Show(Resources.CantGetSchemaLock, Resources.ALRS);
                dgvFields.Enabled = false;
                // Clearing the box re-enters this handler through the unchecked path, which
                // disables the grid or rebuilds column 1 as comboboxes, depending on the event.
                chkCreateReferentColumns.Checked = false;
                return;
            }

            dgvFields.Enabled = true;
            // Swaps the cell type in column 1 of every row. Row i uses _eventFieldDefinitions[i],
            // so rows and definitions must come from the same populateDataGrid call.
            for (int i = 0; i < dgvFields.Rows.Count; i++)
            {
                // Create reffield, reflocation and reffoffset columns
                var row = dgvFields.Rows[i];
                var fieldDefinition = _eventFieldDefinitions[i];
               
                if (chkCreateReferentColumns.Checked)
                {
                    // Checked means new columns: a text cell seeded with the default name, for
                    // example "ToRefOffset", which the user may rename.
                    row.Cells[1] = new DataGridViewTextBoxCell();
                    row.Cells[1].Value = fieldDefinition.DefaultValue;
                }
                else
                {
                    // Unchecked means mapping to existing fields: a fresh combobox cell with the
                    // same preselection rules as populateDataGrid.
                    row.Cells[1] = new DataGridViewComboBoxCell();

                    var mappedField = row.Cells[1] as DataGridViewComboBoxCell;
                    if (mappedField != null)
                    {
                        mappedField.DataSource = fieldDefinition.MappingFields;
                        if (mappedField.Items.Count > 0)
                        {
                            if (String.IsNullOrEmpty(fieldDefinition.MappedField))
                            {
                                mappedField.Value = mappedField.Items[0];
                            }
                            else
                            {
                                    // make the combobox choose given field or first item, if it is not in the list
                                // If there are multiple instances it chooses first one.
                                try
                                {
                                    // A case-insensitive match picks the listed spelling; no match
                                    // leaves the cell null.
                                    var eventFieldByNameCaseInsensitive = fieldDefinition.MappingFields.Find(obj => obj.Equals(fieldDefinition.MappedField, StringComparison.OrdinalIgnoreCase));
                                    mappedField.Value = eventFieldByNameCaseInsensitive;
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

        private void dgvFields_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling DataError replaces the grid's default exception dialog with a message
            // giving the row and column index.
            MessageBox.Show(String.Format(Resources.RowColumnValues, e.RowIndex, e.ColumnIndex));
        }

        private void dgvFields_EnabledChanged(object sender, EventArgs e)
        {
            // The colours show whether the grid can be edited. Header visual styles are turned off
            // while disabled so the header back colour takes effect.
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
                // Clearing the current cell removes the selection highlight from the disabled
                // grid.
                dgvFields.CurrentCell = null;
                dgvFields.EnableHeadersVisualStyles = false;
            }
        }
    }
}
