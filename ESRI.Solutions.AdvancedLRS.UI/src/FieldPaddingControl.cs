/*
 * Shows the route identifier field settings of a network in a grid, with one row per setting and
 * one column per route field, and writes each edit back to the field definitions held by the
 * model. Assigning Model subscribes to the network's PropertyChanged and builds the grid through
 * InitializeControls and PopulateGrid, which first loads geodatabase field definitions, then adds
 * rows in the exact order the row index constants expect. Edits reach
 * dgvFieldPadding_CellValueChanged, which dispatches by row to handlers that update dependent
 * cells' read-only state and the matching NetworkFieldName. The lookup table button opens a
 * catalog dialog instead. The _handleModelChangeEvent flag is the shared state that stops network
 * change notifications from rebuilding the grid while the control is itself rebuilding or applying
 * an edit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;
using ColorResources = System.Drawing.SystemColors;
using UIResources = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Grid column 0 holds the property labels and is frozen and read-only; grid column c (c &gt;=
    /// 1) edits RouteFieldNames[c - 1] of the model's ResultedNetwork, so every handler below takes
    /// a grid column index and subtracts one only when reaching the model list.
    /// </summary>
    public class FieldPaddingControl : UserControl
    {
        #region Private fields

        /// <summary>
        /// Receives exceptions when the network feature class cannot be opened; other failures go
        /// through MessageBoxHelper with this logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Back colour that marks a cell as not editable; handlers swap between this and the grid's
        /// default back colour whenever they toggle a cell's ReadOnly flag, so colour and ReadOnly
        /// must always be changed together.
        /// </summary>
        private static readonly System.Drawing.Color ReadOnlyColor = ColorResources.Control;

        /// <summary>
        /// Grid row positions; row 0 is the field type row. PopulateGrid adds rows one after
        /// another, so each AddXxxRow call must stay in the same order as these values or the
        /// handlers will read and write the wrong row.
        /// </summary>
        private const int LengthRowIndex = 1;
        private const int IsFixedLengthRowIndex = 2;
        private const int EnablePaddingRowIndex = 3;
        private const int PaddingCharacterRowIndex = 4;
        private const int PaddingPlaceRowIndex = 5;
        private const int IsPadNullValuesRowIndex = 6;
        private const int AllowNullsRowIndex = 7;
        private const int LookupTableRowIndex = 8;
        private const int LookupKeyFieldRowIndex = 9;
        private const int LookupDisplayFieldRowIndex = 10;
        private const int AllowAnyLookupValueIndex = 11;

        /// <summary>
        /// Error texts shown through a cell's ErrorText by the Validate methods;
        /// LengthIsNotValidNumber is a format string that receives the field's maximum length.
        /// </summary>
        private readonly string PaddingPlaceIsNotSet = UIResources.PaddingEnabledPlaceNotSet;
        private readonly string PaddingCharacterIsNotSet = UIResources.PaddingEnabledCharacterNotSet;
        private readonly string LengthIsNotNumber = UIResources.NotNumber;
        private readonly string LengthIsNotValidNumber = UIResources.MustBeBetween1AndValue;

        /// <summary>
        /// Field definitions used to look up type, length and nullability by route field name;
        /// filled by InitializeControls and may remain null if the network is null.
        /// </summary>
        private IFields _gdbFields;
        private NetworkPropertiesModel _model;
        /// <summary>
        /// While false, PropertyChanged from the network is ignored, so changes made during a
        /// rebuild or an edit do not start a nested InitializeControls; every place that clears it
        /// restores it in a finally block.
        /// </summary>
        private bool _handleModelChangeEvent = true;

        #endregion

        #region Properties

        /// <summary>
        /// Setting a different model moves the PropertyChanged subscription from the old network to
        /// the new one and rebuilds the grid; assigning the same instance does nothing.
        /// </summary>
        internal NetworkPropertiesModel Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    // The old network must be unsubscribed before replacing the model, otherwise
                    // its later changes would still rebuild this control.
                    if (_model != null && _model.ResultedNetwork != null)
                    {
                        _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;
                    }

                    _model = value;

                    if (_model != null && _model.ResultedNetwork != null)
                    {
                        _model.ResultedNetwork.PropertyChanged += ResultedNetwork_PropertyChanged;
                    }
                    
                    // Rebuilds on every real change of model; a null model or one without LRS
                    // makes InitializeControls throw LrsException before its try block, so the
                    // exception reaches the caller of the setter.
                    InitializeControls();
                }
            }
        }

        #endregion

        #region Constructor

        public FieldPaddingControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Besides the designer components, detaches the network handler and drops the model
        /// whether or not disposing is true, so a disposed control no longer receives
        /// RouteFieldNames notifications.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            if (_model != null && _model.ResultedNetwork != null)
            {
                _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;
                _model = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Only a change of RouteFieldNames rebuilds the grid, because the number and names of the
        /// grid columns come from that list.
        /// </summary>
        private void ResultedNetwork_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null event argument or a suppressed period (flag false) is skipped silently.
            if (!_handleModelChangeEvent || e == null)
            {
                return;
            }

            if (e.PropertyName == "RouteFieldNames")
            {
                InitializeControls();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Loads the geodatabase field definitions for the network and rebuilds the whole grid from
        /// the model; errors during the rebuild are reported in a message box instead of being
        /// thrown.
        /// </summary>
        private void InitializeControls()
        {
            if (Model == null || Model.LRS == null)
            {
                throw new LrsException(UIResources.LRSNotSet);
            }

            // Suppresses network notifications for the duration of the rebuild; the finally block
            // turns them back on even if population fails.
            _handleModelChangeEvent = false;

            try
            {
                // With no ResultedNetwork, _gdbFields keeps whatever it held before and the grid
                // is built with only the label column.
                if (Model.ResultedNetwork != null)
                {
                    // Opening the existing network feature class gives the fields as they are
                    // stored; if that fails, the catch builds default fields from the LRS, the
                    // network and the tolerance settings instead.
                    try
                    {
                        // Use current fields if network is being edited
                        IFeatureClass networkFeatureClass =
                            DynamicFeatureClass.GetNetworkFeatureClass(Model.LRS, Model.ResultedNetwork, null);
                        _gdbFields = networkFeatureClass.Fields;
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException(ex.Message, ex);

                        // Create default fields for new network
                        _gdbFields = NetworkFeatureClassController.CreateNetworkFields(_model.LRS, _model.ResultedNetwork, _model.ToleranceProperties);
                    }
                }

                // PopulateGrid must run before DisablePaddingForSingleField, since the latter
                // counts the grid's columns.
                PopulateGrid();
                
                DisablePaddingForSingleField();
            }
            catch (Exception exception)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, exception, null, null);
            }
            finally
            {
                _handleModelChangeEvent = true;
            }
        }

        /// <summary>
        /// Recreates all columns and rows from scratch, then adjusts editable state per column; the
        /// rows are added in the order of the row index constants and the per-column adjustments
        /// rely on every row already existing.
        /// </summary>
        private void PopulateGrid()
        {
            // Add columns for each route identifier field
            dgvFieldPadding.Columns.Clear();
            // The label column is added first so it gets index 0 and the route field columns start
            // at 1.
            int fieldPropertyColumnIndex = dgvFieldPadding.Columns.Add("FieldPropertyColumn", "");
            dgvFieldPadding.Columns[fieldPropertyColumnIndex].Width = 130;
            dgvFieldPadding.Columns[fieldPropertyColumnIndex].ReadOnly = true;
            dgvFieldPadding.Columns[fieldPropertyColumnIndex].Frozen = true;
            dgvFieldPadding.Columns[fieldPropertyColumnIndex].SortMode = DataGridViewColumnSortMode.NotSortable;
            dgvFieldPadding.Columns[fieldPropertyColumnIndex].DefaultCellStyle.BackColor = ReadOnlyColor;

            // Returns null when the model, the network or its RouteFieldNames is null; each
            // AddXxxRow then adds just the label row with no field cells.
            IList<NetworkFieldName> networkFieldNames = _model.IfNotNull(m => m.ResultedNetwork).IfNotNull(network => network.RouteFieldNames);
            if (networkFieldNames != null)
            {
                foreach (NetworkFieldName networkFieldName in networkFieldNames)
                {
                    // The column header text is the route field name; later code uses HeaderText
                    // to find the geodatabase field for a column, so the header must stay equal to
                    // NetworkFieldName.Name.
                    int columnIndex = dgvFieldPadding.Columns.Add(networkFieldName.Name + "_Column", networkFieldName.Name);
                    dgvFieldPadding.Columns[columnIndex].Width = 70;
                    dgvFieldPadding.Columns[columnIndex].SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }

            // Each call adds one row whose first cell is the label and replaces cells 1..n with
            // the typed cell for each field, in the same order as the columns added above.
            AddFieldTypeRow(networkFieldNames);
            AddLengthRow(networkFieldNames);
            AddIsFixedLengthRow(networkFieldNames);
            AddEnablePaddingRow(networkFieldNames);
            AddPaddingCharacterRow(networkFieldNames);
            AddPaddingPlaceRow(networkFieldNames);
            AddIsPadNullValuesRow(networkFieldNames);
            AddAllowNullValuesRow(networkFieldNames);
            AddLookupTableRow(networkFieldNames); //Note: this must be called before AddLookupKeyFieldRow() and AddLookupDisplayFieldRow()
            AddLookupKeyFieldRow(networkFieldNames);
            AddLookupDisplayFieldRow(networkFieldNames);
            AddAllowAnyLookupValueRow(networkFieldNames);

            // Adjust read-only column cells
            for (int columnIx = LengthRowIndex; columnIx < dgvFieldPadding.Columns.Count; columnIx++)
            {
                // The loop starts at column 1 (reusing LengthRowIndex, whose value is 1) and skips
                // the label column; each call sets the column's error text and read-only state
                // from the values just loaded.
                ValidateFixedLength(columnIx);

                // Makes the padding character and place cells editable only when padding is
                // checked, resets them when it is not, and updates the pad-null cell.
                EnablePaddingChanged(columnIx);

                // Key, display and allow-any lookup cells are locked when the field has no lookup
                // table name.
                EnableLookupTableCells(columnIx);

                // Needed for conflict cumulative fields which are assigned read-only IsFixedLength
                ChangeIsFixedLengthForSingleChar(columnIx);
            }

            // Runs last so the GUID and GlobalID columns end up fully locked even if the loop
            // above made some of their cells editable.
            SetGuidColumns(networkFieldNames);
        }

        /// <summary>
        /// With exactly one route field, locks every non-lookup row of that field's column,
        /// including length, padding and null settings.
        /// </summary>
        private void DisablePaddingForSingleField()
        {
            // Disables padding for single character route identifier fields
            if (dgvFieldPadding.ColumnCount == 2)  // 2 columns will be present for a single field: one for the first column containing the property names + another for the actual field
            {
                DisableColumn(1);
            }
        }

        /// <summary>
        /// Locks rows 0 to 7 of the given column; the lookup rows from LookupTableRowIndex onward
        /// stay as they are for field columns, while column 0 would have all its rows locked.
        /// Out-of-range indexes are ignored.
        /// </summary>
        private void DisableColumn(int columnIx)
        {
            if (columnIx < 0 || columnIx >= dgvFieldPadding.ColumnCount) return;

            for (int rowIx = 0; rowIx < dgvFieldPadding.RowCount; rowIx++)
            {
                if (rowIx >= LookupTableRowIndex && columnIx > 0) break;  //cumulative fields will not have lookup settings

                dgvFieldPadding.Rows[rowIx].Cells[columnIx].ReadOnly = true;
                dgvFieldPadding.Rows[rowIx].Cells[columnIx].Style.BackColor = ReadOnlyColor;
            }
        }

        /// <summary>
        /// Lookup key, display and allow-any cells are editable only when the field already has a
        /// lookup table name; allow-any is additionally locked when AllowAnyLookupValue reports two
        /// distinct key and display fields.
        /// </summary>
        private void EnableLookupTableCells(int columnIx)
        {
            if (columnIx < 0 || columnIx >= dgvFieldPadding.ColumnCount) return;

            NetworkFieldName networkFieldName = GetNetworkFieldName(columnIx);
            // A missing NetworkFieldName for the column counts as having no lookup table.
            bool lookupTableExists = networkFieldName != null && !string.IsNullOrEmpty(networkFieldName.LookupTableName);

            System.Drawing.Color lookupFieldsCellColor = lookupTableExists ? dgvFieldPadding.DefaultCellStyle.BackColor : ReadOnlyColor;

            dgvFieldPadding.Rows[LookupKeyFieldRowIndex].Cells[columnIx].ReadOnly = lookupTableExists == false;
            dgvFieldPadding.Rows[LookupKeyFieldRowIndex].Cells[columnIx].Style.BackColor = lookupFieldsCellColor;

            dgvFieldPadding.Rows[LookupDisplayFieldRowIndex].Cells[columnIx].ReadOnly = lookupTableExists == false;
            dgvFieldPadding.Rows[LookupDisplayFieldRowIndex].Cells[columnIx].Style.BackColor = lookupFieldsCellColor;

            // Example: table set, key CODE, display NAME gives AllowAnyLookupValue false, so the
            // cell is read-only; key and display both CODE gives true and the cell stays editable.
            dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIx].ReadOnly = lookupTableExists == false || AllowAnyLookupValue(columnIx) == false;
            dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIx].Style.BackColor = lookupFieldsCellColor;
        }

        /// <summary>
        /// Row 0 shows the geodatabase type of each route field as read-only text; a field missing
        /// from _gdbFields shows an empty string.
        /// </summary>
        private void AddFieldTypeRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] {UIResources.FieldType});

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewTextBoxCell textBoxCell = new DataGridViewTextBoxCell();
                    textBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                    IField field = _gdbFields.GetField(networkFieldNames[colIndex].Name);
                    textBoxCell.Value = field == null ? "" : field.Type.FieldTypeToString();
                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = textBoxCell;
                    textBoxCell.ReadOnly = true;
                    textBoxCell.Style.BackColor = ReadOnlyColor;
                }
            }
        }

        /// <summary>
        /// Shows the configured fixed length of each field; the cell accepts at most three
        /// characters, so typed lengths are capped at 999 before validation.
        /// </summary>
        private void AddLengthRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] {UIResources.Length});
            
            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewTextBoxCell textBoxCell = new DataGridViewTextBoxCell();
                    textBoxCell.MaxInputLength = 3;
                    textBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                    // A FixedLength of 0 falls back to the geodatabase field length; if that field
                    // is also missing, the cell shows "0", which ValidateFixedLength later rejects
                    // for an editable cell.
                    int length = networkFieldNames[colIndex].FixedLength;
                    if (length == 0)  // for LRS table fields, FixedLength is not set (=0), but we still need to show them
                    {
                        IField field = _gdbFields.GetField(networkFieldNames[colIndex].Name);
                        if (field != null)
                        {
                            length = field.FieldLength();
                        }
                    }

                    textBoxCell.Value = length.ToString();
                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = textBoxCell;
                }
            }
        }

        /// <summary>
        /// Fixed-length checkbox row; ChangeIsFixedLengthForSingleChar may later force it on and
        /// lock it.
        /// </summary>
        private void AddIsFixedLengthRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] {UIResources.FixedLength});

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewCheckBoxCell checkBoxCell = new DataGridViewCheckBoxCell();
                    checkBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    checkBoxCell.Value = networkFieldNames[colIndex].IsFixedLength;
                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = checkBoxCell;
                }
            }
        }

        /// <summary>
        /// Enable-padding checkbox row; its value decides whether the padding character, place and
        /// pad-null cells are editable.
        /// </summary>
        private void AddEnablePaddingRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] { UIResources.EnablePadding });

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewCheckBoxCell checkBoxCell = new DataGridViewCheckBoxCell();
                    checkBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    checkBoxCell.Value = networkFieldNames[colIndex].IsPaddingEnabled;
                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = checkBoxCell;
                }
            }
        }

        /// <summary>
        /// Single-character input for the padding character; the model stores it as a char and
        /// GetPaddingCharacter falls back to a space when the cell is empty.
        /// </summary>
        private void AddPaddingCharacterRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] {UIResources.PaddingCharacter});

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewTextBoxCell textBoxCell = new DataGridViewTextBoxCell();
                    textBoxCell.MaxInputLength = 1;
                    textBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    textBoxCell.Value = networkFieldNames[colIndex].PaddingCharacter;
                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = textBoxCell;
                }
            }
        }

        /// <summary>
        /// Padding place offers three choices whose display texts are resource strings;
        /// GetPaddingPlace converts them back by comparing with the same strings.
        /// </summary>
        private void AddPaddingPlaceRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] {UIResources.PaddingLocation});

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewComboBoxCell comboBoxCell = new DataGridViewComboBoxCell();
                    comboBoxCell.Items.AddRange(UIResources.Left, UIResources.LeftAndRight, UIResources.Right);
                    comboBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    if (networkFieldNames[colIndex].PaddingPlace == PaddingPlace.NoPadding)
                    {
                        // NoPadding only used for previously created Networks that don't have any variable field properties
                        comboBoxCell.Value = UIResources.Left;
                    }
                    else
                    {
                        // PaddingPlaceToString returns null for values other than Left, LeftRight
                        // and Right, leaving the combo box without a selection.
                        comboBoxCell.Value = PaddingPlaceToString(networkFieldNames[colIndex].PaddingPlace);
                    }

                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = comboBoxCell;
                }
            }
        }

        /// <summary>
        /// Checkbox for padding a field when no value is provided; UpdateIsPadNullValues locks and
        /// clears it when padding is off or a restricted lookup applies.
        /// </summary>
        private void AddIsPadNullValuesRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] { UIResources.PadNoValueProvided });

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewCheckBoxCell checkBoxCell = new DataGridViewCheckBoxCell();
                    checkBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    checkBoxCell.Value = networkFieldNames[colIndex].IsPadNullValues;
                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = checkBoxCell;
                }
            }
        }

        /// <summary>
        /// Allow-nulls checkbox row, initialised from the model and then overridden by the
        /// geodatabase field's nullability.
        /// </summary>
        private void AddAllowNullValuesRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] {UIResources.AllowNullValues});

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewCheckBoxCell checkBoxCell = new DataGridViewCheckBoxCell();
                    checkBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    checkBoxCell.Value = networkFieldNames[colIndex].IsNullAllowed;
                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = checkBoxCell;

                    // A geodatabase field that is not nullable forces the cell to false and locks
                    // it, whatever the model says.
                    IField field = _gdbFields.GetField(networkFieldNames[colIndex].Name);
                    if (field != null && field.IsNullable == false)
                    {
                        checkBoxCell.Value = false;
                        checkBoxCell.ReadOnly = true;
                        checkBoxCell.Style.BackColor = ReadOnlyColor;
                    }
                }
            }
        }

        /// <summary>
        /// Each field gets a "..." button that opens the lookup table dialog in
        /// dgvFieldPadding_CellContentClick; the tooltip shows the current lookup table name.
        /// </summary>
        private void AddLookupTableRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] { UIResources.LookupTable });

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewButtonCell buttonCell = new DataGridViewButtonCell();
                    buttonCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    buttonCell.UseColumnTextForButtonValue = true;
                    buttonCell.Value = "...";

                    buttonCell.ToolTipText = networkFieldNames[colIndex].LookupTableName;

                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = buttonCell;
                }
            }
        }

        /// <summary>
        /// Builds the lookup key field combo for each column; when a lookup table can be opened and
        /// the route field is integer, small integer or string, the choices are the lookup table's
        /// fields of that same type.
        /// </summary>
        private void AddLookupKeyFieldRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] { UIResources.LookupKeyField });

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    // Resolves the lookup table through the LRS feature workspace; null when the
                    // model or LRS is missing or no table can be obtained.
                    ITable lookupTable = networkFieldNames[colIndex].GetLookupTable(Model.IfNotNull(model => model.LRS).IfNotNull(lrs => lrs.FeatureWorkspace));
                    // The geodatabase field is found by column header, which PopulateGrid set to
                    // the route field name.
                    IField routeIdField = _gdbFields.IfNotNull(fields => fields.GetField(dgvFieldPadding.Columns[colIndex + 1].HeaderText));
                    string oldValue = networkFieldNames[colIndex].LookupKeyField;

                    if (lookupTable != null && routeIdField != null &&
                        (routeIdField.Type == esriFieldType.esriFieldTypeInteger ||
                         routeIdField.Type == esriFieldType.esriFieldTypeSmallInteger ||
                         routeIdField.Type == esriFieldType.esriFieldTypeString))
                    {
                        // String key candidates are limited to the current length of the route
                        // field, as read from the length row already added; for example a route
                        // field length of 5 excludes a lookup string field of length 10.
                        int routeIdFieldLength = GetFixedLength(colIndex + 1);
                        // Writes into row LookupKeyFieldRowIndex by constant, which equals the row
                        // index just added, so this row must be the tenth one added.
                        AddLookupFieldCandidates(colIndex + 1, LookupKeyFieldRowIndex, oldValue, lookupTable.Fields, routeIdField.Type, routeIdFieldLength);
                    }
                    else
                    {
                        // Without a usable lookup table the combo keeps only an empty choice and
                        // the stored key field name, so an existing setting is still shown and
                        // kept.
                        DataGridViewComboBoxCell comboBoxCell = new DataGridViewComboBoxCell();
                        comboBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        comboBoxCell.Items.Add(string.Empty);
                        if (string.IsNullOrEmpty(oldValue) == false)
                        {
                            comboBoxCell.Items.Add(oldValue);
                            comboBoxCell.Value = oldValue;
                        }

                        dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = comboBoxCell;
                        comboBoxCell.ReadOnly = false;
                        comboBoxCell.Style.BackColor = dgvFieldPadding.DefaultCellStyle.BackColor;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the key field row, but candidates are always string fields, with no
        /// length limit and no check of the route field type.
        /// </summary>
        private void AddLookupDisplayFieldRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] { UIResources.LookupDisplayField });

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    ITable lookupTable = networkFieldNames[colIndex].GetLookupTable(Model.IfNotNull(model => model.LRS).IfNotNull(lrs => lrs.FeatureWorkspace));
                    IField routeIdField = _gdbFields.IfNotNull(fields => fields.GetField(dgvFieldPadding.Columns[colIndex + 1].HeaderText));
                    string oldValue = networkFieldNames[colIndex].LookupDisplayField;
                    
                    if (lookupTable != null && routeIdField != null)
                    {
                        AddLookupFieldCandidates(colIndex + 1, LookupDisplayFieldRowIndex, oldValue, lookupTable.Fields, esriFieldType.esriFieldTypeString);
                    }
                    else
                    {
                        DataGridViewComboBoxCell comboBoxCell = new DataGridViewComboBoxCell();
                        comboBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        comboBoxCell.Items.Add(string.Empty);
                        if (string.IsNullOrEmpty(oldValue) == false)
                        {
                            comboBoxCell.Items.Add(oldValue);
                            comboBoxCell.Value = oldValue;
                        }

                        dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = comboBoxCell;
                        comboBoxCell.ReadOnly = false;
                        comboBoxCell.Style.BackColor = dgvFieldPadding.DefaultCellStyle.BackColor;
                    }
                }
            }
        }

        /// <summary>
        /// Allow-any checkbox row; UpdateAllowAnyLookupValueCell reads the key and display rows, so
        /// this row must be added after both.
        /// </summary>
        private void AddAllowAnyLookupValueRow(IList<NetworkFieldName> networkFieldNames)
        {
            int rowIndex = dgvFieldPadding.Rows.Add(new object[] { UIResources.AllowAnyLookupValue });

            if (networkFieldNames != null)
            {
                for (int colIndex = 0; colIndex < networkFieldNames.Count; colIndex++)
                {
                    DataGridViewCheckBoxCell checkBoxCell = new DataGridViewCheckBoxCell();
                    checkBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    checkBoxCell.Value = networkFieldNames[colIndex].AllowAnyLookupValue;
                    dgvFieldPadding.Rows[rowIndex].Cells[colIndex + 1] = checkBoxCell;

                    UpdateAllowAnyLookupValueCell(colIndex + 1);
                }
            }
        }

        /// <summary>
        /// Replaces the combo cell at the given row and column with one listing an empty entry
        /// followed by every field of the given type; string fields longer than maxLength are left
        /// out when maxLength is positive. The previous selection is kept when its name is still
        /// among the choices.
        /// </summary>
        private void AddLookupFieldCandidates(int columnIndex, int rowIndex, string oldValue, IFields fieldCollection, esriFieldType supportedFieldType, int maxLength = -1)
        {
            // Column 0 and out-of-range columns are ignored, so the label column is never
            // replaced.
            if (columnIndex < 1 || columnIndex >= dgvFieldPadding.ColumnCount) return;

            // A null oldValue means "keep whatever the cell currently shows", which is how the
            // lookup dialog preserves an earlier choice.
            if (oldValue == null)
            {
                oldValue = dgvFieldPadding.Rows[rowIndex].Cells[columnIndex].Value as string;
            }

            DataGridViewComboBoxCell comboBoxCell = new DataGridViewComboBoxCell();
            comboBoxCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // Index 0 is the empty entry, so oldIndex staying 0 means the earlier name was not
            // found and the new cell is left without a value.
            comboBoxCell.Items.Add(string.Empty);

            int oldIndex = 0;
            if (fieldCollection != null && fieldCollection.FieldCount > 0)
            {
                for (int fieldIx = 0; fieldIx < fieldCollection.FieldCount; fieldIx++)
                {
                    IField field = fieldCollection.Field[fieldIx];
                    if (field != null && field.Type == supportedFieldType)
                    {
                        // Length filtering applies only to string fields; non-string types match
                        // by type alone, so an integer route field accepts only integer lookup
                        // fields of exactly that integer type.
                        if (field.Type != esriFieldType.esriFieldTypeString || maxLength <= 0 || field.Length <= maxLength)
                        {
                            int itemIndex = comboBoxCell.Items.Add(field.Name);
                            // Names are compared without regard to case; if several fields match,
                            // the last one wins.
                            if (string.IsNullOrEmpty(oldValue) == false && oldValue.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                oldIndex = itemIndex;
                            }
                        }
                    }
                }
            }

            if (oldIndex > 0)
            {
                comboBoxCell.Value = comboBoxCell.Items[oldIndex].ToString();
            }

            // The new cell is always made editable with the default colour, even if the old cell
            // had been locked.
            dgvFieldPadding.Rows[rowIndex].Cells[columnIndex] = comboBoxCell;
            dgvFieldPadding.Rows[rowIndex].Cells[columnIndex].ReadOnly = false;
            dgvFieldPadding.Rows[rowIndex].Cells[columnIndex].Style.BackColor = dgvFieldPadding.DefaultCellStyle.BackColor;
        }

        /// <summary>
        /// GUID and GlobalID route fields get their length cell reset to the geodatabase length and
        /// their column locked, since their length cannot be changed.
        /// </summary>
        private void SetGuidColumns(IList<NetworkFieldName> networkFieldNames)
        {
            if (_gdbFields == null || networkFieldNames == null)
            {
                return;
            }

            // Disable changing length of Guids. NOTE: lookup fields must be set after the other fields are added.
            for (int index = 0; index < networkFieldNames.Count; index++)
            {
                IField field = _gdbFields.GetField(networkFieldNames[index].Name);
                if (field != null && (field.Type == esriFieldType.esriFieldTypeGUID ||
                                      field.Type == esriFieldType.esriFieldTypeGlobalID))
                {
                    DataGridViewTextBoxCell cell =
                        dgvFieldPadding.Rows[LengthRowIndex].Cells[index + 1] as DataGridViewTextBoxCell;
                    if (cell != null)
                    {
                        // Setting the value here also raises CellValueChanged for the length row,
                        // which writes the length back to the model.
                        cell.Value = field.FieldLength().ToString();
                    }

                    DisableColumn(index + 1);
                }
            }
        }

        /// <summary>
        /// Routes every cell edit to the handler for its row; the field type row and the label
        /// column are ignored. Value assignments made by code on grid cells arrive here too, so
        /// handlers can trigger each other.
        /// </summary>
        private void dgvFieldPadding_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e == null || e.RowIndex < LengthRowIndex || e.ColumnIndex < 1)
            {
                return;
            }

            // The previous flag value is saved and restored rather than set to true, because this
            // handler can run nested inside InitializeControls or the lookup dialog while the flag
            // is already false.
            bool handleModelChangeEvent = _handleModelChangeEvent;
            _handleModelChangeEvent = false;

            try
            {
                // The lookup table row has no case here, since the button does not change a value;
                // it is handled by dgvFieldPadding_CellContentClick.
                switch (e.RowIndex)
                {
                    case LengthRowIndex:
                        FixedLengthChanged(e.ColumnIndex);
                        break;
                    case IsFixedLengthRowIndex:
                        IsFixedLengthChanged(e.ColumnIndex);
                        break;
                    case EnablePaddingRowIndex:
                        EnablePaddingChanged(e.ColumnIndex);
                        break;
                    case PaddingCharacterRowIndex:
                        PaddingCharacterChanged(e.ColumnIndex);
                        break;
                    case PaddingPlaceRowIndex:
                        PaddingPlaceChanged(e.ColumnIndex);
                        break;
                    case IsPadNullValuesRowIndex:
                        IsPadNullValuesChanged(e.ColumnIndex);
                        break;
                    case AllowNullsRowIndex:
                        AllowNullsChanged(e.ColumnIndex);
                        break;
                    case LookupKeyFieldRowIndex:
                        LookupKeyFieldChanged(e.ColumnIndex);
                        break;
                    case LookupDisplayFieldRowIndex:
                        LookupDisplayFieldChanged(e.ColumnIndex);
                        break;
                    case AllowAnyLookupValueIndex:
                        AllowAnyLookupValueChanged(e.ColumnIndex);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a handler is shown to the user and does not leave the edit;
                // the flag is restored in the finally block.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, null, null);
            }
            finally
            {
                _handleModelChangeEvent = handleModelChangeEvent;
            }
        }

        /// <summary>
        /// Validates the new length, updates the fixed-length checkbox, stores the length and
        /// rebuilds the key field choices so that only lookup string fields that fit the new length
        /// remain.
        /// </summary>
        private void FixedLengthChanged(int columnIndex)
        {
            ValidateFixedLength(columnIndex);

            // Needed for conflict cumulative fields which are assigned read-only IsFixedLength after the new length is entered
            ChangeIsFixedLengthForSingleChar(columnIndex);

            // GetFixedLength prefers the parsed cell value and falls back to the geodatabase
            // length, so an unparseable entry stores the field's full length.
            int fieldLength = GetFixedLength(columnIndex);

            NetworkFieldName networkFieldName = GetNetworkFieldName(columnIndex);
            if (networkFieldName != null)
            {
                networkFieldName.FixedLength = fieldLength;

                ITable lookupTable = networkFieldName.GetLookupTable(Model.IfNotNull(model => model.LRS).IfNotNull(lrs => lrs.FeatureWorkspace));
                IField routeIdField = _gdbFields.IfNotNull(fields => fields.GetField(dgvFieldPadding.Columns[columnIndex].HeaderText));
                string oldValue = networkFieldName.LookupKeyField;

                if (lookupTable != null && routeIdField != null)
                {
                    if (routeIdField.Type == esriFieldType.esriFieldTypeInteger ||
                        routeIdField.Type == esriFieldType.esriFieldTypeSmallInteger ||
                        routeIdField.Type == esriFieldType.esriFieldTypeString)
                    {
                        // Passing the stored LookupKeyField keeps it selected when it still fits;
                        // if the new length excludes it, the key cell becomes empty.
                        AddLookupFieldCandidates(columnIndex, LookupKeyFieldRowIndex, oldValue, lookupTable.Fields, routeIdField.Type, fieldLength);
                    }
                }
            }
        }

        /// <summary>
        /// A field of length 1 that does not allow nulls always has fixed length forced on and
        /// locked; any other case only unlocks the checkbox and leaves its value. Example: length 1
        /// with nulls off sets true and read-only; changing the length to 3 unlocks it but keeps
        /// true.
        /// </summary>
        private void ChangeIsFixedLengthForSingleChar(int columnIndex)
        {
            DataGridViewCheckBoxCell cell = dgvFieldPadding.Rows[IsFixedLengthRowIndex].Cells[columnIndex] as DataGridViewCheckBoxCell;
            if (cell == null) return;

            int length = GetFixedLength(columnIndex);
            bool isNullAllowed = GetBooleanValue(columnIndex, AllowNullsRowIndex);

            if (length == 1 && isNullAllowed == false)
            {
                cell.Value = true;
                cell.ReadOnly = true;
                cell.Style.BackColor = ReadOnlyColor;
            }
            else
            {
                cell.ReadOnly = false;
                cell.Style.BackColor = dgvFieldPadding.DefaultCellStyle.BackColor;
            }
        }

        /// <summary>
        /// Copies the checkbox state into the field definition; Do skips the write when no
        /// NetworkFieldName exists for the column.
        /// </summary>
        private void IsFixedLengthChanged(int columnIndex)
        {
            bool isFixedLength = GetBooleanValue(columnIndex, IsFixedLengthRowIndex);

            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                networkFieldName.IsFixedLength = isFixedLength;
            });
        }

        /// <summary>
        /// Locks or unlocks the padding character and place cells from the enable-padding checkbox,
        /// resets them when padding is off, updates the pad-null cell and stores the flag in the
        /// model.
        /// </summary>
        private void EnablePaddingChanged(int columnIndex)
        {
            bool enablePadding = GetBooleanValue(columnIndex, EnablePaddingRowIndex);

            System.Drawing.Color cellForeGroundColor = enablePadding ?
                dgvFieldPadding.DefaultCellStyle.BackColor : ReadOnlyColor;

            dgvFieldPadding.Rows[PaddingCharacterRowIndex].Cells[columnIndex].ReadOnly = !enablePadding;
            dgvFieldPadding.Rows[PaddingPlaceRowIndex].Cells[columnIndex].ReadOnly = !enablePadding;

            dgvFieldPadding.Rows[PaddingCharacterRowIndex].Cells[columnIndex].Style.BackColor = cellForeGroundColor;
            dgvFieldPadding.Rows[PaddingPlaceRowIndex].Cells[columnIndex].Style.BackColor = cellForeGroundColor;

            // With padding off, the character resets to a space for string fields or '0' for other
            // types and the place to Left; these assignments raise CellValueChanged, so the
            // model's character and place follow.
            if (enablePadding == false)
            {
                IField field = _gdbFields.GetField(dgvFieldPadding.Columns[columnIndex].HeaderText);
                if (field != null)
                {
                    char paddingChar = (field.Type == esriFieldType.esriFieldTypeString) ? ' ' : '0';
                    dgvFieldPadding.Rows[PaddingCharacterRowIndex].Cells[columnIndex].Value = paddingChar;
                }
                dgvFieldPadding.Rows[PaddingPlaceRowIndex].Cells[columnIndex].Value = UIResources.Left;
            }

            // Padding off makes pad-null impossible, so the pad-null cell is cleared and locked
            // here.
            UpdateIsPadNullValues(columnIndex);

            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                networkFieldName.IsPaddingEnabled = enablePadding;
            });
        }

        /// <summary>
        /// Validation only sets the cell's error text; the character is stored even when empty, as
        /// a space.
        /// </summary>
        private void PaddingCharacterChanged(int columnIndex)
        {
            ValidatePaddingCharacter(columnIndex);

            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                networkFieldName.PaddingCharacter = GetPaddingCharacter(columnIndex);
            });
        }

        /// <summary>
        /// Stores the place converted from the combo text; text that matches no resource string is
        /// stored as Left.
        /// </summary>
        private void PaddingPlaceChanged(int columnIndex)
        {
            ValidatePaddingPlace(columnIndex);

            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                networkFieldName.PaddingPlace = GetPaddingPlace(columnIndex);
            });
        }

        /// <summary>
        /// Checking pad-null while padding is on and nulls are off also turns nulls on, if that
        /// cell is editable; a locked allow-nulls cell is left unchanged.
        /// </summary>
        private void IsPadNullValuesChanged(int columnIndex)
        {
            bool isPaddingEnabled = GetBooleanValue(columnIndex, EnablePaddingRowIndex);
            bool isPadNullValues = GetBooleanValue(columnIndex, IsPadNullValuesRowIndex);

            DataGridViewCheckBoxCell isNullAllowedCell = dgvFieldPadding.Rows[AllowNullsRowIndex].Cells[columnIndex] as DataGridViewCheckBoxCell;
            if (isNullAllowedCell == null)
                return;

            bool isNullAllowed = Convert.ToBoolean(isNullAllowedCell.Value);

            if (isPaddingEnabled && isPadNullValues && isNullAllowed == false && isNullAllowedCell.ReadOnly == false)
            {
                isNullAllowedCell.Value = true;
            }

            // Rechecks the null ordering rule over all columns, since a change in one column can
            // make a later column valid or invalid.
            ValidateIsNullAllowed();

            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                // Read again from the grid because the assignment above may have changed state
                // through nested CellValueChanged calls.
                networkFieldName.IsPadNullValues = GetBooleanValue(columnIndex, IsPadNullValuesRowIndex);
            });
        }

        /// <summary>
        /// Turning nulls off clears pad-null for the same column, then rechecks ordering across
        /// columns, and may lock fixed length for single-character fields.
        /// </summary>
        private void AllowNullsChanged(int columnIndex)
        {
            bool isNullAllowed = GetBooleanValue(columnIndex, AllowNullsRowIndex);

            DataGridViewCheckBoxCell isPadNullValuesCell = dgvFieldPadding.Rows[IsPadNullValuesRowIndex].Cells[columnIndex] as DataGridViewCheckBoxCell;
            if (isPadNullValuesCell == null)
                return;

            if (Convert.ToBoolean(isPadNullValuesCell.Value) && isNullAllowed == false)
            {
                isPadNullValuesCell.Value = false;
            }

            ValidateIsNullAllowed();

            // Needed for unique integer field type case, which is assigned read-only IsFixedLength=true after AllowNulls is set to false
            ChangeIsFixedLengthForSingleChar(columnIndex);

            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                networkFieldName.IsNullAllowed = isNullAllowed;
            });
        }

        /// <summary>
        /// Handles clicks on the lookup table button: opens a catalog dialog limited to tables,
        /// refills the key and display choices from the chosen table and stores the table and
        /// fields in the model.
        /// </summary>
        private void dgvFieldPadding_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on other rows and on locked cells are ignored; column 0 is read-only, so its
            // label cell in this row never opens the dialog.
            if (e == null || e.RowIndex != LookupTableRowIndex || dgvFieldPadding.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly)
                return;

            // The releaser frees the COM objects registered with ManageLifetime when the using
            // block ends, including on early returns.
            using (var comReleaser = new ComReleaser())
            {
                IGxDialog gxDialog = new GxDialogClass();
                comReleaser.ManageLifetime(gxDialog);

                IGxObjectFilter objFilter = new GxFilterTablesClass();
                comReleaser.ManageLifetime(objFilter);

                ((IGxObjectFilterCollection)gxDialog).AddFilter(objFilter, true);

                // Saved and restored like the CellValueChanged handler, since the cell values set
                // below raise nested CellValueChanged calls.
                bool handleModelChangeEvent = _handleModelChangeEvent;
                _handleModelChangeEvent = false;

                try
                {
                    gxDialog.ObjectFilter = objFilter;
                    gxDialog.Title = UIResources.SelectLookupTable;
                    gxDialog.ButtonCaption = UIResources.Select;
                    gxDialog.AllowMultiSelect = false;

                    Win32WindowWrapper win32Window = new Win32WindowWrapper(Handle);
                    int hWnd = (int)win32Window.Handle;

                    IEnumGxObject enumGxObject;
                    // Cancelling the dialog or getting no selection leaves the grid and the model
                    // unchanged.
                    if (gxDialog.DoModalOpen(hWnd, out enumGxObject) == false || enumGxObject == null)
                        return;

                    comReleaser.ManageLifetime(enumGxObject);

                    IGxObject selGxObject = enumGxObject.Next();
                    comReleaser.ManageLifetime(selGxObject);

                    // Only table names are processed; other catalog objects are ignored.
                    if (selGxObject.InternalObjectName is ITableName)
                    {
                        IName layerWsName = selGxObject.InternalObjectName;

                        // The SDE lookup table can be outside of the parent of the currently created LRS
                        if (selGxObject.Parent != null && selGxObject.Parent.InternalObjectName is IWorkspaceName)
                        {
                            (layerWsName as IDatasetName).WorkspaceName = 
                                selGxObject.Parent.InternalObjectName as IWorkspaceName;
                        }

                        // Opens the selected table from its name, using the parent's workspace
                        // when the block above replaced it.
                        ITable selTable = layerWsName.Open() as ITable;

                        if (_gdbFields != null)
                        {
                            IField routeIdField = _gdbFields.GetField(dgvFieldPadding.Columns[e.ColumnIndex].HeaderText);
                            if (routeIdField != null)
                            {
                                // Key candidates are rebuilt only for integer, small integer and
                                // string route fields; display candidates are rebuilt for every
                                // route field found in _gdbFields.
                                if (routeIdField.Type == esriFieldType.esriFieldTypeInteger ||
                                    routeIdField.Type == esriFieldType.esriFieldTypeSmallInteger ||
                                    routeIdField.Type == esriFieldType.esriFieldTypeString)
                                {
                                    int routeIdFieldLength = GetFixedLength(e.ColumnIndex);
                                    AddLookupFieldCandidates(e.ColumnIndex, LookupKeyFieldRowIndex, null, selTable.Fields, routeIdField.Type, routeIdFieldLength);
                                }
                                AddLookupFieldCandidates(e.ColumnIndex, LookupDisplayFieldRowIndex, null, selTable.Fields, esriFieldType.esriFieldTypeString);
                            }
                        }

                        // Once a table is chosen, the allow-any cell is unlocked;
                        // EnableLookupTableCells below may lock it again if key and display
                        // differ.
                        dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[e.ColumnIndex].ReadOnly = false;
                        dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[e.ColumnIndex].Style.BackColor = dgvFieldPadding.DefaultCellStyle.BackColor;

                        //if the lookup table is in the same parent workspace as _gdbFeature then use the local table name w/ no schema
                        var parentWorkspace = Model.LRS.FeatureWorkspace as IWorkspace;
                        var lookupParentWorkspace = (selTable as IDataset).IfNotNull(w => w.Workspace);
                        NetworkFieldName networkFieldName = GetNetworkFieldName(e.ColumnIndex);
                        if (networkFieldName != null)
                        {
                            // Key, display and allow-any are read back from the rebuilt cells, so
                            // the model holds exactly what the grid now shows.
                            networkFieldName.LookupKeyField = dgvFieldPadding.Rows[LookupKeyFieldRowIndex].Cells[e.ColumnIndex].Value.ToNullableString();
                            networkFieldName.LookupDisplayField = dgvFieldPadding.Rows[LookupDisplayFieldRowIndex].Cells[e.ColumnIndex].Value.ToNullableString();
                            networkFieldName.AllowAnyLookupValue = Convert.ToBoolean(dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[e.ColumnIndex].Value);

                            // A table in the same workspace as the LRS is stored by its local name
                            // without schema and any stored table object is cleared; a table
                            // elsewhere is stored through its name object with SetLookupTable.
                            if (WorkspaceExtensionMethods.IsSameWorkspace(parentWorkspace, lookupParentWorkspace))
                            {
                                string tableFullName = selGxObject.FullName;
                                // An empty catalog full name falls back to the dataset name before
                                // it is reduced to the local table name.
                                if (string.IsNullOrEmpty(tableFullName))
                                {
                                    tableFullName = (selTable as IDataset).Name;
                                }
                                tableFullName = tableFullName.GetLocalTableName(false);
                                networkFieldName.LookupTableName = tableFullName;
                                networkFieldName.SetLookupTable(null);
                            }
                            else
                            {
                                networkFieldName.SetLookupTable(layerWsName);
                            }

                            // Set object tooltip to the lookup table name
                            dgvFieldPadding.Rows[e.RowIndex].Cells[e.ColumnIndex].ToolTipText = networkFieldName.LookupTableName;

                            // Refreshes locking of the lookup cells and of pad-null now that the
                            // field has a lookup table name.
                            EnableLookupTableCells(e.ColumnIndex);
                            UpdateIsPadNullValues(e.ColumnIndex);
                        }
                    }
                }
                catch (Exception exception)
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, exception, null, null);
                }
                finally
                {
                    _handleModelChangeEvent = handleModelChangeEvent;
                }
            }
        }

        /// <summary>
        /// Stores the chosen key field, then re-derives whether allow-any and pad-null may be
        /// edited, since both depend on the key and display pair.
        /// </summary>
        private void LookupKeyFieldChanged(int columnIndex)
        {
            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                networkFieldName.LookupKeyField = dgvFieldPadding.Rows[LookupKeyFieldRowIndex].Cells[columnIndex].Value.ToNullableString();
            });

            UpdateAllowAnyLookupValueCell(columnIndex);
            UpdateIsPadNullValues(columnIndex);
        }

        /// <summary>
        /// Same as the key field handler, for the display field.
        /// </summary>
        private void LookupDisplayFieldChanged(int columnIndex)
        {
            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                networkFieldName.LookupDisplayField = dgvFieldPadding.Rows[LookupDisplayFieldRowIndex].Cells[columnIndex].Value.ToNullableString();
            });

            UpdateAllowAnyLookupValueCell(columnIndex);
            UpdateIsPadNullValues(columnIndex);
        }

        /// <summary>
        /// Stores allow-any only when the key and display pair permits it; for two distinct fields
        /// the stored value is always false regardless of the checkbox.
        /// </summary>
        private void AllowAnyLookupValueChanged(int columnIndex)
        {
            GetNetworkFieldName(columnIndex).Do(networkFieldName =>
            {
                networkFieldName.AllowAnyLookupValue = AllowAnyLookupValue(columnIndex) && Convert.ToBoolean(dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIndex].Value);
            });

            UpdateIsPadNullValues(columnIndex);
        }

        /// <summary>
        /// Pad-null is editable only when padding is enabled and the field either has no usable
        /// lookup or allows any lookup value; otherwise it is cleared, locked and cleared in the
        /// model.
        /// </summary>
        private void UpdateIsPadNullValues(int columnIndex)
        {
            bool isPaddingEnabled = GetBooleanValue(columnIndex, EnablePaddingRowIndex);
            NetworkFieldName networkFieldName = GetNetworkFieldName(columnIndex);
            // A lookup counts only when a table name is stored and at least one of the key or
            // display cells is not empty.
            bool lookupTableExists = networkFieldName != null && !string.IsNullOrEmpty(networkFieldName.LookupTableName);

            if (lookupTableExists)
            {
                string lookupKeyField = dgvFieldPadding.Rows[LookupKeyFieldRowIndex].Cells[columnIndex].Value.ToNullableString();
                string lookupDisplayField = dgvFieldPadding.Rows[LookupDisplayFieldRowIndex].Cells[columnIndex].Value.ToNullableString();
                lookupTableExists = !string.IsNullOrEmpty(lookupKeyField) || !string.IsNullOrEmpty(lookupDisplayField);
            }

            bool allowAnyLookupValue = Convert.ToBoolean(dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIndex].Value);

            // The && binds tighter than ||: padding off, or (lookup present and allow-any off).
            // Example: padding on, lookup with key CODE and allow-any false locks pad-null;
            // checking allow-any unlocks it.
            if (isPaddingEnabled == false || lookupTableExists && allowAnyLookupValue == false)
            {
                dgvFieldPadding.Rows[IsPadNullValuesRowIndex].Cells[columnIndex].Value = false;
                dgvFieldPadding.Rows[IsPadNullValuesRowIndex].Cells[columnIndex].ReadOnly = true;
                dgvFieldPadding.Rows[IsPadNullValuesRowIndex].Cells[columnIndex].Style.BackColor = ReadOnlyColor;

                networkFieldName.Do(field =>
                {
                    field.IsPadNullValues = false;
                });
            }
            else
            {
                // The unlocking branch leaves the checkbox value as it is.
                dgvFieldPadding.Rows[IsPadNullValuesRowIndex].Cells[columnIndex].ReadOnly = false;
                dgvFieldPadding.Rows[IsPadNullValuesRowIndex].Cells[columnIndex].Style.BackColor = dgvFieldPadding.DefaultCellStyle.BackColor;
            }
        }

        /// <summary>
        /// Unlocks the allow-any cell when the key and display pair permits it; otherwise clears,
        /// locks and greys it out.
        /// </summary>
        private void UpdateAllowAnyLookupValueCell(int columnIndex)
        {
            if (AllowAnyLookupValue(columnIndex))
            {
                dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIndex].ReadOnly = false;
                dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIndex].Style.BackColor = dgvFieldPadding.DefaultCellStyle.BackColor;
            }
            else
            {
                dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIndex].Value = false;
                dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIndex].ReadOnly = true;
                dgvFieldPadding.Rows[AllowAnyLookupValueIndex].Cells[columnIndex].Style.BackColor = ReadOnlyColor;
            }
        }

        /// <summary>
        /// True when the key or display cell is empty, or when both name the same field without
        /// regard to case; only two distinct field names give false.
        /// </summary>
        private bool AllowAnyLookupValue(int columnIndex)
        {
            string lookupKeyField = dgvFieldPadding.Rows[LookupKeyFieldRowIndex].Cells[columnIndex].Value.ToNullableString();
            string lookupDisplayField = dgvFieldPadding.Rows[LookupDisplayFieldRowIndex].Cells[columnIndex].Value.ToNullableString();

            return string.IsNullOrEmpty(lookupKeyField) || string.IsNullOrEmpty(lookupDisplayField) || lookupKeyField.Equals(lookupDisplayField, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns false when the enable-padding or character cell is not of the expected cell
        /// type; reports an error only when padding is checked, its checkbox is editable and the
        /// character is empty.
        /// </summary>
        private bool ValidatePaddingCharacter(int columnIndex)
        {
            bool enablePadding = GetBooleanValue(columnIndex, EnablePaddingRowIndex);

            DataGridViewCheckBoxCell cell1 = dgvFieldPadding.Rows[EnablePaddingRowIndex].Cells[columnIndex] as DataGridViewCheckBoxCell;
            DataGridViewTextBoxCell cell2 = dgvFieldPadding.Rows[PaddingCharacterRowIndex].Cells[columnIndex] as DataGridViewTextBoxCell;
            if (cell1 == null || cell2 == null)
                return false;

            string paddingCharacter = cell2.Value.ToNullableString();

            if (cell1.ReadOnly == false && enablePadding && string.IsNullOrEmpty(paddingCharacter))
            {
                cell2.ErrorText = PaddingCharacterIsNotSet;
                return false;
            }

            cell2.ErrorText = null;
            return true;
        }

        /// <summary>
        /// Applies the same guard as the character check to the padding place: returns false when
        /// either cell has the wrong type, and otherwise sets or clears the place cell's error
        /// text.
        /// </summary>
        private bool ValidatePaddingPlace(int columnIndex)
        {
            bool enablePadding = GetBooleanValue(columnIndex, EnablePaddingRowIndex);

            DataGridViewCheckBoxCell cell1 = dgvFieldPadding.Rows[EnablePaddingRowIndex].Cells[columnIndex] as DataGridViewCheckBoxCell;
            DataGridViewComboBoxCell cell2 = dgvFieldPadding.Rows[PaddingPlaceRowIndex].Cells[columnIndex] as DataGridViewComboBoxCell;
            if (cell1 == null || cell2 == null)
                return false;

            if (cell1.ReadOnly == false && enablePadding && GetPaddingPlace(columnIndex) == PaddingPlace.NoPadding)
            {
                cell2.ErrorText = PaddingPlaceIsNotSet;
                return false;
            }

            cell2.ErrorText = null;
            return true;
        }

        /// <summary>
        /// Checks the length cell of one column and sets its error text; a read-only length cell
        /// always passes and has its error text cleared.
        /// </summary>
        private bool ValidateFixedLength(int columnIndex)
        {
            DataGridViewTextBoxCell cell = dgvFieldPadding.Rows[LengthRowIndex].Cells[columnIndex] as DataGridViewTextBoxCell;
            if (cell == null)
                return false;

            string text = cell.Value.ToNullableString();
            if (cell.ReadOnly == false)
            {
                int length;
                // Any text that is not an integer, including an empty cell, fails with the
                // not-a-number message.
                if (!int.TryParse(text, out length))
                {
                    cell.ErrorText = LengthIsNotNumber;

                    return false;
                }

                IField field = _gdbFields.GetField(dgvFieldPadding.Columns[columnIndex].HeaderText);
                int maxLength = field.FieldLength();
                // Valid lengths run from 1 to the geodatabase field length; for example a field of
                // length 10 rejects 0 and 12 with a message naming 10.
                if (length < 1 || (field != null && length > maxLength))
                {
                    cell.ErrorText = string.Format(LengthIsNotValidNumber, maxLength);

                    return false;
                }
            }

            cell.ErrorText = null;
            return true;
        }

        /// <summary>
        /// Enforces that once a column allows nulls without padding them, every later column must
        /// do the same; an offending later column gets an error on its allow-nulls cell, and
        /// earlier errors are cleared on each run.
        /// </summary>
        private bool ValidateIsNullAllowed()
        {
            int prevColumn = 0;
            bool isValid = true;
            bool hasNonNullableField = true;

            // Example: columns A (nulls allowed, no pad), B (nulls off) gives B an error; the
            // order B then A gives none, since the first nullable column comes after the
            // non-nullable one.
            for (int colIndex = 1; colIndex < dgvFieldPadding.Columns.Count; colIndex++)
            {
                DataGridViewCheckBoxCell cell = dgvFieldPadding.Rows[AllowNullsRowIndex].Cells[colIndex] as DataGridViewCheckBoxCell;
                if (cell != null)
                {
                    bool isNullAllowed = Convert.ToBoolean(cell.Value);
                    bool isPadNullValues = GetBooleanValue(colIndex, IsPadNullValuesRowIndex);

                    string errText = null;

                    if (isNullAllowed && isPadNullValues == false)
                    {
                        if (prevColumn == 0)
                        {
                            prevColumn = colIndex;
                        }
                    }
                    else
                    {
                        // A column that disallows nulls or pads them counts as non-nullable for
                        // this rule and clears hasNonNullableField, which therefore stays true
                        // only when every column allows unpadded nulls.
                        hasNonNullableField = false;
                        if (prevColumn > 0)
                        {
                            errText = UIResources.NonNullableCannotFollowNullableFields;
                            isValid = false;
                        }
                    }

                    cell.ErrorText = errText;
                }
            }

            // When all columns allow unpadded nulls and the network ignores empty routes, the
            // error is placed on the allow-nulls cell of column 1 (indexed with LengthRowIndex,
            // whose value is 1).
            if (hasNonNullableField && _model.ResultedNetwork.IgnoreEmptyRoutes && dgvFieldPadding.Columns.Count > 1)
            {
                DataGridViewCheckBoxCell cell = dgvFieldPadding.Rows[AllowNullsRowIndex].Cells[LengthRowIndex] as DataGridViewCheckBoxCell;
                if (cell != null)
                {
                    cell.ErrorText = UIResources.NullRouteIDSNotSupported;
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Called before the settings are accepted; returns false at the first failing check, and
        /// only the total length check shows a message box, the others marking cells through
        /// ErrorText.
        /// </summary>
        public bool ValidateControl()
        {
            double maximumFieldLength;
            // The combined route ID length is checked only for new networks.
            if (_model.IsNewNetwork && !IsRouteIdFieldLengthValid(out maximumFieldLength))
            {
                string message = string.Format(UIResources.RouteIdFieldLengthError, maximumFieldLength);
                Logger.Debug(message);
                MessageBox.Show(message, UIResources.RouteIDFieldLengthExceedsLimit, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Stops at the first column that fails any of the three checks, so later columns keep
            // their previous error texts.
            for (int colIndex = 1; colIndex < dgvFieldPadding.Columns.Count; colIndex++)
            {
                if (ValidatePaddingCharacter(colIndex) == false ||
                    ValidatePaddingPlace(colIndex) == false ||
                    ValidateFixedLength(colIndex) == false)
                    return false;
            }

            if (ValidateIsNullAllowed() == false)
                return false;

            return true;
        }

        /// <summary>
        /// Adds up all field lengths plus one separator between each pair of fields and compares
        /// the total with the shorter route ID field of the calibration point and centerline
        /// sequence tables.
        /// </summary>
        private bool IsRouteIdFieldLengthValid(out double maximumAllowedFieldLength)
        {
            int allFieldLength = GetAllFieldsLength();
            // Example: fields of length 5, 3 and 4 with a one-character separator total 12 + 2 =
            // 14; against route ID fields of length 50 and 40 the limit is 40, so the check
            // passes.
            int fieldSeparatorLength = _model.ResultedNetwork.FieldSeparator == null ? 0 : _model.ResultedNetwork.FieldSeparator.Length;

            // Add field separators to network route id field length
            if (dgvFieldPadding.ColumnCount > 2 && fieldSeparatorLength > 0)
            {
                allFieldLength += (dgvFieldPadding.ColumnCount - 2) * fieldSeparatorLength;
            }

            // Tables participating in LRS: Core= CenterLine, CalibrationPoint, StationPoint...
            int cpTableRouteIdFieldLength = getFieldLength(_model.LRS.CalibrationPointFeatureClass as ITable, _model.LRS.FieldNames.CalibrationPoint.RouteId);
            // The out value is the smaller of the two table lengths and is also used in the
            // warning message.
            int cslTableRouteIdFieldLength = getFieldLength(_model.LRS.CenterlineSequenceTable, _model.LRS.FieldNames.CenterlineSequence.RouteId);
            maximumAllowedFieldLength = cpTableRouteIdFieldLength < cslTableRouteIdFieldLength ? cpTableRouteIdFieldLength : cslTableRouteIdFieldLength;

            return allFieldLength <= maximumAllowedFieldLength;
        }

        /// <summary>
        /// Sums the parsed length cells of all field columns; a cell that is not a text box or does
        /// not parse adds nothing.
        /// </summary>
        private int GetAllFieldsLength()
        {
            int length = 0;

            for (int colIndex = 1; colIndex < dgvFieldPadding.ColumnCount; colIndex++)
            {
                DataGridViewTextBoxCell lengthCell =
                    dgvFieldPadding.Rows[LengthRowIndex].Cells[colIndex] as DataGridViewTextBoxCell;
                int value;
                if (lengthCell != null && int.TryParse(lengthCell.Value.ToNullableString(), out value))
                {
                    length += value;
                }
            }

            return length;
        }

        /// <summary>
        /// Looks up the named field in the table's field collection and returns its length through
        /// the FieldLength extension.
        /// </summary>
        private int getFieldLength(ITable table, string fieldName)
        {
            int fieldIndex = table.Fields.FindField(fieldName);
            return table.Fields.Field[fieldIndex].FieldLength();
        }

        /// <summary>
        /// Maps grid column c to RouteFieldNames[c - 1]; returns null when the model, network or
        /// list is missing, when the list is empty, or when c is larger than the list's count.
        /// </summary>
        private NetworkFieldName GetNetworkFieldName(int columnIndex)
        {
            return _model.IfNotNull(m => m.ResultedNetwork)
                .IfNotNull(network => network.RouteFieldNames)
                .If(networkFieldNames => !networkFieldNames.IsEmpty() && networkFieldNames.Count >= columnIndex)
                .IfNotNull(networkFieldNames => networkFieldNames[columnIndex - 1]);
        }

        /// <summary>
        /// Converts the combo text back to the enum by comparing with the resource strings; a cell
        /// that is not a combo gives NoPadding, and unmatched or empty text gives Left.
        /// </summary>
        private PaddingPlace GetPaddingPlace(int columnIndex)
        {
            DataGridViewComboBoxCell comboCell = dgvFieldPadding.Rows[PaddingPlaceRowIndex].Cells[columnIndex] as DataGridViewComboBoxCell;
            if (comboCell == null) return PaddingPlace.NoPadding;

            string paddingPlaceStr = comboCell.Value.ToNullableString();

            if (paddingPlaceStr == UIResources.Left)
            {
                return PaddingPlace.Left;
            }
            if (paddingPlaceStr == UIResources.LeftAndRight)
            {
                return PaddingPlace.LeftRight;
            }
            if (paddingPlaceStr == UIResources.Right)
            {
                return PaddingPlace.Right;
            }

            return PaddingPlace.Left;
        }

        /// <summary>
        /// Reverse of GetPaddingPlace for the three selectable places; NoPadding and any other
        /// value give null.
        /// </summary>
        private string PaddingPlaceToString(PaddingPlace paddingPlace)
        {
            switch (paddingPlace)
            {
                case PaddingPlace.Left:
                    return UIResources.Left;
                case PaddingPlace.LeftRight:
                    return UIResources.LeftAndRight;
                case PaddingPlace.Right:
                    return UIResources.Right;
            }
            return null;
        }

        /// <summary>
        /// Returns the length typed in the column when it parses as an integer, otherwise the
        /// geodatabase field length, otherwise 0. Example: cell "7" on a field of length 20 gives
        /// 7; an empty cell gives 20.
        /// </summary>
        private int GetFixedLength(int columnIndex)
        {
            int length = 0;

            IField field = _gdbFields.GetField(dgvFieldPadding.Columns[columnIndex].HeaderText);
            if (field != null)
            {
                length = field.FieldLength();
            }

            DataGridViewTextBoxCell cell = dgvFieldPadding.Rows[LengthRowIndex].Cells[columnIndex] as DataGridViewTextBoxCell;
            if (cell == null)
                return length;
        
            int cellLength;
            if (int.TryParse(cell.Value.ToNullableString(), out cellLength))
                return cellLength;

            return length;
        }

        /// <summary>
        /// Reads a checkbox cell as a bool; a non-checkbox cell gives false, as does a null value
        /// through Convert.ToBoolean.
        /// </summary>
        private bool GetBooleanValue(int columnIndex, int rowIndex)
        {
            DataGridViewCheckBoxCell cell = dgvFieldPadding.Rows[rowIndex].Cells[columnIndex] as DataGridViewCheckBoxCell;
            if (cell == null)
                return false;

            return Convert.ToBoolean(cell.Value);
        }

        /// <summary>
        /// Returns the first character of the cell text, or a space when the cell is not a text box
        /// or is empty.
        /// </summary>
        private char GetPaddingCharacter(int columnIndex)
        {
            DataGridViewTextBoxCell cell = dgvFieldPadding.Rows[PaddingCharacterRowIndex].Cells[columnIndex] as DataGridViewTextBoxCell;
            if (cell == null)
                return ' ';

            string paddingChar = cell.Value.ToNullableString();

            return string.IsNullOrEmpty(paddingChar) ? ' ' : paddingChar[0];
        }

        /// <summary>
        /// Builds a default field definition from the geodatabase field with padding off and full
        /// length; nulls are allowed only when the network does not ignore empty routes and the
        /// field itself is nullable. Returns null for an empty name, missing fields or an unknown
        /// field.
        /// </summary>
        private NetworkFieldName GetNetworkFieldDefinition(string routeIdFieldName)
        {
            if (string.IsNullOrEmpty(routeIdFieldName) || _gdbFields == null)
            {
                return null;
            }

            IField routeIdField = _gdbFields.GetField(routeIdFieldName);
            if (routeIdField == null)
            {
                return null;
            }

            NetworkFieldName networkFieldName = new NetworkFieldName
            {
                Name = routeIdField.Name,
                FixedLength = routeIdField.FieldLength(),
                IsPaddingEnabled = false,
                IsNullAllowed = !_model.ResultedNetwork.IgnoreEmptyRoutes && routeIdField.IsNullable
            };

            return networkFieldName;
        }

        #endregion

        /// <summary>
        /// Commits checkbox and combo box edits immediately, so CellValueChanged fires on each
        /// click instead of only when the cell loses focus.
        /// </summary>
        private void dgvFieldPadding_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dgvFieldPadding.IsCurrentCellDirty)
            {
                dgvFieldPadding.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer container for components; disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The only child control; all settings are shown and edited in this grid.
        /// </summary>
        private DataGridView dgvFieldPadding;

        /// <summary>
        /// Creates the grid filling the control, with user row addition, deletion and row resizing
        /// turned off, editing starting on cell entry, and the three grid events wired to the
        /// handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgvFieldPadding = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFieldPadding)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvFieldPadding
            // 
            this.dgvFieldPadding.AllowUserToAddRows = false;
            this.dgvFieldPadding.AllowUserToDeleteRows = false;
            this.dgvFieldPadding.AllowUserToResizeRows = false;
            this.dgvFieldPadding.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvFieldPadding.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvFieldPadding.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvFieldPadding.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvFieldPadding.Location = new System.Drawing.Point(0, 0);
            this.dgvFieldPadding.MultiSelect = false;
            this.dgvFieldPadding.Name = "dgvFieldPadding";
            this.dgvFieldPadding.RowHeadersVisible = false;
            this.dgvFieldPadding.RowHeadersWidth = 15;
            this.dgvFieldPadding.RowTemplate.Height = 21;
            this.dgvFieldPadding.ShowEditingIcon = false;
            this.dgvFieldPadding.Size = new System.Drawing.Size(393, 209);
            this.dgvFieldPadding.TabIndex = 0;
            this.dgvFieldPadding.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFieldPadding_CellContentClick);
            this.dgvFieldPadding.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFieldPadding_CellValueChanged);
            this.dgvFieldPadding.CurrentCellDirtyStateChanged += new System.EventHandler(this.dgvFieldPadding_CurrentCellDirtyStateChanged);
            // 
            // FieldPaddingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvFieldPadding);
            this.Name = "FieldPaddingControl";
            this.Size = new System.Drawing.Size(393, 209);
            ((System.ComponentModel.ISupportInitialize)(this.dgvFieldPadding)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
