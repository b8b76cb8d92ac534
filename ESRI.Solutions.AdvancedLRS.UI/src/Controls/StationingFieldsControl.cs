/*
 * Edits the stationing settings of an event table: whether stationing is on, its unit, the
 * decreasing station values text and which fields hold the ahead station, back station and station
 * direction. Setting ResultedEvent loads an existing local event into the controls, and
 * PopulateFields supplies the field schema and rebuilds the three-row mapping grid. The two check
 * boxes switch control enabled states, and the create-columns box swaps grid column 1 between
 * combo cells that list existing string fields and text cells that hold new column names.
 * ValidateControl writes the control values back into ResultedEvent and checks them, showing a
 * warning and returning false at the first failure. IsNewEvent, ParentLrs and ParentNetwork should
 * be set before ResultedEvent, because its setter reads them at once.
 */
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
  public partial class StationingFieldsControl : UserControl
  {
    #region "Private vars"

    /// <summary>
    /// Row captions for the grid; they also prefix the validation messages, so a message names the
    /// same row the user sees.
    /// </summary>
    private readonly string StationLabel = Properties.Resources.StationLabel;
    private readonly string BackStationLabel = Properties.Resources.BackStationLabel;
    private readonly string StationValueDirectionLabel = Properties.Resources.StationValueDirectionLabel;

    private Solutions.AdvancedLRS.Core.EventTable _resultedEvent;
    private Boolean _isNewEvent;
    private Boolean _isLineEvent;

    /// <summary>
    /// Schema of the event's feature class. While it is null for a new event, the station columns
    /// are to be created, so the grid shows editable default names instead of field choices.
    /// </summary>
    private ESRI.ArcGIS.Geodatabase.IFields _eventFields;
    /// <summary>
    /// Cached answer of CanGetSchemaLock; null means not yet computed. PopulateFields resets it, so
    /// a new schema gets a fresh check.
    /// </summary>
    private Boolean? _canGetSchemaLock;

    /// <summary>
    /// One definition per grid row, in row order (ahead, back, direction).
    /// chkCreateStationColumns_CheckedChanged reads it by row index, so it must be rebuilt together
    /// with the rows.
    /// </summary>
    private List<FieldDefinition> _eventFieldDefinitions;

    #endregion

    #region "Properties"

    /// <summary>
    /// The setter immediately loads the event into the controls through SetCurrentProperties.
    /// </summary>
    public Core.EventTable ResultedEvent
    {
      get
      {
        return this._resultedEvent;
      }
      set
      {
        this._resultedEvent = value;
        this.SetCurrentProperties();
      }
    }

    /// <summary>
    /// Only stored; changing it does not refresh the controls, so set it before ResultedEvent or
    /// before PopulateFields.
    /// </summary>
    public Boolean IsNewEvent
    {
      get
      {
        return this._isNewEvent;
      }
      set
      {
        this._isNewEvent = value;
      }
    }

    public Solutions.AdvancedLRS.Core.Network ParentNetwork { get; set; }
    public Solutions.AdvancedLRS.Core.Lrs ParentLrs { get; set; }

    /// <summary>
    /// Line events cannot use stationing here: the box is disabled and unchecked. When it was
    /// checked, unchecking raises its CheckedChanged handler, which disables the dependent inputs.
    /// </summary>
    public Boolean IsLineEvent
    {
      get
      {
        return this._isLineEvent;
      }
      set
      {
        this._isLineEvent = value;
        chkSupportStationing.Enabled = !this._isLineEvent;
        if (value == true)
        {
          chkSupportStationing.Checked = false;
        }
      }
    }

    /// <summary>
    /// Computed on first read and cached until PopulateFields clears the cache. It is read when the
    /// user checks the create-columns box.
    /// </summary>
    private bool CanGetSchemaLock
    {
      get
      {
        if (this._canGetSchemaLock.HasValue == false)
        {
          if (this.ResultedEvent.IsLocal == false)
          {
            this._canGetSchemaLock = false;
          }

          if (this.IsNewEvent == true && this._eventFields == null)
          {
            this._canGetSchemaLock = true;
          }

          // Asks the event's feature class for an exclusive schema lock. No feature class, or any
          // exception while looking it up, counts as lockable (true).
          try
          {
            var aObject = Core.Utils.DynamicFeatureClass.GetEventFeatureClass(this.ParentLrs, this.ParentNetwork,
              this.ResultedEvent, this.ResultedEvent.Name);
            if (aObject == null)
            {
              this._canGetSchemaLock = true;
            }
            else
            {
              this._canGetSchemaLock = (aObject as ESRI.ArcGIS.Geodatabase.IDataset).CanGetExclusiveSchemaLock();
            }
          }
          catch
          {
            this._canGetSchemaLock = true;
          }
        }

        return this._canGetSchemaLock.Value;
      }
    }

    #endregion

    /// <summary>
    /// Calling the stationing handler directly applies the initial enabled state: the box starts
    /// unchecked, so units, text, create-columns box and grid all start disabled.
    /// </summary>
    public StationingFieldsControl()
    {
      InitializeComponent();

      chkSupportStationing.SetSize();
      chkCreateStationColumns.SetSize();

      this.chkSupportStationing_CheckedChanged(null, null);

      this.PopulateComboBoxes();
    }

    #region "Private methods"

    /// <summary>
    /// Only acts on existing events. Local events are loaded into the controls; all other existing
    /// events get every input disabled, so their stationing settings cannot be edited here.
    /// </summary>
    private void SetCurrentProperties()
    {
      if (this.ResultedEvent != null && this.IsNewEvent == false)
      {
        if (this.ResultedEvent.IsLocal == true)
        {
          // Only point events whose offset type is Station show stationing as on.
          this.chkSupportStationing.Checked = (this.ResultedEvent.IsPointEvent == true &&
            this.ResultedEvent.ReferenceOffsetType == Core.EventReferenceOffsetType.Station);
          this.chkSupportStationing.Enabled = this.ResultedEvent.IsPointEvent;

          this.cbUnits.SelectedItem = Core.LrsUnits.GetUnitName(this.ResultedEvent.StationUnitOfMeasure);

          // The schema is read from the feature class once; a schema passed earlier through
          // PopulateFields is kept.
          if (this._eventFields == null)
          {
            var aFC = Core.Utils.DynamicFeatureClass.GetEventFeatureClass(this.ParentLrs, this.ParentNetwork,
              this.ResultedEvent, this.ResultedEvent.Name);

            this._eventFields = aFC.Fields;

            Boolean aHasEditorTracking, aTimeInUtc;
            ESRI.ArcGIS.Geodatabase.IField aEdited, aEditor, aCreated, aCreator;
            (aFC as ESRI.ArcGIS.Geodatabase.IDataset).GetEditorTrackingInfo(out aHasEditorTracking, out aEdited, out aEditor, out aCreated, out aCreator, out aTimeInUtc);
            // With editor tracking on, a copy of the fields is built without the edited, editor,
            // created and creator fields, so those fields never appear as mapping choices.
            if (aHasEditorTracking == true)
            {
              var aNewFields = new ESRI.ArcGIS.Geodatabase.FieldsClass();
              var aNewFieldsEdit = aNewFields as ESRI.ArcGIS.Geodatabase.IFieldsEdit;
              for (int i = 0; i < aFC.Fields.FieldCount; i++)
              {
                ESRI.ArcGIS.Geodatabase.IField aField = aFC.Fields.get_Field(i);
                if ((aEdited == null || aEdited.Name != aField.Name) &&
                  (aEditor == null || aEditor.Name != aField.Name) &&
                  (aCreated == null || aCreated.Name != aField.Name) &&
                  (aCreator == null || aCreator.Name != aField.Name))
                {
                  aNewFieldsEdit.AddField(aField.Clone());
                }
              }

              this._eventFields = aNewFields;
            }
          }

          // PopulateFields also sets the create-columns box and grid enabled state from the
          // stationing box; the lines below override both for an existing event.
          this.PopulateFields(this._eventFields);

          this.txtDecreasingStationValues.Text = this.ResultedEvent.StationMeasureDecreaseValues;
          // An existing event maps to columns that already exist, so creating columns is switched
          // off and locked.
          this.chkCreateStationColumns.Checked = false;
          this.chkCreateStationColumns.Enabled = false;

          this.dgvFields.Enabled = this.ResultedEvent.ReferenceOffsetType == Core.EventReferenceOffsetType.Station;
          // EnabledChanged only fires when the value changes, so the handler is called directly to
          // make sure the grid colors match the state just set.
          this.dgvFields_EnabledChanged(null, null);
        }
        else
        {
          this.chkSupportStationing.Enabled = false;
          this.cbUnits.Enabled = false;
          this.txtDecreasingStationValues.Enabled = false;
          this.chkCreateStationColumns.Enabled = false;
          this.dgvFields.Enabled = false;
        }
      }
    }

    /// <summary>
    /// Fills the unit list with each unit of the enum except five excluded ones. After the loop the
    /// feet entry is the selection, which is the default unit.
    /// </summary>
    private void PopulateComboBoxes()
    {
      foreach (ESRI.ArcGIS.esriSystem.esriUnits aUnit in Enum.GetValues(typeof(ESRI.ArcGIS.esriSystem.esriUnits)))
      {
        if (aUnit != ESRI.ArcGIS.esriSystem.esriUnits.esriDecimalDegrees &&
          aUnit != ESRI.ArcGIS.esriSystem.esriUnits.esriPoints &&
          aUnit != ESRI.ArcGIS.esriSystem.esriUnits.esriUnknownUnits &&
          aUnit != ESRI.ArcGIS.esriSystem.esriUnits.esriUnitsLast &&
          aUnit != ESRI.ArcGIS.esriSystem.esriUnits.esriNauticalMiles)
        {
          this.cbUnits.Items.Add(Core.LrsUnits.GetUnitName(aUnit));
        }

        this.cbUnits.SelectedItem = Core.LrsUnits.GetUnitName(ESRI.ArcGIS.esriSystem.esriUnits.esriFeet);
      }
    }

    /// <summary>
    /// Stores the schema (null allowed), clears the cached lock answer and rebuilds the grid. With
    /// no ResultedEvent it stops after storing, because building the field definitions reads the
    /// event.
    /// </summary>
    internal void PopulateFields(ESRI.ArcGIS.Geodatabase.IFields fields)
    {
      this._eventFields = fields;
      this._canGetSchemaLock = null;

      if (this.ResultedEvent == null)
      {
        return;
      }

      // No schema means the columns must be created, so the box is checked; it can only be changed
      // when a schema exists and stationing is on. Changing Checked here raises its handler
      // against the old rows, which is why the grid is rebuilt afterwards.
      this.chkCreateStationColumns.Enabled = (this._eventFields != null && this.chkSupportStationing.Checked == true);
      this.chkCreateStationColumns.Checked = (this._eventFields == null);
      this.dgvFields.Enabled = this.chkSupportStationing.Checked;

      this.populateDataGrid();
    }

    /// <summary>
    /// Rebuilds all rows from GetFieldsForEvent. Row order matters: ValidateControl reads rows 0, 1
    /// and 2 as ahead station, back station and direction.
    /// </summary>
    private void populateDataGrid()
    {
      this.dgvFields.Rows.Clear();

      this._eventFieldDefinitions = this.GetFieldsForEvent();
      foreach (FieldDefinition aFieldDef in _eventFieldDefinitions)
      {
        int aRowIndx = this.dgvFields.Rows.Add();
        this.dgvFields[0, aRowIndx].Value = aFieldDef.FieldLabel;

        // A new event with no schema and creation on gets a plain text cell holding the default
        // column name, for example "BackStation", which the user may retype.
        if (this.IsNewEvent == true && this.chkCreateStationColumns.Checked == true && this._eventFields == null)
        {
          this.dgvFields[1, aRowIndx] = new DataGridViewTextBoxCell();
          this.dgvFields[1, aRowIndx].Value = aFieldDef.DefaultValue;
        }
        else
        {
          DataGridViewComboBoxCell aComboCell = this.dgvFields[1, aRowIndx] as DataGridViewComboBoxCell;
          if (aComboCell != null)
          {
            // The combo offers the definition's mapping list. The mapped field is matched ignoring
            // case, so a stored "STATION" selects a list entry "Station"; with no mapped field the
            // first entry is chosen.
            aComboCell.DataSource = aFieldDef.MappingFields;

            if (aComboCell.Items.Count > 0)
            {
              if (String.IsNullOrEmpty(aFieldDef.MappedField) == true)
              {
                aComboCell.Value = aComboCell.Items[0];
              }
              else
              {
                // If the lookup or assignment throws, the exception is ignored and the cell keeps
                // whatever value it has.
                try
                {
                  String aMappedFld = aFieldDef.MappingFields.Find(obj => obj.Equals(aFieldDef.MappedField, StringComparison.OrdinalIgnoreCase));
                  aComboCell.Value = aMappedFld;
                }
                catch { }
              }
            }
          }
        }

        this.dgvFields[2, aRowIndx].Value = aFieldDef.Description;

        // Columns 0 and 2 are read-only, and gray marks them as not editable.
        this.dgvFields[0, aRowIndx].Style.BackColor = Color.LightGray;
        this.dgvFields[2, aRowIndx].Style.BackColor = Color.LightGray;
      }
    }

    /// <summary>
    /// Returns exactly three definitions in fixed order. Each one resolves its name in the same
    /// way: the default name is used when the event has no stored field or is new; without a schema
    /// the only choice is that name; with a schema the choices are the schema's string fields.
    /// </summary>
    private List<FieldDefinition> GetFieldsForEvent()
    {
      ESRI.ArcGIS.Geodatabase.IFields aFields = this._eventFields;

      var aFieldDefinitions = new List<FieldDefinition>();

      //
      // Station
      //
      var aFieldDef = new FieldDefinition();
      aFieldDef.FieldLabel = this.StationLabel;
      aFieldDef.Description = Properties.Resources.Text;
      // For example, an existing event with AheadStationField "STN_A" uses "STN_A"; a new event
      // always uses "Station".
      String aFldName = (String.IsNullOrEmpty(this.ResultedEvent.AheadStationField) || this.IsNewEvent == true) ?
        "Station" : this.ResultedEvent.AheadStationField;
      aFieldDef.MappingFields = (aFields == null) ? new List<String>() { aFldName } : Utils.FieldNamesSelector.PopulateStringFieldsList(aFields);
      // With a schema and no stored field, ComboBoxHelper.SelectValue picks from the choices using
      // the listed hints; otherwise a new event takes the first choice and an existing event keeps
      // its stored name.
      aFieldDef.MappedField = (aFields != null && String.IsNullOrEmpty(this.ResultedEvent.AheadStationField) == true) ?
        ComboBoxHelper.SelectValue(aFieldDef.MappingFields, new String[] { "Ahead", "A_", "Station", "Stn" }) :
        ((this.IsNewEvent == true) ? aFieldDef.MappingFields.FirstOrDefault() : aFldName);
      aFieldDef.DefaultValue = "Station";
      aFieldDefinitions.Add(aFieldDef);

      //
      // BackStation
      //
      aFieldDef = new FieldDefinition();
      aFieldDef.FieldLabel = this.BackStationLabel;
      aFieldDef.Description = Properties.Resources.Text;
      aFieldDef.DefaultValue = "BackStation";
      aFldName = (String.IsNullOrEmpty(this.ResultedEvent.BackStationField) || this.IsNewEvent == true) ?
        "BackStation" : this.ResultedEvent.BackStationField;
      aFieldDef.MappingFields = (aFields == null) ? new List<String>() { aFldName } : Utils.FieldNamesSelector.PopulateStringFieldsList(aFields);
      aFieldDef.MappedField = (aFields != null && String.IsNullOrEmpty(this.ResultedEvent.BackStationField) == true) ?
        ComboBoxHelper.SelectValue(aFieldDef.MappingFields, new String[] { "Back", "B_" }) :
        ((this.IsNewEvent == true) ? aFieldDef.MappingFields.FirstOrDefault() : aFldName);
      aFieldDefinitions.Add(aFieldDef);

      //
      // StationMeasureIncrease
      //
      aFieldDef = new FieldDefinition();
      aFieldDef.FieldLabel = this.StationValueDirectionLabel;
      aFieldDef.Description = Properties.Resources.Text;
      aFieldDef.DefaultValue = "StationDirection";
      aFldName = (String.IsNullOrEmpty(this.ResultedEvent.StationMeasureIncreaseField) || this.IsNewEvent == true) ?
        "StationDirection" : this.ResultedEvent.StationMeasureIncreaseField;
      aFieldDef.MappingFields = (aFields == null) ? new List<String>() { aFldName } : Utils.FieldNamesSelector.PopulateStringFieldsList(aFields);
      aFieldDef.MappedField = (aFields != null && String.IsNullOrEmpty(this.ResultedEvent.StationMeasureIncreaseField) == true) ?
        ComboBoxHelper.SelectValue(aFieldDef.MappingFields, new String[] { "StationDirection", "Station_Direction", "Direction" }) :
        ((this.IsNewEvent == true) ? aFieldDef.MappingFields.FirstOrDefault() : aFldName);
      aFieldDefinitions.Add(aFieldDef);

      return aFieldDefinitions;
    }

    #endregion

    #region "Public methods"

    /// <summary>
    /// Values are copied into ResultedEvent before any check, so on a false result the event
    /// already holds the new, unvalidated values. Expects a unit to be selected and the grid to
    /// hold its three rows.
    /// </summary>
    internal Boolean ValidateControl()
    {
      if (this.chkSupportStationing.Checked == true)
      {
        this.ResultedEvent.StationUnitOfMeasure = Solutions.AdvancedLRS.Core.LrsUnits.GetUnitValue(this.cbUnits.SelectedItem.ToString());
        this.ResultedEvent.StationMeasureDecreaseValues = this.txtDecreasingStationValues.Text;
        this.ResultedEvent.AheadStationField = (this.dgvFields[1, 0].Value == null) ? "" : this.dgvFields[1, 0].Value.ToString();
        this.ResultedEvent.BackStationField = (this.dgvFields[1, 1].Value == null) ? "" : this.dgvFields[1, 1].Value.ToString();
        this.ResultedEvent.StationMeasureIncreaseField = (this.dgvFields[1, 2].Value == null) ? "" : this.dgvFields[1, 2].Value.ToString();
        this.ResultedEvent.ReferenceOffsetType = Solutions.AdvancedLRS.Core.EventReferenceOffsetType.Station;

        // Each of the three fields is required; an empty or null cell was stored as "".
        if (String.IsNullOrEmpty(this.ResultedEvent.AheadStationField))
        {
          MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, Properties.Resources.StationLabel),
            Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);

          return false;
        }

        if (String.IsNullOrEmpty(this.ResultedEvent.BackStationField))
        {
          MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, Properties.Resources.BackStationLabel),
            Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);

          return false;

        }

        if (String.IsNullOrEmpty(this.ResultedEvent.StationMeasureIncreaseField))
        {
          MessageBox.Show(String.Format(Properties.Resources.SelectFieldForValue, Properties.Resources.StationValueDirectionLabel),
            Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);

          return false;
        }

        // These comparisons use ==, so they are ordinal and case-sensitive: "Station" and
        // "STATION" pass here.
        if (this.ResultedEvent.AheadStationField == this.ResultedEvent.BackStationField ||
          this.ResultedEvent.AheadStationField == this.ResultedEvent.StationMeasureDecreaseValues ||
          this.ResultedEvent.AheadStationField == this.ResultedEvent.StationMeasureIncreaseField)
        {
          MessageBox.Show(this.StationLabel + ": " + Properties.Resources.SelectUniqueField,
            Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);

          return false;
        }

        if (this.ResultedEvent.BackStationField == this.ResultedEvent.StationMeasureDecreaseValues ||
          this.ResultedEvent.BackStationField == this.ResultedEvent.StationMeasureIncreaseField)
        {
          MessageBox.Show(this.BackStationLabel + ": " + Properties.Resources.SelectUniqueField,
            Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);

          return false;
        }

        if (this.ResultedEvent.StationMeasureDecreaseValues == this.ResultedEvent.StationMeasureIncreaseField)
        {
          MessageBox.Show(String.Format(Properties.Resources.StationValueDirectionValue, Properties.Resources.SelectUniqueField),
            Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);

          return false;
        }

        // When creating columns on an existing schema, a new name must not match any current
        // field, ignoring case. For example, entering "station" fails if the table already has
        // "Station".
        if (this.chkCreateStationColumns.Checked == true && this._eventFields != null)
        {
          for (int i = 0; i < this._eventFields.FieldCount; i++)
          {
            String aFldName = this._eventFields.get_Field(i).Name;
            if (aFldName.Equals(this.ResultedEvent.AheadStationField, StringComparison.CurrentCultureIgnoreCase) ||
              aFldName.Equals(this.ResultedEvent.BackStationField, StringComparison.CurrentCultureIgnoreCase) ||
              aFldName.Equals(this.ResultedEvent.StationMeasureIncreaseField, StringComparison.CurrentCultureIgnoreCase))
            {
              MessageBox.Show(aFldName + ": " + Properties.Resources.FieldAlreadyExists,
                Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);

              return false;
            }
          }
        }

        // Each station field must also differ from the event's other configured fields.
        if (this.compareField(this.ResultedEvent.AheadStationField) == false)
        {
          return false;
        }

        if (this.compareField(this.ResultedEvent.BackStationField) == false)
        {
          return false;
        }

        if (this.compareField(this.ResultedEvent.StationMeasureIncreaseField) == false)
        {
          return false;
        }

        if (this.ValidateDecreaseValues() == false)
        {
          return false;
        }

        if (this.IsNewEvent == true)
        {
          // Matches any character other than a letter, digit or underscore. For example, "Back
          // Station" fails because of the space, while "Back_Station" passes. Only new event names
          // are checked.
          Regex aReg = new Regex(@"[^\w_]");
          if (aReg.IsMatch(this.ResultedEvent.AheadStationField) == true ||
            aReg.IsMatch(this.ResultedEvent.BackStationField) == true ||
            aReg.IsMatch(this.ResultedEvent.StationMeasureIncreaseField) == true)
          {
            MessageBox.Show(Properties.Resources.FieldNameSpecialCharactersNotAllowed,
              Properties.Resources.FieldNameSpecialCharacters, MessageBoxButtons.OK, MessageBoxIcon.Warning);

            return false;
          }
        }
      }
      else
      {
        // With stationing off, all station settings are cleared and the offset type reset, so the
        // method returns true.
        this.ResultedEvent.StationMeasureDecreaseValues = "";
        this.ResultedEvent.AheadStationField = "";
        this.ResultedEvent.BackStationField = "";
        this.ResultedEvent.StationMeasureIncreaseField = "";
        this.ResultedEvent.ReferenceOffsetType = Solutions.AdvancedLRS.Core.EventReferenceOffsetType.Undefined;
      }

      return true;
    }

    /// <summary>
    /// Rejects a name equal to any of the twelve other field names configured on the event; the
    /// match is exact and case-sensitive. Empty names never reach here, since ValidateControl
    /// rejects them earlier.
    /// </summary>
    private Boolean compareField(String fieldName)
    {
      if (fieldName == this.ResultedEvent.EventIdFieldName ||
        fieldName == this.ResultedEvent.RouteIdFieldName ||
        fieldName == this.ResultedEvent.ToRouteIdFieldName ||
        fieldName == this.ResultedEvent.FromMeasureFieldName ||
        fieldName == this.ResultedEvent.ToMeasureFieldName ||
        fieldName == this.ResultedEvent.LocErrorFieldName ||
        fieldName == this.ResultedEvent.FromDateFieldName ||
        fieldName == this.ResultedEvent.ToDateFieldName ||
        fieldName == this.ResultedEvent.DerivedRouteIdFieldName ||
        fieldName == this.ResultedEvent.DerivedRouteNameFieldName ||
        fieldName == this.ResultedEvent.DerivedFromMeasureFieldName ||
        fieldName == this.ResultedEvent.DerivedToMeasureFieldName)
      {
        MessageBox.Show(fieldName + ": " + Properties.Resources.SelectUniqueField,
          Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Checks each comma-separated value against the type of the existing direction field. Nothing
    /// is checked, and true is returned, when there is no text, no schema, the columns are to be
    /// created, or the direction field is not in the schema.
    /// </summary>
    private Boolean ValidateDecreaseValues()
    {
      if (String.IsNullOrEmpty(this.txtDecreasingStationValues.Text) == true)
      {
        return true;
      }

      if (String.IsNullOrEmpty(this.ResultedEvent.StationMeasureDecreaseValues) == true)
      {
        return true;
      }

      if (this._eventFields == null)
      {
        return true;
      }

      if (this.chkCreateStationColumns.Checked == true)
      {
        return true;
      }

      int aFieldIndx = this._eventFields.FindField(this.ResultedEvent.StationMeasureIncreaseField);
      if (aFieldIndx < 0)
      {
        return true;
      }

      ESRI.ArcGIS.Geodatabase.IField aGpField = this._eventFields.get_Field(aFieldIndx);

      // Pieces are neither trimmed nor dropped when empty. For example, "1,,2" yields an empty
      // middle piece that fails either integer parse.
      String[] aList = this.txtDecreasingStationValues.Text.Split(new String[] { ",", }, StringSplitOptions.None);
      for (int i = aList.GetLowerBound(0); i <= aList.GetUpperBound(0); i++)
      {
        // Against a text field of length 2, "ABC" fails because 3 > 2; a space after a comma also
        // counts toward the length.
        if (aGpField.Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString)
        {
          if (aList[i].Length > aGpField.Length)
          {
            MessageBox.Show(String.Format(Properties.Resources.ValueLongerThanStationMeasureIncreaseFieldLength, aList[i]),
              Properties.Resources.InvalidStationMeasureDecreaseValues, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
          }
        }
        else
        {
          short aValue;
          // A small integer field needs each piece to parse as short, so "40000" fails; any other
          // non-string type is checked as int. Both parses accept surrounding spaces, so "1, 2"
          // passes.
          if (aGpField.Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeSmallInteger)
          {
            if (short.TryParse(aList[i], out aValue) == false)
            {
              MessageBox.Show(String.Format(Properties.Resources.ValueNotShortInteger, aList[i]),
                Properties.Resources.InvalidStationMeasureDecreaseValues, MessageBoxButtons.OK, MessageBoxIcon.Warning);
              return false;
            }
          }
          else
          {
            int aValue2;
            if (int.TryParse(aList[i], out aValue2) == false)
            {
              MessageBox.Show(String.Format(Properties.Resources.ValueNotLongInteger, aList[i]),
                Properties.Resources.InvalidStationMeasureDecreaseValues, MessageBoxButtons.OK, MessageBoxIcon.Warning);
              return false;
            }
          }
        }
      }

      return true;
    }

    #endregion

    /// <summary>
    /// The create-columns box is only usable when a schema exists, because creating columns is
    /// checked against existing fields. Grid cell contents are not changed here.
    /// </summary>
    private void chkSupportStationing_CheckedChanged(object sender, EventArgs e)
    {
      bool aEnabled = this.chkSupportStationing.Checked;
      this.cbUnits.Enabled = aEnabled;
      this.txtDecreasingStationValues.Enabled = aEnabled;
      this.chkCreateStationColumns.Enabled = (aEnabled && this._eventFields != null);
      this.dgvFields.Enabled = aEnabled;
    }

    /// <summary>
    /// Swaps column 1 of every row between editable default names (creating columns) and combos of
    /// existing fields (mapping). It uses _eventFieldDefinitions by row index.
    /// </summary>
    private void chkCreateStationColumns_CheckedChanged(object sender, EventArgs e)
    {
      // A new event with no schema has no fields to map to, so turning creation off leaves nothing
      // editable.
      if (this.chkCreateStationColumns.Checked == false && this.IsNewEvent == true && this._eventFields == null)
      {
        this.dgvFields.Enabled = false;
        return;
      }

      // Creating columns needs an exclusive schema lock. Unchecking the box here raises this
      // handler again for the unchecked state, which runs the steps below before this call
      // returns.
      if (this.chkCreateStationColumns.Checked == true && this.CanGetSchemaLock == false)
      {
        MessageBox.Show(Properties.Resources.CantGetSchemaLock, Properties.Resources.ALRS);
        this.dgvFields.Enabled = false;
        this.chkCreateStationColumns.Checked = false;
        return;
      }

      this.dgvFields.Enabled = true;

      for (int i = 0; i < this.dgvFields.Rows.Count; i++)
      {
        DataGridViewRow aRow = this.dgvFields.Rows[i];
        FieldDefinition aFieldDef = this._eventFieldDefinitions[i];

        if (this.chkCreateStationColumns.Checked == true)
        {
          aRow.Cells[1] = new DataGridViewTextBoxCell();
          aRow.Cells[1].Value = aFieldDef.DefaultValue;
        }
        else
        {
          aRow.Cells[1] = new DataGridViewComboBoxCell();

          DataGridViewComboBoxCell aComboCell = aRow.Cells[1] as DataGridViewComboBoxCell;
          if (aComboCell != null)
          {
            aComboCell.DataSource = aFieldDef.MappingFields;

            if (aComboCell.Items.Count > 0)
            {
              if (String.IsNullOrEmpty(aFieldDef.MappedField) == true)
              {
                aComboCell.Value = aComboCell.Items[0];
              }
              else
              {
                try
                {
                  String aMappedFld = aFieldDef.MappingFields.Find(obj => obj.Equals(aFieldDef.MappedField, StringComparison.OrdinalIgnoreCase));
                  aComboCell.Value = aMappedFld;
                }
                catch { }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Colors are set by hand so a disabled grid looks disabled. Header visual styles are turned
    /// off when disabled, because otherwise the header colors set here are not shown.
    /// </summary>
    private void dgvFields_EnabledChanged(object sender, EventArgs e)
    {
      if (this.dgvFields.Enabled)
      {
        this.dgvFields.DefaultCellStyle.BackColor = SystemColors.Window;
        this.dgvFields.DefaultCellStyle.ForeColor = SystemColors.ControlText;
        this.dgvFields.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Window;
        this.dgvFields.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.ControlText;
        this.dgvFields.EnableHeadersVisualStyles = true;
      }
      else
      {
        this.dgvFields.DefaultCellStyle.BackColor = SystemColors.Control;
        this.dgvFields.DefaultCellStyle.ForeColor = SystemColors.GrayText;
        this.dgvFields.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Control;
        // Clearing the current cell removes the selection highlight from the disabled grid;
        // enabling does not restore it.
        this.dgvFields.CurrentCell = null;
        this.dgvFields.EnableHeadersVisualStyles = false;
      }
    }
  }
}
