/*
 * Keeps the grid of route priority rules and a network model's RoutePriorityRules list in step,
 * and also syncs the prompt-when-editing check box with the model's PromptPriorityWhenEditing.
 * Assigning Model subscribes to the network's PropertyChanged and calls InitializeControls, which
 * builds alias lists and fills rows from the saved rules. After that, each add, delete or cell
 * edit goes through UpdatePriorityRules, which rebuilds the whole rule list from the grid. Picking
 * a table in a row refills that row's field combo through PopulateFieldNameColumn. A new network
 * has no saved feature class yet, so its table name and field list come from
 * UpdateNewNetworkSettings instead of the workspace. The _isLoading flag stops grid events raised
 * during loading from writing partial rules back to the model.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Control to support modifying and saving a network's route priority rules
    /// </summary>
    public partial class RoutePriorityControl : UserControl
    {
        #region private constants

        /// <summary>
        /// Cell indexes that follow the column order the designer adds to the grid: rule, order
        /// type, table, field.
        /// </summary>
        private const int RelationalOperatorColumnIndex = 0;
        private const int OrderTypeColumnIndex = 1;
        private const int TableNameColumnIndex = 2;
        private const int FieldNameColumnIndex = 3;

        #endregion

        #region Class level fields

        /// <summary>
        /// Display names put into the table combo of every row, in order; the first entry is the
        /// default for a new row.
        /// </summary>
        private readonly List<string> _tableAliases = new List<string>();
        private readonly Dictionary<string, string> _tableNames = new Dictionary<string, string>();

        /// <summary>
        /// True while the control fills the grid in code, so that CellValueChanged does not rebuild
        /// the model's rules from half-built rows.
        /// </summary>
        private bool _isLoading;
        // For "special" handling a new network where the user did not supply name in order to use the default value
        private List<string> _newNetworkFilteredFieldNames;
        /// <summary>
        /// Feature class name that every rule of a new network is saved with, whatever table alias
        /// its row shows.
        /// </summary>
        private string _newNetworkFCName;
        private NetworkPropertiesModel _model;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor & Destructor

        public RoutePriorityControl()
        {
            // InitializeComponent can raise grid and check box events, so loading is flagged
            // before it runs and cleared even if it throws.
            _isLoading = true;
            try
            {
                InitializeComponent();
                this.cbxPromptPriorityWhenEditing.SetSize();
            }
            finally
            {
                _isLoading = false;
            }
        }
        protected override void Dispose(bool disposing)
        {

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Drops the handler added by the Model setter so the network no longer holds a
            // reference back to this disposed control.
            if (_model != null && _model.ResultedNetwork != null)
            {
                _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;
                _model = null;
            }
            base.Dispose(disposing);
        }

        private void ResultedNetwork_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Only these four properties change the feature class name or field set of a new
            // network; any other property change is ignored.
            if (e.PropertyName != "Name" && e.PropertyName != "PersistedFeatureClassName" &&
                e.PropertyName != "PersistedFeatureClassRouteIdFieldName" && e.PropertyName != "RouteFieldNames")
            {
                return;
            }
            // get the valid field names for the feature class
            UpdateNewNetworkSettings();
        }

        /// <summary>
        /// Recomputes the table alias, feature class name and filtered field list used while the
        /// model holds a network that is not yet saved.
        /// </summary>
        private void UpdateNewNetworkSettings()
        {
            // These comboboxes are build for each new row added, this Model check keep us from NRE when populating new rows.
            if (_model == null || _model.ResultedNetwork == null || _model.IsNewNetwork)
            {
                // A new or missing model must not keep aliases from an earlier network; an
                // existing network keeps the list that InitializeControls built.
                _tableAliases.Clear();
            }
            if (_model == null || _model.LRS == null || _model.ResultedNetwork == null)
            {
                // No valid model passed make sure these are null to avoid "old" values from being used.
                _newNetworkFCName = null;
                _newNetworkFilteredFieldNames = null;
                return;
            }
            // Existing networks take their names and fields from the workspace through
            // _tableNames, so nothing more is needed here.
            if (!_model.IsNewNetwork)
            {
                return;
            }
            // establish featureclass name
            if (string.IsNullOrEmpty(_model.ResultedNetwork.PersistedFeatureClassName))
            {
                string reason;
                // With no persisted name, the name is taken from GdbUtil's validation of the
                // network name against the workspace; the reason text is not used.
                GdbUtil.ValidateTableOrFeatureClassName(_model.LRS.FeatureWorkspace, _model.ResultedNetwork.Name, "", out _newNetworkFCName, out reason);
            }
            else
            {
                _newNetworkFCName = _model.ResultedNetwork.PersistedFeatureClassName;
            }

            if (_model.ResultedNetwork.Name != null)
            {
                // The network itself is the only table a new network can offer, so its name is the
                // only alias.
                _tableAliases.Add(_model.ResultedNetwork.Name);
            }
            // Fields come from the set the network feature class would be created with, since
            // there is no table yet to open.
            var networkFields = NetworkFeatureClassController.CreateNetworkFields(_model.LRS,_model.ResultedNetwork,_model.ToleranceProperties);
            _newNetworkFilteredFieldNames = FilterTableFields(networkFields);
        }

        internal void RefreshFieldNameComboBoxes()
        {
            // Only new networks have a computed field list that can go stale when the network's
            // properties change.
            if (_model == null || _model.ResultedNetwork == null || !_model.IsNewNetwork)
            {
                return;
            }
            foreach (DataGridViewRow row in this.dgvPriorityRules.Rows)
            {
                var cbxCell = row.Cells[TableNameColumnIndex] as DataGridViewComboBoxCell;
                // Only rows pointing at the new network's alias are refreshed; the comparison is
                // exact and case-sensitive.
                if (cbxCell == null || cbxCell.Value == null || !cbxCell.Value.ToString().Equals(_model.ResultedNetwork.Name))
                {
                    continue;
                }
                var cbxFieldCell = row.Cells[FieldNameColumnIndex] as DataGridViewComboBoxCell;
                if (cbxFieldCell == null)
                {
                    continue;
                }
                // Clean up the items
                var fieldNameValue = Convert.ToString(cbxFieldCell.Value);
                cbxFieldCell.Items.Clear();
                // Get the new fields
                cbxFieldCell.Items.AddRange(_newNetworkFilteredFieldNames.ToArray());
                // Keeps the chosen field if it still exists; for example, with old value "A" and
                // new items ["B","C"], the cell falls to "B", and with no items it becomes empty.
                if (cbxFieldCell.Items.Count > 0 && cbxFieldCell.Items.Contains(fieldNameValue))
                {
                    cbxFieldCell.Value = fieldNameValue;
                }
                // Missing item, select first one
                // Empty list of items
                else if (cbxFieldCell.Items.Count == 0)
                {
                    cbxFieldCell.Value = null;
                }
                else
                {
                    cbxFieldCell.Value = cbxFieldCell.Items[0];
                }
            }
        }
        #endregion

        #region Internal Members

        /// <summary>
        /// the network properties model contains the data to display
        /// </summary>
        internal NetworkPropertiesModel Model
        {
            get { return _model; }
            set
            {
                // Assigning the same instance again does nothing, so the grid is not reloaded.
                if (_model != value)
                {
                    //unwire old model
                    if (_model != null && _model.ResultedNetwork != null)
                    {
                        _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;
                    }
                    _model = value;
                    //wire new model
                    if (_model != null && _model.ResultedNetwork != null)
                    {
                        _model.ResultedNetwork.PropertyChanged += ResultedNetwork_PropertyChanged;
                    }
                    // Rebuilds the grid for the new model; this runs after the handler is wired so
                    // later network changes are also seen.
                    InitializeControls();
                }
            }
        }

        private void InitializeControls()
        {
            // Without a network the old rows stay in place, since the grid is cleared only after
            // this check.
            if (_model == null || _model.ResultedNetwork == null)
            {
                return;
            }

            _isLoading = true;
            try
            {
                this.dgvPriorityRules.Rows.Clear();
                // A new network starts with an empty grid and leaves the check box as it is; rules
                // are only added by the user.
                if (_model.IsNewNetwork)
                {
                    UpdateNewNetworkSettings();
                    return;
                }
                //Primary Features
                _tableAliases.Clear();
                // The network's own name comes first, so new rows default to the network feature
                // class.
                _tableAliases.Add(_model.ResultedNetwork.Name);

                _tableNames.Clear();
                _tableNames.Add(_model.ResultedNetwork.Name, _model.ResultedNetwork.PersistedFeatureClassName);

                //Event Tables
                if (_model.ResultedNetwork.EventTables != null)
                {
                    // Every named event table is offered, but only line events get a name mapping
                    // below, so choosing a point event table leaves the field list empty.
                    _tableAliases.AddRange(
                        _model.ResultedNetwork.EventTables.Select(et => et.Name).Where(name => !string.IsNullOrEmpty(name)));

                    foreach (var e in _model.ResultedNetwork.EventTables)
                    {
                        // If two event tables share a name, the first one's feature class is kept,
                        // since a duplicate key would make Add throw.
                        if (e != null && !e.IsPointEvent && string.IsNullOrEmpty(e.Name) == false && string.IsNullOrEmpty(e.FeatureClassName) == false && !_tableNames.ContainsKey(e.Name))
                        {
                            _tableNames.Add(e.Name, e.FeatureClassName);
                        }
                    }
                }

                try
                {
                    // A failure while loading saved rules is reported, but the check box below is
                    // still set and _isLoading is still cleared.
                    SetCurrentProperties();
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger,ex);
                }

                this.cbxPromptPriorityWhenEditing.Checked = _model.ResultedNetwork.PromptPriorityWhenEditing;
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// Adds one row per saved rule, matching the saved table and field back to what the combos
        /// offer.
        /// </summary>
        private void SetCurrentProperties()
        {
            if (_model == null || _model.ResultedNetwork == null)
            {
                return;
            }
            if (_model.ResultedNetwork.RoutePriorityRules != null)
            {
                foreach (var routeRule in _model.ResultedNetwork.RoutePriorityRules)
                {
                    // Operator and order type are stored as their display strings, which must
                    // match items in the combo columns from the designer.
                    var index = this.dgvPriorityRules.Rows.Add(routeRule.RelationalOperator.GetStringValue(),
                                                                        routeRule.OrderType.GetStringValue());
                    var cbxCell = this.dgvPriorityRules.Rows[index].Cells[TableNameColumnIndex] as DataGridViewComboBoxCell;
                    if (cbxCell != null)
                    {
                        cbxCell.Items.AddRange(_tableAliases.ToArray());
                        // Finds the alias whose feature class name matches the saved table name
                        // ignoring case; if none matches, the table cell stays empty.
                        foreach (var key in _tableNames.Keys.Where(key => _tableNames[key].Equals(routeRule.TableName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // Setting the value raises CellValueChanged, which fills this row's
                            // field combo and selects its first item; the loading flag stops the
                            // rules from being rebuilt.
                            cbxCell.Value = key;
                            break;
                        }
                        var fieldNameCell = this.dgvPriorityRules.Rows[index].Cells[FieldNameColumnIndex] as DataGridViewComboBoxCell;
                        // Uses the saved field only if the refreshed list contains it; otherwise
                        // the first field chosen above stays.
                        if (fieldNameCell != null && fieldNameCell.Items.Count > 0 && fieldNameCell.Items.Contains(routeRule.FieldName))
                        {
                            fieldNameCell.Value = routeRule.FieldName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and warns when two rules agree on operator, order type, table and field; a
        /// null or empty rule list is valid.
        /// </summary>
        internal bool ValidateControl()
         {
             var rules = Model.IfNotNull(model => model.ResultedNetwork).IfNotNull(network => network.RoutePriorityRules);
             if (rules == null || rules.Count == 0)
             {
                 return true;
             }

             // Checks every pair once; with three rules it compares (0,1), (0,2) and (1,2), and
             // stops at the first duplicate found.
             for (var j = 0; j < rules.Count; j++)
             {
                 var firstRule = rules[j];
                 for (var i = j + 1; i < rules.Count; i++)
                 {
                     var secondRule = rules[i];
                     if (
                         (firstRule.RelationalOperator == secondRule.RelationalOperator &&
                         firstRule.OrderType == secondRule.OrderType &&
                         firstRule.TableName == secondRule.TableName &&
                         firstRule.FieldName == secondRule.FieldName))
                     {
                         Logger.Debug("Please remove duplicate rules!");
                         MessageBox.Show(Resources.RemoveDuplicateRules, Resources.InvalidPriorityRules,
                                       MessageBoxButtons.OK, MessageBoxIcon.Warning);

                         return false;
                     }
                 }
             }

             return true;
         }
        #endregion

        #region Private Members

        #region Events

        private void cbxPromptPriorityWhenEditing_CheckedChanged(object sender, EventArgs e)
        {
            if (_model == null || _model.ResultedNetwork == null)
            {
                return;
            }
            _model.ResultedNetwork.PromptPriorityWhenEditing = this.cbxPromptPriorityWhenEditing.Checked;
        }

        private void btnAddRule_Click(object sender, EventArgs e)
        {
            try
            {
                // New rows start as Lesser with Alpha ordering.
                var index = this.dgvPriorityRules.Rows.Add(RoutePriorityRelationalOperator.Lesser.GetStringValue(),
                                                                    RoutePriorityOrderType.Alpha.GetStringValue());

                var cbxCell = this.dgvPriorityRules.Rows[index].Cells[TableNameColumnIndex] as DataGridViewComboBoxCell;
                if (cbxCell == null)
                {
                    return;
                }
                cbxCell.Items.AddRange(_tableAliases.ToArray());
                if (cbxCell.Items.Count > 0)
                {
                    // Selecting the first alias raises CellValueChanged, which fills the field
                    // combo before the rules are rebuilt.
                    cbxCell.Value = cbxCell.Items[0];
                }
                // If there were no aliases the table cell stays empty and UpdatePriorityRules
                // skips this row, so no rule is saved for it yet.
                UpdatePriorityRules();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger,ex);
            }
        }

        private void btnDeleteRule_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.dgvPriorityRules.SelectedRows.Count == 0)
                {
                    return;
                }

                foreach (DataGridViewRow row in this.dgvPriorityRules.SelectedRows)
                {
                    this.dgvPriorityRules.Rows.Remove(row);
                }
                UpdatePriorityRules();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void dgvPriorityRules_SelectionChanged(object sender, EventArgs e)
        {
            // The delete button is enabled only while whole rows are selected, since
            // btnDeleteRule_Click removes SelectedRows.
            btnDeleteRule.Enabled = this.dgvPriorityRules.SelectedRows.Count > 0;
        }

        private void dgvPriorityRules_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // A table change resets the row's field list and field choice before the rule list
                // is rebuilt, so the saved rule gets the new field.
                if (e.ColumnIndex == TableNameColumnIndex)
                {
                    PopulateFieldNameColumn(e.RowIndex);
                }
                UpdatePriorityRules();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        #endregion
        /// <summary>
        /// Refills one row's field combo for the table it names and selects the first field.
        /// </summary>
        private void PopulateFieldNameColumn(int rowIndex)
        {
            // double check for negative row indices
            if (rowIndex < 0 || rowIndex >= this.dgvPriorityRules.Rows.Count)
            {
                return;
            }

            var row = this.dgvPriorityRules.Rows[rowIndex];
            if (row == null)
            {
                return;
            }

            var tableNameCell = row.Cells[TableNameColumnIndex] as DataGridViewComboBoxCell;
            if (tableNameCell == null)
            {
                return;
            }
            var fieldNameCell = row.Cells[FieldNameColumnIndex] as DataGridViewComboBoxCell;
            if (fieldNameCell == null)
            {
                return;
            }

            // Cleared before the checks below, so a row with no table ends up with no field
            // choices.
            fieldNameCell.Items.Clear();
            if (_model == null || _model.ResultedNetwork == null || tableNameCell.Value == null || string.IsNullOrEmpty(tableNameCell.Value.ToString()))
            {
                return;
            }
            if (_model.IsNewNetwork)
            {
                // Every row of a new network uses the computed field list, whatever alias it
                // shows.
                fieldNameCell.Items.AddRange(_newNetworkFilteredFieldNames.ToArray());
            }
            else
            {
                var tableAlias = tableNameCell.Value.ToString();
                string tableName;
                if (!string.IsNullOrEmpty(tableAlias) && _tableNames.TryGetValue(tableAlias, out tableName))
                {
                    fieldNameCell.Items.AddRange(GetTableFields(tableName).ToArray());
                }
            }

            if (fieldNameCell.Items.Count > 0)
            {
                // Setting the value raises CellValueChanged again, this time for the field column,
                // which only rebuilds the rules.
                fieldNameCell.Value = fieldNameCell.Items[0];
            }
        }

        private List<string> GetTableFields(string tableName)
        {
            try
            {
                // The table is opened by the LRS schema prefix plus the mapped feature class name;
                // any failure is logged and gives an empty field list.
                var relationshipClassTable = _model.LRS.FeatureWorkspace.OpenTable(_model.LRS.UserSchemaPrefix + tableName);
                return FilterTableFields(relationshipClassTable.Fields);
            }
            catch (Exception exc)
            {
                Logger.ErrorException(exc.Message,exc);
            }
            return new List<string>();
        }

        /// <summary>
        /// Keeps the names of short integer, long integer, single, double and string fields in
        /// their table order; a null field set gives an empty list.
        /// </summary>
        private List<string> FilterTableFields(IFields fields)
        {
            var tableFields = new List<string>();
            if (fields != null)
            {
                for (var index = 0; index < fields.FieldCount; index++)
                {
                    var field = fields.get_Field(index);
                    switch (field.Type)
                    {
                        case esriFieldType.esriFieldTypeSmallInteger:
                        case esriFieldType.esriFieldTypeInteger:
                        case esriFieldType.esriFieldTypeSingle:
                        case esriFieldType.esriFieldTypeDouble:
                        case esriFieldType.esriFieldTypeString:
                            tableFields.Add(field.Name);
                            break;
                    }
                }
            }
            return tableFields;
        }

        /// <summary>
        /// Replaces the model's whole rule list with one rule per complete grid row, in grid order.
        /// </summary>
        private void UpdatePriorityRules()
        {
            if (_model == null || _model.ResultedNetwork == null || _isLoading)
            {
                return;
            }
            var routePriorityRules = new List<RoutePriorityRule>();
            for (var i = 0; i < this.dgvPriorityRules.Rows.Count; i++)
            {
                var row = this.dgvPriorityRules.Rows[i];
                if (row == null)
                {
                    continue;
                }
                var relationalOperatorCell = row.Cells[RelationalOperatorColumnIndex] as DataGridViewComboBoxCell;
                if (relationalOperatorCell == null)
                {
                    continue;
                }

                var routeRule = new RoutePriorityRule();
                var roValue = relationalOperatorCell.Value.ToString();
                // A row missing an operator, order type, table or field is left out, so incomplete
                // rows are shown but never saved.
                if (string.IsNullOrEmpty(roValue))
                {
                    continue;
                }
                routeRule.RelationalOperator = roValue.GetRoutePriorityRelationalOperator();
                
                var orderTypeCell = row.Cells[OrderTypeColumnIndex] as DataGridViewComboBoxCell;
                if (orderTypeCell == null)
                {
                    continue;
                }
                var otValue = orderTypeCell.Value.ToString();
                if (string.IsNullOrEmpty(otValue))
                {
                    continue;
                }
                routeRule.OrderType = otValue.GetRoutePriorityOrderType();
                
                var tableNameCell = row.Cells[TableNameColumnIndex] as DataGridViewComboBoxCell;
                if (tableNameCell == null || tableNameCell.Value == null || string.IsNullOrEmpty(tableNameCell.Value.ToString()))
                {
                    continue;
                }
                if (_model.IsNewNetwork)
                {
                    // A new network has only one table, so every rule points at its computed
                    // feature class name.
                    routeRule.TableName = _newNetworkFCName;
                }
                else
                {
                    var tableAlias = tableNameCell.Value.ToString();
                    string tableName;
                    // An alias with no mapping, such as a point event table, leaves TableName
                    // unset on the rule.
                    if (!string.IsNullOrEmpty(tableAlias) && _tableNames.TryGetValue(tableAlias, out tableName))
                    {
                        routeRule.TableName = tableName;
                    }
                }

                var fieldNameCell = row.Cells[FieldNameColumnIndex] as DataGridViewComboBoxCell;
                if (fieldNameCell == null || fieldNameCell.Value == null || string.IsNullOrEmpty(fieldNameCell.Value.ToString()))
                {
                    continue;
                }
                
                routeRule.FieldName = fieldNameCell.Value.ToString();
                routePriorityRules.Add(routeRule);
            }
            // Assigns a new list rather than changing the old one, so the network's
            // RoutePriorityRules setter runs on each edit.
            _model.ResultedNetwork.RoutePriorityRules = routePriorityRules;
        }
        #endregion
    }
}
